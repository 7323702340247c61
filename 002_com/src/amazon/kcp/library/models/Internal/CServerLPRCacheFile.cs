/*
 * Stores a position number and a message string in a small XML file reached through an
 * IFileConnectionFactory, and reads them back. save builds the XML as separate UTF-8 pieces, a
 * cacheLPR element holding version, position and message, each value passed through
 * TernaryTree.html_entities_encode, and writes them to the output stream in order. load reads the
 * position and then the message from the file into fields that getPosition and getMessage return.
 * save takes its values as arguments and does not touch those fields, so the getters report only
 * what load last read.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using com.amazon.foundation.util;
using com.amazon.system.io;
using com.amazon.system.io.Internal;
using com.amazon.topaz;
using com.amazon.topaz.exception;
using com.selvano.common.log;
using com.selvano.common.net;
using com.selvano.common.parser;
using com.selvano.common.library;

namespace com.amazon.kcp.library.models.Internal
{
    public class CServerLPRCacheFile
    {
        private string fileName;
        internal IFileConnectionFactory fileSystem;
        private string message;
        private int position;
        /// <summary>
        /// Written into every saved file as the version element; load does not read it back.
        /// </summary>
        private int version = 1;

        public CServerLPRCacheFile(string fileName, IFileConnectionFactory fileSystem)
        {
            this.fileName = fileName;
            this.fileSystem = fileSystem;
        }

        public String getMessage()
        {
            return message;
        }

        public int getPosition()
        {
            return position;
        }

        public bool load()
        {
            bool ret = false;
            System.IO.Stream stream;
            // When the file cannot be opened as a stream, load returns false and leaves position
            // and message as they were.
            stream = FileSystemHelper.inputStreamFromFile(fileSystem, fileName);
            if (stream == null)
            {
                return false;
            }
            XmlQuickReader xmlReader = new XmlQuickReader(new StringStream(stream));
            // Each jumpTo result is combined with &=, so load returns true only when both the
            // position and the message element were found.
            ret = xmlReader.jumpTo("position");
            position = Int32.Parse(xmlReader.value());
            ret &= xmlReader.jumpTo("message");
            message = xmlReader.value();
            // A failure to close is logged and asserted in debug builds but does not change the
            // result.
            try
            {
                stream.Close();
            }
            catch (System.IO.IOException e)
            {
                System.Diagnostics.Debug.Assert(false);
                Log.log(Log.ERROR, "Close stream error", e);
            }
            return ret;
        }

        /// <summary>
        /// Writes the arguments, not the fields: position and message keep the values from the last
        /// load.
        /// </summary>
        public bool save(int position, String message)
        {
            System.IO.Stream outStream = FileSystemHelper.outputStreamFromFile(fileSystem, fileName, true);
            bool ret = false;

            // A null message is written as an empty message element rather than left out.
            if (message == null)
            {
                message = "";
            }

            if (outStream != null)
            {
                try
                {
                    System.Text.UTF8Encoding encoding = new UTF8Encoding();

                    // The pieces go out in this order: the opening cacheLPR tag, then version,
                    // position and message each with its closing tag, then the closing cacheLPR
                    // tag, with no XML declaration and no whitespace between them.
                    String data = "<cacheLPR>";
                    outStream.Write(encoding.GetBytes(data), 0, encoding.GetBytes(data).Length);
                    data = "<version>" + TernaryTree.html_entities_encode(System.Convert.ToString(this.version)) + "</version>";
                    outStream.Write(encoding.GetBytes(data), 0, encoding.GetBytes(data).Length);
                    data = "<position>" + TernaryTree.html_entities_encode(System.Convert.ToString(position)) + "</position>";
                    outStream.Write(encoding.GetBytes(data), 0, encoding.GetBytes(data).Length);
                    data = "<message>" + TernaryTree.html_entities_encode(message) + "</message>";
                    outStream.Write(encoding.GetBytes(data), 0, encoding.GetBytes(data).Length);
                    data = "</cacheLPR>";
                    outStream.Write(encoding.GetBytes(data), 0, encoding.GetBytes(data).Length);
                    // ret becomes true only once every piece was written and flushed; an
                    // IOException on any write leaves it false.
                    outStream.Flush();
                    ret = true;
                }
                catch (System.IO.IOException e)
                {
                    System.Diagnostics.Debug.Assert(false);
                    Log.log(Log.ERROR, "Stream error", e);
                    ret = false;
                }
                finally
                {
                    // The stream is closed whenever it was opened; a close failure is logged as a
                    // warning and leaves ret as the try block set it.
                    try
                    {
                        outStream.Close();
                    }
                    catch (System.IO.IOException e)
                    {
                        System.Diagnostics.Debug.Assert(false);
                        Log.log(Log.WARNING, "close error", e);
                    }
                }
            }
            // False when the output stream could not be opened or a write failed.
            return ret;
        }
    }
}
