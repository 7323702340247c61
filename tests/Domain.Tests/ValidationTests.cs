/*
 * Checks the IDataErrorInfo answers of the Domain entities: the Required and length messages that
 * each type's metadata gives, per property through the indexer and for the whole object through
 * Error.
 */
using System.ComponentModel;
using SoltaRia.GALRILOR.Domain;
using Xunit;

namespace Domain.Tests
{
	public class ValidationTests
	{
		[Fact]
		public void RequiredAndMaximumLengthGiveTheirMessages()
		{
			IDataErrorInfo unnamed = new Author { Name = "" };
			IDataErrorInfo longNamed = new Author { Name = new string('x', 101) };
			IDataErrorInfo valid = new Author { Name = new string('x', 100) };

			Assert.Equal("The author's name is required.", unnamed["Name"]);
			Assert.Equal("The author's name is required.", unnamed.Error);
			Assert.Equal("Name can be at most 100 characters long.", longNamed["Name"]);
			Assert.Equal("", valid["Name"]);
			Assert.Equal("", valid.Error);
		}

		[Fact]
		public void EachEntityReadsItsOwnMetadata()
		{
			// A title made only of spaces counts as missing for Required.
			Assert.Equal("The title is required.", ((IDataErrorInfo)new Book { Title = " " })["Title"]);
			Assert.Equal("ISBN10 can be at most 20 characters long.", ((IDataErrorInfo)new Book { ISBN10 = new string('1', 21) }).Error);
			Assert.Equal("The genre's name is required.", ((IDataErrorInfo)new Genre { Name = "" })["Name"]);
			Assert.Equal("The publisher's name is required.", ((IDataErrorInfo)new Publisher { Name = "" })["Name"]);
			Assert.Equal("The series' name is required.", ((IDataErrorInfo)new Series { Name = "" })["Name"]);
			Assert.Equal("About can be at most 4000 characters long.", ((IDataErrorInfo)new Tag { About = new string('a', 4001) })["About"]);
		}

		[Fact]
		public void AllMessagesOfAnObjectComeOneALine()
		{
			IDataErrorInfo author = new Author { Name = "", About = new string('a', 4001) };
			// The messages are joined with Environment.NewLine, which ends in '\n' on every
			// platform, so splitting on '\n' counts the lines.
			var lines = author.Error.Split('\n');
			Assert.Equal(2, lines.Length);
			// Contains does not depend on where this message falls or on a '\r' that the split may
			// leave at a line's end.
			Assert.Contains("About can be at most 4000 characters long.", author.Error);
		}
	}
}
