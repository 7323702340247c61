/*
 * Builds the HTTP request that fetches store details for one ASIN, along with the SAX describer
 * tree that turns the XML reply into model objects. createDetailsRequest assembles the query URL,
 * adds the client ID and a nonce, and gets a describer from getNewDetailsDescriber. It wraps both
 * in a WebServiceRequest with the URL's timeout and an expected text/xml type. The describer
 * follows the reply's element nesting: each node gets a tag name and either a content mapping that
 * copies text into a setter or a tag callback that commits gathered data. Three scratch objects
 * (one book, one similar book and one review) are shared by those closures, filled field by field,
 * then cloned into the model and emptied for reuse.
 */
using System;

using com.amazon.foundation.Internal;
using com.amazon.foundation.Internal.parser.xml;
using com.amazon.kcp.store.models.Internal;
using com.amazon.foundation.Internal.net;
using com.amazon.kcp.util;

namespace com.amazon.kcp.Internal.webservices
{
    /// <summary>
    /// Client for the details call. The connector given to the constructor goes to the base class,
    /// and the wc used below is inherited from it rather than declared here.
    /// </summary>
    public class DetailsWebservice : KindleStoreWebServiceClient
    {
        /// <summary>
        /// Appended right after the asins parameter, hence the leading ampersand. It asks for the
        /// medium group plus similar items and customer reviews, which the Similarities and
        /// CustomerReviews branches of the describer read.
        /// </summary>
        private const String URL_KINDLE_STORE_DETAILS_SIMS_REVIEWS = "&responseGroups=medium,addSims,addCustomerReviews";

        public DetailsWebservice(LightWebConnector webConnector) : base(webConnector)
        {

        }

