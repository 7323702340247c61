using System;
using System.ComponentModel;
using SoltaRia.GALRILOR.Domain;

namespace DomainExample
{
	/// <summary>
	/// Builds a small library in memory (two authors, a book, its genre, publisher and series) and
	/// prints what the entities derive from it.
	/// </summary>
	public static class Program
	{
		public static void Main()
		{
			var first = new Author { Name = "Pratchett, Terry" };
			var second = new Author { Name = "Gaiman, Neil" };
			var book = new Book { Title = "Good Omens" };
			book.Authors.Add(first);
			second.Books.Add(book);
			var fiction = new Genre { Name = "Fiction" };
			var fantasy = new Genre { Name = "Fantasy", ParentGenre = fiction };
			book.Genres.Add(fantasy);
			book.Publisher = new Publisher { Name = "Gollancz" };
			book.Series = new Series { Name = "Standalone novels" };

			Console.WriteLine("Book: {0} by {1}", book, book.AuthorsToString(2));
			Console.WriteLine("Genre: {0}, publisher: {1}, series: {2}", book.GetFullGenrePath(), book.Publisher.Name, book.Series.Name);
			Console.WriteLine("Books of the publisher: {0}, of the series: {1}", book.Publisher.Books.Count, book.Series.Books.Count);
			// BooksCount counts only books loaded from a store; for these new entities it gives the key.
			Console.WriteLine("BooksCount: {0} = {1}, {2} = {3}", first.Name, first.BooksCount, second.Name, second.BooksCount);
			Console.WriteLine("Books linked: {0} = {1}, {2} = {3}, {4} = {5}", first.Name, first.Books.Count, second.Name, second.Books.Count, fantasy.Name, fantasy.Books.Count);
			Console.WriteLine("ViseVersa: {0} / {1}", Author.ViseVersa(first), Author.ViseVersa("Neil Gaiman"));

			book.Width = 600;
			book.Height = 900;
			book.Lenght = 120;
			book.Weight = "110";
			Console.WriteLine("Dimensions: {0}, weight: {1}", book.DimensionString, book.WeightString);

			book.ISBN10 = "0306406152";
			Console.WriteLine("ISBN-10 {0} gives ISBN-13 {1}", book.ISBN10, book.ISBN13);

			IDataErrorInfo unnamed = new Author { Name = "" };
			IDataErrorInfo longNamed = new Author { Name = new string('x', 101) };
			Console.WriteLine("Author with an empty name: {0}", unnamed["Name"]);
			Console.WriteLine("Author with a name of 101 characters: {0}", longNamed.Error);
		}
	}
}
