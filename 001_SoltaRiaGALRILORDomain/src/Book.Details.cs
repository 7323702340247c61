/*
 * Adds Book's descriptive text, image, file and date columns, its side of the BookAuthor
 * relationship, a merge of a web-search result into the entity, and a title-based ToString. Every
 * column setter wraps its write in ReportPropertyChanging and ReportPropertyChanged, so change
 * tracking and bound views see each edit. Update assigns through those same setters, so one merge
 * can raise many notifications and mark many columns modified.
 */
using System;
using System.Collections.Generic;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Globalization;
using System.ComponentModel.DataAnnotations;
using System.Waf.Foundation;
using SoltaRia.GALRILOR.Resources;

namespace SoltaRia.GALRILOR.Domain
{
    public partial class Book : EntityObject, IDataErrorInfo, IBook, IFormattable
    {
        #region Primitive Properties

        /// <summary>
        /// All of these text columns are nullable and hold text as given. NumberOfPages and Length
        /// are never parsed into numbers here.
        /// </summary>
        private string _NumberOfPages, _LCCN, _Length, _Binding, _LargeImageUrl, _MediumImageUrl, _SmallImageUrl, _Website, _DetailUrl, _FormatedPrice, _FileURL;
        /// <summary>
        /// Image and file contents are held as raw byte arrays; null means no content.
        /// </summary>
        private global::System.Byte[] _BackImage, _Thumbnail, _File;
        private System.Nullable<global::System.DateTime> _PublicationDate;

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
                // The true argument marks the column nullable, matching IsNullable = true on the
                // attribute. Every setter in this region passes it.
                this._NumberOfPages = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("NumberOfPages");
            }
        }

        [DataMember]
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        public global::System.Byte[] BackImage
        {
            get
            {
                // Byte-array getters and setters both pass through StructuralObject's helpers,
                // unlike the text getters, which return the field directly.
                return StructuralObject.GetValidValue(_BackImage);
            }
            set
            {
                this.ReportPropertyChanging("BackImage");
                // The setters do not compare old and new values, so reassigning the same array
                // still reports a change.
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
                // The one-argument overload is used because the value is a Nullable<DateTime>;
                // assigning null clears the date.
                this._PublicationDate = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("PublicationDate");
            }
        }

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
        /// Update replaces Thumbnail with the search result's Thumb bytes, null included.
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
        /// Nothing in this class keeps File and FileURL consistent; each is set on its own.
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
                // The collection comes from the RelationshipManager through the Author end of
                // BookAuthor. It is the same relationship that Author.Books reaches from the other
                // end.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Author>("BookLibraryModel.BookAuthor", "Author");
            }
            set
            {
                // A null assignment is ignored and keeps the existing collection.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Author>("BookLibraryModel.BookAuthor", "Author", value);
                }
            }
        }

        #endregion

        /// <summary>
        /// Update Book properties from web search
        /// </summary>
        /// <param name="item"></param>
        public void Update(IBaseBookInfo item)
        {
            try
            {
                Title = item.Title;
                Language = item.Language;
                // Publisher is expected as "name - date", and the part after the first " - " is
                // parsed as the date. For "Some Press - 2004-05-01", publ[1] is "2004-05-01".
                // A publisher without a " - " date part, or none at all, keeps PublicationDate.
                var publ = (item.Publisher ?? string.Empty).Split(new string[] { " - " }, StringSplitOptions.None);
                // TryParse reads with the current culture, so day and month order follows the
                // user's settings. A date it cannot read (such as a bare "2004") keeps PublicationDate.
                DateTime publicationDate;
                // Only the second piece is parsed. For "Press - 2004-05-01 - 2nd" it is
                // "2004-05-01", and any later pieces are ignored.
                if (publ.Length > 1 && DateTime.TryParse(publ[1].Trim(), out publicationDate))
                    PublicationDate = publicationDate;

                // The result's ISBNs replace the stored ones. Setting one also fills the other (see
                // OnISBN10Changed), so a result that has only one of them gives both.
                if (!string.IsNullOrEmpty(item.ISBN13))
                    ISBN13 = item.ISBN13;
                if (!string.IsNullOrEmpty(item.ISBN10))
                    ISBN10 = item.ISBN10;

                // From here on, values are copied as they come, including nulls, onto the nullable
                // text columns. Width, Height and Rating are numbers here: the result's text is read
                // as an invariant-culture number, and a missing one gives 0.
                NumberOfPages = item.NumberOfPages;
                // The invariant culture fixes "." as the decimal point and "," as a group
                // separator whatever the user's locale, so "12.5" gives 12.5 while "12,5" gives
                // 125.
                Width = Convert.ToDouble(item.Width, CultureInfo.InvariantCulture);
                Height = Convert.ToDouble(item.Height, CultureInfo.InvariantCulture);
                Weight = item.Weight;
                Binding = item.Binding;
                LargeImageUrl = item.LargeImage;
                // The result carries no medium image URL (Thumb is the image's bytes), so none is
                // kept for the replaced thumbnail.
                MediumImageUrl = null;
                Thumbnail = item.Thumb;
                SmallImageUrl = item.SmallImage;
                TOC = item.TOC;
                // Rating text is rounded with Math.Round's default round-to-even rule before it is
                // narrowed to short: "4.6" gives 5, "4.5" gives 4 and "3.5" gives 4.
                Rating = (short)Math.Round(Convert.ToDouble(item.Rating, CultureInfo.InvariantCulture));
                // A series of another name becomes a new Series entity linked to this book.
                if (!string.IsNullOrEmpty(item.Series) && (Series == null || Series.Name != item.Series))
                    Series = new Series { Name = item.Series };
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
            // The format argument is ignored. The title is placed into the Strings.NameToString
            // pattern using formatProvider, and a null provider falls back to the current culture.
            return string.Format(formatProvider, Strings.NameToString, Title);
        }
    }
}
