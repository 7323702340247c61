using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Data.Objects.DataClasses;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using SoltaRia.GALRILOR.Resources;
using System.Xml.Serialization;
using SoltaRia.GALRILOR.Domain;
using System.Waf.Foundation;

namespace SoltaRia.GALRILOR.Domain
{
    [Serializable]
    [DataContract(IsReference = true)]
    [MetadataType(typeof(IBook))]
    [EdmEntityTypeAttribute(NamespaceName = "BookLibraryModel", Name = "Book")]
    public partial class Book : EntityObject, IBook, IDataErrorInfo
    {
        /// <summary>
        /// OldBookId and GALRILORBookId have no Edm attribute, so Entity Framework does not persist
        /// them, and without DataMember they are left out of DataContract serialization.
        /// </summary>
        public Guid OldBookId { get; set; }
        public int GALRILORBookId
        {
            get;
            set;
        }
        /// <summary>
        /// NonSerialized keeps the validation helper out of binary serialization; being readonly,
        /// it is built once in the constructor and never replaced.
        /// </summary>
        [NonSerialized]
        private readonly DataErrorInfoSupport dataErrorInfoSupport;
        /// <summary>
        /// Plain auto-property with no change notification and no Edm attribute, so it is neither
        /// persisted nor announced to bindings when set.
        /// </summary>
        public bool IsValid { get; set; }

        /// <summary>
        /// Every new instance gets a fresh random key, the current time for DateAdd, DateLastAccess
        /// and PublishDate, and a localized placeholder title that replaces the field initializer's
        /// literal. The handlers are attached here because the collections and references come from
        /// this instance's own RelationshipManager, so each instance must subscribe to its own
        /// ones.
        /// </summary>
        public Book()
        {
            BookId = Guid.NewGuid();
            DateAdd = DateTime.Now;
            DateLastAccess=DateTime.Now;
            PublishDate=DateTime.Now;
            Title = Strings.NewBook;
            // Passing this ties the helper to this instance; the IDataErrorInfo members further
            // down forward to it.
            dataErrorInfoSupport = new DataErrorInfoSupport(this);
            // Each AssociationChanged handler below only raises PropertyChanged for fixed names;
            // none of them recomputes a stored value such as authorsLine.
            Genres.AssociationChanged+=new System.ComponentModel.CollectionChangeEventHandler(GenreAssociationChanged);
            Authors.AssociationChanged +=new CollectionChangeEventHandler(AuthorsAssociationChanged); 
            Tags.AssociationChanged += new CollectionChangeEventHandler(TagsAssociationChanged);
            SeriesReference.AssociationChanged +=new CollectionChangeEventHandler(SeriesReferenceAssociationChanged);
            PublisherReference.AssociationChanged +=new CollectionChangeEventHandler(PublisherReferenceAssociationChanged);
            DriveLocationReference.AssociationChanged+=new CollectionChangeEventHandler(DriveLocationReferenceAssociationChanged);
            DriveFrontCoverReference.AssociationChanged +=new CollectionChangeEventHandler(DriveFrontCoverReferenceAssociationChanged);
            DriveBackCoverReference.AssociationChanged += new CollectionChangeEventHandler(DriveBackCoverReferenceAssociationChanged);
           
        }

        /// <summary>
        /// The three drive handlers raise one name each; BookLocation, FrontCoverLocation and
        /// BackCoverLocation are not among the names raised, so those path strings are announced
        /// only by their Set methods.
        /// </summary>
        private void DriveBackCoverReferenceAssociationChanged(object sender,
            CollectionChangeEventArgs e)
        {
            OnPropertyChanged("DriveBack");
        }

        private void DriveFrontCoverReferenceAssociationChanged(object sender,
            CollectionChangeEventArgs e)
        {
            OnPropertyChanged("DriveFront");
        }

        private void DriveLocationReferenceAssociationChanged(object sender,
            CollectionChangeEventArgs e)
        {
            OnPropertyChanged("DriveLocation");
        }

        private void PublisherReferenceAssociationChanged(object sender,
            CollectionChangeEventArgs e)
        {
            OnPropertyChanged("Publisher");
        }

        private void SeriesReferenceAssociationChanged(object sender,
            CollectionChangeEventArgs e)
        {
            OnPropertyChanged("Series");
        }

        /// <summary>
        /// TagsLine is rebuilt from Tags on every read, so raising its name is enough for bindings
        /// to pick up the new list.
        /// </summary>
        private void TagsAssociationChanged(object sender, CollectionChangeEventArgs e)
        {
            OnPropertyChanged("Tags");
            OnPropertyChanged("TagsLine");
        }

        /// <summary>
        /// AuthorsLine is a stored field this handler does not rebuild; whoever assigns it keeps it
        /// in step with Authors. DummyAuthors is raised so bindings on it read BookId again.
        /// </summary>
        private void AuthorsAssociationChanged(object sender, CollectionChangeEventArgs e)
        {
            OnPropertyChanged("Authors");
            OnPropertyChanged("AuthorsLine");
            OnPropertyChanged("DummyAuthors");
        }

