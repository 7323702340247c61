namespace com.selvano.common.library.reader.book
{
    /// <summary>
    /// Contains the metadata of a book.
    /// </summary>
    public class MetaDataCollection
    {
        public string asin;

        public string[] authors;
        public string drm_commerce_id;
        public string drm_ebookbase_book_id;

        public string drm_server_id;
        public string imprint;
        public string ISBN_code;
        public string publisher;
        public string publishing_date;
        public string subject;
        public string subject_code;
        //actual title of the work(document) e.g. ORIGIN OF SPECIES
        public string title;
        /// <summary>
        /// The integer fields default to -1, meaning not set. The creator fields default to 0.
        /// </summary>
        public int hasFakeCover = -1;
        public int sample = -1;
        public int version_number = -1;
        public string description;
        public string rights;
        public string contributor;
        public string review;
        public string source;
        public string type;
        public string adult;
        public string price;
        public string pricecurrency;
        public int creatormajorversion;
        public int creatorminorversion;
        public int creatorbuildnumber;
        public string creatorsoftware;
        public int creatorsoftwarenumber;
        public string watermark;
        public string cdetype;
    }

    /// <summary>
    /// Class containing information regarding a book.
    /// </summary>
    public class FullMetaDataCollection : MetaDataCollection
    {
        /// <summary>The cover resource record in the Selvano document.</summary>
        public int coverRecord = -1;

        /// <summary> The smaller version of the book cover resource record in the Selvano document.</summary>
        public int coverThumbRecord = -1;

        /// <summary>
        /// -1 means no start position was given.
        /// </summary>
        public int startReadingPosition = -1;
    }
}
