/*
 * Builds signed GET requests for library sync metadata and the describer tree that parses their
 * XML into an ISyncMetadata model. A request can be prepared early by primeSyncMetadataRequest and
 * held in primedRequest; createSyncMetadataRequest takes it once, clearing the field, or builds a
 * new one, then attaches the status tracker and freshly signed headers. Parsing fills one shared
 * MetaData: each meta_data element empties it on event 0, and on event 2 a clone is added to the
 * result list (add_update_list) or the instance is handed to remove (removal_list). Sync time,
 * annotation status and request intervals are written straight to the model.
 */
namespace com.amazon.kcp.Internal.webservices{using IOException=System.IO.IOException;using Convert=System.Convert;using Exception=System.Exception;using LightWebConnector=com.amazon.foundation.Internal.net.LightWebConnector;using URLEncoder=com.selvano.common.util.URLEncoder;using EventProviderCallback=com.amazon.foundation.Internal.EventProviderCallback;using GenericCallback=com.amazon.foundation.Internal.GenericCallback;using IStatusTracker=com.amazon.foundation.Internal.IStatusTracker;using StringValueMapping=com.amazon.foundation.Internal.StringValueMapping;using WebserviceURL=com.amazon.foundation.Internal.WebserviceURL;using SAXDescriberHandler=com.amazon.foundation.Internal.parser.xml.SAXDescriberHandler;using SAXDescriberNode=com.amazon.foundation.Internal.parser.xml.SAXDescriberNode;using AuthenticationManager=com.amazon.kcp.application.AuthenticationManager;using ISyncMetadata=com.amazon.kcp.library.models.Internal.ISyncMetadata;using MetaData=com.amazon.kcp.library.models.Internal.MetaData;using com.amazon.winphone.util;using Log=com.selvano.common.log.Log;public class SyncMetadataWebService : KindleStoreWebServiceClient
{private WebServiceRequest primedRequest;
/// <summary>
/// The request is addressed by the base URL plus the relative sync path, which getSyncURL builds
/// from the model's last sync time.
/// </summary>
public SyncMetadataWebService(LightWebConnector wc):base(wc){primedRequest=null;}private WebServiceRequest createProtoSyncMetadataRequest(ISyncMetadata model, IStatusTracker statusTracker)
{WebserviceURL url=KindleWebServiceURLs.getSyncMetadataURL();
// An empty sync time leaves the path as is; otherwise "?last_sync_time=" and the URL-encoded time
// are appended, so "a b" is sent encoded rather than raw.
string relativeSyncMetadataURL=getSyncURL(model.getSyncTime(), url.getPath());
SAXDescriberHandler describer=getNewSyncMetadataDescriber(model);
// No request is made without a describer, since the response could not be parsed.
if (describer==null){return null;}WebServiceRequest smwsRequest=WebServiceRequest.createRequest(this.wc, url.getBaseURL() + relativeSyncMetadataURL, describer, statusTracker, 1);
if (smwsRequest!=null)
{smwsRequest.SetTimeout(url.getTimeout());
smwsRequest.SetExpectedContentType("text/xml".ToCharArray());
}return smwsRequest;
}public WebServiceRequest createSyncMetadataRequest(AuthenticationManager authenticationManager, ISyncMetadata model, IStatusTracker statusTracker)
{string relativeSyncMetadataURL=getSyncURL(model.getSyncTime(), KindleWebServiceURLs.getSyncMetadataURL().getPath());
// Headers are signed for the GET, the relative path with its query, and an empty body, and are
// computed on every call, even when a primed request is reused.
com.amazon.winphone.util.Hashtable<string, string> headers=generateSignedHeaders(authenticationManager, "GET", relativeSyncMetadataURL, "");
WebServiceRequest smwsRequest=this.primedRequest;
// Clearing the field hands a primed request out only once; the next call builds a new one unless
// priming happens again.
this.primedRequest=null;
if (smwsRequest==null)
{smwsRequest=createProtoSyncMetadataRequest(model, statusTracker);
}if (smwsRequest!=null)
{smwsRequest.setStatusTracker(statusTracker);
smwsRequest.addHeaders(headers);
}return smwsRequest;
}public static SAXDescriberHandler getNewSyncMetadataDescriber(ISyncMetadata model)
{SAXDescriberNode rootNode=null;
SAXDescriberNode syncTimeNode=null;
SAXDescriberNode addUpdateListNode=null;
SAXDescriberNode metaDataNode=null;
SAXDescriberNode asinNode=null;
SAXDescriberHandler describer=null;
// This one MetaData is shared by the add and removal lists and is reset at the start of each
// meta_data element.
MetaData metaData=new MetaData();
bool ok=true;
describer=new SAXDescriberHandler();
rootNode=describer.getRootNode().getNewChild();
if (rootNode==null){return null;}ok=ok&&rootNode.setName("response");
syncTimeNode=rootNode.getNewChild();
// The raw sync_time text is stored on the model, where the next getSyncURL call uses it as
// last_sync_time.
if (syncTimeNode==null){return null;}ok=ok&&syncTimeNode.setName("sync_time")&&syncTimeNode.setContentMapping(new StringValueMapping(new com.amazon.foundation.Internal.EventProviderCallback<string>(delegate (string value)
{model.setSyncTime(value);
})));
addUpdateListNode=rootNode.getNewChild();
// Event 2 on add_update_list marks the result list loaded; removal_list does the same further
// down.
if (addUpdateListNode==null){return null;}ok=ok&&addUpdateListNode.setName("add_update_list")&&addUpdateListNode.setTagCallback(2, new GenericCallback(new EventProviderCallback(() => {
model.getResultList().setLoaded();
})));
metaDataNode=addUpdateListNode.getNewChild();
// A clone is added because the same MetaData is emptied and refilled for the next meta_data
// element.
ok=ok&&metaDataNode.setName("meta_data") && metaDataNode.setTagCallback(2, new GenericCallback(new EventProviderCallback(() => {
model.getResultList().add(metaData.cloneModel());
}))) && metaDataNode.setTagCallback(0, new GenericCallback(new EventProviderCallback(() => {
metaData.empty();
})));
// asinNode is reused for every field node; each getNewChild on metaDataNode adds another sibling
// under meta_data.
asinNode=metaDataNode.getNewChild();
if (asinNode==null){return null;}ok=ok&&asinNode.setName("ASIN")&&asinNode.setContentMapping(new StringValueMapping(new com.amazon.foundation.Internal.EventProviderCallback<string>(delegate (string value)
{metaData.setAsin(value);
})));
asinNode=metaDataNode.getNewChild();
if (asinNode==null){return null;}ok=ok&&asinNode.setName("title")&&asinNode.setContentMapping(new StringValueMapping(new com.amazon.foundation.Internal.EventProviderCallback<string>(delegate (string value)
{metaData.setTitle(value);
})));
asinNode=metaDataNode.getNewChild();
if (asinNode==null){return null;}ok=ok&&asinNode.setName("publication_date")&&asinNode.setContentMapping(new StringValueMapping(new com.amazon.foundation.Internal.EventProviderCallback<string>(delegate (string value)
{metaData.setPublicationDate(value);
})));
asinNode=metaDataNode.getNewChild();
if (asinNode==null){return null;}ok=ok&&asinNode.setName("cde_contenttype")&&asinNode.setContentMapping(new StringValueMapping(new com.amazon.foundation.Internal.EventProviderCallback<string>(delegate (string value)
{metaData.setCdeContentType(value);
})));
asinNode=metaDataNode.getNewChild();
if (asinNode==null){return null;}ok=ok&&asinNode.setName("content_type")&&asinNode.setContentMapping(new StringValueMapping(new com.amazon.foundation.Internal.EventProviderCallback<string>(delegate (string value)
{metaData.setContentType(value);
})));
asinNode=metaDataNode.getNewChild();
if (asinNode==null){return null;}ok=ok&&asinNode.setName("authors");
// addAuthor appends, so two author elements inside authors give the item two authors, kept until
// the next meta_data empties it.
asinNode=asinNode.getNewChild();
if (asinNode==null){return null;}ok=ok&&asinNode.setName("author")&&asinNode.setContentMapping(new StringValueMapping(new com.amazon.foundation.Internal.EventProviderCallback<string>(delegate (string value)
{metaData.addAuthor(value);
})));
asinNode=metaDataNode.getNewChild();
if (asinNode==null){return null;}ok=ok&&asinNode.setName("publishers");
asinNode=asinNode.getNewChild();
// Publishers accumulate the same way, one addPublisher call per publisher element.
if (asinNode==null){return null;}ok=ok&&asinNode.setName("publisher")&&asinNode.setContentMapping(new StringValueMapping(new com.amazon.foundation.Internal.EventProviderCallback<string>(delegate (string value)
{metaData.addPublisher(value);
})));
SAXDescriberNode removalListNode=rootNode.getNewChild();
if (removalListNode==null){return null;}ok=ok&&removalListNode.setName("removal_list")&&removalListNode.setTagCallback(2, new GenericCallback(new EventProviderCallback(() => {
model.getResultList().setLoaded();
})));
// The removal list gets its own meta_data node, with separate callbacks that reuse the shared
// MetaData.
metaDataNode=removalListNode.getNewChild();
ok=ok&&metaDataNode.setName("meta_data") && metaDataNode.setTagCallback(2, new GenericCallback(new EventProviderCallback(() => {
// The shared instance itself, not a clone, is passed to remove, filled with only ASIN and content
// type.
model.remove(metaData);
}))) && metaDataNode.setTagCallback(0, new GenericCallback(new EventProviderCallback(() => {
metaData.empty();
})));
asinNode=metaDataNode.getNewChild();
if (asinNode==null){return null;}ok=ok&&asinNode.setName("ASIN")&&asinNode.setContentMapping(new StringValueMapping(new com.amazon.foundation.Internal.EventProviderCallback<string>(delegate (string value)
{metaData.setAsin(value);
})));
asinNode=metaDataNode.getNewChild();
if (asinNode==null){return null;}ok=ok&&asinNode.setName("cde_contenttype")&&asinNode.setContentMapping(new StringValueMapping(new com.amazon.foundation.Internal.EventProviderCallback<string>(delegate (string value)
{metaData.setCdeContentType(value);
})));
SAXDescriberNode annSyncStatusNode=null;
annSyncStatusNode=rootNode.getNewChild();
// The status and both intervals are parsed as Int32; a parse failure is swallowed and leaves the
// model's value unchanged.
if (annSyncStatusNode==null){return null;}ok=ok&&annSyncStatusNode.setName("annotation_sync_status")&&annSyncStatusNode.setContentMapping(new StringValueMapping(new com.amazon.foundation.Internal.EventProviderCallback<string>(delegate (string value)
{try
{model.setAnnotationSyncStatus(Convert.ToInt32(value));
}catch (Exception){}
})));
SAXDescriberNode minTodoItemRequestIntervalNode=null;
minTodoItemRequestIntervalNode=rootNode.getNewChild();
if (minTodoItemRequestIntervalNode==null){return null;}ok=ok&&minTodoItemRequestIntervalNode.setName("min_todo_item_request_interval")&&minTodoItemRequestIntervalNode.setContentMapping(new StringValueMapping(new com.amazon.foundation.Internal.EventProviderCallback<string>(delegate (string value)
{try
{model.setMinTodoItemRequestInterval(Convert.ToInt32(value));
}catch (Exception){}
})));
SAXDescriberNode minSyncMetadataRequestIntervalNode=null;
minSyncMetadataRequestIntervalNode=rootNode.getNewChild();
// The last node is checked inline, then ok; any earlier failure returns null instead of a partial
// tree.
if (minSyncMetadataRequestIntervalNode==null){return null;}if (!ok||!minSyncMetadataRequestIntervalNode.setName("min_sync_metadata_request_interval")||!minSyncMetadataRequestIntervalNode.setContentMapping(new StringValueMapping(new com.amazon.foundation.Internal.EventProviderCallback<string>(delegate (string value)
{try
{model.setMinSyncMetadataRequestInterval(Convert.ToInt32(value));
}catch (Exception){}
}))))
{describer=null;
}return describer;
}private string getSyncURL(string syncTime, string syncURL)
{if (syncTime.Length>0)
{return syncURL + "?last_sync_time=" + URLEncoder.encode(syncTime);
}return syncURL;
}public void primeSyncMetadataRequest(ISyncMetadata model)
{if (this.primedRequest==null)
{this.primedRequest=createProtoSyncMetadataRequest(model, null);
// A request is primed only when none is held; it is built with a null tracker, which
// createSyncMetadataRequest fills in later.
if (this.primedRequest!=null)
{this.primedRequest.prime();
}}}}}
