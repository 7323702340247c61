namespace SoltaRia.GALRILOR.Resources
{
	/// <summary>
	/// Texts of the book library: default names of new entities, display formats, and the
	/// DataAnnotations messages that the metadata interfaces read by name
	/// (ErrorMessageResourceType = typeof(Strings)), so each is a public static string property.
	/// </summary>
	public static class Strings
	{
		public static string NewAuthor { get { return "New Author"; } }
		public static string NewBook { get { return "New Book"; } }
		public static string NewGenre { get { return "New Genre"; } }
		public static string NewPublisher { get { return "New Publisher"; } }
		public static string NewSeries { get { return "New Series"; } }
		public static string NewTag { get { return "New Tag"; } }

		/// <summary>{0}: the entity's name.</summary>
		public static string NameToString { get { return "{0}"; } }
		/// <summary>{0} width, {1} height, {2} length, in inches.</summary>
		public static string FormatDimension { get { return "{0} x {1} x {2} in"; } }
		/// <summary>{0}: the weight in pounds.</summary>
		public static string WeightFormat { get { return "{0} lb"; } }

		public static string AuthorMandatory { get { return "The author's name is required."; } }
		public static string TitleMandatory { get { return "The title is required."; } }
		public static string GenreMandatory { get { return "The genre's name is required."; } }
		public static string PublisherMandatory { get { return "The publisher's name is required."; } }
		public static string SeriesMandatory { get { return "The series' name is required."; } }
		/// <summary>{0}: the field's display name, {1}: its maximum length.</summary>
		public static string FieldMaxLenght { get { return "{0} can be at most {1} characters long."; } }
	}
}
