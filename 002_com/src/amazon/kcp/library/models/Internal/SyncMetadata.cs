/*
 * Holds parsed sync metadata: a list of web-service result objects, the sync time, an annotation
 * sync flag and two minimum request intervals. deSerializeMetaData reads a file in one piece,
 * decodes it as UTF-8 and feeds it to a SAX parser whose describer fills this object. On a parse
 * error it reports a metric and calls empty, which resets the state and deletes the file.
 * serializeMetaData writes on a new thread and returns without waiting for it.
 */
using System;
using System.Threading;
using com.amazon.foundation.Internal.parser.xml;
using com.amazon.kcp.application.metrics;
using com.amazon.kcp.application.metrics.Internal;
using com.amazon.kcp.Internal.webservices;
using com.amazon.kcp.util;
using com.amazon.foundation.util.Internal;
using com.amazon.system.drawing;
using com.amazon.system.io;
using com.amazon.system.io.Internal;
using com.selvano.common.log;
using System.Text;
using System.IO;


namespace com.amazon.kcp.library.models.Internal
{
	public class SyncMetadata : ISyncMetadata
	{
		private bool annotationSyncStatus = true;
		private IFileConnectionFactory fileConnection;
		private WebServiceObjectList resultList = new WebServiceObjectList();
		private int syncMetadataRequestInterval;
		private String syncTime = String.Empty;
		private int todoItemRequestInterval;
		public SyncMetadata(IFileConnectionFactory fileConnection)
		{
			this.fileConnection = fileConnection;
		}
		/// <summary>
		/// Nothing is read if the stream or the describer is null. The whole file goes through one
		/// Read call of its full size. IOExceptions are logged and swallowed, and the finally block
		/// closes the stream unless the error path has already closed it.
		/// </summary>
		public virtual void deSerializeMetaData(String path, ImageFactory imageFactory)
		{
			IFileInputStream fileInputStream = FileSystemHelper.openFileInputStream(this.fileConnection, path);
			SAXDescriberHandler describer = SyncMetadataWebService.getNewSyncMetadataDescriber(this);
			try
			{
				if (describer != null && fileInputStream != null)
				{
					SAXParser parser = new SAXParser(describer);
					long size = 0L;
					SByte[] fileData = null;
					size = fileInputStream.size();
					// 0x7fffffff is int.MaxValue; the assertion flags files too large for the int
					// cast and array size below.
					Log.logAssert((size < (long) 0x7fffffff), "The size of the sync Metadata file exceed max integer value");
					fileData = new sbyte[(int) size];
					fileInputStream.Read((byte[])(object) fileData, 0, (int) size);
					parser.initialize();
                    parser.write(System.Text.Encoding.UTF8.GetChars((byte[])(object)fileData));
					parser.close();
					describer = null;
					if (parser.get_parse_error() > 0)
					{
						MetricsManager.getInstance().reportMetric("SyncMetadata", "DeserializeMetaDataFailure", MetricType.ERROR);
						// The stream is closed and nulled before empty deletes the file, so the
						// finally block does not close it a second time.
						fileInputStream.Close();
						fileInputStream = null;
						this.empty(path);
					}
				}
			}
			catch (IOException ex)
			{
				Log.log(Log.ERROR, "Synch metadata error", ex);
			}
			finally
			{
				try
				{
					if (fileInputStream != null)
					{
						fileInputStream.Close();
					}
				}
				catch (IOException ex2)
				{
					Log.log(Log.ERROR, "Close file error", ex2);
				}
			}
		}

		/// <summary>
		/// Restores the sync time to empty and the annotation flag to true, and clears the list.
		/// The two request intervals are not reset. A null or empty path keeps the file on disk.
		/// </summary>
		public virtual void empty(String path)
		{
			this.resultList.empty();
			this.syncTime = "";
			this.annotationSyncStatus = true;
			if (!Utils.isNullOrEmpty(path))
			{
                FileSystemHelper.deleteFile(this.fileConnection, path);
			}
		}

		public virtual bool getAnnotationSyncStatus()
		{
			return this.annotationSyncStatus;
		}

		public virtual int getMinSyncMetadataRequestIntervalMinutes()
		{
			return this.syncMetadataRequestInterval;
		}

		public virtual int getMinTodoItemRequestIntervalMinutes()
		{
			return this.todoItemRequestInterval;
		}

		public virtual WebServiceObjectList getResultList()
		{
			return this.resultList;
		}

		public virtual String getSyncTime()
		{
			return this.syncTime;
		}

		public virtual bool isLoaded()
		{
			return this.resultList.isLoaded();
		}

		/// <summary>
		/// Removes only the first entry whose content type and ASIN both match ordinally. Entries
		/// are cast to MetaData, so the list must hold only that type. If either key on the
		/// argument is null, nothing is removed and an assertion is logged.
		/// </summary>
		public virtual void remove(IMetadata metadataToRemove)
		{
			if (metadataToRemove.getCdeContentType() != null && metadataToRemove.getAsin() != null)
			{
				for (int i = 0; i < this.resultList.getCount(); i++)
				{
					MetaData md = (MetaData)this.resultList.get(i);
                    if (String.CompareOrdinal(metadataToRemove.getCdeContentType(),
						                                md.getCdeContentType()) == 0
						&& String.CompareOrdinal(metadataToRemove.getAsin(),
						                               md.getAsin()) == 0)
					{
						this.resultList.remove(i);
						return;
					}
				}
				return;
			}
			Log.logAssert(false, "Tried to remove an empty node, poorly formed XML?");
		}

		public virtual void serializeMetaData(String path)
		{
			// The serializer gets this live object, not a snapshot, and runs on its own thread.
			SyncMetadataSerializer kss = new SyncMetadataSerializer(this, this.fileConnection, path);
			Thread t = new Thread(kss.run);
			t.Start();
		}

		public virtual void setAnnotationSyncStatus(int status)
		{
			// Only a status of exactly 1 means true; 0, 2 or any other value stores false.
			this.annotationSyncStatus = 1 == status;
		}

		public virtual void setMinSyncMetadataRequestInterval(int intervalInMinutes)
		{
			this.syncMetadataRequestInterval = intervalInMinutes;
		}

		public virtual void setMinTodoItemRequestInterval(int intervalInMinutes)
		{
			this.todoItemRequestInterval = intervalInMinutes;
		}

		public virtual void setSyncTime(String syncTime)
		{
			this.syncTime = syncTime;
		}
	}
}