        /// <summary>
        /// Returns null when the describer cannot be built. Otherwise it returns whatever
        /// WebServiceRequest.createRequest gives, which may itself be null, in which case the
        /// timeout and content type are not set. The model passed in receives the parsed totals and
        /// result list through the describer's closures, so the caller keeps reading from that same
        /// model instance.
        /// </summary>
        public IAsynchronousCallback createDetailsRequest(CDetailsModel model, IStatusTracker statusTracker)
        {
            SAXDescriberHandler describer = null;
            WebServiceRequest request = null;

            // The URL object supplies both the base address and the timeout applied further down,
            // so the object itself is kept rather than only its string.
            WebserviceURL url = KindleWebServiceURLs.getDetailsURL();

            // The ASIN is concatenated as-is. For an ASIN of B00ABC the string becomes the base
            // URL followed by ?asins=B00ABC&responseGroups=medium,addSims,addCustomerReviews.
            String full = url.getFullURL() + "?asins=" + model.getAsin() +
                    URL_KINDLE_STORE_DETAILS_SIMS_REVIEWS;
            // The client ID is added first and the nonce is added to that result, so the nonce is
            // applied to a URL that already carries the client ID.
            full = Utils.addNonceToURL(addClientID(full));

            // Built before the request so that a failed tree aborts without creating a request. A
            // null here means some node could not be created or configured.
            describer = getNewDetailsDescriber(model);
            if (describer == null)
            {
                // No request object is created or returned when the describer fails, so callers
                // must handle a null callback.
                return null;
            }

            // The describer and status tracker go into the request along with the inherited
            // connector. The final argument is passed through unchanged.
            request = WebServiceRequest.createRequest(wc, full, describer, statusTracker, 1);

            if (request != null)

            {
                // Only configured when a request exists. The timeout comes from the same URL
                // object that produced the address.
                request.SetTimeout(url.getTimeout());
                request.SetExpectedContentType(("text/xml").ToCharArray());
            }
            // The describer inside this request is what writes into model, so the model is updated
            // by parsing, not by this method.
            return request;
        }
        /// <summary>
        /// Builds the node tree for the details response and wires every leaf to a setter on model
        /// or on the scratch objects. It returns null when a checked getNewChild yields null, or
        /// when any setName, setContentMapping or setTagCallback returns false. Each call creates
        /// fresh scratch objects, so two describers never share buffers, but a single describer
        /// reuses its buffers across every item it parses.
        /// </summary>
        public static SAXDescriberHandler getNewDetailsDescriber(CDetailsModel model)
        {
            // These locals are only handles used during wiring. Several numbers are skipped, and
            // n74 and n75 are assigned twice further down.
            SAXDescriberNode n1 = null;
            SAXDescriberNode n2 = null;
            SAXDescriberNode n3 = null;
            SAXDescriberNode n4 = null;
            SAXDescriberNode n5 = null;
            SAXDescriberNode n7 = null;
            SAXDescriberNode n8 = null;
            SAXDescriberNode n9 = null;
            SAXDescriberNode n10 = null;
            SAXDescriberNode n11 = null;
            SAXDescriberNode n12 = null;
            SAXDescriberNode n13 = null;
            SAXDescriberNode n14 = null;
            SAXDescriberNode n15 = null;
            SAXDescriberNode n16 = null;
            SAXDescriberNode n17 = null;
            SAXDescriberNode n18 = null;
            SAXDescriberNode n19 = null;
            SAXDescriberNode n20 = null;
            SAXDescriberNode n21 = null;
            SAXDescriberNode n22 = null;
            SAXDescriberNode n23 = null;
            SAXDescriberNode n24 = null;
            SAXDescriberNode n25 = null;
            SAXDescriberNode n26 = null;
            SAXDescriberNode n27 = null;
            SAXDescriberNode n28 = null;
            SAXDescriberNode n29 = null;
            SAXDescriberNode n30 = null;
            SAXDescriberNode n31 = null;
            SAXDescriberNode n33 = null;
            SAXDescriberNode n34 = null;
            SAXDescriberNode n35 = null;
            SAXDescriberNode n36 = null;
            SAXDescriberNode n37 = null;
            SAXDescriberNode n38 = null;
            SAXDescriberNode n39 = null;
            SAXDescriberNode n40 = null;
            SAXDescriberNode n48 = null;
            SAXDescriberNode n49 = null;
            SAXDescriberNode n50 = null;
            SAXDescriberNode n51 = null;
            SAXDescriberNode n53 = null;
            SAXDescriberNode n54 = null;
            SAXDescriberNode n55 = null;
            SAXDescriberNode n56 = null;
            SAXDescriberNode n57 = null;
            SAXDescriberNode n58 = null;
            SAXDescriberNode n59 = null;
            SAXDescriberNode n60 = null;
            SAXDescriberNode n61 = null;
            SAXDescriberNode n62 = null;
            SAXDescriberNode n63 = null;
            SAXDescriberNode n65 = null;
            SAXDescriberNode n68 = null;
            SAXDescriberNode n69 = null;
            SAXDescriberNode n70 = null;
            SAXDescriberNode n71 = null;
            SAXDescriberNode n72 = null;
            SAXDescriberNode n73 = null;
            SAXDescriberNode n74 = null;
            SAXDescriberNode n75 = null;
            SAXDescriberNode n76 = null;
            SAXDescriberNode n77 = null;
            SAXDescriberNode n78 = null;
            SAXDescriberNode n79 = null;

            // Scratch buffers captured by the closures: book collects one top-level item, simBook
            // one similar item, and review one customer review. Each is filled by content
            // mappings, then cloned and emptied by its Item tag callback, so data from one item
            // does not carry into the next as long as that callback runs.
            BookDetails book = new BookDetails();
            BookInfo simBook = new BookInfo();
            ReviewInfo review = new ReviewInfo();

            // Combined with && throughout, so after the first false result the remaining setName
            // and mapping calls are skipped entirely, although nodes are still created. The flag
            // is checked once at the end.
            bool success = true;

            SAXDescriberHandler describer = new SAXDescriberHandler();
            // Top of the tree; the totals and the Items list all hang under Response.
            n1 = describer.getRootNode().getNewChild();
            if (n1 == null)
                return null;
            success = success && n1.setName("Response");

            n2 = n1.getNewChild();
            if (n2 == null)
                return null;
            // Integer totals use Convert.ToInt32 inside an empty catch. Text such as "12a", or a
            // number beyond Int32 range, leaves the model value unchanged instead of stopping the
            // parse.
            success = success && n2.setName("TotalItems") && n2.setContentMapping(
            new StringValueMapping(new EventProviderCallback<string>(delegate(string value)
            {
                try
                {
                    model.setTotalItems(Convert.ToInt32(value));

                }
                catch (Exception exc)
                {
                }
                return;
            })));

            n3 = n1.getNewChild();
            if (n3 == null)
                return null;
            success = success && n3.setName("TotalPages") && n3.setContentMapping(
            new StringValueMapping(new EventProviderCallback<string>(delegate(string value)
            {
                try
                {
                    model.setTotalPages(Convert.ToInt32(value));

                }
                catch (Exception exc)
                {
                }
                return;
            })));

            n4 = n1.getNewChild();
            if (n4 == null)
                return null;
            // The per-request item count is stored through setTotalReceived, separate from the
            // overall TotalItems figure.
            success = success && n4.setName("TotalItemsInThisRequest") && n4.setContentMapping(
            new StringValueMapping(new EventProviderCallback<string>(delegate(string value)
            {
                try
                {
                    model.setTotalReceived(Convert.ToInt32(value));

                }
                catch (Exception exc)
                {
                }
                return;
            })));

            n5 = n1.getNewChild();
            if (n5 == null)
                return null;
            // This callback marks the model's result list as loaded. It touches only the list, not
            // the scratch book.
            success = success && n5.setName("Items") &&
            n5.setTagCallback(2, new GenericCallback(new EventProviderCallback(delegate
            {
                model.getResultList().setLoaded();
                return;
            })));

            n7 = n5.getNewChild();
            // When this callback fires, the book buffer is cloned into the result list and then
            // emptied. The clone must come before empty, or the list would receive a blank item.
            // Anything added to book through addSim or addReview before this point is carried by
            // the clone.
            success = success && n7.setName("Item") && n7.setTagCallback(2, new GenericCallback(new EventProviderCallback(delegate
            {
                model.getResultList().add(book.cloneModel());
                book.empty();
                return;
            })));

            n8 = n7.getNewChild();
            if (n8 == null)
                return null;
            // ASIN under the top-level Item. A second ASIN node sits under the similar-item branch
            // and feeds simBook instead, because each is registered under a different parent.
            success = success && n8.setName("ASIN") && n8.setContentMapping(
            new StringValueMapping(new EventProviderCallback<string>(delegate(string value)
            {
                book.setAsin(value);
                return;
            })));

            n9 = n7.getNewChild();
            // ItemAttributes has no mapping of its own; it only groups the attribute leaves below
            // it.
            success = success && n9.setName("ItemAttributes");

            n10 = n9.getNewChild();
            if (n10 == null)
                return null;
            success = success && n10.setName("CoverImage") && n10.setContentMapping(
            new StringValueMapping(new EventProviderCallback<string>(delegate(string value)
            {
                book.setCoverUrl(value);
                return;
            })));

            n11 = n9.getNewChild();
            if (n11 == null)
                return null;
            success = success && n11.setName("Title") && n11.setContentMapping(
            new StringValueMapping(new EventProviderCallback<string>(delegate(string value)
            {
                book.setTitle(value);
                return;
            })));

            n12 = n9.getNewChild();
            if (n12 == null)
                return null;
            success = success && n12.setName("Authors") && n12.setContentMapping(
            new StringValueMapping(new EventProviderCallback<string>(delegate(string value)
            {
                book.setAuthor(value);
                return;
            })));

            n13 = n9.getNewChild();
            if (n13 == null)
                return null;
            // Ratings are parsed with the invariant culture, so "4.5" becomes 4.5 even where the
            // device locale uses a comma as the decimal separator. Unparsable text leaves the
            // rating unchanged.
            success = success && n13.setName("Rating") && n13.setContentMapping(
            new StringValueMapping(new EventProviderCallback<string>(delegate(string value)
            {
                try
                {
                    book.setRating(Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture));

                }
                catch (Exception exc)
                {
                }
                return;
            })));

