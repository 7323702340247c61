/*
 * Generated Entity Framework entity holding a book's larger details: a thumbnail image, a table of
 * contents and a description, keyed by BookId. Each scalar setter runs the Changing hook, then
 * ReportPropertyChanging, then SetValidValue, then ReportPropertyChanged, then the Changed hook,
 * so the context records the old value first. The related Book is reached through the
 * RelationshipManager, using the BookLibraryModel.BookBookFull relationship and its Book end. Book
 * reads or writes the single related entity, while BookReference exposes the reference object
 * itself.
 */
using System;
using System.ComponentModel;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace SoltaRia.GALRILOR.Domain
{
	/// <summary>
	/// No Metadata Documentation available.
	/// </summary>
	[Serializable]
	[EdmEntityTypeAttribute(NamespaceName="BookLibraryModel", Name="BookFull")]
	[DataContract(IsReference=true)]
	public partial class BookFull : EntityObject
	{
        /// <summary>
        /// Builds through the parameterless constructor and sets only the key; Thumb, TOC and
        /// Description stay null.
        /// </summary>
        public static BookFull CreateBookFull(global::System.Guid bookId)
        {
            BookFull bookFull = new BookFull();
            bookFull.BookId = bookId;
            return bookFull;
        }
		#region Primitive Properties
	
		/// <summary>
		///  Scale: 0, StoreGeneratedPattern: None, No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
		[DataMemberAttribute()]
		public Guid BookId
		{
			get
			{
				return _BookId;
			}
			set
			{
				// Only a different key starts the notification sequence; assigning the same Guid
				// does nothing.
				if (_BookId != value)
				{
					OnBookIdChanging(value);
                    this.ReportPropertyChanging("BookId");
					_BookId = StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("BookId");
					OnBookIdChanged();
				}
			}
		}
		private global::System.Guid _BookId;
		partial void OnBookIdChanging(global::System.Guid value);
		partial void OnBookIdChanged();
		#endregion

		#region Primitive Properties
		private byte[] _Thumb;
		/// <summary>
		///  Scale: 0, No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[DataMemberAttribute()]
		public byte[] Thumb
		{
			get
			{
				return StructuralObject.GetValidValue(_Thumb);
			}
			set
			{
				OnThumbChanging(value);
				ReportPropertyChanging("Thumb");
				// true permits null, so clearing the thumbnail is allowed.
				_Thumb = StructuralObject.SetValidValue(value, true);
				ReportPropertyChanged("Thumb");
				OnThumbChanged();
			}
		}
		partial void OnThumbChanging(global::System.Byte[] value);
		partial void OnThumbChanged();
		#endregion

		#region Primitive Properties
		private string _TOC;
		/// <summary>
		///  Scale: 0, No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[DataMemberAttribute()]
		public string TOC
		{
			get
			{
				return _TOC;
			}
			set
			{
				OnTOCChanging(value);
				ReportPropertyChanging("TOC");
				// Nullable as well; a missing table of contents is stored as null.
				_TOC = StructuralObject.SetValidValue(value, true);
				ReportPropertyChanged("TOC");
				OnTOCChanged();
			}
		}
		partial void OnTOCChanging(global::System.String value);
		partial void OnTOCChanged();
		#endregion

		#region Primitive Properties
		private string _Description;
		/// <summary>
		///  Scale: 0, No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[DataMemberAttribute()]
		public string Description
		{
			get
			{
				return _Description;
			}
			set
			{
				OnDescriptionChanging(value);
				ReportPropertyChanging("Description");
				_Description = StructuralObject.SetValidValue(value, true);
				ReportPropertyChanged("Description");
				OnDescriptionChanged();
			}
		}
		partial void OnDescriptionChanging(global::System.String value);
		partial void OnDescriptionChanged();
		#endregion
		#region Navigation Properties
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
        [SoapIgnore]
        [XmlIgnore]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("BookLibraryModel", "BookBookFull", "Book")]
		public Book Book
		{
			get
			{
				// Value is null when no Book is related or the reference has not been loaded.
				// Assigning null in the setter removes the relationship.
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Book>("BookLibraryModel.BookBookFull", "Book").Value;
			}
			set
			{
				((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Book>("BookLibraryModel.BookBookFull", "Book").Value = value;
			}
		}
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[BrowsableAttribute(false)]
        [DataMemberAttribute()]
		public EntityReference<Book> BookReference
		{
			get
			{
				// Returning the EntityReference lets callers check IsLoaded or call Load before
				// reading Book.
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Book>("BookLibraryModel.BookBookFull", "Book");
			}
			set
			{
				// A null assignment is ignored, so the current reference is kept. Only a non-null
				// reference is attached through InitializeRelatedReference.
				if ((value != null))
				{
					((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Book>("BookLibraryModel.BookBookFull", "Book", value);
				}
			}
		}

        #endregion
    }
}
