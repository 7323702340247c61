/*
 * Adds the hand-written half of the Author entity: validation, display text, name reordering and
 * list-selection state for a bound view. The constructor gives each new Author a fresh key and a
 * default name from the resource strings. It then subscribes to changes in the Books relationship,
 * so that Refresh re-announces BooksCount and AuthorId whenever a book is linked or unlinked.
 * IDataErrorInfo queries go to a DataErrorInfoSupport built over this instance, and IsSelected and
 * BooksCount notify through the entity's OnPropertyChanged.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Data.Objects.DataClasses;
using SoltaRia.GALRILOR.Resources;
using System.Waf.Foundation;


namespace SoltaRia.GALRILOR.Domain
{
    #region IAuthor
    /// <summary>
    /// Define an interface gathering properties that you want to describe.
    /// Properties that are named in both the metadata partner type as well as
    /// the entity type will have their metadata applied.
    /// </summary>
    public partial interface IAuthor : IDataErrorInfo, IFormattable
    {
    }
    #endregion

    [MetadataType(typeof(IAuthor))]
    public partial class Author : IAuthor
    {
        /// <summary>
        /// Marked NonSerialized so the validation helper is not written out with the entity; it is
        /// assigned only in the constructor.
        /// </summary>
        [NonSerialized]
        private readonly DataErrorInfoSupport dataErrorInfoSupport;

        /// <summary>
        /// Initializes a new instance of the <see cref="Author"/> class.
        /// </summary>
        public Author()
            : base()
        {
            AuthorId = Guid.NewGuid();
            // Assigning through the generated setter replaces the field's initial value and raises
            // change notifications.
            this.Name = Strings.NewAuthor;
            this.dataErrorInfoSupport = new DataErrorInfoSupport(this);
            // Any add or remove in Books calls Refresh, which keeps BooksCount bindings current.
            Books.AssociationChanged += new System.ComponentModel.CollectionChangeEventHandler(BooksAssociationChanged);
        }

        string System.ComponentModel.IDataErrorInfo.Error
        {
            get { return dataErrorInfoSupport.Error; }
        }


        string System.ComponentModel.IDataErrorInfo.this[string memberName]
        {
            get { return dataErrorInfoSupport[memberName]; }
        }

        /// <summary>
        /// Returns the string representation of this instance.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="formatProvider">The format provider.</param>
        /// <returns>The string representation of this instance.</returns>
        /// <seealso cref="System.Object.ToString"/>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            // format is ignored; the result is Name inserted into the resource format
            // Strings.NameToString.
            return string.Format(formatProvider, Strings.NameToString, Name);
        }
        /// <summary>
        /// Turns "Last, First" into "First Last": "Doe, John" splits into "Doe" and " John", giving
        /// "John Doe". A null author or empty name yields string.Empty, and a name with no comma
        /// comes back unchanged. Only the first two comma parts are used, so "A, B, C" becomes "B
        /// A".
        /// </summary>
        public static string ViseVersa(Author author)
        {
            if (author == null)
                return string.Empty;
            if (string.IsNullOrEmpty(author.Name)) return string.Empty;
            string[] parts = author.Name.Split(',');
            if (parts.Length > 1)
                return string.Format("{0} {1}", parts[1].Trim(),parts[0].Trim());
            return author.Name;

        }
        /// <summary>
        /// Same reordering for a raw string; null or empty input returns string.Empty.
        /// </summary>
        public static string ViseVersa(string name)
        {
            string strName = name;
            if (!string.IsNullOrEmpty(strName))
            {
               string[] parts= strName.Split(',');
               if (parts.Length > 1)
                   return string.Format("{0} {1}", parts[1].Trim(), parts[0].Trim());
               return strName;
            }
            return string.Empty;

        }
        #region "IListItem"
        private bool isSelected = false;

        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                // Notifies only on a real change, so assigning the current value raises nothing.
                if (value != isSelected)
                {
                    isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }
        /// <summary>
        /// Returns the book count once Books is loaded; before that it returns the AuthorId Guid,
        /// so callers get either an int or a Guid.
        /// </summary>
        public object BooksCount
        {
            get
            {
                if ( this.Books.IsLoaded)
                    return this.Books.Count;
                else
                    return AuthorId;
            }
            // The assigned value is discarded; assignment only raises a BooksCount notification.
            set
            {
                OnPropertyChanged("BooksCount");
            }
        }

       public bool IsCountChanged { get; set; }

       private void BooksAssociationChanged(object sender, System.ComponentModel.CollectionChangeEventArgs e)
       {
           this.Refresh();
       }

        /// <summary>
        /// Raises notifications for BooksCount and AuthorId without changing either value.
        /// </summary>
        public void Refresh()
        {
            OnPropertyChanged("BooksCount");
            OnPropertyChanged("AuthorId");
        }
        #endregion "IListItem"
    }
}
