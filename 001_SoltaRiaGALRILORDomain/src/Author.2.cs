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
    [Serializable()]
    [EdmEntityTypeAttribute(NamespaceName = "BookLibraryModel", Name = "Author")]
    [MetadataType(typeof(IAuthor))]
    [DataContract(IsReference=true)]
    public partial class Author : EntityObject, IDataErrorInfo, IAuthor, IFormattable
    {
        #region Factory Method

        /// <summary>
        /// Create a new Author object.
        /// </summary>
        /// <param name="authorId">Initial value of the AuthorId property.</param>
        public static Author CreateAuthor(global::System.Guid authorId)
        {
            // The constructor has already generated a fresh Guid. This line replaces it with
            // authorId, so the caller's key is the one that is kept.
            Author author = new Author();
            author.AuthorId = authorId;
            return author;
        }

        #endregion

        #region Primitive Properties
        [DataMember]
        [EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        public global::System.Guid AuthorId
        {
            get
            {
                return _AuthorId;
            }
            set
            {
                // Change events fire only when the key really differs, so assigning the same Guid
                // again does not mark the entity modified.
                if (_AuthorId != value)
                {
                    this.ReportPropertyChanging("AuthorId");
                    _AuthorId = StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("AuthorId");
                }
            }
        }

        /// <summary>
        /// Author's name. Validation by DataAnnotation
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
                // Passing false as isNullable makes SetValidValue throw a ConstraintException for
                // null, as the column is not nullable. IAuthor also requires Name and caps it at
                // 100 characters.
                this.ReportPropertyChanging("Name");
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
                // GetValidValue hands back a copy of the array, so changing the returned bytes
                // does not change the entity. Assign a new array instead.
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
                _Tags = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("Tags");
            }
        }

        #endregion

        #region Navigation Properties
        /// <summary>
        /// List of Books. Foreign key is BookAuthors table
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        [EdmRelationshipNavigationPropertyAttribute("BookLibraryModel", "BookAuthor", "Book")]
        public EntityCollection<Book> Books
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Book>("BookLibraryModel.BookAuthor", "Book");
            }
            set
            {
                // A null assignment is ignored and keeps the current related collection. A
                // non-null one is attached as the Book end of BookLibraryModel.BookAuthor.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Book>("BookLibraryModel.BookAuthor", "Book", value);
                }
            }
        }

        #endregion

        #region IDataErrorInfo Methods

        /// <summary>
        /// Excluded from serialization and set only by the constructor. Both IDataErrorInfo members
        /// below go through it.
        /// </summary>
        [NonSerialized]
        private readonly DataErrorInfoSupport dataErrorInfoSupport = null;

        /// <summary>Gets an error message indicating what is wrong with this object.</summary>
        string IDataErrorInfo.Error { get { return dataErrorInfoSupport.Error; } }

        /// <summary>Gets the error message for the property with the given name.</summary>
        string IDataErrorInfo.this[string memberName] { get { return dataErrorInfoSupport[memberName]; } }

        #endregion

        /// <summary>
        /// Show name on treeview element
        /// </summary>
        /// <param name="format">Name property</param>
        /// <param name="formatProvider"></param>
        /// <returns></returns>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            // The format argument is not used. Only formatProvider and the NameToString resource
            // pattern shape the text.
            return string.Format(formatProvider, Strings.NameToString, Name);
        }

        /// <summary>
        /// Number or books in Authors node on treeview
        /// </summary>
        public object BooksCount
        {
            get
            {
                // A count is reported only once the related books are loaded. Otherwise the Guid
                // key comes back, so bindings must accept both an int and a Guid.
                if (Books.IsLoaded)
                {
                    return Books.Count;
                }
                else
                {
                    return AuthorId;
                }
            }
            set
            {
                // The assigned value is discarded. Setting the property only raises the change
                // notification for BooksCount.
                OnPropertyChanged("BooksCount");
            }
        }

        /// <summary>
        /// This default lasts only until the constructor body runs, which replaces it with the
        /// Strings.NewAuthor resource.
        /// </summary>
        private string _Name = "New Author";

        /// <summary>
        /// A new author gets a fresh key and the localized default name before validation support
        /// is attached.
        /// </summary>
        public Author()
        {
            AuthorId = Guid.NewGuid();
            Name = Strings.NewAuthor;
            this.dataErrorInfoSupport = new DataErrorInfoSupport(this);
            
            // Adding a book to this author or removing one refreshes BooksCount in the tree view.
            this.Books.AssociationChanged += new CollectionChangeEventHandler(this.BooksAssociationChanged);
        }

        private void BooksAssociationChanged(object sender, CollectionChangeEventArgs e)
        {
            
            // OnPropertyChanged only notifies bindings. Unlike ReportPropertyChanged, it does not
            // mark the entity modified.
            OnPropertyChanged("BooksCount");
        }


    }
}
