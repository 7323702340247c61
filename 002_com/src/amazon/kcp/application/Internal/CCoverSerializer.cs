/*
 * Writes cover image bytes to files and loads cached covers back into metadata objects, doing both
 * on one background worker thread. serialize and deSerialize wrap their arguments in an
 * ICoverSerializer item, append it to a shared list under serializationStackLock and pulse the
 * worker. The worker, started on first use, takes items from the front of the list, runs them
 * outside the lock and removes each one when it is done. A cover missing from disk goes to the
 * download command instead, and the worker stops after coverCount items report success.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using com.amazon.kcp.library.models.Internal;
using com.amazon.kcp.application.Internal.commands;
using com.amazon.system.drawing;
using com.amazon.system.io;
using com.amazon.system.util;
using com.amazon.system.io.Internal;
using com.amazon.foundation.Internal;
using com.selvano.common.log;
using com.amazon.winphone.util;
using com.amazon.kcp.application.Internal;
using com.amazon.kcp.library.models;
using com.amazon.kcp.application.sync.Internal;
using com.amazon.kcp.application.models.Internal;
using Math = System.Math;
using com.amazon.kcp.application;

namespace com.amazon.kcp.application.Internal
{
	public class CCoverSerializer : IDataSerializer
	{
		private readonly CCoverSerializer.CoversSerializerRunnable coversSerializerThread;

		private CDownloadCoversCommand downloadCoverCommand;

		/// <summary>
		/// Shared work list guarded by serializationStackLock; despite its name it is handled first
		/// in, first out, and an item stays in it while the worker runs it.
		/// </summary>
		private List<CCoverSerializer.ICoverSerializer> coverToSerializeStack = new List<CCoverSerializer.ICoverSerializer>();

		private object serializationStackLock = new object();

		/// <summary>
		/// Null until the first serialize or deSerialize call and never reset, so the worker is
		/// started at most once per instance.
		/// </summary>
		private Thread serializerThread;

		/// <summary>
		/// Creates the cover directory when it is absent; the worker is not started until the first
		/// item is queued.
		/// </summary>
		public CCoverSerializer(IFileConnectionFactory fileSystem, global::com.amazon.system.drawing.ImageFactory imageFactory, global::com.amazon.system.util.Utilities invokeUtilities, CDownloadCoversCommand downloadCommand, int coverCount)
		{
			this.coversSerializerThread = new CCoverSerializer.CoversSerializerRunnable(this, coverCount, fileSystem, imageFactory, invokeUtilities);
			this.downloadCoverCommand = downloadCommand;
			if (!FileSystemHelper.exists(fileSystem, CCoverSerializer.getCoverSerializationPath(fileSystem)))
			{
				FileSystemHelper.mkdir(fileSystem, CCoverSerializer.getCoverSerializationPath(fileSystem));
			}
		}
		public void deSerialize(IMetadata metaData, Dimension dimension)
		{
			// The first call starts the worker loop on its own thread; it ends once coverCount
			// covers have been counted as serialized.
			this.startSerialization();
			// Checks that pending items, including the one the worker may be running, stay below
			// coverCount.
			Log.logAssert(this.coverToSerializeStack.Count < this.coversSerializerThread.getCoverCount(), "You cannot add more than initialized cover count !!!");
			object coverToSerializeStack;
			Monitor.Enter(coverToSerializeStack = this.serializationStackLock);
			try
			{
				// The metadata's cover URL is the id, so a cover saved by serialize is found only
				// if its id hashes the same, for instance that URL string.
				this.coverToSerializeStack.Add(new CCoverSerializer.CoverToDeSerialize(this, metaData, metaData.getCoverUrl()));
				// Wakes the worker if it is blocked in Monitor.Wait on an empty list.
				Monitor.PulseAll(this.serializationStackLock);
			}
			finally
			{
				Monitor.Exit(coverToSerializeStack);
			}
		}
		/// <summary>
		/// Directory for all cover files: the persistent path, then AIcovers and a separator; file
		/// names are appended directly after it.
		/// </summary>
		public static string getCoverSerializationPath(IFileConnectionFactory fileSystem)
		{
			return fileSystem.getPathDescriptor().getPersistentPath() + "AIcovers" + fileSystem.getFileSeparator();
		}
		public virtual void serialize(sbyte[] data, string id)
		{
			this.startSerialization();
			Log.logAssert(this.coverToSerializeStack.Count < this.coversSerializerThread.getCoverCount(), "You cannot add more than initialized cover count !!!");
			object coverToSerializeStack;
			Monitor.Enter(coverToSerializeStack = this.serializationStackLock);
			try
			{
				// The array is kept as given and written later on the worker thread, so callers
				// should not change it after this call.
				this.coverToSerializeStack.Add(new CCoverSerializer.CoverToSerialize(data, id));
				Monitor.PulseAll(this.serializationStackLock);
			}
			finally
			{
				Monitor.Exit(coverToSerializeStack);
			}
		}
		private void startSerialization()
		{
			// Doing the null check and start under the list lock keeps two first callers from
			// starting two workers.
			lock (this.serializationStackLock)
			{
				if (this.serializerThread == null)
				{
					this.serializerThread = new Thread(this.coversSerializerThread.run);
					this.serializerThread.IsBackground = true;
					this.serializerThread.Start();
				}
			}
		}
		/// <summary>
		/// Adds one metadata object's cover to the download command and runs that command; used
		/// when no cached file exists.
		/// </summary>
		public class AddCoverMetadataToDownloadRunnable : com.amazon.winphone.util.Runnable
		{
			private readonly IMetadata metadata;
			private CCoverSerializer outer_CCoverSerializer;

			public AddCoverMetadataToDownloadRunnable(CCoverSerializer serializer, IMetadata metadata)
			{
				this.outer_CCoverSerializer = serializer;
				this.metadata = metadata;
			}
			public void run()
			{
				this.outer_CCoverSerializer.downloadCoverCommand.addMetadataCoversToDownload(this.metadata);
				this.outer_CCoverSerializer.downloadCoverCommand.execute();
			}
		}
		private class CoversSerializerRunnable : com.amazon.winphone.util.Runnable
		{
			private readonly int coverCount;

			/// <summary>
			/// Counts only items whose serialize returned true; a cover sent to download does not
			/// count.
			/// </summary>
			private int coverSerializedCount;

			private CCoverSerializer.ICoverSerializer coverToSerialize;

			private readonly global::com.amazon.system.io.IFileConnectionFactory fileSystem;

			private readonly global::com.amazon.system.drawing.ImageFactory imageFactory;

			private readonly global::com.amazon.system.util.Utilities invokeUtilitites;
			private CCoverSerializer outer_CCoverSerializer;

			public CoversSerializerRunnable(CCoverSerializer serializer, int coverCount, global::com.amazon.system.io.IFileConnectionFactory fileSystem, global::com.amazon.system.drawing.ImageFactory imageFactory, global::com.amazon.system.util.Utilities invokeUtilitites)
			{
				this.outer_CCoverSerializer = serializer;
				this.coverSerializedCount = 0;
				this.coverToSerialize = null;
				this.coverCount = coverCount;
				this.invokeUtilitites = invokeUtilitites;
				this.fileSystem = fileSystem;
				this.imageFactory = imageFactory;
			}
			public int getCoverCount()
			{
				return this.coverCount;
			}
			public void run()
			{
				TaskManager.TaskControl taskControl = TaskManager.getInstance().createTaskControl("CoverSerializerThread", 7);
				taskControl.Start();
				try
				{
					// Example with coverCount 2: a cached cover loads and counts 1; an uncached
					// one is sent to download and returns false, still 1; serializing the
					// downloaded bytes returns true, giving 2, and the loop exits.
					while (this.coverSerializedCount < this.coverCount)
					{
						taskControl.Yield();
						this.coverToSerialize = null;
						object outer_CCoverSerializer_serializationStackLock;
						Monitor.Enter(outer_CCoverSerializer_serializationStackLock = this.outer_CCoverSerializer.serializationStackLock);
						try
						{
							// Waits only when the list is empty, and the count is checked again
							// after waking, so a wake with nothing queued leaves coverToSerialize
							// null and the loop repeats.
							if (this.outer_CCoverSerializer.coverToSerializeStack.Count == 0)
							{
								try
								{
									Monitor.Wait(this.outer_CCoverSerializer.serializationStackLock);
								}
								catch (Exception exception)
								{
									Log.log(Log.ERROR, "Ignorable thread issue", exception);
								}
							}
							if (this.outer_CCoverSerializer.coverToSerializeStack.Count > 0)
							{
								// The front item is read but not removed yet, so it still counts
								// against the queue limit while it runs.
								this.coverToSerialize = this.outer_CCoverSerializer.coverToSerializeStack[0];
							}
						}
						finally
						{
							Monitor.Exit(outer_CCoverSerializer_serializationStackLock);
						}
						if (this.coverToSerialize != null)
						{
							// Runs outside the lock so callers can keep queuing covers while file
							// and image work is done.
							if (this.coverToSerialize.serialize(this.fileSystem, this.imageFactory, this.invokeUtilitites))
							{
								this.coverSerializedCount++;
							}
							object outer_CCoverSerializer_serializationStackLock2;
							Monitor.Enter(outer_CCoverSerializer_serializationStackLock2 = this.outer_CCoverSerializer.serializationStackLock);
							try
							{
								// Removed by reference after it runs, whatever it returned; a
								// false result does not requeue it.
								this.outer_CCoverSerializer.coverToSerializeStack.Remove(this.coverToSerialize);
							}
							finally
							{
								Monitor.Exit(outer_CCoverSerializer_serializationStackLock2);
							}
						}
					}
				}
				finally
				{
					taskControl.End();
				}
			}
		}
		/// <summary>
		/// Contract for work items: true means the cover is finished and counts toward coverCount.
		/// </summary>
		private interface ICoverSerializer
		{
			bool serialize(IFileConnectionFactory fileSystem, ImageFactory imageFactory, Utilities invokeUtilitites);
		}
		private class CoverToDeSerialize : CCoverSerializer.ICoverSerializer
		{
			private readonly string id;

			private readonly IMetadata imageSetter;
			private CCoverSerializer outer_CCoverSerializer;

			public CoverToDeSerialize(CCoverSerializer serializer, IMetadata imageSetter, string id)
			{
				this.outer_CCoverSerializer = serializer;
				this.imageSetter = imageSetter;
				this.id = id;
			}
			public virtual bool serialize(IFileConnectionFactory fileSystem, ImageFactory imageFactory, Utilities invokeUtilitites)
			{
				// No metadata or no file system counts as done with nothing to do, so these items
				// still move the loop toward its end.
				if (this.imageSetter == null)
				{
					return true;
				}
				Log.logAssert(fileSystem != null, "No reference for the file connection factory !");
				if (fileSystem == null)
				{
					return true;
				}
				string filePath = CCoverSerializer.getCoverSerializationPath(fileSystem) + Math.Abs(this.id.GetHashCode()).ToString();
				if (FileSystemHelper.exists(fileSystem, filePath))
				{
					Stream stream = FileSystemHelper.inputStreamFromFile(fileSystem, filePath);
					if (stream != null)
					{
						// Reads the whole file into one buffer sized from the file length; an
						// empty file is only closed and still counts as done.
						int num = (int)FileSystemHelper.fileSize(fileSystem, filePath);
						if (num > 0)
						{
							sbyte[] array = new sbyte[num];
							try
							{
								if (stream.Read((byte[])(object)array, 0, array.Length) > 0)
								{
									Dimension imageInfo;
									ImageTools.getImageInfo(array, out imageInfo);
									Image image = imageFactory.getImage(array, imageInfo, 2);
									Log.logAssert(image != null, "Specific plaform image reference is null !");
									// The decoded image is passed to the metadata through
									// invokeUtilitites rather than set directly from the worker
									// thread.
									invokeUtilitites.invokeAndWait(new CCoverSerializer.ImageSetterRunnable(this.imageSetter, image));
								}
							}
							catch (IOException e)
							{
								Log.log(Log.WARNING, e.Message, e);
							}
							finally
							{
								try
								{
									stream.Close();
								}
								catch (IOException e2)
								{
									Log.log(Log.WARNING, e2.Message, e2);
								}
							}
						}
						else
						{
							try
							{
								stream.Close();
							}
							catch (IOException e3)
							{
								Log.log(Log.WARNING, e3.Message, e3);
							}
						}
					}
				}
				else
				{
					// With no cached file, the download command is queued and run through
					// invokeUtilitites, and false keeps this item from counting.
					invokeUtilitites.invokeAndWait(new CCoverSerializer.AddCoverMetadataToDownloadRunnable(this.outer_CCoverSerializer, this.imageSetter));
					return false;
				}
				// Reached for an existing file whether or not an image was produced, including
				// read errors that were only logged.
				return true;
			}
		}
		private class CoverToSerialize : CCoverSerializer.ICoverSerializer
		{
			private readonly sbyte[] data;

			private readonly string id;
			public CoverToSerialize(sbyte[] data, string id)
			{
				this.data = data;
				this.id = id;
			}
			public virtual bool serialize(IFileConnectionFactory fileSystem, ImageFactory imageFactory, Utilities invokeUtilitites)
			{
				string filePath = CCoverSerializer.getCoverSerializationPath(fileSystem) + Math.Abs(this.id.GetHashCode()).ToString();
				if (FileSystemHelper.exists(fileSystem, filePath))
				{
					FileSystemHelper.deleteFile(fileSystem, filePath);
				}
				Stream stream = FileSystemHelper.outputStreamFromFile(fileSystem, filePath, true);
				Log.logAssert(stream != null, "Unable to serialize this cover " + filePath);
				if (stream != null)
				{
					try
					{
						if (this.data != null)
						{
							stream.Write((byte[])(object)this.data, 0, this.data.Length);
							stream.Flush();
						}
						stream.Close();
					}
					catch (IOException e)
					{
						Log.log(Log.ERROR, "Error writing to stream in searlize", e);
					}
				}
				// Always true, even when the stream could not be opened or the write failed, so
				// every serialize counts toward coverCount.
				return true;
			}
		}
		/// <summary>
		/// Wraps a decoded image in a CDownloadableImage with download state 2 and gives it to the
		/// setter; a null image leaves the setter untouched.
		/// </summary>
		private class ImageSetterRunnable : com.amazon.winphone.util.Runnable
		{
			private readonly Image image;

			private readonly IImageSetter imageSetter;
			public ImageSetterRunnable(IImageSetter imageSetter, Image image)
			{
				this.image = image;
				this.imageSetter = imageSetter;
			}
			public void run()
			{
				if (this.image != null)
				{
					CDownloadableImage cDownloadableImage = new CDownloadableImage(this.image);
					cDownloadableImage.setDownloadState(2);
					this.imageSetter.setImage(cDownloadableImage);
				}
			}
		}
	}
}
