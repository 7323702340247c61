// Part of the stand-in server (see StandInServer.cs): the data files it answers from, read once at
// its start from its data folder. They stand in for the account records and the store catalogue of
// the e-book service.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace StandIn
{
	/// <summary>
	/// An account: its e-mail address, password and name (users.txt).
	/// </summary>
	public class User
	{
		public string email;
		public string password;
		public string name;
	}

	/// <summary>
	/// A book of the catalogue (catalogue.txt) with its text (books/ASIN.html).
	/// </summary>
	public class Book
	{
		public string asin;
		public string title;
		public List<string> authors = new List<string>();
		public string publisher = "";
		public string published = "";
		/// <summary>
		/// EBOK for a store book, PDOC for a personal document.
		/// </summary>
		public string type = "EBOK";
		public int price;
		public string currency = "USD";
		public string rating = "0";
		public int rank = int.MaxValue;
		public List<long> nodes = new List<long>();
		public List<string> similar = new List<string>();
		public bool pick;
		public bool sample;
		/// <summary>
		/// How many devices of an account may download the book; -1 for no limit.
		/// </summary>
		public int licences = -1;
		public string description = "";
		public string html = "";

		public string authorLine()
		{
			return string.Join(", ", authors);
		}

		public bool inStore()
		{
			return type == "EBOK";
		}

		/// <summary>
		/// "$4.99" for 499 cents, "Free" for none.
		/// </summary>
		public string formattedPrice()
		{
			return price == 0 ? "Free" : "$" + (price / 100m).ToString("0.00", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The text of the sample: the book's text before its first page break.
		/// </summary>
		public string sampleHtml()
		{
			int end = html.IndexOf("<mbp:pagebreak", StringComparison.OrdinalIgnoreCase);
			return end < 0 ? html : html.Substring(0, end) + "\n</body></html>\n";
		}

		/// <summary>
		/// Whether every word of the query is in the title, the authors, the publisher or the
		/// description, case aside.
		/// </summary>
		public bool matches(string query)
		{
			string text = (title + " " + authorLine() + " " + publisher + " " + description).ToLowerInvariant();
			string[] words = query.ToLowerInvariant().Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
			return words.Length > 0 && words.All(word => text.Contains(word));
		}
	}

	/// <summary>
	/// A customer review of a book (reviews.txt).
	/// </summary>
	public class Review
	{
		public string asin;
		public string reviewer;
		public string location;
		public int rating;
		public string date;
		public string summary;
		public string body;
	}

	/// <summary>
	/// A browse node of the store (nodes.txt); node 0 is the top.
	/// </summary>
	public class BrowseNode
	{
		public long id;
		public long parent;
		public string name;
	}

	/// <summary>
	/// A book an account owns when the server starts (library.txt).
	/// </summary>
	public class Ownership
	{
		public string email;
		public string asin;
		public string type;
		public string acquired;
	}

	/// <summary>
	/// All the data files of one data folder.
	/// </summary>
	public class Catalogue
	{
		public readonly List<User> users = new List<User>();
		public readonly List<Book> books = new List<Book>();
		public readonly List<BrowseNode> nodes = new List<BrowseNode>();
		public readonly List<Review> reviews = new List<Review>();
		public readonly List<Ownership> library = new List<Ownership>();

		public Catalogue(string folder)
		{
			foreach (string[] f in rows(Path.Combine(folder, "users.txt"), 3))
			{
				users.Add(new User { email = f[0], password = f[1], name = f[2] });
			}
			foreach (string[] f in rows(Path.Combine(folder, "library.txt"), 4))
			{
				library.Add(new Ownership { email = f[0], asin = f[1], type = f[2], acquired = f[3] });
			}
			foreach (string[] f in rows(Path.Combine(folder, "nodes.txt"), 3))
			{
				nodes.Add(new BrowseNode { id = long.Parse(f[0]), parent = long.Parse(f[1]), name = f[2] });
			}
			foreach (string[] f in rows(Path.Combine(folder, "reviews.txt"), 7))
			{
				reviews.Add(new Review { asin = f[0], reviewer = f[1], location = f[2], rating = int.Parse(f[3]), date = f[4], summary = f[5], body = f[6] });
			}
			readBooks(folder);
		}

		public User findUser(string email)
		{
			return users.FirstOrDefault(u => string.Equals(u.email, email, StringComparison.OrdinalIgnoreCase));
		}

		public Book findBook(string asin)
		{
			return books.FirstOrDefault(b => b.asin == asin);
		}

		public BrowseNode findNode(long id)
		{
			return nodes.FirstOrDefault(n => n.id == id);
		}

		/// <summary>
		/// The node and every node below it.
		/// </summary>
		public List<long> subtree(long id)
		{
			List<long> ids = new List<long> { id };
			for (int i = 0; i < ids.Count; i++)
			{
				ids.AddRange(nodes.Where(n => n.parent == ids[i]).Select(n => n.id));
			}
			return ids;
		}

		/// <summary>
		/// The store books filed under the node or below it.
		/// </summary>
		public List<Book> booksUnder(long id)
		{
			List<long> ids = subtree(id);
			return books.Where(b => b.inStore() && (id == 0 || b.nodes.Any(ids.Contains))).ToList();
		}

		private void readBooks(string folder)
		{
			Book book = null;
			foreach (string raw in File.ReadAllLines(Path.Combine(folder, "catalogue.txt")))
			{
				string line = raw.Trim();
				if (line.StartsWith("#"))
				{
					continue;
				}
				if (line.Length == 0)
				{
					book = null;
					continue;
				}
				int colon = line.IndexOf(':');
				string name = line.Substring(0, colon).Trim();
				string value = line.Substring(colon + 1).Trim();
				if (book == null)
				{
					book = new Book();
					books.Add(book);
				}
				setField(book, name, value);
			}
			foreach (Book b in books)
			{
				b.html = File.ReadAllText(Path.Combine(folder, "books", b.asin + ".html"));
			}
		}

		private static void setField(Book book, string name, string value)
		{
			switch (name)
			{
				case "asin": book.asin = value; break;
				case "title": book.title = value; break;
				case "authors": book.authors = list(value); break;
				case "publisher": book.publisher = value; break;
				case "published": book.published = value; break;
				case "type": book.type = value; break;
				case "price":
					string[] price = value.Split(' ');
					book.price = int.Parse(price[0]);
					book.currency = price.Length > 1 ? price[1] : "USD";
					break;
				case "rating": book.rating = value; break;
				case "rank": book.rank = int.Parse(value); break;
				case "nodes": book.nodes = list(value).Select(long.Parse).ToList(); break;
				case "similar": book.similar = list(value); break;
				case "pick": book.pick = value == "yes"; break;
				case "sample": book.sample = value == "yes"; break;
				case "licences": book.licences = int.Parse(value); break;
				case "description": book.description = value; break;
				default: throw new InvalidDataException("Unknown field of catalogue.txt: " + name);
			}
		}

		private static List<string> list(string value)
		{
			return value.Split(';').Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
		}

		/// <summary>
		/// The lines of a file of fields apart by "|", without comments and empty lines.
		/// </summary>
		private static IEnumerable<string[]> rows(string path, int fieldCount)
		{
			foreach (string raw in File.ReadAllLines(path))
			{
				string line = raw.Trim();
				if (line.Length == 0 || line.StartsWith("#"))
				{
					continue;
				}
				string[] fields = line.Split('|').Select(s => s.Trim()).ToArray();
				if (fields.Length != fieldCount)
				{
					throw new InvalidDataException(path + ": " + fieldCount + " fields expected in \"" + line + "\"");
				}
				yield return fields;
			}
		}
	}
}
