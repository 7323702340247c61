/*
 * Builds a best-sellers store request and the XML describer tree that parses its response into a
 * CSearchModel. createBestSellersRequest puts the page size and number into the query, attaches
 * the describer and sets a timeout and the expected content type. The describer maps each
 * element's text through a small setter object onto either the model (totals) or one shared
 * BookDetails (per-item fields). On event 2 of each Item a clone of that BookDetails joins the
 * model's result list, and on event 2 of Items the list is marked loaded. Any failed node setup
 * makes the describer, and so the request, null.
 */
namespace com.amazon.kcp.Internal.webservices{using IAsynchronousCallback=com.amazon.foundation.Internal.IAsynchronousCallback;using LightWebConnector=com.amazon.foundation.Internal.net.LightWebConnector;using SAXDescriberHandler=com.amazon.foundation.Internal.parser.xml.SAXDescriberHandler;using SAXDescriberNode=com.amazon.foundation.Internal.parser.xml.SAXDescriberNode;using CSearchModel=com.amazon.kcp.store.models.Internal.CSearchModel;using BookDetails=com.amazon.kcp.store.models.Internal.BookDetails;using Convert=System.Convert;using ICallback=com.amazon.foundation.ICallback;using Exception=System.Exception;using IStringValueMapping=com.amazon.foundation.Internal.IStringValueMapping;public class BestSellersWebservice : KindleStoreWebServiceClient
{private class AddCallback:ICallback
{private BookDetails book;private CSearchModel model;public AddCallback(CSearchModel model, BookDetails book){this.model=model;this.book=book;}public void execute(){model.getResultList().add(book.cloneModel());
// The clone has to be taken before empty runs, or the list would receive a blank copy.
book.empty();
}}private class LoadedCallback:ICallback
{private CSearchModel model;public LoadedCallback(CSearchModel model){this.model=model;}public void execute(){model.getResultList().setLoaded();
}}private class SetAsinSVM:IStringValueMapping
{private BookDetails book;public SetAsinSVM(BookDetails book){this.book=book;}public void setValue(string value){book.setAsin(value);
}}private class SetAuthorSVM:IStringValueMapping
{private BookDetails book;public SetAuthorSVM(BookDetails book){this.book=book;}public void setValue(string value){book.setAuthor(value);
}}private class SetCoverUrlSVM:IStringValueMapping
{private BookDetails book;public SetCoverUrlSVM(BookDetails book){this.book=book;}public void setValue(string value){book.setCoverUrl(value);
}}private class SetCurrencyCodeSVM:IStringValueMapping
{private BookDetails book;public SetCurrencyCodeSVM(BookDetails book){this.book=book;}public void setValue(string value){book.setCurrencyCode(value);
}}private class SetIsOrderableSVM:IStringValueMapping
{private BookDetails book;public SetIsOrderableSVM(BookDetails book){this.book=book;}public void setValue(string value){try
{this.book.setIsOrderable(Convert.ToInt32(value));
}catch (Exception){}
}}private class SetIsPreOrderSVM:IStringValueMapping
{private BookDetails book;public SetIsPreOrderSVM(BookDetails book){this.book=book;}public void setValue(string value){try
{this.book.setIsPreOrder(Convert.ToInt32(value));
}catch (Exception){}
}}private class SetPriceSVM:IStringValueMapping
{private BookDetails book;public SetPriceSVM(BookDetails book){this.book=book;}public void setValue(string value){book.setPrice(value);
}}private class SetPriceValueSVM:IStringValueMapping
{private BookDetails book;public SetPriceValueSVM(BookDetails book){this.book=book;}public void setValue(string value){book.setPriceValue(Convert.ToInt32(value));
}}private class SetRatingSVM:IStringValueMapping
{private BookDetails book;public SetRatingSVM(BookDetails book){this.book=book;}public void setValue(string value){try
{this.book.setRating(Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture));
}catch (Exception){}
}}private class SetTitleSVM:IStringValueMapping
{private BookDetails book;public SetTitleSVM(BookDetails book){this.book=book;}public void setValue(string value){book.setTitle(value);
}}private class TotalItemSVM:IStringValueMapping
{private CSearchModel model;public TotalItemSVM(CSearchModel model){this.model=model;}public void setValue(string value){try
{this.model.setTotalItems(Convert.ToInt32(value));
}catch (Exception){}
}}private class TotalPagesSVM:IStringValueMapping
{private CSearchModel model;public TotalPagesSVM(CSearchModel model){this.model=model;}public void setValue(string value){try
{this.model.setTotalPages(Convert.ToInt32(value));
}catch (Exception){}
}}private class TotalReceivedSVM:IStringValueMapping
{private CSearchModel model;public TotalReceivedSVM(CSearchModel model){this.model=model;}public void setValue(string value){try
{this.model.setTotalReceived(Convert.ToInt32(value));
}catch (Exception){}
}}public BestSellersWebservice(LightWebConnector webConnector):base(webConnector){}public IAsynchronousCallback createBestSellersRequest(CSearchModel model, com.amazon.foundation.Internal.IStatusTracker statusTracker)
{bool ok=true;
SAXDescriberHandler describer=null;
WebServiceRequest request=null;
com.amazon.foundation.Internal.WebserviceURL url=KindleWebServiceURLs.getBestSellersURL();
// With page size 10 and page 2, the query becomes the full URL followed by "?pageSize=10&page=2",
// which addClientID then extends.
string requestString=url.getFullURL() + "?pageSize=" + model.getPageSize() + "&page=" + model.getPageNumber();
requestString=this.addClientID(requestString);
// Short-circuiting means a null describer stops createRequest from being called, so request stays
// null and the caller gets null.
ok=ok && (describer=getNewBestSellersDescriber(model))!=null && (request=WebServiceRequest.createRequest(wc, requestString, describer, statusTracker))!=null;
// Timeout and content type are set only on a request that was actually created; both come from the
// same URL entry as the address.
if (request!=null)
{request.SetTimeout(url.getTimeout());
request.SetExpectedContentType("text/xml".ToCharArray());
}return request;
}public static SAXDescriberHandler getNewBestSellersDescriber(CSearchModel model)
{SAXDescriberNode rootNode=null;
SAXDescriberNode totalItemsNode=null;
SAXDescriberNode totalPagesNode=null;
SAXDescriberNode totalReceivedNode=null;
SAXDescriberNode itemsNode=null;
SAXDescriberNode itemNode=null;
SAXDescriberNode asinNode=null;
SAXDescriberNode itemsAttributesNode=null;
SAXDescriberNode coverImageNode=null;
SAXDescriberNode titleNode=null;
SAXDescriberNode authorsNode=null;
SAXDescriberNode ratingNode=null;
SAXDescriberNode shouldPreorderNode=null;
SAXDescriberNode isOrderableNode=null;
SAXDescriberNode priceNode=null;
SAXDescriberNode amountNode=null;
SAXDescriberNode currencyCodeNode=null;
SAXDescriberNode formattedStringNode=null;
SAXDescriberHandler describer=null;
// A single BookDetails instance collects the fields of each Item; AddCallback stores a clone of it
// when the Item closes. It is emptied after each clone, so a field missing from an item stays
// unset instead of keeping the value from the item before.
BookDetails book=new BookDetails();
bool ok=true;
describer=new SAXDescriberHandler();
// The node tree mirrors the XML: Response holds TotalItems, TotalPages, TotalItemsInThisRequest
// and Items; Items holds Item, which holds ASIN and ItemAttributes, whose OurPrice holds Amount,
// CurrencyCode and FormattedString.
rootNode=describer.getRootNode().getNewChild();
// A null child returns null at once, while a failed setName or mapping only clears ok, which is
// checked after the last node.
if (rootNode==null){return null;}ok=ok && rootNode.setName("Response");
totalItemsNode=rootNode.getNewChild();
// The count is parsed as an Int32; text that fails to parse is swallowed and leaves the model's
// total unchanged.
if (totalItemsNode==null){return null;}ok=ok && totalItemsNode.setName("TotalItems")&&totalItemsNode.setContentMapping(new TotalItemSVM(model));
totalPagesNode=rootNode.getNewChild();
if (totalPagesNode==null){return null;}ok=ok && totalPagesNode.setName("TotalPages")&&totalPagesNode.setContentMapping(new TotalPagesSVM(model));
totalReceivedNode=rootNode.getNewChild();
// TotalItemsInThisRequest is the count in this page and is stored as the model's received total,
// separate from TotalItems.
if (totalReceivedNode==null){return null;}ok=ok && totalReceivedNode.setName("TotalItemsInThisRequest")&&totalReceivedNode.setContentMapping(new TotalReceivedSVM(model));
itemsNode=rootNode.getNewChild();
// The Items element's event 2 marks the result list loaded, the same event code that adds each
// Item.
if (itemsNode==null){return null;}ok=ok && itemsNode.setName("Items")&&itemsNode.setTagCallback(2, new LoadedCallback(model));
itemNode=itemsNode.getNewChild();
// Every Item shares the one BookDetails, so its child mappings overwrite the same fields until
// AddCallback clones and clears them.
if (itemNode==null){return null;}ok=ok && itemNode.setName("Item")&&itemNode.setTagCallback(2, new AddCallback(model, book));
asinNode=itemNode.getNewChild();
if (asinNode==null){return null;}ok=ok && asinNode.setName("ASIN")&&asinNode.setContentMapping(new SetAsinSVM(book));
// ItemAttributes has no mapping of its own; it only groups the cover, title, author, rating, order
// and price children.
itemsAttributesNode=itemNode.getNewChild();
if (itemsAttributesNode==null){return null;}ok=ok && itemsAttributesNode.setName("ItemAttributes");
coverImageNode=itemsAttributesNode.getNewChild();
if (coverImageNode==null){return null;}ok=ok && coverImageNode.setName("CoverImage")&&coverImageNode.setContentMapping(new SetCoverUrlSVM(book));
titleNode=itemsAttributesNode.getNewChild();
if (titleNode==null){return null;}ok=ok && titleNode.setName("Title")&&titleNode.setContentMapping(new SetTitleSVM(book));
authorsNode=itemsAttributesNode.getNewChild();
// The whole Authors element text goes into a single author string; there is no per-author child.
if (authorsNode==null){return null;}ok=ok && authorsNode.setName("Authors")&&authorsNode.setContentMapping(new SetAuthorSVM(book));
ratingNode=itemsAttributesNode.getNewChild();
// The rating is parsed with the invariant culture, so "4.5" reads as 4.5 whatever the device
// locale; unparsable text leaves the rating as it was.
if (ratingNode==null){return null;}ok=ok && ratingNode.setName("Rating")&&ratingNode.setContentMapping(new SetRatingSVM(book));
shouldPreorderNode=itemsAttributesNode.getNewChild();
// ShouldPreorder and IsOrderable are read as integers, for example "1" gives 1; a failed parse is
// ignored.
if (shouldPreorderNode==null){return null;}ok=ok && shouldPreorderNode.setName("ShouldPreorder")&&shouldPreorderNode.setContentMapping(new SetIsPreOrderSVM(book));
isOrderableNode=itemsAttributesNode.getNewChild();
if (isOrderableNode==null){return null;}ok=ok && isOrderableNode.setName("IsOrderable")&&isOrderableNode.setContentMapping(new SetIsOrderableSVM(book));
priceNode=itemsAttributesNode.getNewChild();
// OurPrice feeds three book fields: the integer Amount, the currency code and the display string.
if (priceNode==null){return null;}ok=ok && priceNode.setName("OurPrice");
amountNode=priceNode.getNewChild();
// Amount is converted with no surrounding catch, unlike the rating and order flags, so its text
// must parse as an Int32 such as "1299".
if (amountNode==null){return null;}ok=ok && amountNode.setName("Amount")&&amountNode.setContentMapping(new SetPriceValueSVM(book));
currencyCodeNode=priceNode.getNewChild();
if (currencyCodeNode==null){return null;}ok=ok && currencyCodeNode.setName("CurrencyCode")&&currencyCodeNode.setContentMapping(new SetCurrencyCodeSVM(book));
formattedStringNode=priceNode.getNewChild();
// The last node is checked inline, then ok is tested; any earlier failure discards the whole tree
// by returning null.
if (formattedStringNode==null){return null;}if (!ok||!formattedStringNode.setName("FormattedString")||!formattedStringNode.setContentMapping(new SetPriceSVM(book)))
{describer=null;
}return describer;
}}}
