// Part of the stand-in server (see StandInServer.cs): the state its calls change, kept in memory
// while it runs: registered devices with their to-do lists, each account's library, annotations,
// orders and payments, and what the devices acknowledged and uploaded.
using System;
using System.Collections.Generic;
using System.Linq;

namespace StandIn
{
	/// <summary>
	/// A bookmark or note of a book, as the annotation journal gave it.
	/// </summary>
	public class Mark
	{
		/// <summary>
		/// "bookmark" or "note".
		/// </summary>
		public string kind;
		public int begin;
		public int pos;
		public sbyte[] state;
		public string text;
	}

	/// <summary>
	/// The last page read of a book, and the device that read it.
	/// </summary>
	public class LastRead
	{
		public int pos;
		public sbyte[] state;
		public string device;
	}

	/// <summary>
	/// The annotations of one book of an account.
	/// </summary>
	public class BookAnnotations
	{
		public readonly List<Mark> marks = new List<Mark>();
		public LastRead lastRead;

		public bool isEmpty()
		{
			return marks.Count == 0 && lastRead == null;
		}
	}

	/// <summary>
	/// An item of a device's to-do list, with the attributes getItems sends; null ones are left
	/// out.
	/// </summary>
	public class TodoEntry
	{
		public string action;
		public string type;
		public string key;
		public int priority = 10;
		public int sequence;
		public string title;
		public string url;
		public string value;
		public string incremental;
		public string forcedUpdate;
		public string softwareVersion;
		public string description;

		public override string ToString()
		{
			return action + " " + type + " " + key + (title != null ? " \"" + title + "\"" : "");
		}
	}

	/// <summary>
	/// A registered device: the account it belongs to and the secrets register issued.
	/// </summary>
	public class Device
	{
		public string serial;
		public string name;
		public string email;
		public string key;
		public string token;
		public string cookie;
		public readonly List<TodoEntry> todo = new List<TodoEntry>();
	}

	/// <summary>
	/// A book, sample or personal document of an account's library. A removed one stays, so that
	/// sync metadata can report its removal.
	/// </summary>
	public class LibraryEntry
	{
		public string asin;
		/// <summary>
		/// EBOK, EBSP or PDOC.
		/// </summary>
		public string type;
		public string acquired;
		public string orderId;
		public DateTime changed;
		public bool removed;
	}

	/// <summary>
	/// An account with its library, its books' annotations and the purchases billing took as paid.
	/// </summary>
	public class Account
	{
		public User user;
		public readonly List<LibraryEntry> library = new List<LibraryEntry>();
		public readonly Dictionary<string, BookAnnotations> annotations = new Dictionary<string, BookAnnotations>();
		public readonly HashSet<string> paid = new HashSet<string>();
		/// <summary>
		/// For each ASIN, the serial numbers of the devices that downloaded it.
		/// </summary>
		public readonly Dictionary<string, HashSet<string>> downloads = new Dictionary<string, HashSet<string>>();

		public LibraryEntry find(string asin, string type)
		{
			return library.FirstOrDefault(e => !e.removed && e.asin == asin && e.type == type);
		}

		public BookAnnotations annotationsOf(string asin)
		{
			BookAnnotations notes;
			if (!annotations.TryGetValue(asin, out notes))
			{
				notes = new BookAnnotations();
				annotations[asin] = notes;
			}
			return notes;
		}
	}

	/// <summary>
	/// A to-do item a device reported done (removeItems), with its completion status.
	/// </summary>
	public class Acknowledgement
	{
		public string device;
		public string action;
		public string type;
		public string key;
		public string status;
		public string failureCode;

		public override string ToString()
		{
			return action + " " + type + " " + key + ": " + status + (failureCode != null ? " (" + failureCode + ")" : "") + " from " + device;
		}
	}

	/// <summary>
	/// Something a device uploaded: an annotation journal ("journal"), its metrics ("metrics") or
	/// its books' watermarks ("watermarks").
	/// </summary>
	public class Upload
	{
		public string kind;
		public string device;
		public string email;
		public string text;

		public override string ToString()
		{
			return kind + " from " + device + " (" + email + "): " + text;
		}
	}

	/// <summary>
	/// A purchase, which the buy call makes and the cancel call undoes.
	/// </summary>
	public class Order
	{
		public string id;
		public string email;
		public string asin;
		public bool cancelled;
	}
}
