/*
 * Generated Entity Framework part of Author, mapped to the BookLibraryModel Author entity type
 * with key AuthorId and the columns Name, Image and About. Each setter runs the same sequence: the
 * partial Changing hook, then ReportPropertyChanging, then storage through
 * StructuralObject.SetValidValue, then ReportPropertyChanged, then the partial Changed hook.
 * Because of that order, change tracking sees the old value before it is replaced.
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
	[EdmEntityTypeAttribute(NamespaceName="BookLibraryModel", Name="Author")]
	[DataContract(IsReference=true)]
	public partial class Author : EntityObject
	{
        /// <summary>
        /// The parameterless constructor already assigns a random key and a default name; this
        /// overwrites only the key with authorId.
        /// </summary>
        public static Author CreateAuthor(global::System.Guid authorId)
        {
            Author author = new Author();
            author.AuthorId = authorId;
            return author;
        }
		#region Primitive Properties
	
		/// <summary>
		///  Scale: 0, StoreGeneratedPattern: Identity, No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
		[DataMemberAttribute()]
		public Guid AuthorId
		{
			get
			{
				return _AuthorId;
			}
			set
			{
				// Assigning the current key is a no-op: no tracking events and no hooks run.
				if (_AuthorId != value)
				{
					OnAuthorIdChanging(value);
                    this.ReportPropertyChanging("AuthorId");
					_AuthorId = StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("AuthorId");
					OnAuthorIdChanged();
				}
			}
		}
		private global::System.Guid _AuthorId;
		/// <summary>
		/// Partial methods without an implementation are removed by the compiler together with
		/// their calls.
		/// </summary>
		partial void OnAuthorIdChanging(global::System.Guid value);
		partial void OnAuthorIdChanged();
		#endregion

		#region Primitive Properties
		/// <summary>
		/// This initial value never survives construction, because the constructor sets Name again
		/// through the setter.
		/// </summary>
		private string _Name = "New Author";
		/// <summary>
		///  Scale: 0, No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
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
				ReportPropertyChanging("Name");
				// isNullable is false, so SetValidValue rejects a null name instead of storing it.
				// There is no equality guard, so reassigning the same name still reports a change.
				_Name = StructuralObject.SetValidValue(value, false);
				ReportPropertyChanged("Name");
				OnNameChanged();
			}
		}
		partial void OnNameChanging(global::System.String value);
		partial void OnNameChanged();
		#endregion

		#region Primitive Properties
		private byte[] _Image;
		/// <summary>
		///  Scale: 0, No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[DataMemberAttribute()]
		public byte[] Image
		{
			get
			{
				return StructuralObject.GetValidValue(_Image);
			}
			set
			{
				OnImageChanging(value);
				ReportPropertyChanging("Image");
				// true permits null, so the image can be cleared.
				_Image = StructuralObject.SetValidValue(value, true);
				ReportPropertyChanged("Image");
				OnImageChanged();
			}
		}
		partial void OnImageChanging(global::System.Byte[] value);
		partial void OnImageChanged();
		#endregion

		#region Primitive Properties
		private string _About;
		/// <summary>
		///  Scale: 0, No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[DataMemberAttribute()]
		public string About
		{
			get
			{
				return _About;
			}
			set
			{
				OnAboutChanging(value);
				ReportPropertyChanging("About");
				_About = StructuralObject.SetValidValue(value, true);
				ReportPropertyChanged("About");
				OnAboutChanged();
			}
		}
		partial void OnAboutChanging(global::System.String value);
		partial void OnAboutChanged();
		#endregion
    }
}
