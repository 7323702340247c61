using System;
using System.Collections.Generic;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Waf.Foundation;
using SoltaRia.GALRILOR.Resources;

namespace SoltaRia.GALRILOR.Domain
{
    [Serializable]
    [EdmEntityTypeAttribute(NamespaceName = "BookLibraryModel", Name = "Book")]
    [MetadataType(typeof(IBook))]
    [DataContract(IsReference=true)]
    public partial class Book : EntityObject, IDataErrorInfo, IBook, IFormattable, IBaseBookInfo
    {
        #region Factory Method

        /// <summary>
        /// Create a new Book object.
        /// </summary>
        /// <param name="bookId">Initial value of the BookId property.</param>
        public static Book CreateBook(global::System.Guid bookId)
        {
            // Only the key is set here. The other properties are left as the new instance has
            // them.
            Book book = new Book();
            book.BookId = bookId;
            return book;
        }

        #endregion

        #region Primitive Properties

        [DataMember]
        [EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        public global::System.Guid BookId
        {
            get
            {
                return _BookId;
            }
            set
            {
                // Change events fire only when the key really differs, so assigning the same Guid
                // does not mark the book modified.
                if (_BookId != value)
                {
                    this.ReportPropertyChanging("BookId");
                    _BookId = StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("BookId");
                }
            }
        }

        /// <summary>
        /// Book's title. Validation by DataAnnotation
        /// </summary>
        [DataMember]
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        public string Title
        {
            get
            {
                return _Title;
            }
            set
            {
                // With isNullable false, a null title throws a ConstraintException here. IBook
                // also requires a title and caps it at 250 characters.
                this.ReportPropertyChanging("Title");
                this._Title = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("Title");
            }
        }

        [DataMember]
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        public string SubTitle
        {
            get
            {
                return _SubTitle;
            }
            set
            {
                this.ReportPropertyChanging("SubTitle");
                this._SubTitle = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("SubTitle");
            }
        }

        /// <summary>
        /// Update appends to the text already stored here, using ' ,' separators. The 20-character
        /// limit from IBook covers everything appended.
        /// </summary>
        [DataMember]
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        public string ISBN10
        {
            get
            {
                return _ISBN10;
            }
            set
            {
                this.ReportPropertyChanging("ISBN10");
                this._ISBN10 = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("ISBN10");
            }
        }

        [DataMember]
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        public string ISBN13
        {
            get
            {
                return _ISBN13;
            }
            set
            {
                this.ReportPropertyChanging("ISBN13");
                this._ISBN13 = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("ISBN13");
            }
        }

        /// <summary>
        /// Stored as text, not as a number. Nothing here parses or range-checks it.
        /// </summary>
        [DataMember]
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        public string NumberOfPages
        {
            get
            {
                return _NumberOfPages;
            }
            set
            {
                this.ReportPropertyChanging("NumberOfPages");
                this._NumberOfPages = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("NumberOfPages");
            }
        }

        [DataMember]
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        public string Edition
        {
            get
            {
                return _Edition;
            }
            set
            {
                this.ReportPropertyChanging("Edition");
                this._Edition = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("Edition");
            }
        }

        [DataMember]
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        public global::System.Byte[] Image
        {
            get
            {
                return StructuralObject.GetValidValue(_Image);
            }
            set
            {
                this.ReportPropertyChanging("Image");
                _Image = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("Image");
            }
        }

        [DataMember]
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        public global::System.Byte[] BackImage
        {
            get
            {
                return StructuralObject.GetValidValue(_BackImage);
            }
            set
            {
                this.ReportPropertyChanging("BackImage");
                _BackImage = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("BackImage");
            }
        }

        [DataMember]
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        public string LCCN
        {
            get
            {
                return _LCCN;
            }
            set
            {
                this.ReportPropertyChanging("LCCN");
                this._LCCN = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("LCCN");
            }
        }

        /// <summary>
        /// Null when unknown. Update fills it by parsing the date part of the publisher text.
        /// </summary>
        [DataMember]
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        public System.Nullable<global::System.DateTime> PublicationDate
        {
            get
            {
                return _PublicationDate;
            }
            set
            {
                this.ReportPropertyChanging("PublicationDate");
                this._PublicationDate = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("PublicationDate");
            }
        }

        /// <summary>
        /// The column is non-nullable, so assigning null throws in the setter. IBook only limits
        /// Language to 40 characters and does not mark it required.
        /// </summary>
        [DataMember]
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        public string Language
        {
            get
            {
                return _Language;
            }
            set
            {
                this.ReportPropertyChanging("Language");
                this._Language = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("Language");
            }
        }

        /// <summary>
        /// The column is non-nullable, so null throws here. IBook limits Format to 100 characters.
        /// </summary>
        [DataMember]
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        public string Format
        {
            get
            {
                return _Format;
            }
            set
            {
                this.ReportPropertyChanging("Format");
                this._Format = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("Format");
            }
        }

        /// <summary>
        /// Length, Width, Height and Weight are free text with no unit handling. IBook caps only
        /// Weight, at 10 characters.
        /// </summary>
        [DataMember]
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        public string Length
        {
            get
            {
                return _Length;
            }
            set
            {
                this.ReportPropertyChanging("Length");
                this._Length = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("Length");
            }
        }

        [DataMember]
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        public string Width
        {
            get
            {
                return _Width;
            }
            set
            {
                this.ReportPropertyChanging("Width");
                this._Width = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("Width");
            }
        }

        [DataMember]
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        public string Height
        {
            get
            {
                return _Height;
            }
            set
            {
                this.ReportPropertyChanging("Height");
                this._Height = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("Height");
            }
        }

        [DataMember]
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        public string Weight
        {
            get
            {
                return _Weight;
            }
            set
            {
                this.ReportPropertyChanging("Weight");
                this._Weight = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("Weight");
            }
        }

        [DataMember]
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        public string Binding
        {
            get
            {
                return _Binding;
            }
            set
            {
                this.ReportPropertyChanging("Binding");
                this._Binding = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("Binding");
            }
        }

        /// <summary>
        /// Raw image bytes. Update copies them from item.Thumb.
        /// </summary>
        [DataMember]
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        public global::System.Byte[] Thumbnail
        {
            get
            {
                return StructuralObject.GetValidValue(_Thumbnail);
            }
            set
            {
                this.ReportPropertyChanging("Thumbnail");
                this._Thumbnail = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("Thumbnail");
            }
        }

        /// <summary>
        /// Free-text column. The Tag entities linked through TagBook are in Tags1, not here.
        /// </summary>
        [DataMember]
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        public string Tags
        {
            get
            {
                return _Tags;
            }
            set
            {
                this.ReportPropertyChanging("Tags");
                this._Tags = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("Tags");
            }
        }

        [DataMember]
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        public string Description
        {
            get
            {
                return _Description;
            }
            set
            {
                this.ReportPropertyChanging("Description");
                this._Description = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("Description");
            }
        }

        [DataMember]
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        public string LargeImageUrl
        {
            get
            {
                return _LargeImageUrl;
            }
            set
            {
                this.ReportPropertyChanging("LargeImageUrl");
                this._LargeImageUrl = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("LargeImageUrl");
            }
        }

        [DataMember]
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        public string MediumImageUrl
        {
            get
            {
                return _MediumImageUrl;
            }
            set
            {
                this.ReportPropertyChanging("MediumImageUrl");
                this._MediumImageUrl = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("MediumImageUrl");
            }
        }

        [DataMember]
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        public string SmallImageUrl
        {
            get
            {
                return _SmallImageUrl;
            }
            set
            {
                this.ReportPropertyChanging("SmallImageUrl");
                this._SmallImageUrl = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("SmallImageUrl");
            }
        }

        [DataMember]
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        public string TOC
        {
            get
            {
                return _TOC;
            }
            set
            {
                this.ReportPropertyChanging("TOC");
                this._TOC = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("TOC");
            }
        }

        [DataMember]
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        public string Rating
        {
            get
            {
                return _Rating;
            }
            set
            {
                this.ReportPropertyChanging("Rating");
                this._Rating = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("Rating");
            }
        }

        [DataMember]
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        public string Website
        {
            get
            {
                return _Website;
            }
            set
            {
                this.ReportPropertyChanging("Website");
                this._Website = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("Website");
            }
        }

        /// <summary>
        /// Free-text column. The Series entities linked through BookSeries are in Series1.
        /// </summary>
        [DataMember]
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        public string Series
        {
            get
            {
                return _Series;
            }
            set
            {
                this.ReportPropertyChanging("Series");
                this._Series = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("Series");
            }
        }

        [DataMember]
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        public string DetailUrl
        {
            get
            {
                return _DetailUrl;
            }
            set
            {
                this.ReportPropertyChanging("DetailUrl");
                this._DetailUrl = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("DetailUrl");
            }
        }

        [DataMember]
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        public string FormatedPrice
        {
            get
            {
                return _FormatedPrice;
            }
            set
            {
                this.ReportPropertyChanging("FormatedPrice");
                this._FormatedPrice = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("FormatedPrice");
            }
        }

        /// <summary>
        /// Raw file contents. FileURL is a separate text column, and Update fills neither.
        /// </summary>
        [DataMember]
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        public global::System.Byte[] File
        {
            get
            {
                return StructuralObject.GetValidValue(_File);
            }
            set
            {
                this.ReportPropertyChanging("File");
                _File = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("File");
            }
        }

        [DataMember]
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        public string FileURL
        {
            get
            {
                return _FileURL;
            }
            set
            {
                this.ReportPropertyChanging("FileURL");
                _FileURL = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("FileURL");
            }
        }

        #endregion

        #region Navigation Properties

        /// <summary>
        /// Publishers list contains publishers. Foreign key: BookPublishers table.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        [EdmRelationshipNavigationPropertyAttribute("BookLibraryModel", "BookPublisher", "Publisher")]
        public EntityCollection<Publisher> Publishers
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Publisher>("BookLibraryModel.BookPublisher", "Publisher");
            }
            set
            {
                // Null is ignored. A non-null collection is attached as the Publisher end of
                // BookLibraryModel.BookPublisher.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Publisher>("BookLibraryModel.BookPublisher", "Publisher", value);
                }
            }
        }

        /// <summary>
        /// List of authors. Foreign key: BookAuthors table.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        [EdmRelationshipNavigationPropertyAttribute("BookLibraryModel", "BookAuthor", "Author")]
        public EntityCollection<Author> Authors
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Author>("BookLibraryModel.BookAuthor", "Author");
            }
            set
            {
                // Null is ignored. A non-null collection becomes the Author end of
                // BookLibraryModel.BookAuthor, the same association Author.Books uses.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Author>("BookLibraryModel.BookAuthor", "Author", value);
                }
            }
        }

        /// <summary>
        /// List of book tags. Foreign key: TagBooks table.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        [EdmRelationshipNavigationPropertyAttribute("BookLibraryModel", "TagBook", "Tag")]
        public EntityCollection<Tag> Tags1
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Tag>("BookLibraryModel.TagBook", "Tag");
            }
            set
            {
                // Null is ignored. This collection holds Tag entities and is unrelated to the Tags
                // string column.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Tag>("BookLibraryModel.TagBook", "Tag", value);
                }
            }
        }

        /// <summary>
        /// Genre book. Foreign key: GenreBook
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        [EdmRelationshipNavigationPropertyAttribute("BookLibraryModel", "GenreBook", "Genre")]
        public EntityCollection<Genre> Genres
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Genre>("BookLibraryModel.GenreBook", "Genre");
            }
            set
            {
                // Null is ignored. The other end of GenreBook is Genre.Books, which feeds the
                // summed counts in the genre tree.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Genre>("BookLibraryModel.GenreBook", "Genre", value);
                }
            }
        }

        /// <summary>
        /// Series book. Foreign key: BookSeries
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        [EdmRelationshipNavigationPropertyAttribute("BookLibraryModel", "BookSeries", "Series")]
        public EntityCollection<Series> Series1
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Series>("BookLibraryModel.BookSeries", "Series");
            }
            set
            {
                // Null is ignored. This collection holds Series entities and is unrelated to the
                // Series string column.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Series>("BookLibraryModel.BookSeries", "Series", value);
                }
            }
        }

        #endregion

        #region IDataErrorInfo Members

        /// <summary>
        /// Excluded from serialization, so it is not carried along when the entity is serialized.
        /// </summary>
        [NonSerialized]
        private readonly DataErrorInfoSupport dataErrorInfoSupport = null;

        /// <summary>Gets an error message indicating what is wrong with this object.</summary>
        string IDataErrorInfo.Error { get { return this.dataErrorInfoSupport.Error; } }

        /// <summary>Gets the error message for the property with the given name.</summary>
        string IDataErrorInfo.this[string memberName] { get { return this.dataErrorInfoSupport[memberName]; } }

        #endregion

        /// <summary>
        /// Update Book properties from web search
        /// </summary>
        /// <param name="item"></param>
        public void Update(IBaseBookInfo item)
        {
            // Any exception ends the update silently. Properties assigned before the failing step
            // keep their new values, and the rest keep their old ones. Edition, Length, LCCN,
            // Description, BackImage and item's author, genre and tag lists are never copied here.
            try
            {
                Title = item.Title;
                Language = item.Language;
                // Publisher is expected as "name - date", and the part after the first " - " is
                // parsed as the date. For "Some Press - 2004-05-01", publ[1] is "2004-05-01".
                // Without a " - ", publ[1] does not exist and the update stops here, with only
                // Title and Language changed.
                var publ = item.Publisher.Split(new string[] { " - " }, StringSplitOptions.None);
                // Convert.ToDateTime parses with the current culture, so day and month order
                // follows the user's settings.
                PublicationDate = Convert.ToDateTime(publ[1].Trim());

                // Appends to the ISBN13 text already stored instead of replacing it, with each
                // element followed by " ,".
                foreach (var isbn13 in item.ISBN13)
                {
                    ISBN13 += isbn13 + " ,";
                }
                // Drops the " ," left after the last element. "X ," (3 characters) becomes "X" (1
                // character).
                if (ISBN13.EndsWith(" ,"))
                {
                    ISBN13 = ISBN13.Substring(0, ISBN13.Length - 2);
                }

                // Same appending as for ISBN13: existing text is kept and each element is followed
                // by " ,".
                foreach (var isbn10 in item.ISBN10)
                {
                    ISBN10 += isbn10 + " ,";
                }
                // Removes the final two-character separator, as for ISBN13.
                if (ISBN10.EndsWith(" ,"))
                {
                    ISBN10 = ISBN10.Substring(0, ISBN10.Length - 2);
                }

                // From here on, values are copied as they come, including nulls, onto the nullable
                // text columns.
                NumberOfPages = item.NumberOfPages;
                Width = item.Width;
                Height = item.Height;
                Weight = item.Weight;
                Binding = item.Binding;
                LargeImageUrl = item.LargeImage;
                MediumImageUrl = item.Thumb.ToString();
                Thumbnail = item.Thumb;
                SmallImageUrl = item.SmallImage;
                TOC = item.TOC;
                Rating = item.Rating;
                Series = item.Series;
                DetailUrl = item.DetailUrl;
                FormatedPrice = item.FormatedPrice;
            }
            catch (Exception)
            {
            }
           
        }

        /// <summary>
        /// Display Title in title tab
        /// </summary>
        /// <param name="format"></param>
        /// <param name="formatProvider"></param>
        /// <returns></returns>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            // Uses Title instead of a name. The format argument is ignored.
            return string.Format(formatProvider, Strings.NameToString, Title);
        }
    }
}
