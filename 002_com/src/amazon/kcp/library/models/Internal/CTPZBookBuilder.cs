/*
 * Opens a TPZBook and unlocks it for this device. The book's "keys" metadata is split on commas,
 * the metadata value for each listed key is read as bytes, and these go with the device's security
 * data to Security.getPids, which returns candidate PIDs. The candidates are offered to setPID in
 * turn, and the book is returned only once one of them is accepted; otherwise a DRMException is
 * thrown.
 */
using System;
using Com.Amazon.System.Io;
using com.amazon.foundation.util.Internal;
using com.amazon.system.io;
using com.amazon.system.security;
using com.amazon.topaz;
using com.amazon.topaz.exception;

namespace com.amazon.kcp.library.models.Internal
{
    public class CTPZBookBuilder
    {
        public static TPZBook build(IFileInputStream mask, InflaterFactory inflaterFactory, Security deviceInfo, long memorySize)
        {
            TPZBook book = new TPZBook(mask, inflaterFactory, memorySize);
            String tamperKeys = book.getMetadata("keys");
            sbyte[][] tamperValues = getTamperProofValues(getTamperProofKeysList(tamperKeys), book);
            // Besides the per-key values, the whole keys string is also passed, as UTF-8 bytes, so
            // getPids gets both the key names and their values.
            String[] books = Security.getPids(deviceInfo.getSHA1MessageDigest(), deviceInfo.getBase64(), deviceInfo.getPID(), deviceInfo.getDeviceSerialNumber(), deviceInfo.getAccountSecrets(), (sbyte[])(object)System.Text.Encoding.UTF8.GetBytes(tamperKeys), tamperValues);
            bool isValid = false;
            // Stops at the first PID that setPID accepts; a candidate that could not be made (null) is skipped.
            for (int index = 0; !isValid && index < books.Length; index++)
            {
                isValid = books[index] != null && book.setPID((sbyte[])(object)System.Text.Encoding.UTF8.GetBytes(books[index]));
            }
            if(!isValid)
            {
                throw new DRMException("Unable to open book. due to DRM unvalid !");
            }

            return book;
        }

        /// <summary>
        /// Splits a comma-separated list and drops only an empty final piece. For example, "a,b,c"
        /// gives [a, b, c], "a,,b" keeps the empty middle piece as [a, "", b], and "a,b," gives [a,
        /// b].
        /// </summary>
        private static ArrayList getTamperProofKeysList(String keys)
        {
            int start;
            int end = keys.IndexOf(',');
            start = 0;
            ArrayList list = new ArrayList();
            while (end != -1L)
            {
                list.add(keys.Substring(start, end - start));
                start = end + System.Convert.ToInt32(1);
                end = keys.IndexOf(',', start);
            }

            String lastKey = keys.Substring(start);
            if (lastKey != null && lastKey.Length > 0)
                list.add(lastKey);

            return list;
        }

        /// <summary>
        /// Builds one byte array per key, in list order, so row i belongs to key i. Each row holds
        /// the UTF-8 bytes of the book's metadata for that key, converted to signed bytes.
        /// </summary>
        private static sbyte[][] getTamperProofValues(ArrayList keyList, TPZBook book)
        {
            sbyte[][] tamperValues = new sbyte[keyList.count][];
            for (int index = 0; index < keyList.count; index++)
            {
                String value = book.getMetadata((String)keyList[index]);
                try
                {
                    tamperValues[index] = Array.ConvertAll(System.Text.Encoding.UTF8.GetBytes(value), b => (sbyte)b);
                }
                catch (System.IO.IOException)
                {
                    tamperValues[index] = null;
                }
            }
            return tamperValues;
        }
    }
}