            n14 = n9.getNewChild();
            if (n14 == null)
                return null;
            // Stored as the raw integer, unlike the flags further down that are turned into
            // booleans.
            success = success && n14.setName("ShouldPreorder") && n14.setContentMapping(
            new StringValueMapping(new EventProviderCallback<string>(delegate(string value)
            {
                try
                {
                    book.setIsPreOrder(Convert.ToInt32(value));

                }
                catch (Exception exc)
                {
                }
                return;
            })));

            n15 = n9.getNewChild();
            if (n15 == null)
                return null;
            success = success && n15.setName("IsOrderable") && n15.setContentMapping(
            new StringValueMapping(new EventProviderCallback<string>(delegate(string value)
            {
                try
                {
                    book.setIsOrderable(Convert.ToInt32(value));

                }
                catch (Exception exc)
                {
                }
                return;
            })));

            n16 = n9.getNewChild();
            if (n16 == null)
                return null;
            // Integer flag: 0 gives false, and any other integer such as 1 or -2 gives true.
            // Non-numeric text like "true" throws inside the try and leaves the flag untouched.
            success = success && n16.setName("AvailableForDevice") && n16.setContentMapping(
            new StringValueMapping(new EventProviderCallback<string>(delegate(string value)
            {
                try
                {
                    if (Convert.ToInt32(value) == 0)
                    {
                        book.setAvailableForDevice(false);
                    }
                    else
                    {
                        book.setAvailableForDevice(true);
                    }

                }
                catch (Exception exc)
                {
                }
                return;
            })));

