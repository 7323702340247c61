using System.Data.Metadata.Edm;
using System.Data.Objects.DataClasses;
using SoltaRia.GALRILOR.Domain;

// The conceptual model BookLibraryModel as the entity classes' navigation properties name it.
// Entity Framework reads these attributes to relate entities that are not attached to a context.
[assembly: EdmSchema]
[assembly: EdmRelationship("BookLibraryModel", "BookAuthor", "Author", RelationshipMultiplicity.Many, typeof(Author), "Book", RelationshipMultiplicity.Many, typeof(Book))]
[assembly: EdmRelationship("BookLibraryModel", "BookPublisher", "Publisher", RelationshipMultiplicity.ZeroOrOne, typeof(Publisher), "Book", RelationshipMultiplicity.Many, typeof(Book))]
[assembly: EdmRelationship("BookLibraryModel", "TagBook", "Tag", RelationshipMultiplicity.Many, typeof(Tag), "Book", RelationshipMultiplicity.Many, typeof(Book))]
[assembly: EdmRelationship("BookLibraryModel", "GenreBook", "Genre", RelationshipMultiplicity.Many, typeof(Genre), "Book", RelationshipMultiplicity.Many, typeof(Book))]
[assembly: EdmRelationship("BookLibraryModel", "BookSeries", "Series", RelationshipMultiplicity.ZeroOrOne, typeof(Series), "Book", RelationshipMultiplicity.Many, typeof(Book))]
[assembly: EdmRelationship("BookLibraryModel", "BookBackCoverDrive", "Drive", RelationshipMultiplicity.ZeroOrOne, typeof(Drive), "Book", RelationshipMultiplicity.Many, typeof(Book))]
[assembly: EdmRelationship("BookLibraryModel", "BookFrontCoverDrive", "Drive", RelationshipMultiplicity.ZeroOrOne, typeof(Drive), "Book", RelationshipMultiplicity.Many, typeof(Book))]
[assembly: EdmRelationship("BookLibraryModel", "BookLocationDrive", "Drive", RelationshipMultiplicity.ZeroOrOne, typeof(Drive), "Book", RelationshipMultiplicity.Many, typeof(Book))]
[assembly: EdmRelationship("BookLibraryModel", "BookBookFull", "Book", RelationshipMultiplicity.One, typeof(Book), "BookFull", RelationshipMultiplicity.ZeroOrOne, typeof(BookFull))]
[assembly: EdmRelationship("BookLibraryModel", "GenreId_ParentGenreId", "Genre", RelationshipMultiplicity.ZeroOrOne, typeof(Genre), "Genre1", RelationshipMultiplicity.Many, typeof(Genre))]
