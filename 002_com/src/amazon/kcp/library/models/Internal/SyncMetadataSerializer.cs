/*
 * Snapshots the entries of a sync result when it is constructed, and later, in run, streams them
 * out as one XML document. run gets its file through FileSystemHelper.outputStreamFromFile and
 * writes each tag and value as a separate UTF-8 chunk through WriteToStream. It then flushes and
 * closes the stream. The task control is started before the file is opened and ended in the outer
 * finally, so the task manager sees the task end even when writing fails.
 */
using System;
using System.IO;
using System.Text;
using com.amazon.foundation.Internal;
using com.amazon.kcp.Internal.webservices;
using com.amazon.system.io;
using com.amazon.system.io.Internal;
using com.amazon.winphone.util;
using com.selvano.common.log;
using com.selvano.common.parser;

namespace com.amazon.kcp.library.models.Internal
{
    /// <summary>
    /// Writes the sync time and the add/update list of ISyncMetadata to path as XML. The runnable
    /// shows up in the task manager as an IO task. The list's entries are taken when it is made, on
    /// the caller's thread, because run writes them on a thread of its own while the list may change.
    /// </summary>
    public class SyncMetadataSerializer : Runnable
    {
        /// <summary>
        /// Used only in run, to open the target file at path.
        /// </summary>
        private IFileConnectionFactory fileConnection;
        private string path;
        /// <summary>
        /// Still read in run for the sync time, so that value is taken when run executes, not when
        /// the serializer is built.
        /// </summary>
        private ISyncMetadata syncMetadata;
        /// <summary>
        /// run reads only this array, never the live result list.
        /// </summary>
        private IMetadata[] entries;

        public SyncMetadataSerializer(ISyncMetadata syncMetadata, IFileConnectionFactory fileConnection, string path)
        {
            this.syncMetadata = syncMetadata;
            // The array is sized to the list's count at this moment, so entries added to the list
            // later are not written.
            entries = new IMetadata[syncMetadata.getResultList().getCount()];
            for (int i = 0; i < entries.Length; i++)
            {
                entries[i] = (IMetadata)syncMetadata.getResultList().get(i);
            }
            this.fileConnection = fileConnection;
            this.path = path;
        }

        public void run()
        {
            const string sourceTag = "SyncMetadataSerializer";

            TaskManager.TaskControl taskControl = TaskManager.getInstance().createTaskControl(sourceTag, TaskManager.TaskType.IO);
            taskControl.Start();

            try
            {
                // Passing true creates the file when it is missing. A null stream means the open
                // failed and the helper already logged it; all writing is then skipped and only
                // the task is ended.
                Stream outputStream = FileSystemHelper.outputStreamFromFile(fileConnection, path, true);

                if (outputStream != null)
                {
                    IMetadata[] list = entries;
                    // Yield gives the task manager a point to switch work: once before the header,
                    // once per entry and once per publisher, but not per author.
                    taskControl.Yield();          
                    WriteToStream(outputStream, "<response>");

                    // Tags are built by string concatenation; only the values go through
                    // html_entities_encode, never the tag names.
                    WriteToStream(outputStream, "<sync_time>" + TernaryTree.html_entities_encode(syncMetadata.getSyncTime()) + "</sync_time>");                        

                    WriteToStream(outputStream, "<add_update_list>");

                    // An empty snapshot still gives a complete document, with an empty
                    // add_update_list element.
                    for (int count = list.Length, index = 0; index < count; index++)
                    {
                        taskControl.Yield();

                        WriteToStream(outputStream, "<meta_data>");
                        // asin
                        WriteToStream(outputStream, "<ASIN>" + TernaryTree.html_entities_encode(list[index].getAsin()) + "</ASIN>");

                        // title
                        WriteToStream(outputStream, "<title>" + TernaryTree.html_entities_encode(list[index].getTitle()) + "</title>");

                        // authors
                        WriteToStream(outputStream, "<authors>");
                        for (int authorIndex = 0; authorIndex < list[index].getAuthors().Count; authorIndex++)
                        {
                            WriteToStream(outputStream, "<author>" +
                                    TernaryTree.html_entities_encode(list[index].getAuthors()[authorIndex]) + "</author>");
                        }
                        WriteToStream(outputStream, "</authors>");

                        // publishers
                        WriteToStream(outputStream, "<publishers>");
                        for (int publisherIndex = 0; publisherIndex < list[index].getPublishers().Count; publisherIndex++)
                        {
                            taskControl.Yield();
                            WriteToStream(outputStream, "<publisher>" +
                                    TernaryTree.html_entities_encode(list[index].getPublishers()[publisherIndex]) + "</publisher>");
                        }
                        WriteToStream(outputStream, "</publishers>");

                        // publication_date
                        WriteToStream(outputStream, "<publication_date>" + TernaryTree.html_entities_encode(list[index].getPublicationDate()) + "</publication_date>");

                        // content_cde_type
                        WriteToStream(outputStream, "<cde_contenttype>" + TernaryTree.html_entities_encode(list[index].getCdeContentType()) + "</cde_contenttype>");

                        // content_type
                        WriteToStream(outputStream, "<content_type>" + TernaryTree.html_entities_encode(list[index].getContentType()) + "</content_type>");

                        WriteToStream(outputStream, "</meta_data>");
                    }
                    WriteToStream(outputStream, "</add_update_list>");

                    WriteToStream(outputStream, "</response>");

                    // Flush and close errors are logged and not rethrown. The inner finally closes
                    // the stream even when Flush fails.
                    try
                    {
                        outputStream.Flush();
                    }
                    catch (IOException e)
                    {
                        Log.log(Log.LOG_ERROR, "Flush stream error", e);
                    }
                    finally
                    {
                        try
                        {
                            outputStream.Close();
                        }
                        catch (IOException e)
                        {
                            Log.log(Log.LOG_WARNING, "close error" + e.Message, e);
                        }
                    }
                }
            }
            finally
            {
                taskControl.End();
            }
        }

        /// <summary>
        /// Encodes the piece as UTF-8 and writes all of its bytes. An IOException is logged and
        /// swallowed, so run goes on with the next piece.
        /// </summary>
        private void WriteToStream(Stream stream, String inputString)
        {
            try
            {
                stream.Write(Encoding.UTF8.GetBytes(inputString), 0, Encoding.UTF8.GetBytes(inputString).Length);
            }
            catch (IOException e)
            {
                Log.log(Log.LOG_ERROR, "Error writing stream", e);
            }
        }
    }
}
