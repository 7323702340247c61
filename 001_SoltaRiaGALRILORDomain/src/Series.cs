/*
 * Models a series entity with a Guid key, a non-nullable name, an optional image and description,
 * and the books that belong to it. The constructor assigns a new key and a default name, builds
 * the validation helper that reads ISeries' annotations, and subscribes to the book collection so
 * that adding or removing a book re-raises BooksCount. Book.Update creates a new Series by name
 * whenever a search result names a different series.
 */
using System;
using System.Collections.Generic;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Waf.Foundation;
using System.ComponentModel.DataAnnotations;
using SoltaRia.GALRILOR.Resources;

namespace SoltaRia.GALRILOR.Domain
{
    /// <summary>
    /// Not partial. Books link here through BookSeries; a book's series is Book.Series.
    /// </summary>
    [Serializable()]
    [EdmEntityTypeAttribute(NamespaceName = "BookLibraryModel", Name = "Series")]
    [MetadataType(typeof(ISeries))]
    [DataContract(IsReference=true)]
    public class Series : EntityObject, IDataErrorInfo, ISeries, IFormattable
    {
        /// <summary>
        /// Key backing field, first filled with a random Guid by the constructor.
        /// </summary>
        private global::System.Guid _SeriesId;
        private global::System.Byte[] _Image;
        private string _About;

        #region Primitive Properties

        [DataMember]
        [EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        public global::System.Guid SeriesId
        {
            get
            {
                return _SeriesId;
            }
            set
            {
                // Reassigning the same key does nothing. Only a different key is reported to
                // change tracking.
                if (_SeriesId != value)
                {
                    this.ReportPropertyChanging("SeriesId");
                    _SeriesId = StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("SeriesId");
                }
            }
        }

        /// <summary>
        /// Series string. DataAnotation validation
        /// </summary>
        [DataMember]
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                this.ReportPropertyChanging("Name");
                // False marks Name non-nullable, matching IsNullable = false and ISeries' Required
                // rule.
                _Name = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("Name");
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
        public string About
        {
            get
            {
                return _About;
            }
            set
            {
                this.ReportPropertyChanging("About");
                _About = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("About");
            }
        }

        #endregion

        #region Navigation Properties
        /// <summary>
        /// List of Books. Foreign key BookSeries
        /// </summary>
        [XmlIgnore]
        [DataMember]
        [SoapIgnore]
        [EdmRelationshipNavigationPropertyAttribute("BookLibraryModel", "BookSeries", "Book")]
        public EntityCollection<Book> Books
        {
            get
            {
                // Books come from the Book end of BookSeries. A null assignment in the setter
                // below is ignored and keeps the current collection.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Book>("BookLibraryModel.BookSeries", "Book");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Book>("BookLibraryModel.BookSeries", "Book", value);
                }
            }
        }

        #endregion

        #region Factory Method

        /// <summary>
        /// Create a new Series object.
        /// </summary>
        /// <param name="seriesId">Initial value of the SeriesId property.</param>
        public static Series CreateSeries(global::System.Guid seriesId)
        {
            // The constructor has already set a random key and Strings.NewSeries; only the key is
            // replaced with seriesId.
            Series series = new Series();
            series.SeriesId = seriesId;
            return series;
        }


        #endregion

        #region IDataErrorInfo Members

        /// <summary>
        /// The helper is built in the constructor and serves both IDataErrorInfo members below.
        /// </summary>
        [NonSerialized]
        private readonly DataErrorInfoSupport dataErrorInfoSupport = null;

        /// <summary>Gets an error message indicating what is wrong with this object.</summary>
        string IDataErrorInfo.Error { get { return this.dataErrorInfoSupport.Error; } }

        /// <summary>Gets the error message for the property with the given name.</summary>
        string IDataErrorInfo.this[string memberName] { get { return this.dataErrorInfoSupport[memberName]; } }

        #endregion

        /// <summary>
        /// Diplay Name instead of SeriesId in series tab
        /// </summary>
        /// <param name="format"></param>
        /// <param name="formatProvider"></param>
        /// <returns></returns>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            // The format argument is ignored. Name goes into the Strings.NameToString pattern with
            // the given provider.
            return string.Format(formatProvider, Strings.NameToString, Name);
        }

        /// <summary>
        /// Gets number of books for Series lista
        /// </summary>
        public object BooksCount
        {
            get
            {
                // A count is returned only when the collection is loaded. Otherwise the SeriesId
                // is returned as the value.
                if (Books.IsLoaded)
                {
                    return Books.Count;
                }
                else
                {
                    return SeriesId;
                }
            }
            // Assignments are ignored; notification comes only from the book collection's handler.
            set { }
        }

        /// <summary>
        /// The constructor replaces this initial text with Strings.NewSeries.
        /// </summary>
        private string _Name = "New Series";


        public Series()
        {
            // Each new series, including those Book.Update creates, gets its own random key.
            SeriesId = Guid.NewGuid();
            Name = Strings.NewSeries;
            this.dataErrorInfoSupport = new DataErrorInfoSupport(this);

            // Adding or removing a related book raises BooksCount through the handler below.
            this.Books.AssociationChanged += new CollectionChangeEventHandler(this.BooksAssociationChanged);
        }

        private void BooksAssociationChanged(object sender, CollectionChangeEventArgs e)
        {
            // Raises only BooksCount; no other property is re-notified.
            OnPropertyChanged("BooksCount");
        }
    }
}
