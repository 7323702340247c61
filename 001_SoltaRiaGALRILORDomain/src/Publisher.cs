/*
 * Models a publisher entity with a Guid key, a non-nullable name, an optional image and
 * description, and the publisher end of the BookPublisher relationship to books. The constructor
 * assigns a new key and a default name, builds the validation helper that reads IPublisher's
 * annotations, and subscribes to the book collection so any change re-raises BooksCount. ToString
 * shows the name, and BooksCount gives the number of related books once they are loaded.
 */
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
    /// <summary>
    /// IsReference keeps a publisher shared by many books as one object in data-contract
    /// serialization. MetadataType points validation at IPublisher.
    /// </summary>
    [Serializable()]
    [EdmEntityTypeAttribute(NamespaceName = "BookLibraryModel", Name = "Publisher")]
    [DataContract(IsReference=true)]
    [MetadataType(typeof(IPublisher))]
    public class Publisher : EntityObject, IDataErrorInfo, IPublisher, IFormattable
    {
        /// <summary>
        /// Key backing field, first filled with a random Guid by the constructor.
        /// </summary>
        private global::System.Guid _PublisherId;
        private global::System.Byte[] _Image;
        private string _About;

        #region Primitive Properties

        [DataMember]
        [EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        public global::System.Guid PublisherId
        {
            get
            {
                return _PublisherId;
            }
            set
            {
                // Reassigning the same key does nothing. CreatePublisher uses this setter to
                // replace the constructor's random key.
                if (_PublisherId != value)
                {
                    this.ReportPropertyChanging("PublisherId");
                    _PublisherId = StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("PublisherId");
                }
            }
        }

        /// <summary>
        /// Publisher name. Validation DataAnnotation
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
                // False marks Name non-nullable, in line with the attribute and IPublisher's
                // Required rule.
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
        /// List of Books. Foreign key BookPublisher
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        [EdmRelationshipNavigationPropertyAttribute("BookLibraryModel", "BookPublisher", "Book")]
        public EntityCollection<Book> Books
        {
            get
            {
                // Books come from the Book end of BookPublisher. A null assignment in the setter
                // below is ignored.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Book>("BookLibraryModel.BookPublisher", "Book");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Book>("BookLibraryModel.BookPublisher", "Book", value);
                }
            }
        }

        #endregion

        #region Factory Method

        /// <summary>
        /// Create a new Publisher object.
        /// </summary>
        /// <param name="publisherId">Initial value of the PublisherId property.</param>
        public static Publisher CreatePublisher(global::System.Guid publisherId)
        {
            // The constructor has already set a random key and Strings.NewPublisher; only the key
            // is replaced.
            Publisher publisher = new Publisher();
            publisher.PublisherId = publisherId;
            return publisher;
        }


        #endregion

        /// <summary>
        /// The helper is built in the constructor and serves both IDataErrorInfo members below.
        /// </summary>
        [NonSerialized]
        private DataErrorInfoSupport dataErrorInfoSupport = null;

        /// <summary>Gets an error message indicating what is wrong with this object.</summary>
        string IDataErrorInfo.Error => this.dataErrorInfoSupport.Error;

        /// <summary>Gets the error message for the property with the given name.</summary>
        string IDataErrorInfo.this[string memberName] => this.dataErrorInfoSupport[memberName];

        /// <summary>
        /// Display Name insted of PublisherId in Publishers Tab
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
        /// Number of books for each publisher in treeview
        /// </summary>
        public object BooksCount
        {
            get
            {
                // A count is returned only when the collection is loaded. Otherwise the
                // PublisherId is returned as the value.
                if (Books.IsLoaded)
                {
                    return Books.Count;
                }
                else
                {
                    return PublisherId;
                }
            }
            // The setter discards the value and only raises a BooksCount change, so assigning
            // anything makes bound views read the count again.
            set
            {
                OnPropertyChanged("BooksCount");
            }
        }

        /// <summary>
        /// The constructor replaces this initial text with Strings.NewPublisher.
        /// </summary>
        private string _Name = "New Publisher";

        public Publisher()
        {
            // Every new publisher starts with its own random key.
            PublisherId = Guid.NewGuid();
            Name = Strings.NewPublisher;
            this.dataErrorInfoSupport = new DataErrorInfoSupport(this);

            // Adding or removing a related book raises BooksCount through the handler below.
            this.Books.AssociationChanged += new CollectionChangeEventHandler(this.BooksAssociationChanged);
        }

        private void BooksAssociationChanged(object sender, CollectionChangeEventArgs e)
        {
            // Unlike Genre.Refresh, this raises only BooksCount and walks no hierarchy.
            OnPropertyChanged("BooksCount");
        }

    }
}
