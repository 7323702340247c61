/*
 * Holds the data models and file handling for store books, buying, reading annotations and
 * download listings. BookDetails stores a store book's details and fires its change event when
 * most values change. CBuyItemCommand takes a BookDetails and, when the cover URL, title or author
 * is missing, first fetches full details by ASIN, swaps them in, and only then sends the buy
 * request and opens the already-owned or thank-you page. CTPZAnnotationFile writes and reads a
 * binary annotation file next to a book, deleting files that fail to parse and keeping a renamed
 * backup while rewriting. CDownloadBookItem is a mutable download-list entry that notifies
 * listeners on most setters.
 */
namespace com.amazon.kcp.store.models.Internal {
    /// <summary>
    /// Several fields used here (asin, title, author, coverUrl, price, rating, preOrder, orderable,
    /// availableForDevice, changeEvent) are inherited from BookInfo, yet cloneModel and empty copy
    /// and reset them together with the fields declared below.
    /// </summary>
    public class BookDetails : BookInfo, IBookDetails, IBookInfo, com.amazon.kcp.application.Internal.IImageSetter {
        /// <summary>
        /// C# runs field initializers before the constructor body, so simList, histogramStarCounts
        /// and sampleReviews already exist when empty() clears them to the default state.
        /// </summary>
        public BookDetails() {
            empty();
        }

        /// <summary>
        /// Appends with no duplicate check and no size limit; the order of calls becomes the index
        /// order of getSampleCustomerReview, and reviews stay until empty() clears the list.
        /// </summary>
        public void addReview(ReviewInfo review) {
            sampleReviews.@add(review);
        }

        /// <summary>
        /// Accepts at most three similar books; later calls are silently ignored, e.g. after three
        /// adds simSetIndex is 3 and a fourth call leaves the list and getSimCount unchanged.
        /// </summary>
        public void addSim(BookInfo simBookInfo) {
            if (simSetIndex < 3) {
                BookInfo[] list = simList;
                int index;
                // Post-increment: the book is written at the old index (0 on the first call) and
                // simSetIndex advances to the next free slot, which is also the count reported by
                // getSimCount.
                simSetIndex = (index = simSetIndex) + 1;
                // Stores the result of cloneInfoModel rather than the argument itself, so the
                // caller's object is not the one held in the list.
                list[index] = simBookInfo.cloneInfoModel();
            }
        }

        /// <summary>
        /// Builds a new model by direct field assignment, not through the setters, so no per-field
        /// change notifications fire while copying; reference values such as strings, the cover
        /// image object and sim entries are shared with the source model.
        /// </summary>
        public BookDetails cloneModel() {
            BookDetails clone = new BookDetails();
            clone.asin = asin;
            clone.availableForDevice = availableForDevice;
            clone.title = title;
            clone.author = author;
            // Both models now refer to the same downloadable image object, so setCover on either
            // one calls setImage on the object the other reads through getCover.
            clone.coverImage = coverImage;
            clone.coverUrl = coverUrl;
            clone._isOptimizedForDX = _isOptimizedForDX;
            clone._isTTSEnabled = _isTTSEnabled;
            clone.licenseCount = licenseCount;
            clone.orderable = orderable;
            clone.preOrder = preOrder;
            clone.price = price;
            clone.rating = rating;
            clone.priceValue = priceValue;
            clone.editorialReviews = editorialReviews;
            clone.totalCustomerReviewCount = totalCustomerReviewCount;
            clone.salesRank = salesRank;
            clone.numPages = numPages;
            clone.publisher = publisher;
            clone.publicationDate = publicationDate;
            clone.releaseDate = releaseDate;
            clone.listPrice = listPrice;
            clone.printListPrice = printListPrice;
            clone.listPriceValue = listPriceValue;
            clone.printListPriceValue = printListPriceValue;
            clone.savings = savings;
            clone.currencyCode = currencyCode;
            clone.coverImageBase64Encoded = coverImageBase64Encoded;
            clone.description = description;
            clone._hasSample = _hasSample;
            clone.listPriceCurrencyCode = listPriceCurrencyCode;
            clone.printListPriceCurrencyCode = printListPriceCurrencyCode;
            clone.savingsValue = savingsValue;
            clone.savingsCurrencyCode = savingsCurrencyCode;
            clone._isAgencyOffer = _isAgencyOffer;
            clone.merchantName = merchantName;
            // The count is copied before the loop so only filled slots are copied; the sim entries
            // themselves are shared by reference and not cloned again.
            clone.simSetIndex = simSetIndex;
            int simIndex;
            for (simIndex = 0; simIndex < simSetIndex; simIndex++) {
                clone.simList[simIndex] = simList[simIndex];
            }

            int starIndex;
            // Copied element by element into the clone's own five-slot array, so a later
            // setHistogramCount on either model does not change the other.
            for (starIndex = 0; starIndex < histogramStarCounts.Length; starIndex++) {
                clone.histogramStarCounts[starIndex] = histogramStarCounts[starIndex];
            }

            // A new list is built from the old one, so addReview or empty() on one model does not
            // add to or clear the other's review list.
            clone.sampleReviews = new com.amazon.foundation.util.Internal.ArrayList((com.amazon.foundation.util.Collection)sampleReviews);
            // A single change notification on the clone once every field has been set.
            clone.changeEvent.notifyListeners();
            return clone;
        }

