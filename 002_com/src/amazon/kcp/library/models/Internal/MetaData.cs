/*
 * Holds one book's catalogue metadata (identifier, title, authors, publishers, content types,
 * date, download state and cover) and reports changes to it. The string setters fire the inherited
 * change event when the old or new value is null or the two differ. setState fires only on a real
 * change, and the error setters fire nothing. The constructor hooks a callback onto that event, so
 * each firing is re-sent through a second provider to download-item listeners with this model as
 * the argument. The cover's own download state decides which image getProcessedCoverImage returns.
 */
using System.Collections.Generic;
using com.amazon.foundation;
using com.amazon.foundation.Internal;
using com.amazon.kcp.application.Internal;
using com.amazon.kcp.Internal.webservices;
using com.amazon.kcp.util;

namespace com.amazon.kcp.library.models.Internal
{
    public class MetaData : WebServiceModel, IMetadata, IDownloadBookItem, IListableBook, IImageSetter
    {
        private string					asin;
        private string 					cdeContentType;
        private ICallback				changeCallback;
        private string 					contentType;
        private IDownloadableImage 		cover;
        private string 					errorState;
        private string					errorSubstate;
        private string					publicationDate;
        private int 					state;
        private string					title;
        /// <summary>
        /// These start as empty lists. copy can leave them null when the source returns null, and
        /// the add methods recreate them in that case.
        /// </summary>
        private List<string>			authors = new List<string>();
        private List<string>			publishers = new List<string>();

        /// <summary>
        /// This is a second event channel for download-item listeners. It is fed only through
        /// changeCallback, so it fires after every firing of the inherited changeEvent.
        /// </summary>
        private DownloadBookItemEventProvider downloadBookItemChangeEvent;

        public MetaData()
        {
            // Both objects are built before registering, because the callback's execute uses
            // downloadBookItemChangeEvent as soon as changeEvent fires.
            changeCallback = new DownloadBookItemChangeEventCallback(this);
            downloadBookItemChangeEvent = new DownloadBookItemEventProvider();
            changeEvent.register(changeCallback);
        }

        private class DownloadBookItemChangeEventCallback : ICallback
        {
            public MetaData metaData;
            public DownloadBookItemChangeEventCallback(MetaData metaData)
            {
                this.metaData = metaData;
            }

            public void execute()
            {
                // Passes the owning model, so listeners receive the MetaData that changed.
                metaData.downloadBookItemChangeEvent.notifyListeners(metaData);
            }
        }

        public void addAuthor(string author)
        {
            if (authors == null)
            {
                authors = new List<string>();
            }
            // Each call appends and notifies, so adding three authors fires three change events,
            // and duplicates are kept.
            authors.Add(author);
            changeEvent.notifyListeners();
        }

        public void addPublisher(string publisher)
        {
            if (publishers == null)
            {
                publishers = new List<string>();
            }
            publishers.Add(publisher);
            changeEvent.notifyListeners();
        }

        /// <summary>
        /// The clone shares the author and publisher list objects with the source rather than
        /// copying them, so an addAuthor on either model shows in both. errorState and
        /// errorSubstate are not carried over, and the clone gets its own event wiring from its
        /// constructor.
        /// </summary>
        public MetaData cloneModel()
        {            
            MetaData clone = new MetaData();
            clone.title = title;
            clone.asin = asin;
            clone.contentType = contentType;
            clone.cdeContentType = cdeContentType;
            clone.publicationDate = publicationDate;
            clone.state = state;
            clone.cover = cover;
            clone.authors = authors;
            clone.publishers = publishers;

            return clone;
        }

        /// <summary>
        /// Takes every field from src except the cover and error fields, keeping src's list
        /// references. It fires a single change event at the end instead of one per field.
        /// </summary>
        public void copy(IMetadata src)
        {
            title            = src.getTitle();
            asin             = src.getAsin();
            authors          = src.getAuthors();
            contentType      = src.getContentType();
            cdeContentType   = src.getCdeContentType();
            publishers       = src.getPublishers();
            publicationDate  = src.getPublicationDate();
            state            = src.getDownloadState();

            changeEvent.notifyListeners();
        }

        /// <summary>
        /// Resets fields to empty strings, fresh lists and state 1 without firing a change event,
        /// so listeners are not told. The cover and error fields keep their values.
        /// </summary>
        public void empty()
        {
            title            = "";
            asin             = "";
            authors          = new List<string>();
            contentType      = "";
            cdeContentType   = "";
            publishers       = new List<string>();
            publicationDate  = "";
            state            = 1;
        }

        public string getAsin()
        {
            return asin;
        }

        /// <summary>
        /// Returns the first author, or an empty string when the list is null or empty.
        /// </summary>
        public string getAuthor()
        {
            if (authors != null && authors.Count > 0)
            {
                return authors[0];
            } 
            return "";
        }

