using System.IO;

using com.amazon.foundation;
using com.amazon.foundation.Internal;
using com.amazon.kcp.reader.models;
using com.amazon.kcp.reader.models.Internal;
using com.amazon.system.drawing;
using com.amazon.system.io;
using com.amazon.system.io.Internal;
using com.selvano.common.log;

namespace com.amazon.kcp.library.models.Internal
{
	/// <summary>
	/// Base of the books stored on the device. It keeps the document opened from the book, the
	/// cover saved for it, and the last page read reported by the server, which it offers to the
	/// open document.
	/// </summary>
	public abstract class CLocalBookItem : ILocalBookItem
	{
		protected IFileConnectionFactory fileSystem;

		protected ImageFactory imageFactory;

		/// <summary>
		/// The document created from this book while it is open, null otherwise.
		/// </summary>
		protected IBookDocument openedBook;

		/// <summary>
		/// Subclasses register it on the close event of each document they create.
		/// </summary>
		protected ICallback closeDocumentCallback;

		private EventProvider atTheFurthestReadLocationEvent;

		private StringEventProvider furthestReadLocationProposalEvent;

		private bool furthestReadLocationProposed;

		private ServerLastPageReadDesc serverLastPageRead;

		protected CLocalBookItem(IFileConnectionFactory fileSystem, ImageFactory imageFactory)
		{
			this.fileSystem = fileSystem;
			this.imageFactory = imageFactory;
			this.atTheFurthestReadLocationEvent = new EventProvider();
			this.furthestReadLocationProposalEvent = new StringEventProvider();
			this.closeDocumentCallback = new GenericCallback(new EventProviderCallback(this.onDocumentClosed));
		}

		public abstract IBookDocument createDocument();

		public abstract string getAmzGuid();

		protected abstract int getAmznUserLocationFromPosition(int position);

		public abstract string getAsin();

		public abstract string getAuthor();

		public abstract int getBookFurthestLocation();

		public abstract Image getCover();

		public abstract string getCoverUrl();

		public abstract long getDate();

		public abstract Image getEmbeddedCover(ImageFactoryExtended imageFactory, Dimension maxDimensions);

		public abstract string getFileName();

		public abstract ILocalBookItemEventProvider getLocalBookItemCoverChangeEvent();

		public abstract string getSettingsFileName();

		public abstract string getTitle();

		public abstract string getWatermark();

		public abstract bool isEncrypted();

		public abstract bool isSample();

		public abstract Image loadCover(ImageFactoryExtended imageFactory, Dimension dimensionMax);

		/// <summary>
		/// Puts the synchronized annotation file in place of the book's settings file.
		/// </summary>
		protected abstract bool replaceAnnotationFile(string sourceFileName);

		public abstract bool setAnnotationFile(string sourceFileNamePath, bool keepLastReadPage);

		public abstract void setCover(Image cover);

		public abstract bool setNowAsLastReadDate();

		/// <summary>
		/// Loads the cover saved by serializeCover and sets it; false when there is none or it
		/// cannot be decoded.
		/// </summary>
		public virtual bool deSerializeCover()
		{
			string coverPath = getCoverPath();
			long size = FileSystemHelper.fileSize(fileSystem, coverPath);
			if (size <= 0)
			{
				return false;
			}
			Stream stream = FileSystemHelper.inputStreamFromFile(fileSystem, coverPath);
			if (stream == null)
			{
				return false;
			}
			sbyte[] data = new sbyte[size];
			try
			{
				int read = 0;
				int count;
				while (read < data.Length && (count = stream.Read((byte[])(object)data, read, data.Length - read)) > 0)
				{
					read += count;
				}
				if (read < data.Length)
				{
					return false;
				}
			}
			catch (IOException e)
			{
				Log.log(Log.ERROR, "Unable to read the cover " + coverPath, e);
				return false;
			}
			finally
			{
				stream.Close();
			}
			Image cover = imageFactory.getImage(data, Dimension.UNLIMITED, ImageFactoryConstants.TYPE_NORMAL_RESOLUTION);
			if (cover == null)
			{
				return false;
			}
			setCover(cover);
			return true;
		}

		public IEventProvider getAtTheFurtherReadLocationEvent()
		{
			return atTheFurthestReadLocationEvent;
		}

		/// <summary>
		/// Covers are kept in the "covers" folder of the persistent path, named after the ASIN, so
		/// a sample and the full book share one file; a book without ASIN uses its file name.
		/// </summary>
		public virtual string getCoverPath()
		{
			string asin = getAsin();
			string name = getFileName();
			if (asin != null && asin.Length > 0)
			{
				name = asin;
			}
			else
			{
				name = name.Substring(name.LastIndexOf(fileSystem.getFileSeparator()) + 1);
			}
			return getCoverFolder() + name;
		}

