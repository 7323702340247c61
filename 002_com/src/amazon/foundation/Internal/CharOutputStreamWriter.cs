/*
 * Adapts a character output stream so it can be written to with raw bytes. Each byte write is
 * decoded with the named encoding, and the resulting chars are forwarded to the wrapped stream.
 * abort, close and initialize pass straight through. One Decoder is created on the first write and
 * reused afterwards, so a multibyte sequence split across two write calls still decodes correctly.
 */
using System;
using System.Text;
using com.selvano.common.log;

namespace com.amazon.foundation.Internal {
    /// <summary>
    /// <p>Utility class that is used to convert an ICharOutputStream into an IDataOutputStream.</p>
    /// </summary>
    public class CharOutputStreamWriter : IDataOutputStream {

        // charset name (e.g. 'utf-8')
        private string enc;
        // underlying char IO stream
        private ICharOutputStream stream;
        // keeps partial multibyte sequences between write calls
        private Decoder decoder;

        public CharOutputStreamWriter(ICharOutputStream stream, string enc) {
            this.enc = enc;
            this.stream = stream;
        }

        public virtual void abort() {
            stream.abort();
        }

        public virtual bool close() {
            return stream.close();
        }

        public virtual bool initialize() {
            return stream.initialize();
        }

        public virtual int write(sbyte[] buf) {
            return write(buf, 0, buf.Length);
        }

        /// <summary>
        /// Returns len when every decoded char was accepted by the stream. It returns 0 if the
        /// stream wrote fewer chars or if anything threw, including an unknown encoding name.
        /// </summary>
        public virtual int write(sbyte[] buf, int offset, int len) {
            int result = len;
            try {
                if (decoder == null)
                    decoder = System.Text.Encoding.GetEncoding(enc).GetDecoder();
                // Reinterprets the same sbyte array as byte[] through an object cast, which the
                // runtime permits for same-sized element types.
                byte[] bytes = (byte[])(Object)buf;
                // flush=false keeps an incomplete trailing sequence inside the decoder. For
                // example, the first two bytes of a three-byte UTF-8 character yield zero chars
                // now and complete on the next write.
                char[] cbuf = new char[decoder.GetCharCount(bytes, offset, len, false)];
                decoder.GetChars(bytes, offset, len, cbuf, 0, false);
                int written = stream.write(cbuf);
                // Success is measured in chars, because decoding can produce fewer chars than the
                // input bytes.
                if (cbuf.Length != written)
                    result = 0;
            } catch (Exception e) {
                Log.log(Log.LOG_ERROR, "Error writing to ICharOutputStream: ", e);
                result = 0;
            }
            return result;
        }
    }
}