        /// <summary>
        /// Resets every field to its default without firing the change event; the defaults are not
        /// all zero or null, since availableForDevice, _isTTSEnabled and _hasSample all become
        /// true.
        /// </summary>
        public override void empty() {
            preOrder = 0;
            orderable = 0;
            asin = null;
            availableForDevice = true;
            title = null;
            coverUrl = null;
            coverImage = null;
            author = null;
            _isOptimizedForDX = false;
            _isTTSEnabled = true;
            licenseCount = 0;
            rating = 0f;
            price = null;
            priceValue = 0f;
            currencyCode = null;
            editorialReviews = null;
            totalCustomerReviewCount = 0;
            salesRank = null;
            numPages = null;
            publisher = null;
            publicationDate = null;
            releaseDate = null;
            listPrice = null;
            printListPrice = null;
            listPriceValue = 0f;
            printListPriceValue = 0f;
            savings = null;
            coverImageBase64Encoded = null;
            description = null;
            _hasSample = true;
            listPriceCurrencyCode = null;
            printListPriceCurrencyCode = null;
            savingsValue = 0f;
            savingsCurrencyCode = null;
            _isAgencyOffer = false;
            merchantName = null;
            simSetIndex = 0;
            int simIndex;
            // All three slots are cleared, not just the filled ones, so getSim for an index below
            // three returns null after a reset.
            for (simIndex = 0; simIndex < 3; simIndex++) {
                simList[simIndex] = null;
            }

            int starIndex;
            // Zeroes every star count instead of replacing the array, so an array obtained earlier
            // from getHistogramCounts also reads zeros.
            for (starIndex = 0; starIndex < histogramStarCounts.Length; starIndex++) {
                histogramStarCounts[starIndex] = 0;
            }

            sampleReviews.clear();
        }

        /// <summary>
        /// Exposes the inherited change event; it fires from the setters that detect a change, from
        /// setCover, setCoverImageBase64Encoded and from cloneModel, but not from empty() or the
        /// setters that only assign.
        /// </summary>
        public virtual com.amazon.foundation.IEventProvider getChangedEvent() {
            return changeEvent;
        }

        public virtual com.amazon.system.drawing.Image getCover() {
            // Without an image object there is nothing to ask for, so null is returned instead of
            // calling through a null reference.
            if (coverImage == null) {
                return null;
            }

            return coverImage.getImage();
        }

        public virtual string getCoverImageBase64Encoded() {
            return coverImageBase64Encoded;
        }

        /// <summary>
        /// Returns 0 when no image object is attached, which getProcessedCoverImage treats like
        /// state 1 and answers with the loading image.
        /// </summary>
        public virtual int getCoverState() {
            if (coverImage != null) {
                return coverImage.getDownloadState();
            }

            return 0;
        }

        public override string getCoverUrl() {
            return coverUrl;
        }

        public string getCurrencyCode() {
            return currencyCode;
        }

        public virtual string getDescription() {
            return description;
        }

        public virtual string getEditorialReviewCount() {
            return editorialReviews;
        }

        /// <summary>
        /// Returns the internal array itself, not a copy: index stars - 1 holds the count, and
        /// writes by a caller change the model without any change notification.
        /// </summary>
        public virtual int[] getHistogramCounts() {
            return histogramStarCounts;
        }

        public virtual int getLicenseCount() {
            return licenseCount;
        }

        public virtual string getListPrice() {
            return listPrice;
        }

        public string getListPriceCurrencyCode() {
            return listPriceCurrencyCode;
        }

        public virtual float getListPriceValue() {
            return listPriceValue;
        }

        public virtual string getMerchantName() {
            return merchantName;
        }

        public virtual string getNumPages() {
            return numPages;
        }

        public virtual float getPriceValue() {
            return priceValue;
        }

        public virtual string getPrintListPrice() {
            return printListPrice;
        }

        public string getPrintListPriceCurrencyCode() {
            return printListPriceCurrencyCode;
        }

        public virtual float getPrintListPriceValue() {
            return printListPriceValue;
        }

        /// <summary>
        /// Picks the image to display: an empty or null cover URL gives the no-cover image whatever
        /// the download state; otherwise the state chooses, e.g. a set URL with no image object yet
        /// gives state 0 and so the loading image.
        /// </summary>
        public virtual com.amazon.system.drawing.Image getProcessedCoverImage(com.amazon.system.drawing.Image noCoverAvailableImage, com.amazon.system.drawing.Image loadingCoverImage) {
            if (!hasCover()) {
                return noCoverAvailableImage;
            }

            switch (getCoverState()) {
                case 0:
                case 1:
                {
                    return loadingCoverImage;
                }

                case 2:
                {
                    return getCover();
                }

                case 3:
                {
                    return noCoverAvailableImage;
                }

                // Any state other than 0 to 3 is shown as still loading rather than as missing.
                default:
                {
                    return loadingCoverImage;
                }
            }
        }

        public virtual string getPublicationDate() {
            return publicationDate;
        }

        public virtual string getPublisher() {
            return publisher;
        }

        public virtual string getReleaseDate() {
            return releaseDate;
        }

        public virtual string getSalesRank() {
            return salesRank;
        }

        /// <summary>
        /// The index follows the order of addReview calls.
        /// </summary>
        public virtual ReviewInfo getSampleCustomerReview(int index) {
            return (ReviewInfo)sampleReviews.@get(index);
        }

        public virtual int getSampleCustomerReviewCount() {
            return sampleReviews.size();
        }

        public virtual string getSavings() {
            return savings;
        }

        public string getSavingsCurrencyCode() {
            return savingsCurrencyCode;
        }

        public float getSavingsValue() {
            return savingsValue;
        }

        /// <summary>
        /// Indices below getSimCount return the stored clones; indices from the count up to 2
        /// return null, and 3 or more, or a negative index, throw IndexOutOfRangeException from the
        /// array.
        /// </summary>
        public virtual IBookInfo getSim(int index) {
            return simList[index];
        }

        /// <summary>
        /// Equals the number of accepted addSim calls, so it is never above three.
        /// </summary>
        public virtual int getSimCount() {
            return simSetIndex;
        }

        public virtual int getTotalCustomerReviewCount() {
            return totalCustomerReviewCount;
        }

        /// <summary>
        /// Looks only at the URL, not at whether an image has been downloaded, so a model can
        /// report a cover while getCover still returns null.
        /// </summary>
        public virtual bool hasCover() {
            return !com.amazon.kcp.util.Utils.isNullOrEmpty(coverUrl);
        }