            n30 = n9.getNewChild();
            if (n30 == null)
                return null;
            // Parsed as an integer; failed parses leave the previous count in place.
            success = success && n30.setName("LicenseCount") && n30.setContentMapping(
            new StringValueMapping(new EventProviderCallback<string>(delegate(string value)
            {
                try
                {
                    book.setLicenseCount(Convert.ToInt32(value));

                }
                catch (Exception exc)
                {
                }
                return;
            })));

            n31 = n9.getNewChild();
            if (n31 == null)
                return null;
            // Same zero versus non-zero rule as AvailableForDevice.
            success = success && n31.setName("OptimizedForDX") && n31.setContentMapping(
            new StringValueMapping(new EventProviderCallback<string>(delegate(string value)
            {
                try
                {
                    if (Convert.ToInt32(value) == 0)
                    {
                        book.setOptimizedForDX(false);
                    }
                    else
                    {
                        book.setOptimizedForDX(true);
                    }

                }
                catch (Exception exc)
                {
                }
                return;
            })));

            n33 = n9.getNewChild();
            if (n33 == null)
                return null;
            // Same zero versus non-zero rule. An unparsable value leaves the flag as it was.
            success = success && n33.setName("TTSEnabled") && n33.setContentMapping(
            new StringValueMapping(new EventProviderCallback<string>(delegate(string value)
            {
                try
                {
                    if (Convert.ToInt32(value) == 0)
                    {
                        book.setTTSEnabled(false);
                    }
                    else
                    {
                        book.setTTSEnabled(true);
                    }

                }
                catch
                {
                }
                return;
            })));

            n34 = n9.getNewChild();
            if (n34 == null)
                return null;
            // Same zero versus non-zero rule, feeding setIsAgencyOffer.
            success = success && n34.setName("IsAgencyOffer") && n34.setContentMapping(
            new StringValueMapping(new EventProviderCallback<string>(delegate(string value)
            {
                try
                {
                    if (Convert.ToInt32(value) == 0)
                    {
                        book.setIsAgencyOffer(false);
                    }
                    else
                    {
                        book.setIsAgencyOffer(true);
                    }

                }
                catch (Exception exc)
                {
                }
                return;
            })));

