// Stand-in for DataErrorInfoSupport of WAF's System.Waf.Foundation (not served by NuGet): only the
// members the Domain entities call, validating with System.ComponentModel.DataAnnotations.Validator.
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace System.Waf.Foundation
{
	/// <summary>
	/// Gives an object's IDataErrorInfo answers from its DataAnnotations attributes, including those
	/// that a [MetadataType] partner type carries for its properties.
	/// </summary>
	public class DataErrorInfoSupport
	{
		private static readonly HashSet<Type> typesWithMetadata = new HashSet<Type>();
		private readonly object instance;

		public DataErrorInfoSupport(object instance)
		{
			if (instance == null)
				throw new ArgumentNullException("instance");
			this.instance = instance;
			Type type = instance.GetType();
			lock (typesWithMetadata)
			{
				// The Validator reads attributes through TypeDescriptor, which sees the partner
				// type's attributes only once this provider is registered for the type.
				if (typesWithMetadata.Add(type))
					TypeDescriptor.AddProviderTransparent(new AssociatedMetadataTypeTypeDescriptionProvider(type), type);
			}
		}

		/// <summary>The messages for the whole object, one a line; empty when it is valid.</summary>
		public string Error
		{
			get { return this[string.Empty]; }
		}

		/// <summary>The messages for the named property (the whole object when the name is empty).</summary>
		public string this[string memberName]
		{
			get
			{
				var results = new List<ValidationResult>();
				var context = new ValidationContext(instance, null, null);
				if (string.IsNullOrEmpty(memberName))
				{
					Validator.TryValidateObject(instance, context, results, true);
				}
				else
				{
					PropertyDescriptor property = TypeDescriptor.GetProperties(instance)[memberName];
					if (property == null)
						throw new ArgumentException("No property " + memberName + " on " + instance.GetType().Name, "memberName");
					context.MemberName = memberName;
					Validator.TryValidateProperty(property.GetValue(instance), context, results);
				}
				return string.Join(Environment.NewLine, results.Select(r => r.ErrorMessage));
			}
		}
	}
}