        public virtual bool hasSample() {
            return _hasSample;
        }

        public virtual bool isAgencyOffer() {
            return _isAgencyOffer;
        }

        public virtual bool isOptimizedForDX() {
            return _isOptimizedForDX;
        }

        public virtual bool isTTSEnabled() {
            return _isTTSEnabled;
        }

        /// <summary>
        /// Writes through the currently attached image object, so setImage or a clone must have
        /// supplied one first; with a null coverImage this throws NullReferenceException. It
        /// notifies even when the image is unchanged.
        /// </summary>
        public void setCover(com.amazon.system.drawing.Image coverImage) {
            this.coverImage.setImage(coverImage);
            changeEvent.notifyListeners();
        }

        /// <summary>
        /// Notifies on every call, even when the value is unchanged, unlike the comparing string
        /// setters that follow.
        /// </summary>
        public void setCoverImageBase64Encoded(string value) {
            coverImageBase64Encoded = value;
            changeEvent.notifyListeners();
        }

        public override void setCoverUrl(string value) {
            // Compares with Utils.areEqual first, so setting the same URL again stays silent and
            // listeners hear only of real changes.
            if (!com.amazon.kcp.util.Utils.areEqual(coverUrl, value)) {
                coverUrl = value;
                changeEvent.notifyListeners();
            }
        }

        public void setCurrencyCode(string currencyCode) {
            if (!com.amazon.kcp.util.Utils.areEqual(this.currencyCode, currencyCode)) {
                this.currencyCode = currencyCode;
                changeEvent.notifyListeners();
            }
        }

        public void setDescription(string description) {
            if (!com.amazon.kcp.util.Utils.areEqual(this.description, description)) {
                this.description = description;
                changeEvent.notifyListeners();
            }
        }

        public void setEditorialReviewCount(string editorialReviewCount) {
            if (!com.amazon.kcp.util.Utils.areEqual(editorialReviews, editorialReviewCount)) {
                editorialReviews = editorialReviewCount;
                changeEvent.notifyListeners();
            }
        }

        public void setHasSample(bool hasSample) {
            // Only a real change in the flag fires the event, so repeated identical calls are
            // silent.
            if (_hasSample != hasSample) {
                _hasSample = hasSample;
                changeEvent.notifyListeners();
            }
        }

        /// <summary>
        /// Maps star ratings 1 to 5 onto indices 0 to 4, e.g. stars 5 writes index 4; values
        /// outside 1 to 5 are ignored, and no change event fires.
        /// </summary>
        public void setHistogramCount(int stars, int count) {
            if (stars <= 5 && stars >= 1) {
                histogramStarCounts[stars - 1] = count;
            }
        }

        /// <summary>
        /// The field must be assigned before setCover, because setCover writes through the field;
        /// in the reverse order the image would go to the previously attached object or throw on
        /// null. A null argument throws at image.getImage().
        /// </summary>
        public virtual void setImage(com.amazon.kcp.application.Internal.IDownloadableImage image) {
            coverImage = image;
            setCover(image.getImage());
        }

        /// <summary>
        /// Like the license count, currency code, merchant name, DX, TTS and savings-value setters
        /// below, this only assigns and fires no change event, so listeners see the new value only
        /// after some other notifying change.
        /// </summary>
        public void setIsAgencyOffer(bool isAgencyOffer) {
            _isAgencyOffer = isAgencyOffer;
        }

        public void setLicenseCount(int licenseCount) {
            this.licenseCount = licenseCount;
        }

        public void setListPrice(string listPrice) {
            if (!com.amazon.kcp.util.Utils.areEqual(this.listPrice, listPrice)) {
                this.listPrice = listPrice;
                changeEvent.notifyListeners();
            }
        }

        public void setListPriceCurrencyCode(string listPriceCurrencyCode) {
            this.listPriceCurrencyCode = listPriceCurrencyCode;
        }

        public void setListPriceValue(float value) {
            // Uses float inequality, so a NaN value always compares unequal to itself and setting
            // NaN twice notifies both times.
            if (listPriceValue != value) {
                listPriceValue = value;
                changeEvent.notifyListeners();
            }
        }

        public void setMerchantName(string merchantName) {
            this.merchantName = merchantName;
        }

        public void setNumPages(string numPages) {
            if (!com.amazon.kcp.util.Utils.areEqual(this.numPages, numPages)) {
                this.numPages = numPages;
                changeEvent.notifyListeners();
            }
        }

        public void setOptimizedForDX(bool isOptimizedForDX) {
            _isOptimizedForDX = isOptimizedForDX;
        }

        public void setPriceValue(float value) {
            // Same float comparison as the list price: only a different value, or NaN, fires the
            // event.
            if (priceValue != value) {
                priceValue = value;
                changeEvent.notifyListeners();
            }
        }

        public void setPrintListPrice(string printListPrice) {
            if (!com.amazon.kcp.util.Utils.areEqual(this.printListPrice, printListPrice)) {
                this.printListPrice = printListPrice;
                changeEvent.notifyListeners();
            }
        }

        public void setPrintListPriceCurrencyCode(string printListPriceCurrencyCode) {
            this.printListPriceCurrencyCode = printListPriceCurrencyCode;
        }

        public void setPrintListPriceValue(float value) {
            if (printListPriceValue != value) {
                printListPriceValue = value;
                changeEvent.notifyListeners();
            }
        }

        public void setPublicationDate(string publicationDate) {
            if (!com.amazon.kcp.util.Utils.areEqual(this.publicationDate, publicationDate)) {
                this.publicationDate = publicationDate;
                changeEvent.notifyListeners();
            }
        }

        public void setPublisher(string publisher) {
            if (!com.amazon.kcp.util.Utils.areEqual(this.publisher, publisher)) {
                this.publisher = publisher;
                changeEvent.notifyListeners();
            }
        }

        public void setReleaseDate(string releaseDate) {
            if (!com.amazon.kcp.util.Utils.areEqual(this.releaseDate, releaseDate)) {
                this.releaseDate = releaseDate;
                changeEvent.notifyListeners();
            }
        }

