/*
 * Models a tag entity with a Guid key, a non-nullable name, an optional image and description, and
 * the tag end of the TagBook relationship. The constructor assigns a new key and a default name,
 * builds the validation helper for the rules found through MetadataType, and subscribes to the
 * book collection so changes re-raise BooksCount. BooksCount gives the number of tagged books once
 * they are loaded.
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
    /// Not partial. Books link here through TagBook; a book's tags are Book.Tags.
    /// </summary>
    [Serializable()]
    [EdmEntityTypeAttribute(NamespaceName = "BookLibraryModel", Name = "Tag")]
    [DataContract(IsReference=true)]
    [MetadataType(typeof(ITag))]
    public class Tag : EntityObject, IDataErrorInfo, ITag, IFormattable
    {
        /// <summary>
        /// Key backing field, first filled with a random Guid by the constructor.
        /// </summary>
        private global::System.Guid _TagId;
        private global::System.Byte[] _Image;
        private string _About;

        #region Primitive Properties

        [DataMember]
        [EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        public global::System.Guid TagId
        {
            get
            {
                return _TagId;
            }
            set
            {
                // Reassigning the same key does nothing. Only a different key is reported to
                // change tracking.
                if (_TagId != value)
                {
                    this.ReportPropertyChanging("TagId");
                    _TagId = StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("TagId");
                }
            }
        }

        /// <summary>
        /// Tag name, DataAnnotation validation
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
                // False marks Name non-nullable, matching IsNullable = false on the attribute.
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
        /// List of Books. Foreign key TagBook
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        [EdmRelationshipNavigationPropertyAttribute("BookLibraryModel", "TagBook", "Book")]
        public EntityCollection<Book> Books
        {
            get
            {
                // Books come from the Book end of TagBook. A null assignment in the setter below
                // is ignored and keeps the current collection.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Book>("BookLibraryModel.TagBook", "Book");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Book>("BookLibraryModel.TagBook", "Book", value);
                }
            }
        }

        #endregion

        #region Factory Method

        /// <summary>
        /// Create a new Tag object.
        /// </summary>
        /// <param name="tagId">Initial value of the TagId property.</param>
        public static Tag CreateTag(global::System.Guid tagId)
        {
            // The constructor has already set a random key and Strings.NewTag; only the key is
            // replaced with tagId.
            Tag tag = new Tag();
            tag.TagId = tagId;
            return tag;
        }

        #endregion

        #region IDataErrorInfo Members

        /// <summary>
        /// The helper is built in the constructor and serves both IDataErrorInfo members below.
        /// </summary>
        [NonSerialized]
        private DataErrorInfoSupport dataErrorInfoSupport = null;

        /// <summary>Gets an error message indicating what is wrong with this object.</summary>
        string IDataErrorInfo.Error { get { return this.dataErrorInfoSupport.Error; } }

        /// <summary>Gets the error message for the property with the given name.</summary>
        string IDataErrorInfo.this[string memberName] { get { return this.dataErrorInfoSupport[memberName]; } }

        #endregion


         /// <summary>
        /// Display Name insted of TagId in Tags Tab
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
        /// Count Books for tags list
        /// </summary>
        public object BooksCount
        {
            get
            {
                // A count is returned only when the collection is loaded. Otherwise the TagId is
                // returned as the value.
                if (Books.IsLoaded)
                {
                    return Books.Count;
                }
                else
                {
                    return TagId;
                }
            }
            // Assignments are ignored; notification comes only from the book collection's handler.
            set { }
        }

        /// <summary>
        /// The constructor replaces this initial text with Strings.NewTag.
        /// </summary>
        private string _Name = "New Tag";


        public Tag()
        {
            // Every new tag starts with its own random key.
            TagId = Guid.NewGuid();
            Name = Strings.NewTag;
            this.dataErrorInfoSupport = new DataErrorInfoSupport(this);

            // Adding or removing a tagged book raises BooksCount through the handler below.
            this.Books.AssociationChanged += new CollectionChangeEventHandler(this.BooksAssociationChanged);
        }

        private void BooksAssociationChanged(object sender, CollectionChangeEventArgs e)
        {
            // Raises only BooksCount; no other property is re-notified.
            OnPropertyChanged("BooksCount");
        }
    }
}
