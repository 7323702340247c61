/*
 * Adds to Author a nullable Tags text column and the Author side of the many-to-many BookAuthor
 * relationship. Both go through the entity's change tracking: Tags through the
 * ReportPropertyChanging/ReportPropertyChanged pair, and Books through the RelationshipManager,
 * which owns the collection.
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
    public partial class Author : EntityObject, IDataErrorInfo, IAuthor, IFormattable
    {
        #region Primitive Properties
        private string _Tags;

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
                // The pair around the write lets change tracking record the old value and then
                // mark Tags modified. Both are raised even when the new text equals the old one.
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
                // A null assignment is ignored and leaves the current collection in place.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Book>("BookLibraryModel.BookAuthor", "Book", value);
                }
            }
        }

        #endregion

    }
}