        public void setSalesRank(string salesRank) {
            if (!com.amazon.kcp.util.Utils.areEqual(this.salesRank, salesRank)) {
                this.salesRank = salesRank;
                changeEvent.notifyListeners();
            }
        }

        public void setSavings(string value) {
            if (!com.amazon.kcp.util.Utils.areEqual(savings, value)) {
                savings = value;
                changeEvent.notifyListeners();
            }
        }

        public void setSavingsCurrencyCode(string savingsCurrencyCode) {
            this.savingsCurrencyCode = savingsCurrencyCode;
        }

        public void setSavingsValue(float savingsValue) {
            this.savingsValue = savingsValue;
        }

        public void setTotalCustomerReviewCount(int customerReviewCount) {
            // An integer comparison, so setting the same count again does not notify.
            if (totalCustomerReviewCount != customerReviewCount) {
                totalCustomerReviewCount = customerReviewCount;
                changeEvent.notifyListeners();
            }
        }

        public void setTTSEnabled(bool isTTSEnabled) {
            _isTTSEnabled = isTTSEnabled;
        }

        private const int SIM_COUNT = 3;
        private bool _hasSample;
        private bool _isAgencyOffer;
        private bool _isOptimizedForDX;
        private bool _isTTSEnabled;
        private com.amazon.kcp.application.Internal.IDownloadableImage coverImage;
        private string coverImageBase64Encoded;
        private string currencyCode;
        private string description;
        private string editorialReviews;
        /// <summary>
        /// Five slots, one per star rating, filled through setHistogramCount.
        /// </summary>
        private int[] histogramStarCounts = new int[5];
        private int licenseCount;
        private string listPrice;
        private string listPriceCurrencyCode;
        private float listPriceValue;
        private string merchantName;
        private string numPages;
        private float priceValue;
        private string printListPrice;
        private string printListPriceCurrencyCode;
        private float printListPriceValue;
        private string publicationDate;
        private string publisher;
        private string releaseDate;
        /// <summary>
        /// Holds ReviewInfo entries in insertion order; cloneModel gives the clone its own list.
        /// </summary>
        private com.amazon.foundation.util.Internal.ArrayList sampleReviews = new com.amazon.foundation.util.Internal.ArrayList();
        private string salesRank;
        private string savings;
        private string savingsCurrencyCode;
        private float savingsValue;
        /// <summary>
        /// Capacity three; the bound in addSim and the clearing loop in empty use the same literal,
        /// so all three must change together.
        /// </summary>
        private BookInfo[] simList = new BookInfo[3];
        /// <summary>
        /// Both the number of filled sim slots and the index the next addSim writes to.
        /// </summary>
        private int simSetIndex;
        private int totalCustomerReviewCount;
    }
}

namespace com.amazon.kcp.store.Internal.commands {
    /// <summary>
    /// Inherits from CAuthenticatedCommand the executor, authenticationManager and the error, idle,
    /// kill-event and kill methods used below; the actual work starts in authenticatedExecute.
    /// </summary>
    public class CBuyItemCommand : com.amazon.kcp.application.Internal.commands.CAuthenticatedCommand {
        /// <summary>
        /// Both web service clients share the controller's web connector, and both callbacks are
        /// built once and reused; the explicit cast throws InvalidCastException for any other
        /// IBookDetails implementation. Without a previous page statusTracker stays null and is
        /// passed as null to the requests.
        /// </summary>
        public CBuyItemCommand(com.amazon.kcp.application.IKindleApplicationController applicationController, com.amazon.kcp.store.models.IBookDetails bookDetail, com.amazon.kcp.application.Internal.CBasePage previousPage) : base((com.amazon.kcp.application.ILoginUIFactory)applicationController, applicationController.getAuthenticationManager()) {
            buyWebserviceClient = new com.amazon.kcp.Internal.webservices.BuyWebservice(applicationController.getWebConnector());
            detailsWebserviceClient = new com.amazon.kcp.Internal.webservices.DetailsWebservice(applicationController.getWebConnector());
            buyFinishedCallback = new CBuyItemCommand.BuyRequestFinishedCallback(this);
            detailFinishedCallback = new CBuyItemCommand.DetailRequestFinishedCallback(this);
            bookDetails = (com.amazon.kcp.store.models.Internal.BookDetails)bookDetail;
            downloadManager = applicationController.getDownloadManager();
            todoManager = applicationController.getTodoManager();
            storeController = applicationController.kindleStore();
            if (previousPage != null) {
                statusTracker = previousPage.getStatusTracker();
                previousPage.connectToCommand(this);
            }
        }

        protected override void authenticatedExecute() {
            // The buy goes ahead only when cover URL, title and author are all non-empty; e.g. a
            // model with an empty author first triggers a details request by ASIN.
            if (!com.amazon.kcp.util.Utils.isNullOrEmpty(bookDetails.getCoverUrl()) && !com.amazon.kcp.util.Utils.isNullOrEmpty(bookDetails.getTitle()) && !com.amazon.kcp.util.Utils.isNullOrEmpty(bookDetails.getAuthor())) {
                createBuyRequest();
                return;
            }

            createDetailRequest();
        }

        /// <summary>
        /// Creates a fresh results model per request so a buy never reads results left from an
        /// earlier one, and hands the book details to the download manager before the buy is sent.
        /// </summary>
        private void createBuyRequest() {
            buyResultsModel = new com.amazon.kcp.application.models.Internal.BuyResultsModel();
            buyResultsModel.setBookDetails(bookDetails);
            buyResultsModel.setType(0);
            downloadManager.reuseBookDetailForDownload(bookDetails);
            com.amazon.foundation.Internal.IAsynchronousCallback request = buyWebserviceClient.createBuyRequest(authenticationManager, buyResultsModel, statusTracker);
            // The executor runs the request and then calls buyFinishedCallback, which leads to
            // onBuyRequestFinished.
            executor.execute(request, buyFinishedCallback);
        }

