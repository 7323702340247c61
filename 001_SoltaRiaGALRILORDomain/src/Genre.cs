/*
 * Models a genre as an entity in a tree. The self-relationship GenreId_ParentGenreId links each
 * genre to at most one ParentGenre and to its SubGenre children, and GenreBook links it to books.
 * The constructor gives every instance a new key and a default name, creates the validation
 * helper, and subscribes to changes of the parent link and the book list. Those events call
 * Refresh, which raises notifications for this genre and then for each ancestor in turn, because
 * an ancestor's BooksCount includes the books of every genre below it.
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
    /// MetadataType makes validation read the attributes declared on IGenre. IsReference lets
    /// data-contract serialization keep a genre shared between parent, children and books as one
    /// object instead of copying it.
    /// </summary>
    [Serializable()]
    [EdmEntityTypeAttribute(NamespaceName = "BookLibraryModel", Name = "Genre")]
    [MetadataType(typeof(IGenre))]
    [DataContract(IsReference=true)]
    public class Genre : EntityObject, IDataErrorInfo, IGenre, IFormattable
    {
        /// <summary>
        /// Key backing field. The constructor fills it with a fresh Guid before CreateGenre or any
        /// other caller assigns a key.
        /// </summary>
        private global::System.Guid _GenreId;
        private global::System.Byte[] _Image;
        private string _About;
        private global::System.Guid? _ParentGenreId;

        #region Primitive Properties

        [DataMember]
        [EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        public global::System.Guid GenreId
        {
            get
            {
                return _GenreId;
            }
            set
            {
                // The equality check makes assigning the current key a no-op with no notification.
                // Only a different key goes through the change-reporting pair.
                if (_GenreId != value)
                {
                    this.ReportPropertyChanging("GenreId");
                    _GenreId = StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("GenreId");
                }
            }
        }

        /// <summary>
        /// Genre name, validation by DataAnnotation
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
                // False marks Name non-nullable, matching IsNullable = false on the attribute and
                // the Required rule on IGenre.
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

        [DataMember]
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        public global::System.Guid? ParentGenreId
        {
            get
            {
                return _ParentGenreId;
            }
            set
            {
                this.ReportPropertyChanging("ParentGenreId");
                // Holds the parent's key as a nullable Guid; null means no parent key is set.
                _ParentGenreId = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("ParentGenreId");
            }
        }

        #endregion

        #region Navigation Properties
        /// <summary>
        /// List of Sub Genre.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        [EdmRelationshipNavigationPropertyAttribute("BookLibraryModel", "GenreId_ParentGenreId", "Genre1")]
        public EntityCollection<Genre> SubGenre
        {
            get
            {
                // Genre1 is the child end of the self-relationship, so this collection holds the
                // genres whose parent is this one. GetSubNodes walks it.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Genre>("BookLibraryModel.GenreId_ParentGenreId", "Genre1");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Genre>("BookLibraryModel.GenreId_ParentGenreId", "Genre1", value);
                }
            }
        }

        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        [EdmRelationshipNavigationPropertyAttribute("BookLibraryModel", "GenreId_ParentGenreId", "Genre")]
        public Genre ParentGenre
        {
            get
            {
                // Value is null when no parent is related, and Refresh relies on that to stop
                // climbing.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Genre>("BookLibraryModel.GenreId_ParentGenreId", "Genre").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Genre>("BookLibraryModel.GenreId_ParentGenreId", "Genre").Value = value;
            }
        }

        [DataMember]
        [Browsable(false)]
        public EntityReference<Genre> ParentGenreReference
        {
            get
            {
                // Browsable(false) hides the raw reference from property grids. The constructor
                // hooks AssociationChanged on this reference to learn of parent changes.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Genre>("BookLibraryModel.GenreId_ParentGenreId", "Genre");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Genre>("BookLibraryModel.GenreId_ParentGenreId", "Genre", value);
                }
            }
        }

        /// <summary>
        /// List of Books. Foreign key GenreBook
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        [EdmRelationshipNavigationPropertyAttribute("BookLibraryModel", "GenreBook", "Book")]
        public EntityCollection<Book> Books
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Book>("BookLibraryModel.GenreBook", "Book");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Book>("BookLibraryModel.GenreBook", "Book", value);
                }
            }
        }

        #endregion

        #region Factory Method

        /// <summary>
        /// Create a new Genre object.
        /// </summary>
        /// <param name="genreId">Initial value of the GenreId property.</param>
        public static Genre CreateGenre(global::System.Guid genreId)
        {
            // The constructor has already assigned a random key and the name Strings.NewGenre.
            // This replaces only the key with genreId.
            Genre genre = new Genre();
            genre.GenreId = genreId;
            return genre;
        }

        #endregion

        #region IDataErrorInfo Members

        /// <summary>
        /// Holds the validation helper built in the constructor; both IDataErrorInfo members
        /// forward to it.
        /// </summary>
        [NonSerialized]
        private readonly DataErrorInfoSupport dataErrorInfoSupport = null;

        /// <summary>Gets an error message indicating what is wrong with this object.</summary>
        string IDataErrorInfo.Error { get { return this.dataErrorInfoSupport.Error; } }

        /// <summary>Gets the error message for the property with the given name.</summary>
        string IDataErrorInfo.this[string memberName] { get { return this.dataErrorInfoSupport[memberName]; } }

        #endregion

        /// <summary>
        /// Display Genre Name in Treeview
        /// </summary>
        /// <param name="format"></param>
        /// <param name="formatProvider"></param>
        /// <returns></returns>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            return string.Format(formatProvider, Strings.NameToString, Name);
        }

        /// <summary>
        /// Get this genre and all its child genres
        /// </summary>
        /// <returns></returns>
        public List<Genre> GetChildGenres()
        {
            // The list starts empty and GetSubNodes fills it, so the result begins with this genre
            // itself.
            List<Genre> liSubGenres = new List<Genre>();
            GetSubNodes(this, liSubGenres);

            return liSubGenres;
        }

        /// <summary>
        /// Get all child genres.
        /// </summary>
        /// <param name="genre"></param>
        /// <param name="listSubGenres"></param>
        private void GetSubNodes(Genre genre, List<Genre> listSubGenres)
        {
            // Each genre is added before its children, giving a depth-first, parent-first order. A
            // root R with children A (which has A1) and B yields R, A, A1, B.
            listSubGenres.Add(genre);

            foreach (Genre g in genre.SubGenre)
                GetSubNodes(g, listSubGenres);

        }
        /// <summary>
        /// Field initializers run before the constructor body, which overwrites this default with
        /// Strings.NewGenre through the Name setter.
        /// </summary>
        private string _Name = "New Genre";


        public Genre()
        {
            // Each constructed genre starts with its own random key; CreateGenre replaces it
            // afterwards.
            GenreId = Guid.NewGuid();
            Name = Strings.NewGenre;

            // The helper is created after Name is set, so the constructor's own Name assignment
            // runs before validation support exists.
            this.dataErrorInfoSupport = new DataErrorInfoSupport(this);

            // Adding or removing a book, or changing the parent, now calls Refresh on this genre.
            this.ParentGenreReference.AssociationChanged += new CollectionChangeEventHandler(this.ParentGenreReferenceAssociationChanged);
            this.Books.AssociationChanged += new CollectionChangeEventHandler(this.BooksAssociationChanged);
               
        }

        #region For Expand/Collapse/enlight treeview element
        private bool isExpanded;

        public bool IsExpanded
        {
            get
            {
                return isExpanded;
            }
            set
            {
                // Only a real change updates the field and raises PropertyChanged. IsExpanded is
                // not an entity column, so it uses OnPropertyChanged instead of the
                // change-reporting pair.
                if (value != isExpanded)
                {
                    isExpanded = value;
                    this.OnPropertyChanged("IsExpanded");
                }
            }
        }

       
        /// <summary>
        /// A plain flag with no change notification and no column mapping attribute.
        /// </summary>
        public bool IsCountChanged
        {
            get; set;
        }
        #endregion

        /// <summary>
        /// Gets books number for genre and subgenres
        /// </summary>
        public object BooksCount
        {
            get
            {
                // Only this genre's Books collection is checked for loading. The children's
                // collections are counted as they currently stand.
                if (this.Books.IsLoaded)
                {
                    int booksCount = 0;
                    List<Genre> genres = GetChildGenres();
                    foreach (var genre in genres)
                    {
                        // Counts add across the subtree. A genre with 2 books whose only child has
                        // 3 books and no children of its own reports 5.
                        booksCount += genre.Books.Count;
                    }

                    return booksCount;
                }
                else
                {
                    // Until Books is loaded, the getter returns the GenreId instead of a number,
                    // so callers get a value of a different type in that state.
                    return GenreId;
                }
            }
            // Assignments are ignored; the value is always computed by the getter.
            set { }
        }

        private void ParentGenreReferenceAssociationChanged(object sender, CollectionChangeEventArgs e)
        {
            // A changed parent link re-raises this genre's notifications and those of its
            // ancestors.
            Refresh();
        }

        private void BooksAssociationChanged(object sender, CollectionChangeEventArgs e)
        {
            // A book added or removed changes this genre's count and every ancestor's count, so
            // the whole chain is refreshed.
            Refresh();
        }

        public void Refresh()
        {
            // These are PropertyChanged notifications for bound views only; no value is changed.
            this.OnPropertyChanged("BooksCount");
            this.OnPropertyChanged("GenreId");
            this.OnPropertyChanged("ParentGenre");
            this.OnPropertyChanged("Name");
            this.OnPropertyChanged("SubGenre");
            // Climbing to the parent makes each ancestor re-raise BooksCount, since its total
            // includes this genre's books. The climb ends at a genre whose ParentGenre is null.
            if (ParentGenre != null)
            {
                ParentGenre.Refresh();
            }
        }
    }
}
