/*
 * Reads a PDB-format file through an IFileInputStream. The constructor reads the fixed header,
 * takes the record count from it, then reads one entry per record. It keeps both parts in a single
 * header array that PDBUtilities parses for offsets and dates. getRecord reads record i from its
 * own offset up to the next record's offset, or up to the file size for the last record. The
 * stream stays open for these reads until close sets it to null.
 */
namespace com.amazon.system.io.Internal {
    public class InputStreamReadPDB : com.selvano.common.filesystem.ReadPDB {
        /// <summary>
        /// Bytes in the fixed part of the header that comes before the per-record entries.
        /// </summary>
        private const int FIXED_HEADER_SIZE = 78;
        /// <summary>
        /// Bytes in each record's entry in the header.
        /// </summary>
        private const int PER_RECORD_HEADER_SIZE = 8;
        private IFileInputStream fileInputStream;
        /// <summary>
        /// Holds the fixed header followed by all record entries, so its length is 78 + 8 *
        /// recordCount.
        /// </summary>
        private readonly sbyte[] header;
        private readonly int recordCount;
        /// <summary>
        /// Total stream length in bytes; it is also the end offset of the last record.
        /// </summary>
        private readonly int totalSize;
        public InputStreamReadPDB(IFileInputStream finiteInputStream) {
            fileInputStream = finiteInputStream;
            if (finiteInputStream == null) {
                throw new System.IO.IOException("Invalid inputStream");
            }
            // The size must fit in an int. For a larger size the cast changes the value, the
            // comparison fails, and construction stops with an IOException.
            long size = fileInputStream.size();
            totalSize = (int)size;
            if (size != totalSize) {
                throw new System.IO.IOException("Invalid file size");
            }
            // The fixed header is read through a byte[] and then copied into the sbyte[] form that
            // PDBUtilities expects. A read that returns fewer than 78 bytes is reported as an
            // unexpected end of file.
            sbyte[] fixedHeader = new sbyte[FIXED_HEADER_SIZE];
            byte[] fixedBytes = new byte[fixedHeader.Length];
            System.Buffer.BlockCopy(fixedHeader, 0, fixedBytes, 0, fixedHeader.Length);
            if (fileInputStream.Read(fixedBytes, 0, fixedBytes.Length) != FIXED_HEADER_SIZE) {
                throw new System.IO.IOException("Invalid PDB: unexpected end of file");
            }
            System.Buffer.BlockCopy(fixedBytes, 0, fixedHeader, 0, fixedBytes.Length);
            recordCount = com.selvano.common.filesystem.PDBUtilities.getRecordCount(fixedHeader);
            // For example, 10 records give 80 bytes of entries and a 158-byte header.
            int recordHeaderSize = recordCount * PER_RECORD_HEADER_SIZE;
            header = new sbyte[FIXED_HEADER_SIZE + recordHeaderSize];
            System.Array.Copy(fixedHeader, 0, header, 0, FIXED_HEADER_SIZE);
            // The fixed part is copied into headerBytes first, and the entries are read in after
            // it at offset 78. Copying the whole buffer back therefore keeps the fixed part and
            // adds the entries.
            byte[] headerBytes = new byte[header.Length];
            System.Buffer.BlockCopy(header, 0, headerBytes, 0, header.Length);
            if (fileInputStream.Read(headerBytes, FIXED_HEADER_SIZE, recordHeaderSize) != recordHeaderSize) {
                throw new System.IO.IOException("Invalid PDB: unexpected end of file");
            }
            System.Buffer.BlockCopy(headerBytes, 0, header, 0, headerBytes.Length);
        }
        /// <summary>
        /// Logs a failing Close as a warning instead of rethrowing. The stream is set to null
        /// either way, so a second close does nothing.
        /// </summary>
        public virtual void close() {
            if (fileInputStream != null) {
                try {
                    fileInputStream.Close();
                }
                catch (System.IO.IOException ex) {
                    com.selvano.common.log.Log.log(com.selvano.common.log.Log.WARNING, "close error" + ex.Message, ex);
                }
            }
            fileInputStream = null;
        }
        public virtual int fileSize() {
            return totalSize;
        }
        /// <summary>
        /// Returns null once close has run.
        /// </summary>
        public IFileInputStream GetFileInputStream() {
            return fileInputStream;
        }
        public virtual sbyte[] getHeader() {
            return header;
        }
        public virtual int getLastModificationDate() {
            return com.selvano.common.filesystem.PDBUtilities.getLastModificationDate(header);
        }
        /// <summary>
        /// Example with 3 records at offsets 100, 250 and 400 in a 500-byte file: record 1 spans
        /// 250-100 = 150 bytes, and record 2 spans 500-400 = 100 bytes. An offset outside
        /// 0..totalSize, or a start past the end, is logged and gives null. Needs the stream, so it
        /// must be called before close.
        /// </summary>
        public virtual sbyte[] getRecord(int index) {
            try {
                int start = com.selvano.common.filesystem.PDBUtilities.getOffset(header, index);
                int end = index < recordCount - 1 ? com.selvano.common.filesystem.PDBUtilities.getOffset(header, index + 1) : totalSize;
                if (start < 0 || start > end || end > totalSize) {
                    com.selvano.common.log.Log.log(com.selvano.common.log.Log.ERROR, "Wrong offset for record " + index);
                    return null;
                }
                // Moves the stream to the record's start before reading, so records can be fetched
                // in any order.
                fileInputStream.resetAndSkip(start);
                sbyte[] record = new sbyte[end - start];
                fileInputStream.Read((byte[])(object)record, 0, record.Length);
                return record;
            } catch (System.IO.IOException ex) {
                com.selvano.common.log.Log.log(com.selvano.common.log.Log.DEBUG, "InputStreamReadPDB.getRecord", ex);
                return null;
            }
        }
        public virtual int getRecordCount() {
            return recordCount;
        }
    }
}