        public List<string> getAuthors()
        {
            return authors;
        }

        public string getCdeContentType()
        {
            return cdeContentType;
        }

        public string getContentType()
        {
            return contentType;
        }

        public system.drawing.Image getCover()
        {
            if (cover != null)
            {
                return cover.getImage();
            }
            return null;
        }

        /// <summary>
        /// Without a cover object the state is 0, which getProcessedCoverImage maps to the loading
        /// image.
        /// </summary>
        public int getCoverState()
        {
            if (cover != null)
            {
                return cover.getDownloadState();
            }
            return 0;
        }

        public string getCoverUrl()
        {
            // Derived from the current asin on each call, so it is null until a non-empty asin is
            // set.
            return getNonResizedCoverUrlFromAsin(getAsin());

        }

        public long getDate()
        {
            return -1;
        }

        public IDownloadBookItemEventProvider getDownloadBookItemChangeEvent()
        {
            return downloadBookItemChangeEvent;
        }

        public int getDownloadState()
        {
            return state;
        }

        public string getErrorState()
        {
            return errorState;
        }

        public string getErrorSubstate()
        {
            return errorSubstate;
        }

        /// <summary>
        /// Static and independent of any instance. It returns null for a null or empty asin;
        /// otherwise it places the asin between a fixed base address and a fixed suffix, so asin
        /// "X1" yields the base followed by "X1.01.jpg".
        /// </summary>
        public static string getNonResizedCoverUrlFromAsin(string asin)
        {
            if (Utils.isNullOrEmpty(asin))
            {
                return null;
            }
            return "http://covers.example/images/P/" + asin + ".01.jpg";
        }

        public system.drawing.Image getProcessedCoverImage(system.drawing.Image noCoverAvailableImage, 
                                                           system.drawing.Image loadingCoverImage)
        {
            // Example: a cover whose download state is 2 returns the downloaded image, and state 3
            // returns the caller's no-cover image. States 0, 1 and any value outside 0 to 3 fall
            // back to the loading image.
            switch (getCoverState())
            {
                case 0:
                case 1:
                    return loadingCoverImage;
                case 2:
                    return getCover();
                case 3:
                    return noCoverAvailableImage;
                default:
                    return loadingCoverImage;
            }
        }

        public string getPublicationDate()
        {
            return publicationDate;
        }

        public List<string> getPublishers()
        {
            return publishers;
        }

        public string getTitle()
        {
            return title;
        }

        public bool isSample()
        {
            return false;
        }

        public void setAsin(string asin)
        {
            // The null checks come first so CompareTo is never called on null; CompareTo here is
            // culture-sensitive. Setting null twice notifies both times, while setting "A" twice
            // notifies only once.
            if (asin == null || this.asin == null || this.asin.CompareTo(asin) != 0)
            {
                this.asin = asin;
                changeEvent.notifyListeners();
            }
        }

        public void setCdeContentType(string cdeContentType)
        {
            if (this.cdeContentType == null || cdeContentType == null
                || this.cdeContentType.CompareTo(cdeContentType) != 0)
            {
                this.cdeContentType = cdeContentType;
                changeEvent.notifyListeners();
            }
        }

        public void setContentType(string contentType)
        {
            if (this.contentType == null || contentType == null || this.contentType.CompareTo(contentType) != 0)

            {
                this.contentType = contentType;
                changeEvent.notifyListeners();
            }
        }

        /// <summary>
        /// Requires cover to be non-null, as set through setImage. It writes into the existing
        /// cover object rather than replacing it.
        /// </summary>
        public void setCover(system.drawing.Image cover)
        {
            this.cover.setImage(cover);
            changeEvent.notifyListeners();
        }

        public void setErrorState(string error)
        {
            // The error fields change silently: no change event fires.
            errorState = error;
        }

        public void setErrorSubstate(string errorSubstate)
        {
            this.errorSubstate = errorSubstate;
        }

        public void setImage(IDownloadableImage image)
        {
            cover = image;
            // Stores the new cover first, then pushes its current image back into it through
            // setCover, which also fires the change event.
            setCover(cover.getImage());
        }

        public void setPublicationDate(string publicationDate)
        {
            if (this.publicationDate == null || publicationDate == null
                    || this.publicationDate.CompareTo(publicationDate) != 0)
            {
                this.publicationDate = publicationDate;
                changeEvent.notifyListeners();
            }
        }

        public void setState(int state)
        {
            // Compares integers directly, so unlike the string setters it notifies only on an
            // actual change.
            if (this.state != state)
            {
                this.state = state;
                changeEvent.notifyListeners();
            }
        }

        public void setTitle(string title)
        {
            if (this.title == null || title == null || this.title.CompareTo(title) != 0)
            {
                this.title = title;
                changeEvent.notifyListeners();
            }
        }
    }
}
