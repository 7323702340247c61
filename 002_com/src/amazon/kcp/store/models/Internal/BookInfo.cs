/*
 * Holds a book's store listing data (identifier, title, author, price, cover URL, rating and order
 * flags) in a model whose setters raise the inherited changeEvent only when a value really
 * changes. Listeners registered through getChangeEvent therefore hear about real edits only.
 * getAvailability combines the order flags, the device flag and the price into one of four integer
 * codes. setCoverUrl rewrites each incoming image URL to carry fixed border and size options
 * before storing it. The WebServiceModel base owns the change and finished event providers.
 */
namespace com.amazon.kcp.store.models.Internal
{
    using System;
    using com.amazon.kcp.util;
    using com.amazon.kcp.Internal.webservices;
    using com.selvano.common.log;


    /*
     * A collection of basic market info about a book.
     */
    public class BookInfo : WebServiceModel, IBookInfo
    {
        protected string asin;
        protected string author;
        protected string coverUrl;
        protected internal int orderable;
        protected internal int preOrder;
        protected string price;
        protected float rating;
        protected string title;
        /// <summary>
        /// Starts true, and empty() restores true, so a new or emptied model skips the first branch
        /// of getAvailability.
        /// </summary>
        protected internal bool availableForDevice = true;

        /// <summary>
        /// Fixed options that setCoverUrl splices into every non-empty cover URL.
        /// </summary>
        private static readonly string IMAGE_BORDER_SIZE = "0",
                IMAGE_MAX_WIDTH = "120", IMAGE_MAX_HEIGHT = "150";

        /// <summary>
        /// Copies every field into a new instance and raises the copy's changeEvent. Listeners on
        /// the original are not carried over, because the copy gets its own changeEvent from the
        /// field initializer.
        /// </summary>
        public BookInfo cloneInfoModel()
        {
            BookInfo bookInfo = new BookInfo();
            bookInfo.title = title;
            bookInfo.asin = asin;
            bookInfo.author = author;
            bookInfo.price = price;
            bookInfo.coverUrl = coverUrl;
            bookInfo.rating = rating;
            bookInfo.preOrder = preOrder;
            bookInfo.availableForDevice = availableForDevice;
            bookInfo.orderable = orderable;
            bookInfo.changeEvent.notifyListeners();

            return bookInfo;
        }

        /// <summary>
        /// Resets every field without raising changeEvent, so listeners are not told. coverUrl
        /// becomes null here, whereas setCoverUrl stores an empty string for a missing URL.
        /// </summary>
        public virtual void empty()
        {
            title = null;
            asin = null;
            author = null;
            price = null;
            coverUrl = null;
            rating = 0f;
            preOrder = 0;
            orderable = 0;
            availableForDevice = true;
        }

        public override bool Equals(object obj)
        {
          // IsAssignableFrom lets a subclass instance equal a BookInfo that has the same field
          // values.
          if (obj == null || !(typeof(BookInfo).IsAssignableFrom(obj.GetType())))
            {
                return false;
            }

            BookInfo otherBookInfo = (BookInfo)obj;
            // All nine fields must match. Strings go through Utils.areEqual, and the float rating
            // is compared exactly.
            return (Utils.areEqual(title, otherBookInfo.title)
                && Utils.areEqual(asin, otherBookInfo.asin)
                && Utils.areEqual(author, otherBookInfo.author)
                && Utils.areEqual(price, otherBookInfo.price)
                && Utils.areEqual(coverUrl, otherBookInfo.coverUrl)
                && rating == otherBookInfo.rating
                && preOrder == otherBookInfo.preOrder
                && orderable == otherBookInfo.orderable
                && availableForDevice == otherBookInfo.availableForDevice);
        }


        public virtual string getAsin()
        {
            return asin;
        }

        public virtual string getAuthor()
        {
            return author;
        }

        /// <summary>
        /// Checks run in a fixed order. A false availableForDevice gives 3. A positive preOrder
        /// gives 1 when orderable is 1 and a price is set, and 2 otherwise. Otherwise, orderable 0
        /// or 1 with a price gives 0, and anything else gives 2. Example: available, preOrder 1,
        /// orderable 1, price "9.99" gives 1; the same with an empty price gives 2.
        /// </summary>
        public virtual int getAvailability()
        {
            if (!availableForDevice)
            {
                return 3;
            }

            if (preOrder > 0)
            {
                if (orderable == 1 && !Utils.isNullOrEmpty(price))
                {
                    return 1;
                }

                return 2;
            }

            if (orderable == 1 || orderable == 0)
            {
                if (!Utils.isNullOrEmpty(price))
                {
                    return 0;
                }
            }

            // Getting here means the book is available and not a preorder, and either orderable is
            // outside 0 and 1 or the price is empty. The flag passed to the log is true only when
            // orderable is not 0, 1 or 2 and a price is present.
            Log.log(Log.ERROR, (orderable != 2) && (!Utils.isNullOrEmpty(price)), "Busted logic in getAvailability");
            return 2;
        }

