/*
 * Holds one entry of a book's extra header data: a numeric code plus either a string or a
 * byte-array value, with a flag that records which kind was stored. The constants give the codes
 * and the bounds of the application code ranges.
 */
namespace com.selvano.common.library.reader.book
{
    public class ExtraHeaderDataItem
    {
        /// <summary>
        /// Codes passed as HXDATA_code. The Min/Max pairs bound the application ranges: 400 to
        /// 0x1f3 (499) for binary values and 500 to 0x257 (599) for string values. The App_ codes
        /// 0x1f5 to 0x1f8 (501 to 504) fall inside the string range.
        /// </summary>
        public const int HXDATA_App_CDEContentKey = 0x1f8;
        public const int HXDATA_App_CDEContentType = 0x1f5;
        public const int HXDATA_App_LastUpdateTime = 0x1f6;
        public const int HXDATA_App_UpdatedTitle = 0x1f7;
        public const int HXDATA_Application_Binary_Max = 0x1f3;
        public const int HXDATA_Application_Binary_Min = 400;
        public const int HXDATA_Application_String_Max = 0x257;
        public const int HXDATA_Application_String_Min = 500;
        public const int HXDATA_ASIN = 0x71;
        public const int HXDATA_Author = 100;
        internal const int HXDATA_CommerceID = 2;
        public const int HXDATA_Contributor = 0x6c;
        internal const int HXDATA_CoverIsFake = 0xcb;
        internal const int HXDATA_CoverRecord = 0xc9;
        internal const int HXDATA_CoverThumbRecord = 0xca;
        internal const int HXDATA_CreatorBuildNumber = 0xcf;
        internal const int HXDATA_CreatorMajorVersion = 0xcd;
        internal const int HXDATA_CreatorMinorVersion = 0xce;
        internal const int HXDATA_CreatorSoftware = 0xcc;
        public const int HXDATA_Description = 0x67;
        internal const int HXDATA_DrmserverID = 1;
        internal const int HXDATA_EbookbaseBookID = 3;
        internal const int HXDATA_FontSignature = 300;
        public const int HXDATA_Imprint = 0x66;
        public const int HXDATA_ISBN = 0x68;
        public const int HXDATA_Publisher = 0x65;
        public const int HXDATA_PublishingDate = 0x6a;
        public const int HXDATA_Review = 0x6b;
        public const int HXDATA_Rights = 0x6d;
        public const int HXDATA_Sample = 0x73;
        internal const int HXDATA_ShortDicName = 200;
        public const int HXDATA_Source = 0x70;
        public const int HXDATA_StartReading = 0x74;
        public const int HXDATA_Subject = 0x69;
        public const int HXDATA_SubjectCode = 110;
        public const int HXDATA_TamperproofKeys = 0xd1;
        internal const int HXDATA_Title = 0x63;
        public const int HXDATA_Type = 0x6f;
        public const int HXDATA_VersionNumber = 0x72;
        public const int HXDATA_Watermark = 0xd0;
        /// <summary>
        /// Only one value field is set by each constructor; binaryValue stays null for string
        /// items, and stringValue stays null for binary items.
        /// </summary>
        internal sbyte[] binaryValue;
        private int identifier;
        private bool isBinaryValue;
        internal string stringValue;

        /// <summary>
        /// Builds a string item; isBinary reads false.
        /// </summary>
        public ExtraHeaderDataItem(string s, int HXDATA_code)
        {
            this.stringValue = s;
            this.isBinaryValue = false;
            this.identifier = HXDATA_code;
        }

        /// <summary>
        /// Builds a binary item; the array is stored as passed.
        /// </summary>
        public ExtraHeaderDataItem(sbyte[] b, int HXDATA_code)
        {
            this.binaryValue = b;
            this.isBinaryValue = true;
            this.identifier = HXDATA_code;
        }

        public sbyte[] getBinaryValue()
        {
            return this.binaryValue;
        }

        public int getIdentifier()
        {
            return this.identifier;
        }

        public string getStringValue()
        {
            return this.stringValue;
        }

        /// <summary>
        /// The setter changes only the flag, not which value field holds data, so callers reading
        /// the value should still check the matching getter for null.
        /// </summary>
        public bool isBinary
        {
            get
            {
                return this.isBinaryValue;
            }
            set
            {
                this.isBinaryValue = value;
            }
        }
    }
}