        /// <summary>
        /// GenreLine is computed from Genres on each read, so announcing it refreshes it.
        /// </summary>
        private void GenreAssociationChanged(object sender, CollectionChangeEventArgs e)
        {
            OnPropertyChanged("Genre");
            OnPropertyChanged("GenreLine");
        }

        /// <summary>
        /// True only when DateAdd falls on the current local calendar day, comparing Date parts so
        /// the time is ignored. Example: DateAdd at 09:15 today gives true, 23:59 yesterday gives
        /// false, and a null DateAdd gives false. The setter discards its value, so the result
        /// cannot be overridden.
        /// </summary>
        public bool IsNew
        {
            get
            {
                if (DateAdd.HasValue)
                    return DateAdd.Value.Date.CompareTo(DateTime.Now.Date) == 0;
                return false;
            }
            set
            {
                
            }
        }

        private bool isSelected;

        /// <summary>
        /// Notifies only on a real change, so reassigning the same value raises nothing; it has no
        /// Edm attribute, so selection stays in memory.
        /// </summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (value != isSelected)
                {
                    isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        private byte[] image;

        /// <summary>
        /// Kept in memory only, outside the entity model; every assignment notifies, even with the
        /// same array.
        /// </summary>
        public byte[] Image
        {
            get { return image; }
            set
            {
                image = value;
                OnPropertyChanged("Image");
            }
        }

        /// <summary>
        /// Stored on the related BookFull record. Reading returns null when no BookFull is linked;
        /// writing creates one first, even when the value is null. The equality test compares array
        /// references, so a new array with identical bytes still counts as a change.
        /// </summary>
        public byte[] Thumb
        {
            get { return this.BookFull == null ? null : this.BookFull.Thumb; }
            set
            {
                if (this.BookFull == null)
                    this.BookFull = new BookFull();
                if (this.BookFull.Thumb == value)
                    return;
                this.BookFull.Thumb = value;
                OnPropertyChanged("Thumb");
            }
        }

        /// <summary>
        /// Returns BookId, so the value never changes on its own; RefreshBookView raises this name
        /// to make any binding on it read again.
        /// </summary>
        public Guid DummyThumb
        {
            get { return BookId; }
        }
        /// <summary>
        /// Returns null on every read, whatever the book's state.
        /// </summary>
        public object NullThumb
        {
            get
            {
                return null;
            }
        }

        public Guid DummyAuthors
        {
            get { return BookId; }
        }

        private bool isISBN13Exists;

        /// <summary>
        /// Notifies on every assignment, including a repeat of the same value; nothing in this
        /// class sets it.
        /// </summary>
        public bool IsISBN13Exists
        {
            get
            {
                return isISBN13Exists;
            }

            set
            {
                isISBN13Exists = value;
                OnPropertyChanged("IsISBN13Exists");
            }
        }

        /// <summary>
        /// Absolute path of the book file, joined from the linked drive's Letter and the relative
        /// Location. Example: Letter "D:\" and Location "books\a.pdf" give "D:\books\a.pdf".
        /// Returns empty when the drive, Location or Letter is missing, so callers test with
        /// IsNullOrEmpty rather than null.
        /// </summary>
        public string BookLocation
        {
            get
            {
                if (this.DriveLocation!=null && !string.IsNullOrEmpty(this.Location) && !string.IsNullOrEmpty(this.DriveLocation.Letter))
                {
                    return Path.Combine(this.DriveLocation.Letter, this.Location);
                }
                else
                    return string.Empty;
            }
        }
        /// <summary>
        /// Stores the drive link and the path with the drive's Letter text removed, so Location
        /// holds a path relative to the drive. Example: Letter "D:\" and path "D:\books\a.pdf"
        /// leave Location "books\a.pdf". Replace removes every occurrence of Letter, not only a
        /// leading one. Unlike the cover setters there is no null check, so drive and path must
        /// both be non-null.
        /// </summary>
        public void SetBookLocation(Drive drive, string path)
        {
            this.DriveLocation = drive;
            this.Location=path.Replace(drive.Letter, string.Empty);
            // BookLocation is derived, so it is announced by hand; assigning DriveLocation above
            // also fires the drive association handler.
            OnPropertyChanged("BookLocation");
        }

        /// <summary>
        /// Lower-cased extension including the dot, taken from BookLocation; example
        /// "D:\books\A.PDF" gives ".pdf". Empty when there is no location or the file name has no
        /// extension.
        /// </summary>
        public string Extension
        {
            get
            {
                if (!string.IsNullOrEmpty(this.BookLocation))
                {
                    string ext = Path.GetExtension(this.BookLocation);
                    if (!string.IsNullOrEmpty(ext))
                        return ext.ToLower();
                    else
                        return string.Empty;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Same scheme as BookLocation for the front cover, except that the drive's Letter is not
        /// tested for empty before combining.
        /// </summary>
        public string FrontCoverLocation
        {
            get
            {
                if (this.DriveFrontCover!=null && !string.IsNullOrEmpty(this.FrontCover))
                {
                    return Path.Combine(this.DriveFrontCover.Letter, this.FrontCover);
                }
                else
                    return string.Empty;
            }
        }
        /// <summary>
        /// When drive is null or path is empty the call does nothing and the previous cover link
        /// stays; otherwise the Letter text is stripped from path as in SetBookLocation.
        /// </summary>
        public void SetFrontCoverLocation(Drive drive, string path)
        {
            if (drive != null && !string.IsNullOrEmpty(path))
            {

                this.DriveFrontCover = drive;
                this.FrontCover = path.Replace(drive.Letter, string.Empty);
                OnPropertyChanged("FrontCoverLocation");
            }
        }

        /// <summary>
        /// Mirror of FrontCoverLocation, using DriveBackCover and BackCover.
        /// </summary>
        public string BackCoverLocation
        {
            get
            {
                if (this.DriveBackCover != null && !string.IsNullOrEmpty(this.BackCover))
                {
                    return Path.Combine(this.DriveBackCover.Letter, this.BackCover);
                }
                else
                    return string.Empty;
            }
        }
        /// <summary>
        /// Mirror of SetFrontCoverLocation, with the same silent no-op on a null drive or empty
        /// path.
        /// </summary>
        public void SetBackCoverLocation(Drive drive, string path)
        {
            if (drive != null && !string.IsNullOrEmpty(path))
            {
                this.DriveBackCover = drive;
                this.BackCover = path.Replace(drive.Letter, string.Empty);
                OnPropertyChanged("BackCoverLocation");
            }
        }

        /// <summary>
        /// Picks the first non-empty of ISBN10, ISBN13 and Title, then deletes every character the
        /// platform forbids in file names. Example on Windows with no ISBNs: Title "C#: A/B?" loses
        /// ':', '/' and '?' and becomes "C# AB". The result is empty only when all three sources
        /// are empty or the title consists solely of forbidden characters.
        /// </summary>
        public string SaveFileName
        {
            get
            {
                string fileName = string.Empty;
                if (!string.IsNullOrEmpty(this.ISBN10))
                    fileName = this.ISBN10;
                if (string.IsNullOrEmpty(fileName) && !string.IsNullOrEmpty(this.ISBN13))
                    fileName = this.ISBN13;
                if (string.IsNullOrEmpty(fileName))
                    fileName = this.Title;

                char[] chars = Path.GetInvalidFileNameChars();
                foreach (var c in chars)
                {
                    fileName = fileName.Replace(c.ToString(), string.Empty);
                }

                return fileName;
            }
        }

        public string FrontCoverHtml
        {
            get
            {
                if (!string.IsNullOrEmpty(this.FrontCoverLocation))
                {
                    string newLocation = this.FrontCoverLocation.Replace(":", "|");
                    return String.Format("file:///{0}", newLocation);
                }
                else
                    return "#";
            }
        }

        /// <summary>
        /// Same conversion as FrontCoverHtml, applied to BackCoverLocation.
        /// </summary>
        public string BackCoverHtml
        {
            get
            {
                if (!string.IsNullOrEmpty(this.BackCoverLocation))
                {
                    string newLocation = this.BackCoverLocation.Replace(":", "|");
                    return String.Format("file:///{0}", newLocation);
                }
                else
                    return "#";
            }
        }
        /// <summary>
        /// Same conversion as FrontCoverHtml, applied to BookLocation.
        /// </summary>
        public string BookLocationHtml
        {
            get
            {
                if (!string.IsNullOrEmpty(this.BookLocation))
                {
                    string newLocation = this.BookLocation.Replace(":", "|");
                    return String.Format("file:///{0}", newLocation);
                }
                else
                    return "#";
            }
        }
        /// <summary>
        /// Joins at most count author names with ", ", turning a "Last, First" name into "First
        /// Last"; a name without a comma is only trimmed. Example with count 2 and authors
        /// "Tolkien, J. R. R.", "Lewis, C. S.", "Homer": "J. R. R. Tolkien, C. S. Lewis". A count
        /// of zero or below gives an empty string. Only the first two comma parts are used, so "A,
        /// B, C" becomes "B A". Order follows the collection's enumeration.
        /// </summary>
        public string AuthorsToString(int count)
        {
            StringBuilder names = new StringBuilder();
            int cnt = count;
            if (this.Authors.Count < cnt)
                cnt = this.Authors.Count;
            for (int i = 0; i < cnt; i++)
            {
                // ToArray builds a fresh array on each access; a null entry is skipped while still
                // using up one of the cnt slots, so fewer names than cnt can appear.
                if (this.Authors.ToArray()[i] != null)
                {
                    var value = this.Authors.ToArray()[i].Name;
                    string[] splitName = value.Split(',');
                    if (names.Length != 0)
                        names.Append(", ");
                    names.Append(splitName.Length > 1
                                   ? string.Format("{0} {1}", splitName[1].Trim(), splitName[0].Trim())
                                   : value.Trim());
                }
            }
            return names.ToString();
          
        }

        /// <summary>
        /// Returns only the Name of the first author in enumeration order, or empty when there are
        /// no authors.
        /// </summary>
        public string AllAuthors
        {
            get
            {
                var authors = Authors.ToList();
                if (authors.Any())
                    return authors.FirstOrDefault().Name;
                return string.Empty;
            }
        }

        private string authorsLine;

        /// <summary>
        /// A plain stored string, not computed from Authors and not persisted; it starts out null
        /// and holds whatever was last assigned.
        /// </summary>
        public string AuthorsLine
        {
            get
            {

                return authorsLine;
            }

            set
            {
                authorsLine = value;
                OnPropertyChanged("AuthorsLine");   
            }

        }

        /// <summary>
        /// Comma-joins the genre names in enumeration order; example "Fiction" and "Fantasy" give
        /// "Fiction, Fantasy". An empty collection gives an empty string.
        /// </summary>
        public string GenresToString()
        {
            StringBuilder names = new StringBuilder();
            foreach (Genre genre in this.Genres)
            {
                names.Append(names.Length == 0 ? genre.Name : String.Format(", {0}", genre.Name));
            }
            return names.ToString();
        }

        /// <summary>
        /// Walks up ParentGenre, prefixing each ancestor's name with Path.Combine so the result
        /// reads root first. Example: Fantasy whose parent is Fiction, with no further parent: ""
        /// becomes "Fantasy", then "Fiction\Fantasy" with the Windows separator. The parent chain
        /// must end in null, since the recursion has no depth limit.
        /// </summary>
        private void GetFullGenre(Genre genre, ref string genrestring)
        {
            if (genre == null)
                return;
            else
            {
                genrestring = Path.Combine(genre.Name, genrestring);
                GetFullGenre(genre.ParentGenre, ref genrestring);
            }
        }

        /// <summary>
        /// Uses only the first genre of the collection and ignores the rest; returns empty when
        /// there are no genres.
        /// </summary>
        public string GetFullGenrePath()
        {
            string genre = String.Empty;
            if (this.Genres.Any()) GetFullGenre(Genres.FirstOrDefault(), ref genre);
            return genre;
        }

        public string GenreLine
        {
            get { return GenresToString(); }
        }

        /// <summary>
        /// Same joining rule as GenresToString, applied to Tags.
        /// </summary>
        public string TagsToString()
        {
            StringBuilder names = new StringBuilder();
            foreach (Tag tag in this.Tags)
            {
                if (names.Length == 0)
                    names.Append(tag.Name);
                else
                    names.Append(String.Format(", {0}", tag.Name));
            }
            return names.ToString();
        }

        public string TagsLine
        {
            get { return TagsToString(); }
        }

        /// <summary>
        /// Like Thumb, the text lives on the BookFull record: reading gives empty when the record
        /// is missing, writing creates it. Equal text skips the notification.
        /// </summary>
        public string TOC
        {
            get
            {
                if (this.BookFull == null)
                    return string.Empty;
                else
                    return this.BookFull.TOC;
            }
            set
            {
                if (this.BookFull == null)
                    this.BookFull = new BookFull();
                if (this.BookFull.TOC == value)
                    return;
                this.BookFull.TOC = value;
                OnPropertyChanged("TOC");
            }
        }

        /// <summary>
        /// Same BookFull-backed pattern as TOC.
        /// </summary>
        public string Description
        {
            get
            {
                if (this.BookFull == null)
                    return string.Empty;
                else
                    return this.BookFull.Description;
            }
            set
            {
                if (this.BookFull == null)
                    this.BookFull = new BookFull();
                if (this.BookFull.Description == value)
                    return;
                this.BookFull.Description = value;
                OnPropertyChanged("Description");
            }
        }

        /// <summary>
        /// Each stored dimension is divided by 100 and rounded to one decimal, and a null dimension
        /// shows as 0. Example: Width 2150, Height 1480 and a null Lenght give 21.5, 14.8 and 0.
        /// Values are passed as width, height, length, so placeholders 0, 1 and 2 of
        /// Strings.FormatDimension take that order.
        /// </summary>
        public string DimensionString
        {
            get
            {
                double l=0, w=0, h=0;
                if (this.Lenght.HasValue)
                    l = Math.Round((this.Lenght.Value/100), 1);
                if (this.Width.HasValue)
                    w = Math.Round((this.Width.Value/100), 1);
                if(this.Height.HasValue)
                    h = Math.Round((this.Height.Value/100), 1);
                return string.Format(Strings.FormatDimension, w, h, l);
            }
        }

        /// <summary>
        /// Weight is stored as text; it is parsed with the current culture, divided by 100 and
        /// rounded to one decimal, so "1234" gives 12.3. Text that fails to parse leaves t at 0,
        /// because TryParse writes 0 on failure, and the string is still formatted.
        /// </summary>
        public string WeightString
        {
            get
            {
                double t = 0;
                if (!string.IsNullOrEmpty(this.Weight))
                    if(Double.TryParse(this.Weight, out t))
                        t = Math.Round((t /100), 1);
                string weight = string.Format(Strings.WeightFormat, t);
                return weight;
            }
        }

        /// <summary>
        /// Runs after each ISBN10 assignment. When ISBN10 passes the check, ISBN13 is overwritten
        /// with its conversion unless it already equals it; the ISBN13 setter then calls
        /// OnISBN13Changed, and the inequality tests in both methods are what end the exchange. An
        /// ISBN10 that fails the check leaves ISBN13 as it is.
        /// </summary>
        private void OnISBN10Changed()
        {
            if (ISBN.CheckISBN10(this.ISBN10))
                if (string.IsNullOrEmpty(this.ISBN13) || this.ISBN13 != ISBN.ConvertISBN10ToISBN13(this.ISBN10))
                {
                    this.ISBN13 = ISBN.ConvertISBN10ToISBN13(this.ISBN10);
                }
        }
         /// <summary>
         /// Counterpart of OnISBN10Changed: a valid ISBN13 rewrites ISBN10 unless ISBN10 already
         /// equals the conversion.
         /// </summary>
         private void OnISBN13Changed()
        {
            if (ISBN.CheckISBN13(this.ISBN13))
                if (string.IsNullOrEmpty(this.ISBN10) || this.ISBN10 != ISBN.ConvertISBN13ToISBN10(this.ISBN13))
                {
                    this.ISBN10 = ISBN.ConvertISBN13ToISBN10(this.ISBN13);
                }

        }
         

        /// <summary>
        /// Raises PropertyChanged for derived and placeholder names in one call and changes no
        /// data. It covers cases the setters leave out, such as Width, Height, Lenght or Weight
        /// changes, whose setters report only their own names and not DimensionString or
        /// WeightString.
        /// </summary>
        public void RefreshBookView()
        {
            OnPropertyChanged("DummyThumb");
            OnPropertyChanged("BookId");
            OnPropertyChanged("AuthorsLine");
            OnPropertyChanged("DummyAuthors");
            OnPropertyChanged("Extension");
            OnPropertyChanged("DimensionString");
            OnPropertyChanged("WeightString");
            OnPropertyChanged("GenreLine");
            OnPropertyChanged("TagsLine");
        }

        /// <summary>
        /// Title wrapped in single quotes, for example 'Dune'.
        /// </summary>
        public override string ToString()
        {
            return string.Format("'{0}'", this.Title);
        }

        /// <summary>
        /// The explicit IDataErrorInfo members forward to the helper; the public Error property
        /// below shares the name but returns the helper itself, so code typed as Book gets the
        /// object while code typed as IDataErrorInfo gets the message string.
        /// </summary>
        string IDataErrorInfo.Error
        {
            get { return this.dataErrorInfoSupport.Error; }
        }

        public DataErrorInfoSupport Error
        {
            get { return dataErrorInfoSupport; }
        }

        /// <summary>
        /// Message for a single member, as computed by the helper.
        /// </summary>
        string IDataErrorInfo.this[string memberName]
        {
            get { return this.dataErrorInfoSupport[memberName]; }
        }
        /// <summary>
        /// Create a new Book object.
        /// </summary>
        /// <param name="bookId">Initial value of the BookId property.</param>
        public static Book CreateBook(global::System.Guid bookId)
        {
            // new Book() already assigns a random key, the default dates and the title; the
            // caller's bookId then replaces that key.
            Book book = new Book();
            book.BookId = bookId;
            return book;
        }
        #region Primitive Properties

    
        /// <summary>
        /// Non-nullable column: SetValidValue with false rejects null with an exception before the
        /// field changes. ReportPropertyChanging and ReportPropertyChanged bracket the write for
        /// change tracking and raise PropertyChanging and PropertyChanged. There is no equality
        /// check, so assigning the same title still reports a change.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public string Title
        {
            get
            {
                return _Title;
            }
            set
            {
                this.ReportPropertyChanging("Title");
                _Title = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("Title");
            }
        }
        private string _Title  = "New Book" ;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public global::System.Nullable<global::System.DateTime> PublishDate
        {
            get
            {
                return _PublishDate;
            }
            set
            {
                this.ReportPropertyChanging("PublishDate");
                _PublishDate = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("PublishDate");
            }
        }
        private global::System.Nullable<global::System.DateTime> _PublishDate;
    
        /// <summary>
        /// The true argument lets SetValidValue accept null; every string column below except Title
        /// passes true as well.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public string Language
        {
            get
            {
                return _Language;
            }
            set
            {
                this.ReportPropertyChanging("Language");
                _Language = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("Language");
            }
        }
        private string _Language;
    
        /// <summary>
        /// Value-type columns use the SetValidValue overload without a nullability flag; Pages
        /// starts at 0.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public int Pages
        {
            get
            {
                return _Pages;
            }
            set
            {
                this.ReportPropertyChanging("Pages");
                _Pages = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("Pages");
            }
        }
        private int _Pages;
    
        /// <summary>
        /// Foreign key column next to the Publisher navigation property; this class itself does not
        /// copy between the two.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public global::System.Nullable<global::System.Guid> PublisherId
        {
            get
            {
                return _PublisherId;
            }
            set
            {
                this.ReportPropertyChanging("PublisherId");
                _PublisherId = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("PublisherId");
            }
        }
        private global::System.Nullable<global::System.Guid> _PublisherId;
    
        /// <summary>
        /// Foreign key column next to the Series navigation property, handled like PublisherId.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public global::System.Nullable<global::System.Guid> SeriesId
        {
            get
            {
                return _SeriesId;
            }
            set
            {
                this.ReportPropertyChanging("SeriesId");
                _SeriesId = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("SeriesId");
            }
        }
        private global::System.Nullable<global::System.Guid> _SeriesId;
    
        /// <summary>
        /// Entity key. The equality check means assigning the current value reports nothing, which
        /// matters because Entity Framework refuses a change to the key of a tracked entity; a
        /// different value on a tracked entity still reaches ReportPropertyChanging.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.Guid BookId
        {
            get
            {
                return _BookId;
            }
            set
            {
                if (_BookId != value)
                {
                    this.ReportPropertyChanging("BookId");
                    _BookId = StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("BookId");
                }
            }
        }
        private global::System.Guid _BookId;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public string SubTitle
        {
            get
            {
                return _SubTitle;
            }
            set
            {
                this.ReportPropertyChanging("SubTitle");
                _SubTitle = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("SubTitle");
            }
        }
        private string _SubTitle;
    
        /// <summary>
        /// The hook runs after ReportPropertyChanged, so listeners see the ISBN10 change before any
        /// ISBN13 change it causes.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public string ISBN10
        {
            get
            {
                return _ISBN10;
            }
            set
            {
                this.ReportPropertyChanging("ISBN10");
                _ISBN10 = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("ISBN10");
                this.OnISBN10Changed();
            }
        }
        private string _ISBN10;
    
        /// <summary>
        /// Same ordering as ISBN10: the change is reported first, then OnISBN13Changed may rewrite
        /// ISBN10.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public string ISBN13
        {
            get
            {
                return _ISBN13;
            }
            set
            {
                this.ReportPropertyChanging("ISBN13");
                
                 _ISBN13 = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("ISBN13");
                this.OnISBN13Changed();
            }
        }
        private string _ISBN13;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public string Format
        {
            get
            {
                return _Format;
            }
            set
            {
                this.ReportPropertyChanging("Format");
                _Format = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("Format");
            }
        }
        private string _Format;
    
        /// <summary>
        /// Nullable, but starts at 0 rather than null; Size and Version below follow the same
        /// pattern.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public global::System.Nullable<short> Edition
        {
            get
            {
                return _Edition;
            }
            set
            {
                this.ReportPropertyChanging("Edition");
                _Edition = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("Edition");
            }
        }
        private global::System.Nullable<short> _Edition = (short)0;
    
        /// <summary>
        /// Height, Width and Lenght are read by DimensionString, which divides each by 100.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public global::System.Nullable<double> Height
        {
            get
            {
                return _Height;
            }
            set
            {
                this.ReportPropertyChanging("Height");
                _Height = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("Height");
            }
        }
        private global::System.Nullable<double> _Height;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public global::System.Nullable<double> Width
        {
            get
            {
                return _Width;
            }
            set
            {
                this.ReportPropertyChanging("Width");
                _Width = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("Width");
            }
        }
        private global::System.Nullable<double> _Width;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public global::System.Nullable<double> Lenght
        {
            get
            {
                return _Lenght;
            }
            set
            {
                this.ReportPropertyChanging("Lenght");
                _Lenght = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("Lenght");
            }
        }
        private global::System.Nullable<double> _Lenght;
    
        /// <summary>
        /// Held as text rather than a number; WeightString parses it on each read.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public string Weight
        {
            get
            {
                return _Weight;
            }
            set
            {
                this.ReportPropertyChanging("Weight");
                _Weight = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("Weight");
            }
        }
        private string _Weight;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public string Price
        {
            get
            {
                return _Price;
            }
            set
            {
                this.ReportPropertyChanging("Price");
                _Price = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("Price");
            }
        }
        private string _Price;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public string Link
        {
            get
            {
                return _Link;
            }
            set
            {
                this.ReportPropertyChanging("Link");
                _Link = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("Link");
            }
        }
        private string _Link;
    
        /// <summary>
        /// Path relative to DriveFrontCover, written by SetFrontCoverLocation and joined back by
        /// FrontCoverLocation.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public string FrontCover
        {
            get
            {
                return _FrontCover;
            }
            set
            {
                this.ReportPropertyChanging("FrontCover");
                _FrontCover = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("FrontCover");
            }
        }
        private string _FrontCover;
    
        /// <summary>
        /// Path relative to DriveBackCover, written by SetBackCoverLocation and joined back by
        /// BackCoverLocation.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public string BackCover
        {
            get
            {
                return _BackCover;
            }
            set
            {
                this.ReportPropertyChanging("BackCover");
                _BackCover = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("BackCover");
            }
        }
        private string _BackCover;
    
        /// <summary>
        /// Foreign key columns for the three drive relationships; the path helpers in this class
        /// read and write the navigation properties, not these ids.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public global::System.Nullable<global::System.Guid> DriveIdFrontCover
        {
            get
            {
                return _DriveIdFrontCover;
            }
            set
            {
                this.ReportPropertyChanging("DriveIdFrontCover");
                _DriveIdFrontCover = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("DriveIdFrontCover");
            }
        }
        private global::System.Nullable<global::System.Guid> _DriveIdFrontCover;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public global::System.Nullable<global::System.Guid> DriveIdBackCover
        {
            get
            {
                return _DriveIdBackCover;
            }
            set
            {
                this.ReportPropertyChanging("DriveIdBackCover");
                _DriveIdBackCover = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("DriveIdBackCover");
            }
        }
        private global::System.Nullable<global::System.Guid> _DriveIdBackCover;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public global::System.Nullable<global::System.Guid> DriveIdLocation
        {
            get
            {
                return _DriveIdLocation;
            }
            set
            {
                this.ReportPropertyChanging("DriveIdLocation");
                _DriveIdLocation = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("DriveIdLocation");
            }
        }
        private global::System.Nullable<global::System.Guid> _DriveIdLocation;
    
        /// <summary>
        /// Relative path of the book file, paired with DriveLocation by BookLocation.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public string Location
        {
            get
            {
                return _Location;
            }
            set
            {
                this.ReportPropertyChanging("Location");
                _Location = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("Location");
            }
        }
        private string _Location;
    
        /// <summary>
        /// The constructor sets this to the creation time; IsNew compares its date with today.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public global::System.Nullable<global::System.DateTime> DateAdd
        {
            get
            {
                return _DateAdd;
            }
            set
            {
                this.ReportPropertyChanging("DateAdd");
                _DateAdd = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("DateAdd");
            }
        }
        private global::System.Nullable<global::System.DateTime> _DateAdd;
    
        /// <summary>
        /// Nothing in this class updates it after construction.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public global::System.Nullable<global::System.DateTime> DateLastAccess
        {
            get
            {
                return _DateLastAccess;
            }
            set
            {
                this.ReportPropertyChanging("DateLastAccess");
                _DateLastAccess = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("DateLastAccess");
            }
        }
        private global::System.Nullable<global::System.DateTime> _DateLastAccess;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public global::System.Nullable<short> Rating
        {
            get
            {
                return _Rating;
            }
            set
            {
                this.ReportPropertyChanging("Rating");
                _Rating = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("Rating");
            }
        }
        private global::System.Nullable<short> _Rating;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public global::System.Nullable<long> Size
        {
            get
            {
                return _Size;
            }
            set
            {
                this.ReportPropertyChanging("Size");
                _Size = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("Size");
            }
        }
        private global::System.Nullable<long> _Size = 0;
    
        /// <summary>
        /// Stored as given; this class never computes or checks it.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public string MD5
        {
            get
            {
                return _MD5;
            }
            set
            {
                this.ReportPropertyChanging("MD5");
                _MD5 = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("MD5");
            }
        }
        private string _MD5;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public global::System.Nullable<int> Version
        {
            get
            {
                return _Version;
            }
            set
            {
                this.ReportPropertyChanging("Version");
                _Version = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("Version");
            }
        }
        private global::System.Nullable<int> _Version = 0;
    
        /// <summary>
        /// Foreground and Background are plain text with fixed defaults; this class does not parse
        /// them.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public string Foreground
        {
            get
            {
                return _Foreground;
            }
            set
            {
                this.ReportPropertyChanging("Foreground");
                _Foreground = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("Foreground");
            }
        }
        private string _Foreground = "#FF000000";
    
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public string Background
        {
            get
            {
                return _Background;
            }
            set
            {
                this.ReportPropertyChanging("Background");
                _Background = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("Background");
            }
        }
        private string _Background = "#FFFFFFFF";
    
        /// <summary>
        /// Custom1 to Custom5 are free-text columns with identical handling, and this class gives
        /// them no meaning.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public string Custom1
        {
            get
            {
                return _Custom1;
            }
            set
            {
                this.ReportPropertyChanging("Custom1");
                _Custom1 = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("Custom1");
            }
        }
        private string _Custom1;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public string Custom2
        {
            get
            {
                return _Custom2;
            }
            set
            {
                this.ReportPropertyChanging("Custom2");
                _Custom2 = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("Custom2");
            }
        }
        private string _Custom2;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public string Custom3
        {
            get
            {
                return _Custom3;
            }
            set
            {
                this.ReportPropertyChanging("Custom3");
                _Custom3 = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("Custom3");
            }
        }
        private string _Custom3;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public string Custom4
        {
            get
            {
                return _Custom4;
            }
            set
            {
                this.ReportPropertyChanging("Custom4");
                _Custom4 = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("Custom4");
            }
        }
        private string _Custom4;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public string Custom5
        {
            get
            {
                return _Custom5;
            }
            set
            {
                this.ReportPropertyChanging("Custom5");
                _Custom5 = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("Custom5");
            }
        }
        private string _Custom5;

        #endregion

        #region Navigation Properties
    
        /// <summary>
        /// Navigation properties read and write the related entity through this entity's
        /// RelationshipManager, addressed by relationship name and target role; assigning Value
        /// triggers the AssociationChanged handler attached in the constructor. XmlIgnore and
        /// SoapIgnore keep the related entity out of XML and SOAP serialization, while DataMember
        /// keeps it in DataContract serialization.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("BookLibraryModel", "BookBackCoverDrive", "Drive")]
        public Drive DriveBackCover
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Drive>("BookLibraryModel.BookBackCoverDrive", "Drive").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Drive>("BookLibraryModel.BookBackCoverDrive", "Drive").Value = value;
            }
        }

        /// <summary>
        /// Exposes the EntityReference itself, which is what the constructor subscribes to. The
        /// setter ignores null and otherwise passes the reference to InitializeRelatedReference to
        /// attach it to this entity.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<Drive> DriveBackCoverReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Drive>("BookLibraryModel.BookBackCoverDrive", "Drive");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Drive>("BookLibraryModel.BookBackCoverDrive", "Drive", value);
                }
            }
        }
    