            n35 = n9.getNewChild();
            if (n35 == null)
                return null;
            success = success && n35.setName("MerchantName") && n35.setContentMapping(
            new StringValueMapping(new EventProviderCallback<string>(delegate(string value)
            {
                // Null text is skipped; otherwise surrounding whitespace is removed, so "  Shop
                // Name \n" is stored as "Shop Name".
                if (value != null)
                {
                    book.setMerchantName(value.Trim());
                }
                return;
            })));

            n17 = n9.getNewChild();
            // OurPrice, ListPrice, PhysicalListPrice and Savings share one shape: a numeric
            // Amount, a CurrencyCode and a display FormattedString. Each goes to its own setter,
            // so the number and the preformatted text are kept independently.
            success = success && n17.setName("OurPrice");

            n18 = n17.getNewChild();
            if (n18 == null)
                return null;
            success = success && n18.setName("Amount") && n18.setContentMapping(
            new StringValueMapping(new EventProviderCallback<string>(delegate(string value)
            {
                try
                {
                    // Parsed with the invariant culture, so "9.99" becomes 9.99f. A bad amount
                    // leaves the price value as it was, while the formatted string is still
                    // stored.
                    book.setPriceValue(Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture));

                }
                catch (Exception exc)
                {
                }
                return;
            })));

            n19 = n17.getNewChild();
            if (n19 == null)
                return null;
            success = success && n19.setName("CurrencyCode") && n19.setContentMapping(
            new StringValueMapping(new EventProviderCallback<string>(delegate(string value)
            {
                book.setCurrencyCode(value);
                return;
            })));

            n20 = n17.getNewChild();
            if (n20 == null)
                return null;
            success = success && n20.setName("FormattedString") && n20.setContentMapping(
            new StringValueMapping(new EventProviderCallback<string>(delegate(string value)
            {
                // The display string is stored verbatim, with no check against the parsed amount.
                book.setPrice(value);
                return;
            })));

            //add more fields to show savings & list price
            n21 = n9.getNewChild();
            // Second price group with the same layout, fed to the list-price setters.
            success = success && n21.setName("ListPrice");