        /// <summary>
        /// Sends only the ASIN; the web service fills detailsModel, from which
        /// onDetailRequestFinished takes the full book details.
        /// </summary>
        private void createDetailRequest() {
            detailsModel = new com.amazon.kcp.store.models.Internal.CDetailsModel();
            detailsModel.setAsin(bookDetails.getAsin());
            com.amazon.foundation.Internal.IAsynchronousCallback request = detailsWebserviceClient.createDetailsRequest(detailsModel, statusTracker);
            executor.execute(request, detailFinishedCallback);
        }

        private void onBuyRequestFinished() {
            // On failure the metric is reported and the error flag set, then idle and kill events
            // are raised and the method returns before any page is shown.
            if (executor.hasError()) {
                com.amazon.kcp.application.metrics.Internal.MetricsManager.getInstance().reportMetric(METRICS_CLASS_NAME, "BuyItemError", com.amazon.kcp.application.metrics.MetricType.ERROR);
                setError(true);
                notifyIdleEvent();
                notifyKillEvent();
                return;
            }

            if (buyResultsModel.wasAlreadyOwned()) {
                storeController.showAlreadyOwnPage(bookDetails.getAsin(), buyResultsModel);
            }
 else {
                storeController.showThankYouPage(bookDetails.getAsin(), 0, buyResultsModel);
                todoManager.syncWithRemoteTodoLookingForContent(bookDetails.getAsin(), com.amazon.kcp.application.models.Internal.TodoItem.Action.DOWNLOAD, com.amazon.kcp.application.models.Internal.TodoItem.Type.BOOK);
            }

            // Reached only on success, after either page has been requested.
            kill();
        }

        private void onDetailRequestFinished() {
            // Besides reporting the error, this cancels the timer named "BuyAndDownloadBook"
            // followed by the book's ASIN, so that timer is not left running when the buy never
            // happens.
            if (executor.hasError()) {
                com.amazon.kcp.application.metrics.Internal.MetricsManager.getInstance().reportMetric(METRICS_CLASS_NAME, "DetailRequestError", com.amazon.kcp.application.metrics.MetricType.ERROR);
                com.amazon.kcp.application.metrics.Internal.MetricsManager.getInstance().cancelMetricTimer("BuyAndDownloadBook" + bookDetails.getAsin());
                setError(true);
                notifyIdleEvent();
                notifyKillEvent();
                return;
            }

            bookDetails = (com.amazon.kcp.store.models.Internal.BookDetails)detailsModel.getBookDetail();
            createBuyRequest();
        }

        private const string METRICS_CLASS_NAME = "BuyItemCommand";
        private com.amazon.kcp.store.models.Internal.BookDetails bookDetails;
        private com.amazon.foundation.ICallback buyFinishedCallback;
        private com.amazon.kcp.application.models.Internal.BuyResultsModel buyResultsModel;
        private com.amazon.kcp.Internal.webservices.BuyWebservice buyWebserviceClient;
        private com.amazon.foundation.ICallback detailFinishedCallback;
        private com.amazon.kcp.store.models.Internal.CDetailsModel detailsModel;
        private com.amazon.kcp.Internal.webservices.DetailsWebservice detailsWebserviceClient;
        private com.amazon.kcp.library.models.Internal.IDownloadManager downloadManager;
        private com.amazon.foundation.Internal.IStatusTracker statusTracker;
        private IStoreController storeController;
        private com.amazon.kcp.application.Internal.LocalTodoManager todoManager;

        /// <summary>
        /// Adapts the executor's ICallback interface to the private handler; each adapter keeps a
        /// reference to its command.
        /// </summary>
        private class BuyRequestFinishedCallback : com.amazon.foundation.ICallback {
            public BuyRequestFinishedCallback(CBuyItemCommand command) {
                this.command = command;
            }

            public void execute() {
                command.onBuyRequestFinished();
            }

            private CBuyItemCommand command;
        }

        private class DetailRequestFinishedCallback : com.amazon.foundation.ICallback {
            public DetailRequestFinishedCallback(CBuyItemCommand command) {
                this.command = command;
            }

            public void execute() {
                command.onDetailRequestFinished();
            }

            private CBuyItemCommand command;
        }
    }
}

namespace com.amazon.kcp.reader.models.Internal {
    /// <summary>
    /// Static helpers for the annotation file. Its layout is an int header, one version byte, an
    /// int last-read position, an int record count, then per record a marker byte, a type code
    /// byte, begin and end ints, an int text length (-1 for none) and, when present, the UTF text.
    /// </summary>
    public class CTPZAnnotationFile {
        public CTPZAnnotationFile() {
        }

        /// <summary>
        /// Returns true only when the first int matches FILE_HEADER; end of stream or another
        /// IOException counts as invalid, and a null stream reports valid, so both callers check
        /// for null first.
        /// </summary>
        private static bool CheckHeaderAndVersion(com.amazon.winphone.util.DataInputStream dis) {
            bool invalid = false;
            if (dis != null) {
                try {
                    invalid = !(dis.readInt() == FILE_HEADER);
                    // Consumes the version byte without comparing it, leaving the stream at the
                    // last-read position int.
                    dis.read();
                } catch (System.IO.EndOfStreamException) {
                    invalid = true;
                } catch (System.IO.IOException) {
                    invalid = true;
                }
            }

            return !invalid;
        }

        /// <summary>
        /// Appends "." and the annotation extension to the book's directory path and the name
        /// selectFileName returns; a null book name gives null.
        /// </summary>
        public static string computeAnnotationsFilename(com.amazon.system.io.IFileConnectionFactory fileSystem, string bookFilename) {
            string filename = null;
            if (bookFilename != null) {
                filename = com.amazon.system.io.Internal.FileSystemHelper.selectDirectoryPath(fileSystem, bookFilename) + com.amazon.system.io.Internal.FileSystemHelper.selectFileName(fileSystem, bookFilename) + "." + ANNOTATIONS_EXTENSION;
            }

            return filename;
        }

