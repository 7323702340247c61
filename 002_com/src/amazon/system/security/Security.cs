/*
 * Base class for platform security providers, with shared static helpers that derive identifier
 * strings. crc32 uses a table built once in the static constructor. generatePID folds a seed into
 * a fixed-length string drawn from a 34-character alphabet, and getChecksumedPID appends two
 * alphabet characters computed from a CRC of its input. getPids builds an array of identifiers
 * through getPid, hashing a device serial number, account secrets and extra key data with the
 * supplied digest and Base64 encoder. Subclasses supply those platform pieces through the abstract
 * members.
 */
namespace com.amazon.system.security {
    public abstract class Security {
        public const int STORAGE_TYPE_CDROM = 1;
        public const int STORAGE_TYPE_FIXED = 3;
        public const int STORAGE_TYPE_RAMDISK = 4;
        public const int STORAGE_TYPE_REMOTE = 5;
        public const int STORAGE_TYPE_REMOVABLE = 2;
        public const int STORAGE_TYPE_UNKNOW = 0;
        private static readonly char[] BASE34_MODIF = new char[] {'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'I', 'J', 'K', 'L', 'M', 'N', 'P', 'Q', 'R', 'S', 'T', 'U', 'V', 'W', 'X', 'Y', 'Z', '1', '2', '3', '4', '5', '6', '7', '8', '9'};
        private static readonly int[] CRC_TABLE = new int[256];

        static Security() {
            int count = CRC_TABLE.Length;
            // Each of the 256 entries starts as its own index. It is then shifted right eight
            // times, XOR-ing in the fixed constant whenever the bit shifted out is 1.
            for (int index = 0; index < count; index++) {
                CRC_TABLE[index] = index;
                for (int bit = 0; bit < 8; bit++) {
                    if ((CRC_TABLE[index] & 1) == 0) {
                        CRC_TABLE[index] = CRC_TABLE[index] >> 1;
                    } else {
                        CRC_TABLE[index] = (-306674912) ^ (CRC_TABLE[index] >> 1);
                    }
                }
            }
        }

        protected internal Security() {
            
        }

        protected internal static int crc32(sbyte[] buffer) {
            int crc = 0;
            int index = 0;
            int length = buffer.Length;
            while (index < length) {
                // Mixes each byte into the low eight bits of the running value, looks up the
                // table, and XORs the result with the running value shifted right by 8. The start
                // value is 0 and no final XOR is applied, so an empty buffer gives 0.
                crc = CRC_TABLE[(crc ^ buffer[index]) & 255] ^ (crc >> 8);
                index++;
            }

            return crc;
        }

        public virtual int customDrmOnly() {
            return -1;
        }

        public static string generatePID(string seed, int outLength) {
            int seedLength = seed.Length;
            sbyte[] seedBytes = new sbyte[seedLength];
            // Only the low eight bits of each character are kept.
            for (int i = 0; i < seed.Length; i++) {
                seedBytes[i] = (sbyte)seed[i];
            }

            int crc = crc32(seedBytes);
            sbyte[] pidBytes = new sbyte[outLength];
            int seedIndex;
            for (seedIndex = 0; seedIndex < outLength; seedIndex++) {
                pidBytes[seedIndex] = (sbyte)0;
            }

            seedIndex = 0;
            int pidIndex = 0;
            // Folds the seed into outLength bytes in a cycle; with outLength 4, seed byte 5 is
            // XOR-ed into slot 1. When the seed is not empty, outLength must be positive or the
            // first write is out of range.
            while (seedIndex < seed.Length) {
                pidBytes[pidIndex] = (sbyte)(pidBytes[pidIndex] ^ seedBytes[seedIndex]);
                pidIndex++;
                if (pidIndex == outLength) {
                    pidIndex = 0;
                }

                seedIndex++;
            }

            // These are the CRC bytes, most significant first. Slot i is XOR-ed with crcBytes[i &
            // 3], so the four bytes repeat across longer outputs.
            sbyte[] crcBytes = new sbyte[] {(sbyte)((crc >> 24) & 255), (sbyte)((crc >> 16) & 255), (sbyte)((crc >> 8) & 255), (sbyte)(crc & 255)};
            pidIndex = 0;
            while (pidIndex < outLength) {
                pidBytes[pidIndex] = (sbyte)(pidBytes[pidIndex] ^ crcBytes[pidIndex & 3]);
                pidIndex++;
            }

            string pid = string.Empty;
            pidIndex = 0;
            while (pidIndex < outLength) {
                int value = pidBytes[pidIndex] & 255;
                // The index is (value >> 7) plus a value from 0 to 31, so it stays within 0 to 32
                // of the 34 characters. For byte 65: 65 >> 7 = 0, (65 >> 5) & 3 = 2, 65 & 31 = 1
                // and 2 ^ 1 = 3, giving 'D'.
                pid = pid + BASE34_MODIF[(value >> 7) + (((value >> 5) & 3) ^ (value & 31))];
                pidIndex++;
            }

            return pid;
        }

        /// <summary>
        /// Returns null for null input; otherwise returns the input followed by two check
        /// characters.
        /// </summary>
        public static string getChecksumedPID(string devicePID) {
            if (devicePID == null) {
                return null;
            }

            int length = devicePID.Length;
            sbyte[] pidBytes = new sbyte[length];
            for (int i = 0; i < devicePID.Length; i++) {
                pidBytes[i] = (sbyte)devicePID[i];
            }

            int checksum = 1;
            int crc = 1;
            crc = crc32(pidBytes);
            // Folds the upper half of the CRC into the lower half. The low byte gives the first
            // character, and after a shift by 8 the next byte gives the second.
            checksum = crc ^ (crc >> 16);
            char[] suffix = new char[2];
            int index = 0;
            while (index < 2) {
                int value = checksum & 255;
                // A quotient of 0 to 7 XOR a remainder of 0 to 33 can reach 39, hence the single
                // wrap below. Example: value 237 gives 6 ^ 33 = 39, wrapped to 5, which is 'F';
                // value 200 gives 5 ^ 30 = 27, which is '3'.
                int charIndex = (value / BASE34_MODIF.Length) ^ (value % BASE34_MODIF.Length);
                if (charIndex >= BASE34_MODIF.Length) {
                    charIndex = charIndex - BASE34_MODIF.Length;
                }

                suffix[index] = BASE34_MODIF[charIndex];
                index++;
                checksum = checksum >> 8;
            }

            return devicePID + suffix[0] + suffix[1];
        }

        /// <summary>
        /// Feeds only the non-null inputs into the digest, in the order serial number, account
        /// secret, keys, then each value array, and keeps the first eight characters of the Base64
        /// form. Returns null when md is null or when any step throws; in that case the exception
        /// message is logged.
        /// </summary>
        private static string getPid(IMessageDigest md, IBase64 b64, string deviceSerialNumber, string accountSecret, sbyte[] tamperProofKeys, sbyte[][] tamperProofValues) {
            string pid = null;
            if (md != null) {
                try {
                    if (deviceSerialNumber != null) {
                        md.update(com.amazon.winphone.util.EncodingConversion.stringToBytes(deviceSerialNumber));
                    }

                    if (accountSecret != null) {
                        md.update(com.amazon.winphone.util.EncodingConversion.stringToBytes(accountSecret));
                    }

                    if (tamperProofKeys != null) {
                        md.update(tamperProofKeys);
                    }

                    int index;
                    if (tamperProofValues != null) {
                        for (index = 0; index < tamperProofValues.Length; index++) {
                            md.update(tamperProofValues[index]);
                        }
                    }

                    sbyte[] digest = md.digest();
                    pid = (b64.encodeBytes(digest)).Substring(0, 8);
                } catch (System.Exception e) {
                    com.selvano.common.log.Log.log(com.selvano.common.log.Log.ERROR, e.Message);
                }
            }

            return pid;
        }

        public static string[] getPids(IMessageDigest md, IBase64 b64, string DRM1PID, string deviceSerialNumber, string[] accountSecrets, sbyte[] tamperProofKeys, sbyte[][] tamperProofValues) {
            string[] pids = null;
            int secretCount = 0;
            if (accountSecrets != null) {
                secretCount = accountSecrets.Length;
            }

            // The length is 2 + 2n for n secrets. With serial s and secrets a and b, the layout is
            // DRM1PID, pid(s+a), pid(s+b), pid(s), pid(a), pid(b). With no secrets, it is DRM1PID
            // and pid(s).
            pids = new string[1 + secretCount + 1 + secretCount];
            int pidIndex = 0;
            pids[pidIndex] = DRM1PID;
            int secretIndex;
            for (secretIndex = 0; secretIndex < secretCount; secretIndex++) {
                pidIndex++;
                pids[pidIndex] = getPid(md, b64, deviceSerialNumber, accountSecrets[secretIndex], tamperProofKeys, tamperProofValues);
            }

            pidIndex++;
            pids[pidIndex] = getPid(md, b64, deviceSerialNumber, null, tamperProofKeys, tamperProofValues);
            secretIndex = 0;
            while (secretIndex < secretCount) {
                pidIndex++;
                pids[pidIndex] = getPid(md, b64, null, accountSecrets[secretIndex], tamperProofKeys, tamperProofValues);
                secretIndex++;
            }

            return pids;
        }

        public abstract string[] getAccountSecrets();
        public abstract IBase64 getBase64();
        public abstract string getDeviceSerialNumber();
        public abstract string getPassword(int nbAttemptLeft, int nbAttempt);
        public abstract string getPID();
        public abstract IMessageDigest getSHA1MessageDigest();
        public abstract string getStorageSerialNumber(string identifier);
        public abstract int getStorageType(string identifier);
    }
}