            n22 = n21.getNewChild();
            if (n22 == null)
                return null;
            success = success && n22.setName("Amount") && n22.setContentMapping(
            new StringValueMapping(new EventProviderCallback<string>(delegate(string value)
            {
                try
                {
                    book.setListPriceValue(Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture));

                }
                catch (Exception exc)
                {
                }
                return;
            })));

            n23 = n21.getNewChild();
            if (n23 == null)
                return null;
            success = success && n23.setName("CurrencyCode") && n23.setContentMapping(
             new StringValueMapping(new EventProviderCallback<string>(delegate(string value)
             {
                 book.setListPriceCurrencyCode(value);
                 return;
             })));

            n24 = n21.getNewChild();
            if (n24 == null)
                return null;
            success = success && n24.setName("FormattedString") && n24.setContentMapping(
            new StringValueMapping(new EventProviderCallback<string>(delegate(string value)
            {
                book.setListPrice(value);
                return;
            })));

            n72 = n9.getNewChild();
            // Third price group with the same layout, fed to the print-list-price setters.
            success = success && n72.setName("PhysicalListPrice");

            n73 = n72.getNewChild();
            if (n73 == null)
                return null;
            success = success && n73.setName("Amount") && n73.setContentMapping(
            new StringValueMapping(new EventProviderCallback<string>(delegate(string value)
            {
                try
                {
                    book.setPrintListPriceValue(Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture));

                }
                catch (Exception exc)
                {
                }
                return;
            })));

            n74 = n72.getNewChild();
            if (n74 == null)
                return null;
            success = success && n74.setName("CurrencyCode") && n74.setContentMapping(
             new StringValueMapping(new EventProviderCallback<string>(delegate(string value)
             {
                 book.setPrintListPriceCurrencyCode(value);
                 return;
             })));

            n75 = n72.getNewChild();
            if (n75 == null)
                return null;
            success = success && n75.setName("FormattedString") && n75.setContentMapping(
            new StringValueMapping(new EventProviderCallback<string>(delegate(string value)
            {
                book.setPrintListPrice(value);
                return;
            })));

            n68 = n9.getNewChild();
            // Fourth price group with the same layout, fed to the savings setters.
            success = success && n68.setName("Savings");

            n69 = n68.getNewChild();
            if (n69 == null)
                return null;
            success = success && n69.setName("Amount") && n69.setContentMapping(
            new StringValueMapping(new EventProviderCallback<string>(delegate(string value)
            {
                try
                {
                    book.setSavingsValue(Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture));

                }
                catch (Exception exc)
                {
                }
                return;
            })));

            n70 = n68.getNewChild();
            if (n70 == null)
                return null;
            success = success && n70.setName("CurrencyCode") && n70.setContentMapping(
            new StringValueMapping(new EventProviderCallback<string>(delegate(string value)
            {
                book.setSavingsCurrencyCode(value);
                return;
            })));

            n71 = n68.getNewChild();
            if (n71 == null)
                return null;
            success = success && n71.setName("FormattedString") && n71.setContentMapping(
            new StringValueMapping(new EventProviderCallback<string>(delegate(string value)
            {
                book.setSavings(value);
                return;
            })));

            n25 = n9.getNewChild();
            if (n25 == null)
                return null;
            success = success && n25.setName("PublisherName") && n25.setContentMapping(
            new StringValueMapping(new EventProviderCallback<string>(delegate(string value)
            {
                book.setPublisher(value);
                return;
            })));

            n26 = n9.getNewChild();
            if (n26 == null)
                return null;
            success = success && n26.setName("PublicationDate") && n26.setContentMapping(
            new StringValueMapping(new EventProviderCallback<string>(delegate(string value)
            {
                book.setPublicationDate(value);
                return;
            })));

            n27 = n9.getNewChild();
            if (n27 == null)
                return null;
            success = success && n27.setName("ReleaseDate") && n27.setContentMapping(
            new StringValueMapping(new EventProviderCallback<string>(delegate(string value)
            {
                book.setReleaseDate(value);
                return;
            })));

            n28 = n9.getNewChild();
            if (n28 == null)
                return null;
            // Editorial review count, page count and sales rank are passed on as text with no
            // parsing, so whatever string arrives is kept.
            success = success && n28.setName("NumEditorialReviews") && n28.setContentMapping(
            new StringValueMapping(new EventProviderCallback<string>(delegate(string value)
            {
                book.setEditorialReviewCount(value);
                return;
            })));

            n29 = n9.getNewChild();
            if (n29 == null)
                return null;
            success = success && n29.setName("NumPages") && n29.setContentMapping(
            new StringValueMapping(new EventProviderCallback<string>(delegate(string value)
            {
                book.setNumPages(value);
                return;
            })));

            n36 = n9.getNewChild();
            if (n36 == null)
                return null;
            success = success && n36.setName("SalesRank") && n36.setContentMapping(
            new StringValueMapping(new EventProviderCallback<string>(delegate(string value)
            {
                book.setSalesRank(value);
                return;
            })));

            n37 = n9.getNewChild();
            if (n37 == null)
                return null;
            // CustomerRatings is read as an integer and stored as the total customer review count.
            // The per-star counts come from the CustomerReviews branch instead.
            success = success && n37.setName("CustomerRatings") && n37.setContentMapping(
            new StringValueMapping(new EventProviderCallback<string>(delegate(string value)
            {
                try
                {
                    book.setTotalCustomerReviewCount(Convert.ToInt32(value));

                }
                catch (Exception exc)
                {
                }
                return;
            })));

            n38 = n9.getNewChild();
            if (n38 == null)
                return null;
            success = success && n38.setName("Description") && n38.setContentMapping(
            new StringValueMapping(new EventProviderCallback<string>(delegate(string value)
            {
                book.setDescription(value);
                return;
            })));

            n39 = n9.getNewChild();
            if (n39 == null)
                return null;
            // True for any non-zero integer and false for "0". Unparsable text leaves the flag as
            // it was.
            success = success && n39.setName("HasFreeSample") && n39.setContentMapping(
            new StringValueMapping(new EventProviderCallback<string>(delegate(string value)
            {
                try
                {
                    book.setHasSample(!(Convert.ToInt32(value) == 0));

                }
                catch (Exception exc)
                {
                }
                return;
            })));

            n48 = n9.getNewChild();
            if (n48 == null)
                return null;
            // Similar items form their own nested Items/Item list under the book's attributes and
            // are fed into simBook rather than book.
            success = success && n48.setName("Similarities");

            n49 = n48.getNewChild();
            success = success && n49.setName("Items");

            n50 = n49.getNewChild();
            // When this fires, the similar-item buffer is cloned onto the current book and
            // emptied. Because it writes to book, it has to run before the enclosing Item callback
            // clones book, or the similar item will not appear in the stored result.
            success = success && n50.setName("Item") && n50.setTagCallback(2,
            new GenericCallback(new EventProviderCallback(delegate
            {
                book.addSim(simBook.cloneInfoModel());
                simBook.empty();
                return;
            })));

            n53 = n50.getNewChild();
            success = success && n53.setName("ASIN") && n53.setContentMapping(
            new StringValueMapping(new EventProviderCallback<string>(delegate(string value)
            {
                simBook.setAsin(value);
                return;
            })));

            n51 = n50.getNewChild();
            success = success && n51.setName("ItemAttributes");

            // Only title, authors and rating are registered as children for similar items, so
            // these are the only fields simBook receives apart from the ASIN.
            n54 = n51.getNewChild();
            success = success && n54.setName("Title") && n54.setContentMapping(
            new StringValueMapping(new EventProviderCallback<string>(delegate(string value)
            {
                simBook.setTitle(value);
                return;
            })));

            n55 = n51.getNewChild();
            success = success && n55.setName("Authors") && n55.setContentMapping(
            new StringValueMapping(new EventProviderCallback<string>(delegate(string value)
            {
                simBook.setAuthor(value);
                return;
            })));

            n56 = n51.getNewChild();
            success = success && n56.setName("Rating") && n56.setContentMapping(
            new StringValueMapping(new EventProviderCallback<string>(delegate(string value)
            {
                try
                {
                    simBook.setRating(Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture));

                }
                catch (Exception exc)
                {
                }
                return;
            })));

            n40 = n9.getNewChild();
            if (n40 == null)
                return null;
            // Reviews also hang under the book's attributes: five per-star counts, followed by an
            // Items list of individual reviews.
            success = success && n40.setName("CustomerReviews");

            n57 = n40.getNewChild();
            success = success && n57.setName("CustomerOneStarReviewCount") && n57.setContentMapping(
            new StringValueMapping(new EventProviderCallback<string>(delegate(string value)
            {
                try
                {
                    // The first argument is the star level, running 1 through 5 across these five
                    // nodes. A OneStar count of "7" therefore calls setHistogramCount(1, 7).
                    book.setHistogramCount(1, Convert.ToInt32(value));

                }
                catch (Exception exc)
                {
                }
                return;
            })));

            n58 = n40.getNewChild();
            success = success && n58.setName("CustomerTwoStarReviewCount") && n58.setContentMapping(
            new StringValueMapping(new EventProviderCallback<string>(delegate(string value)
            {
                try
                {
                    book.setHistogramCount(2, Convert.ToInt32(value));

                }
                catch (Exception exc)
                {
                }
                return;
            })));

            n59 = n40.getNewChild();
            success = success && n59.setName("CustomerThreeStarReviewCount") && n59.setContentMapping(
            new StringValueMapping(new EventProviderCallback<string>(delegate(string value)
            {
                try
                {
                    book.setHistogramCount(3, Convert.ToInt32(value));

                }
                catch (Exception exc)
                {
                }
                return;
            })));

            n60 = n40.getNewChild();
            success = success && n60.setName("CustomerFourStarReviewCount") && n60.setContentMapping(
            new StringValueMapping(new EventProviderCallback<string>(delegate(string value)
            {
                try
                {
                    book.setHistogramCount(4, Convert.ToInt32(value));

                }
                catch (Exception exc)
                {
                }
                return;
            })));

            n61 = n40.getNewChild();
            success = success && n61.setName("CustomerFiveStarReviewCount") && n61.setContentMapping(
            new StringValueMapping(new EventProviderCallback<string>(delegate(string value)
            {
                try
                {
                    book.setHistogramCount(5, Convert.ToInt32(value));

                }
                catch (Exception exc)
                {
                }
                return;
            })));

            n62 = n40.getNewChild();
            if (n62 == null)
                return null;
            success = success && n62.setName("Items");

            n63 = n62.getNewChild();
            if (n63 == null)
                return null;
            // The ordinal is computed before addReview. If getSampleCustomerReviewCount returns 2
            // when the third review closes, that review gets ordinal 3 and is then added. The
            // review buffer is cloned into book and emptied, so this must fire before the book's
            // own Item callback for the review to be kept.
            success = success && n63.setName("Item") && n63.setTagCallback(2, new GenericCallback(new EventProviderCallback(delegate
            {
                review.setOrdinalNumber(1 + book.getSampleCustomerReviewCount());
                book.addReview(review.cloneModel());
                review.empty();
                return;
            })));

            n65 = n63.getNewChild();
            success = success && n65.setName("ItemAttributes");

            // Reassigning n74 and n75 only rebinds the local variables. The PhysicalListPrice
            // nodes created earlier keep the names and mappings already set on them.
            n74 = n65.getNewChild();
            if (n74 == null)
                return null;
            success = success && n74.setName("Reviewer") && n74.setContentMapping(
            new StringValueMapping(new EventProviderCallback<string>(delegate(string value)
            {
                review.setReviewer(value);
                return;
            })));

            n75 = n65.getNewChild();
            if (n75 == null)
                return null;
            success = success && n75.setName("Location") && n75.setContentMapping(
            new StringValueMapping(new EventProviderCallback<string>(delegate(string value)
            {
                review.setLocation(value);
                return;
            })));

            n76 = n65.getNewChild();
            if (n76 == null)
                return null;
            success = success && n76.setName("Rating") && n76.setContentMapping(
            new StringValueMapping(new EventProviderCallback<string>(delegate(string value)
            {
                try
                {
                    // Review ratings use the invariant culture like the book rating, and bad text
                    // leaves the value unchanged.
                    review.setRating(Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture));

                }
                catch (Exception exc)
                {
                }
                return;
            })));

            n77 = n65.getNewChild();
            if (n77 == null)
                return null;
            success = success && n77.setName("SubmissionDate") && n77.setContentMapping(
            new StringValueMapping(new EventProviderCallback<string>(delegate(string value)
            {
                // Submission date, body and summary are stored as raw text without parsing.
                review.setDate(value);
                return;
            })));

            n78 = n65.getNewChild();
            if (n78 == null)
                return null;
            success = success && n78.setName("Body") && n78.setContentMapping(
            new StringValueMapping(new EventProviderCallback<string>(delegate(string value)
            {
                review.setBody(value);
                return;
            })));

            n79 = n65.getNewChild();
            if (n79 == null)
                return null;
            success = success && n79.setName("Summary") && n79.setContentMapping(
             new StringValueMapping(new EventProviderCallback<string>(delegate(string value)
             {
                 review.setSummary(value);
                 return;
             })));

            // Any false result along the chain discards the whole tree, so callers see null both
            // for a missing node and for a failed configuration.
            if (!success)
            {
                describer = null;
            }

            return describer;
        }

    }
}