        /// <summary>
        /// Reads only the header, version byte and the first int; the result is -1 when the name is
        /// null, the file can't be opened or the header is wrong.
        /// </summary>
        public static int getLastPositionRead(com.amazon.system.io.IFileConnectionFactory fileSystem, string bookFilename) {
            int position = -1;
            string annotationsFilename = computeAnnotationsFilename(fileSystem, bookFilename);
            com.amazon.winphone.util.DataInputStream input = com.amazon.system.io.Internal.FileSystemHelper.dataInputStreamFromFile(fileSystem, annotationsFilename);
            bool corrupted = false;
            if (input != null) {
                try {
                    {
                        corrupted = !CheckHeaderAndVersion(input);
                        if (!corrupted) {
                            position = input.readInt();
                        }

                        input.Close();
                    }
                } catch (System.IO.EndOfStreamException) {
                    corrupted = true;
                } catch (System.IO.IOException) {
                    corrupted = true;
                } finally {
                    // Runs whether or not reading failed, but deletes the file only when the
                    // header check or a read marked it corrupted; a good file stays in place.
                    if (corrupted) {
                        com.amazon.system.io.Internal.FileSystemHelper.deleteFile(fileSystem, annotationsFilename);
                    }
                }
            }

            return position;
        }

        /// <summary>
        /// When data follows the header, the first list element is a type 3 entry whose three
        /// positions all equal the stored last-read position, followed by one entry per record; the
        /// list is returned even after a corrupted file has been deleted.
        /// </summary>
        public static com.amazon.foundation.util.Internal.ArrayList readAnnotations(com.amazon.system.io.IFileConnectionFactory fileSystem, string tpzAnnotationFilePath, CTPZBookNavigator navigator) {
            com.amazon.winphone.util.DataInputStream input = com.amazon.system.io.Internal.FileSystemHelper.dataInputStreamFromFile(fileSystem, tpzAnnotationFilePath);
            com.amazon.foundation.util.Internal.ArrayList annotations = new com.amazon.foundation.util.Internal.ArrayList();
            bool corrupted = false;
            if (input != null) {
                corrupted = !CheckHeaderAndVersion(input);
                try {
                    {
                        if (!corrupted) {
                            int begin = -1;
                            // A file holding only the header and version byte gives an empty list
                            // and is not treated as corrupted.
                            if (input.available() > 0) {
                                begin = input.readInt();
                                CTPZAnnotation lastRead = new CTPZAnnotation(null, 3, begin, begin, begin, null, navigator);
                                annotations.@add(lastRead);
                                int count = 0;
                                // A missing count is read as zero records, which the end-of-file
                                // check below then verifies.
                                if (input.available() > 0) {
                                    count = input.readInt();
                                }

                                int index;
                                for (index = 0; index < count && !corrupted; index++) {
                                    int end = 0;
                                    int type = 0;
                                    int userTextLength = 0;
                                    string userText = null;
                                    string text = null;
                                    // Skips the marker byte, which writeAnnotations always writes
                                    // as 1.
                                    input.read();
                                    // Converts a stored code to an annotation type, the inverse of
                                    // the table in writeAnnotations; e.g. code 3 becomes type 4
                                    // and code 1 becomes type 2.
                                    switch (input.read()) {
                                        case 0:
                                        {
                                            type = 0;
                                            break;
                                        }

                                        case 1:
                                        {
                                            type = 2;
                                            break;
                                        }

                                        case 2:
                                        {
                                            type = 1;
                                            break;
                                        }

                                        case 3:
                                        {
                                            type = 4;
                                            break;
                                        }

                                        case 4:
                                        {
                                            type = 5;
                                            break;
                                        }

                                        default:
                                        {
                                            // An unknown code marks the file corrupted, which also
                                            // stops the loop through its !corrupted condition.
                                            corrupted = true;
                                            break;
                                        }
                                    }

                                    if (!corrupted) {
                                        begin = input.readInt();
                                        end = input.readInt();
                                        // Without a navigator and a loaded book the entry gets
                                        // null text; the positions are kept either way.
                                        if (navigator != null && navigator.getBook() != null) {
                                            text = navigator.getBook().getText(begin, end);
                                        }

                                        userTextLength = input.readInt();
                                        // A length of -1 means the record carries no user text and
                                        // no UTF string follows.
                                        if (userTextLength != -1) {
                                            userText = input.readUTF();
                                        }

                                        // The stored length must equal the decoded string's
                                        // length, e.g. a stored 5 with a 4-character string marks
                                        // the file corrupted and leaves the loop.
                                        if (userText != null && userTextLength != userText.Length) {
                                            corrupted = true;
                                            break;
                                        }

                                        CTPZAnnotation annotation = new CTPZAnnotation(text, type, begin, end, begin, userText, navigator);
                                        annotations.@add(annotation);
                                    }
                                }

                                // Checks that the record count and the file end agree: with count
                                // 2 and both records read the list holds 3 entries, 3 - 1 equals
                                // 2, so any bytes left over mark corruption; fewer records read
                                // while already at the end also mark it.
                                bool atEnd = input.available() == 0;
                                if (annotations.count - 1 == count && !atEnd || annotations.count - 1 != count && atEnd != false) {
                                    corrupted = true;
                                }
                            }
                        }

                        input.Close();
                    }
                } catch (System.IO.EndOfStreamException) {
                    corrupted = true;
                } catch (System.IO.IOException) {
                    corrupted = true;
                } finally {
                    // Any parse or IO failure deletes the file, so a later read starts without
                    // annotations instead of failing again.
                    if (corrupted) {
                        com.amazon.system.io.Internal.FileSystemHelper.deleteFile(fileSystem, tpzAnnotationFilePath);
                    }
                }
            }

            return annotations;
        }