        /// <summary>
        /// Same pattern as DriveBackCover, for the front-cover drive.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("BookLibraryModel", "BookFrontCoverDrive", "Drive")]
        public Drive DriveFrontCover
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Drive>("BookLibraryModel.BookFrontCoverDrive", "Drive").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Drive>("BookLibraryModel.BookFrontCoverDrive", "Drive").Value = value;
            }
        }

        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<Drive> DriveFrontCoverReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Drive>("BookLibraryModel.BookFrontCoverDrive", "Drive");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Drive>("BookLibraryModel.BookFrontCoverDrive", "Drive", value);
                }
            }
        }
    
        /// <summary>
        /// Same pattern as DriveBackCover, for the drive holding the book file.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("BookLibraryModel", "BookLocationDrive", "Drive")]
        public Drive DriveLocation
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Drive>("BookLibraryModel.BookLocationDrive", "Drive").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Drive>("BookLibraryModel.BookLocationDrive", "Drive").Value = value;
            }
        }

        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<Drive> DriveLocationReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Drive>("BookLibraryModel.BookLocationDrive", "Drive");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Drive>("BookLibraryModel.BookLocationDrive", "Drive", value);
                }
            }
        }
    
        /// <summary>
        /// Detail record holding Thumb, TOC and Description, which create it on first write. No
        /// AssociationChanged handler is attached to BookFullReference, so linking a record raises
        /// nothing for those three names.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("BookLibraryModel", "BookBookFull", "BookFull")]
        public BookFull BookFull
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<BookFull>("BookLibraryModel.BookBookFull", "BookFull").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<BookFull>("BookLibraryModel.BookBookFull", "BookFull").Value = value;
            }
        }

        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<BookFull> BookFullReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<BookFull>("BookLibraryModel.BookBookFull", "BookFull");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<BookFull>("BookLibraryModel.BookBookFull", "BookFull", value);
                }
            }
        }
    
        /// <summary>
        /// Collection navigation: the getter returns the live EntityCollection, so adding or
        /// removing a genre fires GenreAssociationChanged; the setter ignores null and otherwise
        /// passes the collection to InitializeRelatedCollection.
        /// </summary>
        [SoapIgnore]
        [XmlIgnore]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("BookLibraryModel", "GenreBook", "Genre")]
        public EntityCollection<Genre> Genres
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Genre>("BookLibraryModel.GenreBook", "Genre");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Genre>("BookLibraryModel.GenreBook", "Genre", value);
                }
            }
        }
    
        /// <summary>
        /// Single-entity navigation; changes fire PublisherReferenceAssociationChanged, which
        /// raises "Publisher".
        /// </summary>
        [SoapIgnore]
        [XmlIgnore]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("BookLibraryModel", "BookPublisher", "Publisher")]
        public Publisher Publisher
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Publisher>("BookLibraryModel.BookPublisher", "Publisher").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Publisher>("BookLibraryModel.BookPublisher", "Publisher").Value = value;
            }
        }

        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<Publisher> PublisherReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Publisher>("BookLibraryModel.BookPublisher", "Publisher");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Publisher>("BookLibraryModel.BookPublisher", "Publisher", value);
                }
            }
        }
    
        /// <summary>
        /// Live tag collection; adding or removing fires TagsAssociationChanged, and the setter
        /// follows the same null rule as Genres.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("BookLibraryModel", "TagBook", "Tag")]
        public EntityCollection<Tag> Tags
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Tag>("BookLibraryModel.TagBook", "Tag");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Tag>("BookLibraryModel.TagBook", "Tag", value);
                }
            }
        }
    
        /// <summary>
        /// Single-entity navigation; changes fire SeriesReferenceAssociationChanged, which raises
        /// "Series".
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("BookLibraryModel", "BookSeries", "Series")]
        public Series Series
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Series>("BookLibraryModel.BookSeries", "Series").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Series>("BookLibraryModel.BookSeries", "Series").Value = value;
            }
        }

        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<Series> SeriesReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Series>("BookLibraryModel.BookSeries", "Series");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Series>("BookLibraryModel.BookSeries", "Series", value);
                }
            }
        }

        #endregion
    }
}