		private string getCoverFolder()
		{
			return fileSystem.getPathDescriptor().getPersistentPath() + "covers" + fileSystem.getFileSeparator();
		}

		public IStringEventProvider getFurthestReadLocationProposalEvent()
		{
			return furthestReadLocationProposalEvent;
		}

		/// <summary>
		/// The last page read reported by the server, kept in the book's ".lpr" file; null when none
		/// is known.
		/// </summary>
		public ServerLastPageReadDesc getServerLastPageRead()
		{
			if (serverLastPageRead == null && FileSystemHelper.exists(fileSystem, getServerLastPageReadFileName()))
			{
				CServerLPRCacheFile cacheFile = new CServerLPRCacheFile(getServerLastPageReadFileName(), fileSystem);
				if (cacheFile.load())
				{
					serverLastPageRead = new ServerLastPageReadDesc();
					serverLastPageRead.position = cacheFile.getPosition();
					serverLastPageRead.message = cacheFile.getMessage();
				}
			}
			return serverLastPageRead;
		}

		private string getServerLastPageReadFileName()
		{
			string fileName = getFileName();
			int extension = fileName.LastIndexOf('.');
			if (extension > fileName.LastIndexOf(fileSystem.getFileSeparator()))
			{
				fileName = fileName.Substring(0, extension);
			}
			return fileName + ".lpr";
		}

		/// <summary>
		/// Moves the open document to the server's last page read and raises
		/// getAtTheFurtherReadLocationEvent.
		/// </summary>
		public void gotoFurthestReadLocation()
		{
			ServerLastPageReadDesc lastPageRead = getServerLastPageRead();
			if (openedBook != null && lastPageRead != null)
			{
				openedBook.getNavigator().gotoPosition(lastPageRead.position);
				atTheFurthestReadLocationEvent.notifyListeners();
			}
		}

		/// <summary>
		/// True while a document created from this book is open.
		/// </summary>
		public bool isOpened()
		{
			return openedBook != null;
		}

		private void onDocumentClosed()
		{
			openedBook = null;
		}

		/// <summary>
		/// Offers the server's last page read to the open document when it lies beyond the current
		/// page. With FRL_None there is nothing to ask and the document goes there; with
		/// FRL_Different the proposal event carries the server's message, once for this book item.
		/// </summary>
		public void proposeFurthestReadLocation(int comparison)
		{
			ServerLastPageReadDesc lastPageRead = getServerLastPageRead();
			if (openedBook == null || lastPageRead == null || !openedBook.getNavigator().proposeFurthestReadLocation(lastPageRead))
			{
				return;
			}
			if (comparison == ILocalBookItemConstants.FRL_None)
			{
				gotoFurthestReadLocation();
			}
			else if (!furthestReadLocationProposed)
			{
				furthestReadLocationProposed = true;
				furthestReadLocationProposalEvent.notifyListeners(lastPageRead.message);
			}
		}

		/// <summary>
		/// Forgets the server's last page read and deletes its file.
		/// </summary>
		public bool resetServerLastPageRead()
		{
			serverLastPageRead = null;
			string fileName = getServerLastPageReadFileName();
			return !FileSystemHelper.exists(fileSystem, fileName) || FileSystemHelper.deleteFile(fileSystem, fileName);
		}

		/// <summary>
		/// Saves the encoded cover under getCoverPath, for deSerializeCover.
		/// </summary>
		public virtual void serializeCover(sbyte[] coverData)
		{
			if (!FileSystemHelper.exists(fileSystem, getCoverFolder()))
			{
				FileSystemHelper.mkdir(fileSystem, getCoverFolder());
			}
			Stream stream = FileSystemHelper.outputStreamFromFile(fileSystem, getCoverPath(), true);
			if (stream == null)
			{
				Log.log(Log.ERROR, "Unable to save the cover " + getCoverPath());
				return;
			}
			try
			{
				stream.Write((byte[])(object)coverData, 0, coverData.Length);
				stream.Flush();
			}
			catch (IOException e)
			{
				Log.log(Log.ERROR, "Unable to save the cover " + getCoverPath(), e);
			}
			finally
			{
				stream.Close();
			}
		}

		/// <summary>
		/// Keeps the server's last page read in memory and in the book's ".lpr" file; the state is
		/// not kept. False when the file cannot be written.
		/// </summary>
		public bool updateServerLastPageRead(int lastPageReadPosition, sbyte[] state, int stateLength, string description)
		{
			serverLastPageRead = new ServerLastPageReadDesc();
			serverLastPageRead.position = lastPageReadPosition;
			serverLastPageRead.message = description;
			return new CServerLPRCacheFile(getServerLastPageReadFileName(), fileSystem).save(lastPageReadPosition, description);
		}
	}
}