        /// <summary>
        /// Renames an existing annotation file to a .tmt backup in the same directory, writes the
        /// new file at the normal path, and deletes the backup after a successful write; on an
        /// IOException the partial file is deleted and the backup renamed back. If the rename fails
        /// nothing is written.
        /// </summary>
        public static void writeAnnotations(com.amazon.system.io.IFileConnectionFactory fileSystem, string bookFilename, CTPZAnnotation[] tpzAnnotations) {
            string annotationsFilename = computeAnnotationsFilename(fileSystem, bookFilename);
            string annotationsName = com.amazon.system.io.Internal.FileSystemHelper.selectFileNameWithExtension(fileSystem, annotationsFilename);
            string annotationsPath = com.amazon.system.io.Internal.FileSystemHelper.selectDirectoryPath(fileSystem, bookFilename) + annotationsName;
            string tempName = com.amazon.system.io.Internal.FileSystemHelper.selectFileName(fileSystem, bookFilename) + "." + ANNOTATIONS_EXTENSION_TMP;
            string tempPath = com.amazon.system.io.Internal.FileSystemHelper.selectDirectoryPath(fileSystem, bookFilename) + tempName;
            if (!com.amazon.system.io.Internal.FileSystemHelper.exists(fileSystem, annotationsPath) || com.amazon.system.io.Internal.FileSystemHelper.rename(fileSystem, annotationsPath, tempName, true)) {
                using (com.amazon.winphone.util.DataOutputStream output = com.amazon.system.io.Internal.FileSystemHelper.dataOutputStreamFromFile(fileSystem, annotationsPath, true)) {
                    com.selvano.common.log.Log.logAssert(!(output == null), "Could not create output stream from file:" + annotationsPath);
                    if (output != null) {
                        try {
                            output.writeInt(FILE_HEADER);
                            // Writes the version byte as the literal 1, which equals VERSION;
                            // readers consume this byte without checking it.
                            output.writeByte(1);
                            if (tpzAnnotations != null && tpzAnnotations.Length > 0) {
                                // Stays -1 when no type 3 annotation is present; with several, the
                                // begin of the last one in the array wins.
                                int lastRead = -1;
                                // Counts every annotation whose type is not 3, because type 3 is
                                // stored only as the last-read position and never as a record.
                                int count = 0;
                                int index;
                                for (index = 0; index < tpzAnnotations.Length; index++) {
                                    CTPZAnnotation annotation = tpzAnnotations[index];
                                    if (annotation.getType() == 3) {
                                        lastRead = annotation.getBegin();
                                    } else {
                                        count++;
                                    }
                                }

                                // Last-read position before count, matching the order in which
                                // readAnnotations and getLastPositionRead read them.
                                output.writeInt(lastRead);
                                output.writeInt(count);
                                for (int annotationIndex = 0; annotationIndex < tpzAnnotations.Length; annotationIndex++) {
                                    CTPZAnnotation annotation = tpzAnnotations[annotationIndex];
                                    int fileType = -1;
                                    // Maps annotation types to stored codes, e.g. type 4 is stored
                                    // as 3 and type 1 as 2; readAnnotations applies the reverse
                                    // table.
                                    switch (annotation.getType()) {
                                        case 0:
                                        {
                                            fileType = 0;
                                            break;
                                        }

                                        case 1:
                                        {
                                            fileType = 2;
                                            break;
                                        }

                                        case 2:
                                        {
                                            fileType = 1;
                                            break;
                                        }

                                        // Skipped in the record loop because its position is
                                        // already in the header's last-read int.
                                        case 3:
                                        {
                                            fileType = -1;
                                            break;
                                        }

                                        case 4:
                                        {
                                            fileType = 3;
                                            break;
                                        }

                                        case 5:
                                        {
                                            fileType = 4;
                                            break;
                                        }

                                        default:
                                        {
                                            com.selvano.common.log.Log.logAssert(!(fileType == -1), "The topaz annotation type is incorrect. The annotation file might be trashed");
                                            break;
                                        }
                                    }

                                    if (fileType != -1) {
                                        // The marker byte 1 precedes each record's type code,
                                        // matching the byte readAnnotations skips.
                                        output.writeByte(1);
                                        output.writeByte((sbyte)fileType);
                                        output.writeInt(annotation.getBegin());
                                        output.writeInt(annotation.getEnd());
                                        // The length written is the string's character count,
                                        // which readAnnotations compares against the decoded
                                        // string; null user text writes -1 and no string.
                                        if (annotation.getUserText() != null) {
                                            output.writeInt(annotation.getUserText().Length);
                                            output.writeUTF(annotation.getUserText());
                                        }
 else {
                                            output.writeInt(-1);
                                        }
                                    }
                                }

                                // The stream is flushed and closed before the backup is deleted,
                                // so the backup goes away only after the new data is out.
                                output.flush();
                                output.Close();
                                com.amazon.system.io.Internal.FileSystemHelper.deleteFile(fileSystem, tempPath);
                            }
                        } catch (System.IO.IOException) {
                            // Removes the partly written file, then restores the backup under the
                            // annotation name so the previous annotations survive the failed
                            // write.
                            com.amazon.system.io.Internal.FileSystemHelper.deleteFile(fileSystem, annotationsPath);
                            com.amazon.system.io.Internal.FileSystemHelper.rename(fileSystem, tempPath, annotationsName, true);
                            com.selvano.common.log.Log.log(com.selvano.common.log.Log.ERROR, "Error while writing Topaz Annotations");
                        }
                    } else {
                        // Without an output stream the backup is renamed back in place, after
                        // logAssert above has logged the failure.
                        com.amazon.system.io.Internal.FileSystemHelper.rename(fileSystem, tempPath, annotationsName, true);
                    }
                }
            }
        }

        private static readonly string ANNOTATIONS_EXTENSION = "mbp";
        private static readonly string ANNOTATIONS_EXTENSION_TMP = "tmt";
        /// <summary>
        /// The first int of every annotation file; readers treat any file whose first int differs
        /// as invalid.
        /// </summary>
        private const int FILE_HEADER = -559035717;
        private const sbyte VERSION = 1;