        public bool getAvailableForDevice()
        {
            return availableForDevice;
        }

        public virtual string getCoverUrl()
        {
            return coverUrl;
        }


        /// <summary>
        /// Mixes asin, author, coverUrl, preOrder, price, the rating truncated to int, and title
        /// with the multiply-by-31 scheme, with null strings counting as 0. orderable and
        /// availableForDevice are left out, which stays consistent with Equals because equal
        /// objects agree on every hashed field.
        /// </summary>
        public override int GetHashCode()
        {
            int prime = 31;
            int result = prime + ((asin == null) ? 0 : asin.GetHashCode());
            result = prime * result
                    + ((author == null) ? 0 : author.GetHashCode());
            result = prime * result
                    + ((coverUrl == null) ? 0 : coverUrl.GetHashCode());
            result = prime * result + preOrder;
            result = prime * result
                    + ((price == null) ? 0 : price.GetHashCode());
            result = prime * result + (int)rating;
            result = prime * result + ((title == null) ? 0 : title.GetHashCode());

            return result;
        }

        public int getIsOrderable()
        {
            return orderable;
        }

        public int getIsPreOrder()
        {
            return preOrder;
        }

        public virtual string getPrice()
        {
            return price;
        }

        public virtual float getRating()
        {
            return rating;
        }

        public virtual string getTitle()
        {
            return title;
        }

        /// <summary>
        /// Each setter stores the value and raises changeEvent only when the new value differs, so
        /// setting the same value twice notifies once.
        /// </summary>
        public void setAsin(string asin)
        {
            if (!Utils.areEqual(this.asin, asin))
            {
                this.asin = asin;
                changeEvent.notifyListeners();
            }
        }

        public void setAuthor(string author)
        {
            if (!Utils.areEqual(this.author, author))
            {
                this.author = author;
                changeEvent.notifyListeners();
            }
        }

        public void setAvailableForDevice(bool availableForDevice)
        {
            if (this.availableForDevice != availableForDevice)
            {
                this.availableForDevice = availableForDevice;
                changeEvent.notifyListeners();
            }
        }

        /// <summary>
        /// Inserts the options before the last four characters, treating them as the extension:
        /// "cover.jpg" becomes "cover._BO0,0,0,0_SX120_SY150_.jpg". A null or empty url stores an
        /// empty string. A url shorter than four characters makes Substring throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public virtual void setCoverUrl(string url)
        {
            string newUrl = "";
            if (!Utils.isNullOrEmpty(url))
            {
                string urlOptions = "._BO" + IMAGE_BORDER_SIZE + ",0,0,0_SX"
                        + IMAGE_MAX_WIDTH + "_SY" + IMAGE_MAX_HEIGHT + "_";
                newUrl = url.Substring(0, (url.Length - 4)) + urlOptions
                        + url.Substring(url.Length - 4);
            }

            // newUrl is never null, so Equals can be called on it while coverUrl is null. After
            // empty(), even a null url changes coverUrl from null to "" and notifies.
            if (!newUrl.Equals(this.coverUrl))
            {
                coverUrl = newUrl;
                changeEvent.notifyListeners();
            }
        }

        public void setIsOrderable(int orderable)
        {
            if (this.orderable != orderable)
            {
                this.orderable = orderable;
                changeEvent.notifyListeners();
            }
        }

        public void setIsPreOrder(int preorder)
        {
            if (preOrder != preorder)
            {
                this.preOrder = preorder;
                changeEvent.notifyListeners();
            }
        }

        public void setPrice(string price)
        {
            if (!Utils.areEqual(this.price, price))
            {
                this.price = price;
                changeEvent.notifyListeners();
            }
        }

        public void setRating(float rating)
        {
            if (this.rating != rating)
            {
                this.rating = rating;
                changeEvent.notifyListeners();
            }
        }

        public void setTitle(string title)
        {
            if (!Utils.areEqual(this.title, title))
            {
                this.title = title;
                changeEvent.notifyListeners();
            }
        }
    }
}
namespace com.amazon.kcp.Internal.webservices {
    using com.amazon.foundation;
    using com.amazon.foundation.Internal;

    /**
     * A superclass for web service models
     * */
    public class WebServiceModel{

        /// <summary>
        /// Raised by subclasses when a field changes and handed out by getChangeEvent as an
        /// IEventProvider.
        /// </summary>
        protected internal EventProvider changeEvent = new EventProvider();

        /// <summary>
        /// Handed out by getFinishedEvent. Nothing in this class raises it.
        /// </summary>
        protected internal EventProvider finishedEvent = new EventProvider();

    /**
     * @return change event
     */
    public IEventProvider getChangeEvent() {
      return changeEvent;
          }

    /**
     * @return finished event
     */
    public IEventProvider getFinishedEvent() {
      return finishedEvent;
          }
}
}
