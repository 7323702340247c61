/*
 * Downloads queued cover images one at a time and hands each result to the image setter that was
 * queued with it. Covers can be queued only while the executor is idle, and each setter gets a
 * placeholder image in state 1 at once. execute requests the head of the queue; the finish
 * callback posts onCoverRequestFinished to the synchronization context. On success the image goes
 * to its setter, the raw bytes go to the optional serializer, and execute moves on; on failure the
 * counters rise and a delayed callback is scheduled. An empty queue releases the image builder and
 * kills the command.
 */
namespace com.amazon.kcp.application.Internal.commands{using IOException=System.IO.IOException;using NullReferenceException=System.NullReferenceException;using Dimension=com.amazon.system.drawing.Dimension;using DownloadCoverWebserviceClient=com.amazon.kcp.Internal.webservices.DownloadCoverWebserviceClient;using IBookDetails=com.amazon.kcp.store.models.IBookDetails;using ICallback=com.amazon.foundation.ICallback;using IAsynchronousCallback=com.amazon.foundation.Internal.IAsynchronousCallback;using IMetadata=com.amazon.kcp.library.models.Internal.IMetadata;using LinkedList=com.amazon.foundation.util.Internal.LinkedList;using SendOrPostCallback=System.Threading.SendOrPostCallback;using Log=com.selvano.common.log.Log;using MetricsManager=com.amazon.kcp.application.metrics.Internal.MetricsManager;using MetricType=com.amazon.kcp.application.metrics.MetricType;using SynchronizationContextUtilities=com.amazon.winphone.util.SynchronizationContextUtilities;public class CDownloadCoversCommand : CCommand
{private const int MAX_CONSECUTIVE_FAILURES_SAME_COVER=2;
/// <summary>
/// The total counter resets only on a successful download, so failures spread over skipped covers
/// still add up.
/// </summary>
private const int MAX_CONSECUTIVE_FAILURES_TOTAL=4;
/// <summary>
/// A retry or a skip waits this long, in milliseconds, through the delayed callback factory before
/// the next attempt.
/// </summary>
private const long RETRY_DELAY_MS=5000L;
private class CoverRequestFinishedCallback:ICallback
{private CDownloadCoversCommand command;
public CoverRequestFinishedCallback(CDownloadCoversCommand command){this.command=command;
}public void execute(){SynchronizationContextUtilities.Instance.Post(new SendOrPostCallback((object o) => {
command.onCoverRequestFinished();
}));
}}private class CoverToDownload
{private IImageSetter imageSetter;
private string nonResizedCoverUrl;
public CoverToDownload(string nonResizedCoverUrl, IImageSetter imageSetter){this.nonResizedCoverUrl=nonResizedCoverUrl;
this.imageSetter=imageSetter;
}public IImageSetter getImageSetter(){return imageSetter;
}public string getNonResizedCoverUrl(){return nonResizedCoverUrl;
}}private IDataSerializer coverSerializer;
private IDelayedCallbackFactory delayedCallbackFactory;
private DownloadCoverWebserviceClient downloadCoverWebClient;
private IStreamedImageBuilder imageBuilder;
private Dimension maxDimension;
private int numConsecutiveFailuresSameCover;
private int numConsecutiveFailuresTotal;
private ICallback requestCallback;
/// <summary>
/// Entries leave the queue only on success, on a skip or in the null-reference handler, so a retry
/// requests the same head again.
/// </summary>
private LinkedList coverUrlsToDownload=new LinkedList();
public CDownloadCoversCommand(com.amazon.foundation.Internal.net.LightWebConnector webConnector, IStreamedImageBuilder imageBuilder, IDelayedCallbackFactory delayedCallbackFactory, Dimension maxDimension){downloadCoverWebClient=new DownloadCoverWebserviceClient(webConnector);
this.imageBuilder=imageBuilder;
this.delayedCallbackFactory=delayedCallbackFactory;
this.maxDimension=maxDimension;
requestCallback=new CDownloadCoversCommand.CoverRequestFinishedCallback(this);
}public void addBookDetailsCoversToDownload(IBookDetails bookDetails)
{if (bookDetails!=null)
{addCoversToDownload(bookDetails.getCoverUrl(), bookDetails);
}}public void addCoversToDownload(string nonResizedCoverUrl, IImageSetter imageSetter)
{Log.logAssert(!this.executor.isRunning(), "The command is still running !");
// A null or empty URL queues nothing and leaves the setter's image untouched.
if (nonResizedCoverUrl!=null&&nonResizedCoverUrl.Length>0)
{CDownloadableImage downloadedImage=new CDownloadableImage(null);
downloadedImage.setDownloadState(1);
imageSetter.setImage(downloadedImage);
coverUrlsToDownload.add(new CDownloadCoversCommand.CoverToDownload(nonResizedCoverUrl, imageSetter));
}}public void addMetadataCoversToDownload(IMetadata metaData)
{if (metaData!=null)
{addCoversToDownload(metaData.getCoverUrl(), metaData);
}}public override void execute()
{if (!this.executor.isRunning())
{if (coverUrlsToDownload.isEmpty())
{this.imageBuilder.release();
kill();
return;
}CDownloadCoversCommand.CoverToDownload coverToDownload=(CDownloadCoversCommand.CoverToDownload)coverUrlsToDownload.getFirst();
Log.logAssert(!(coverToDownload==null), "No cover to download !");
if (coverToDownload!=null)
{IAsynchronousCallback downloadCoverRequest=downloadCoverWebClient.createDownloadCoverRequest(coverToDownload.getNonResizedCoverUrl(), maxDimension, imageBuilder, null);
this.executor.execute(downloadCoverRequest, requestCallback);
}}}private void onCoverRequestFinished()
{try
{sbyte[] imageData=this.executor.hasError()?null:this.imageBuilder.getImageData();
if (imageData==null)
{this.numConsecutiveFailuresTotal++;
this.numConsecutiveFailuresSameCover++;
this.imageBuilder.release();
// Reaching the total limit ends the command with no retry scheduled.
if (this.numConsecutiveFailuresTotal>=MAX_CONSECUTIVE_FAILURES_TOTAL)
{Log.log(Log.ERROR, "Cover download failed a total of " + this.numConsecutiveFailuresTotal + " times in a row, giving up");
MetricsManager.getInstance().reportMetric("DownloadCoversCommand", "DownloadCoversError", MetricType.ERROR);
setError(true);
kill();
}else 
{if (this.numConsecutiveFailuresSameCover>=MAX_CONSECUTIVE_FAILURES_SAME_COVER)
{Log.log(Log.ERROR, "Cover download failed " + this.numConsecutiveFailuresSameCover + " times for THIS cover; skipping this cover");
coverUrlsToDownload.removeFirst();
this.numConsecutiveFailuresSameCover=0;
}else 
{Log.log(Log.WARNING, "Cover download failed, retrying...");
}delayedCallbackFactory.createDelayedCallack(RETRY_DELAY_MS, this).execute();
}}else 
{this.numConsecutiveFailuresTotal=0;
this.numConsecutiveFailuresSameCover=0;
// The decoded image is limited to maxDimension, while the serializer below receives the original
// bytes.
com.amazon.system.drawing.Image image=imageBuilder.getImage(this.maxDimension);
bool shouldSerialize=true;
CDownloadableImage downloadedImage=new CDownloadableImage(image);
// An image 1 pixel wide or tall, such as 1x1, gets state 3 and is not serialized, but it is still
// removed from the queue and handed to its setter.
if (image.getWidth()<=1||image.getHeight()<=1)
{downloadedImage.setDownloadState(3);
shouldSerialize=false;
}else 
{downloadedImage.setDownloadState(2);
}CDownloadCoversCommand.CoverToDownload coverToDownload=(CDownloadCoversCommand.CoverToDownload)coverUrlsToDownload.removeFirst();
coverToDownload.getImageSetter().setImage(downloadedImage);
// The serializer is optional; without one, downloaded covers are only set on their setters, and
// stored bytes are keyed by the non-resized URL.
if (this.coverSerializer!=null)
{if (shouldSerialize)
{this.coverSerializer.serialize(imageData, coverToDownload.getNonResizedCoverUrl());
}}this.imageBuilder.release();
// Calling execute again starts the next cover, or ends the command once the queue is empty.
execute();
}}catch (NullReferenceException)
{Log.log(Log.ERROR, "Cover download failed " + this.numConsecutiveFailuresSameCover + " times for THIS cover; skipping this cover");
// A null reference during handling drops the current cover and moves on; the total failure count
// is left unchanged.
if (this.coverUrlsToDownload!=null)
{coverUrlsToDownload.removeFirst();
}this.numConsecutiveFailuresSameCover=0;
this.imageBuilder.release();
execute();
}}public void setDataSerializer(IDataSerializer serializer)
{this.coverSerializer=serializer;
}}}