        /// <summary>
        /// Orders annotations by begin position, then by type, and only type 5 ties further by
        /// collection tag.
        /// </summary>
        public class AnnotationComparator : com.selvano.common.util.Comparator {
            public AnnotationComparator() {
            }

            /// <summary>
            /// e.g. begin 10 with type 0 sorts before begin 10 with type 5 (-1); two type 5 entries
            /// at begin 10 fall back to an ordinal comparison of their collection tags.
            /// </summary>
            public virtual int compare(object o1, object o2) {
                CTPZAnnotation first = (CTPZAnnotation)o1;
                CTPZAnnotation second = (CTPZAnnotation)o2;
                if (first.getBegin() != second.getBegin()) {
                    if (first.getBegin() >= second.getBegin()) {
                        return 1;
                    }

                    return -1;
                }

                int firstType = first.getType();
                int secondType = second.getType();
                if (firstType != secondType) {
                    if (firstType >= secondType) {
                        return 1;
                    }

                    return -1;
                }

                if (firstType == 5) {
                    return string.CompareOrdinal(first.getCollectionTag(), second.getCollectionTag());
                }

                // Same begin and same type other than 5 compare equal.
                return 0;
            }
        }
    }
}

namespace com.amazon.kcp.library.models.Internal {
    /// <summary>
    /// A mutable download-list entry; most setters fire downloadBookItemChangeEvent with this item
    /// as the argument, so listeners can tell which entry changed.
    /// </summary>
    public class CDownloadBookItem : IDownloadBookItem, IListableBook {
        /// <summary>
        /// Resets to the same defaults as the field initializers without notifying listeners, and
        /// leaves cover, coverState and both error strings untouched.
        /// </summary>
        public void empty() {
            state = 2;
            this.sample = false;
            coverUrl = "";
            author = "";
            title = "";
            asin = "";
            date = 0L;
        }

        public virtual string getAsin() {
            return asin;
        }

        public virtual string getAuthor() {
            return author;
        }

        public virtual com.amazon.system.drawing.Image getCover() {
            return cover;
        }

        public virtual int getCoverState() {
            return coverState;
        }

        public virtual string getCoverUrl() {
            return coverUrl;
        }

        public virtual long getDate() {
            return date;
        }

        public virtual com.amazon.foundation.Internal.IDownloadBookItemEventProvider getDownloadBookItemChangeEvent() {
            return downloadBookItemChangeEvent;
        }

        public virtual int getDownloadState() {
            return state;
        }

        public virtual string getErrorState() {
            return errorState;
        }

        public virtual string getErrorSubstate() {
            return errorSubstate;
        }

        /// <summary>
        /// Same state table as BookDetails but with no cover URL check; coverState starts at 0, so
        /// the loading image is shown until setCoverState moves it on.
        /// </summary>
        public virtual com.amazon.system.drawing.Image getProcessedCoverImage(com.amazon.system.drawing.Image noCoverAvailableImage, com.amazon.system.drawing.Image loadingCoverImage) {
            switch (getCoverState()) {
                case 0:
                case 1:
                {
                    return loadingCoverImage;
                }

                case 2:
                {
                    return getCover();
                }

                case 3:
                {
                    return noCoverAvailableImage;
                }

                default:
                {
                    return loadingCoverImage;
                }
            }
        }

        public virtual string getTitle() {
            return title;
        }

        public bool isImageValid() {
            // Delegates the validity check to CoverImageUtils using only the stored cover image.
            return com.amazon.kcp.application.Internal.CoverImageUtils.isCoverValid(cover);
        }

        public virtual bool isSample() {
            return sample;
        }

        public void setAsin(string asin) {
            this.asin = asin;
            downloadBookItemChangeEvent.notifyListeners(this);
        }

        public void setAuthor(string author) {
            this.author = author;
            downloadBookItemChangeEvent.notifyListeners(this);
        }

        public void setCover(com.amazon.system.drawing.Image cover) {
            this.cover = cover;
            downloadBookItemChangeEvent.notifyListeners(this);
        }

        /// <summary>
        /// Fires no event, so call it before setCover if listeners notified by setCover should see
        /// the new state together with the image.
        /// </summary>
        public void setCoverState(int state) {
            coverState = state;
        }

        public void setCoverUrl(string coverUrl) {
            this.coverUrl = coverUrl;
            downloadBookItemChangeEvent.notifyListeners(this);
        }

        public void setDate(long date) {
            this.date = date;
            downloadBookItemChangeEvent.notifyListeners(this);
        }

        public void setDownloadState(int state) {
            this.state = state;
            downloadBookItemChangeEvent.notifyListeners(this);
        }

        /// <summary>
        /// Both strings are replaced together, and no event fires, so listeners see the error only
        /// after another notifying setter runs.
        /// </summary>
        public void setErrorState(string errorState, string errorSubstate) {
            this.errorState = errorState;
            this.errorSubstate = errorSubstate;
        }

        public void setSample(bool sample) {
            this.sample = sample;
            downloadBookItemChangeEvent.notifyListeners(this);
        }

        public void setTitle(string title) {
            this.title = title;
            downloadBookItemChangeEvent.notifyListeners(this);
        }

        private com.amazon.system.drawing.Image cover;
        private int coverState;
        private string errorState;
        private string errorSubstate;
        private bool sample;
        private string asin = "";
        private string author = "";
        private string coverUrl = "";
        /// <summary>
        /// Created once per item and never replaced, so listeners attached through
        /// getDownloadBookItemChangeEvent stay attached across empty().
        /// </summary>
        private com.amazon.foundation.Internal.DownloadBookItemEventProvider downloadBookItemChangeEvent = new com.amazon.foundation.Internal.DownloadBookItemEventProvider();
        private long date;
        /// <summary>
        /// Starts at 2, the same value empty() restores.
        /// </summary>
        private int state = 2;
        private string title = "";
    }
}
