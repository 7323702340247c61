namespace com.selvano.common.library.reader
{
	/// <summary>
	/// One entry of a book's table of contents as read from its TOC index: where the section
	/// starts and how long it is, its title, level and class, and the entries linked to it
	/// (numbers of entries in the index, -1 when there is none).
	/// </summary>
	public class TOCItemImpl : TOCItem
	{
		internal const string CLASS_TARGET = "target";
		internal const string CLASS_TARGET_LIST_TITLE = "targetlisttitle";

		internal readonly int entryNumber;
		internal readonly int firstChild;
		internal readonly int lastChild;
		internal readonly int parent;

		private readonly TOCIndexControl owner;
		private readonly string eBookIdentifier;
		private readonly int length;
		private readonly int level;
		private readonly int startPosition;
		private readonly string title;
		private readonly string tocClass;

		internal TOCItemImpl(TOCIndexControl owner, string eBookIdentifier, int entryNumber, int startPosition, int length, string title, int level, string tocClass,
			int parent, int firstChild, int lastChild)
		{
			this.owner = owner;
			this.eBookIdentifier = eBookIdentifier;
			this.entryNumber = entryNumber;
			this.startPosition = startPosition;
			this.length = length;
			this.title = title;
			this.level = level;
			this.tocClass = tocClass;
			this.parent = parent;
			this.firstChild = firstChild;
			this.lastChild = lastChild;
		}

		/// <summary>
		/// The book the entry belongs to.
		/// </summary>
		public string getEBookIdentifier()
		{
			return eBookIdentifier;
		}

		public int getLength()
		{
			return length;
		}

		public int getLevel()
		{
			return level;
		}

		public sbyte[][] getNamedTagBinary(string id)
		{
			return owner.getNamedTagBinary(this, id);
		}

		public string[] getNamedTagString(string id)
		{
			return owner.getNamedTagString(this, id);
		}

		public int getStartPosition()
		{
			return startPosition;
		}

		public string getTitle()
		{
			return title;
		}

		public string getTocClass()
		{
			return tocClass;
		}

		/// <summary>
		/// Entries that are no targets are the sections of the book.
		/// </summary>
		public bool isSection()
		{
			return !isTarget() && !isTargetListTitle();
		}

		public bool isTarget()
		{
			return tocClass == CLASS_TARGET;
		}

		public bool isTargetListTitle()
		{
			return tocClass == CLASS_TARGET_LIST_TITLE;
		}

		public override string ToString()
		{
			return title;
		}
	}
}
