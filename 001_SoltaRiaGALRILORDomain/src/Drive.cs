/*
 * Generated Entity Framework part of Drive, mapped to the BookLibraryModel Drive entity with key
 * DriveId and the nullable strings Serial, Name, Letter and Type. Each scalar setter calls the
 * partial Changing hook, then ReportPropertyChanging, then SetValidValue, then
 * ReportPropertyChanged, then the partial Changed hook, so the context records the original value
 * before storage changes. Three collections link a drive to books through separate relationships
 * for back covers, front covers and book locations. The RelationshipManager resolves each one from
 * a relationship name and its Book end. A change to Letter also reaches DriveLetter through the
 * OnPropertyChanged override in Drive.Custom.cs.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace SoltaRia.GALRILOR.Domain
{
	/// <summary>
	/// No Metadata Documentation available.
	/// </summary>
	[Serializable]
	[EdmEntityTypeAttribute(NamespaceName="BookLibraryModel", Name="Drive")]
	[DataContract(IsReference=true)]
	public partial class Drive : EntityObject
	{
        /// <summary>
        /// new Drive() already sets a random DriveId; this replaces it with driveId, leaving a
        /// drive with a known key and null strings.
        /// </summary>
        public static Drive CreateDrive(global::System.Guid driveId)
        {
            Drive drive = new Drive();
            drive.DriveId = driveId;
            return drive;
        }
		#region Primitive Properties
	
		/// <summary>
		///  Scale: 0, Type: Guid, IsNullable: false, Default: newid(), StoreGeneratedPattern: None, No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
		[DataMemberAttribute()]
		public Guid DriveId
		{
			get
			{
				return _DriveId;
			}
			set
			{
				// Equal keys skip everything, so reassigning DriveId raises no tracking events and
				// runs no hooks.
				if (_DriveId != value)
				{
					OnDriveIdChanging(value);
                    // Changing is reported before the field changes so that the state manager can
                    // keep the old key.
                    this.ReportPropertyChanging("DriveId");
					_DriveId = StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("DriveId");
					OnDriveIdChanged();
				}
			}
		}
		private global::System.Guid _DriveId;
		partial void OnDriveIdChanging(global::System.Guid value);
		partial void OnDriveIdChanged();
		#endregion

		#region Primitive Properties
		private string _Serial;
		/// <summary>
		///  Scale: 0, Type: String, MaxLength: 255, IsUnicode: true, IsFixedLength: false, No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[DataMemberAttribute()]
		public string Serial
		{
			get
			{
				return _Serial;
			}
			set
			{
				OnSerialChanging(value);
				ReportPropertyChanging("Serial");
				// true allows null, so Serial may be cleared.
				_Serial = StructuralObject.SetValidValue(value, true);
				ReportPropertyChanged("Serial");
				OnSerialChanged();
			}
		}
		partial void OnSerialChanging(global::System.String value);
		partial void OnSerialChanged();
		#endregion

		#region Primitive Properties
		private string _Name;
		/// <summary>
		///  Scale: 0, Type: String, MaxLength: 255, IsUnicode: true, IsFixedLength: false, No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[DataMemberAttribute()]
		public string Name
		{
			get
			{
				return _Name;
			}
			set
			{
				OnNameChanging(value);
				// There is no equality check, so every assignment reports a change even when the
				// name is the same. Refresh in Drive.Custom.cs raises a Name notification without
				// assigning anything.
				ReportPropertyChanging("Name");
				_Name = StructuralObject.SetValidValue(value, true);
				ReportPropertyChanged("Name");
				OnNameChanged();
			}
		}
		partial void OnNameChanging(global::System.String value);
		partial void OnNameChanged();
		#endregion

		#region Primitive Properties
		private string _Letter;
		/// <summary>
		///  Scale: 0, Type: String, MaxLength: 255, IsUnicode: true, IsFixedLength: false, No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[DataMemberAttribute()]
		public string Letter
		{
			get
			{
				return _Letter;
			}
			set
			{
				OnLetterChanging(value);
				ReportPropertyChanging("Letter");
				_Letter = StructuralObject.SetValidValue(value, true);
				// The OnPropertyChanged override turns this Letter notification into a second one
				// for DriveLetter. For example, a Letter of "C:" followed by the directory
				// separator makes DriveLetter read "C:".
				ReportPropertyChanged("Letter");
				OnLetterChanged();
			}
		}
		partial void OnLetterChanging(global::System.String value);
		partial void OnLetterChanged();
		#endregion

		#region Primitive Properties
		private string _Type;
		/// <summary>
		///  Scale: 0, Type: String, MaxLength: 50, IsUnicode: true, IsFixedLength: false, No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[DataMemberAttribute()]
		public string Type
		{
			get
			{
				return _Type;
			}
			set
			{
				OnTypeChanging(value);
				ReportPropertyChanging("Type");
				// Stored like the other strings: nullable, with no further checks in this setter.
				_Type = StructuralObject.SetValidValue(value, true);
				ReportPropertyChanged("Type");
				OnTypeChanged();
			}
		}
		partial void OnTypeChanging(global::System.String value);
		partial void OnTypeChanged();
		#endregion
		#region Navigation Properties


        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("BookLibraryModel", "BookBackCoverDrive", "Book")]
        public EntityCollection<Book> BooksBackCover
        {
            get
            {
                // Returns the collection the RelationshipManager keeps for BookBackCoverDrive,
                // creating it if it does not exist yet.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Book>("BookLibraryModel.BookBackCoverDrive", "Book");
            }
            set
            {
                // Null is ignored; a non-null collection is attached with
                // InitializeRelatedCollection.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Book>("BookLibraryModel.BookBackCoverDrive", "Book", value);
                }
            }
        }


        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("BookLibraryModel", "BookFrontCoverDrive", "Book")]
        public EntityCollection<Book> BooksFrontCover
        {
            get
            {
                // Same pattern for BookFrontCoverDrive, kept apart from BooksBackCover; a book
                // appears here only through the front-cover relationship.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Book>("BookLibraryModel.BookFrontCoverDrive", "Book");
            }
            set
            {
                // As with the back covers, assigning null leaves the existing collection in place.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Book>("BookLibraryModel.BookFrontCoverDrive", "Book", value);
                }
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [SoapIgnore]
        [XmlIgnore]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("BookLibraryModel", "BookLocationDrive", "Book")]
        public EntityCollection<Book> Books
        {
            get
            {
                // Books located on this drive through the BookLocationDrive relationship, distinct
                // from both cover collections.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Book>("BookLibraryModel.BookLocationDrive", "Book");
            }
            set
            {
                // Null leaves the current collection untouched; only a non-null collection is
                // initialized.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Book>("BookLibraryModel.BookLocationDrive", "Book", value);
                }
            }
        }

        #endregion
    }
}
