using System.Collections.Generic;
using com.selvano.common.filesystem;
using com.selvano.common.library.reader.book;
using com.selvano.common.library.reader.indexes;
using com.selvano.common.log;

namespace com.selvano.common.library.reader
{
	/// <summary>
	/// Reads the books a PDBFactory holds: builds their BookItems and looks words up in the
	/// dictionary index of the dictionaries among them.
	/// </summary>
	public class BookManager
	{
		private readonly PDBFactory pdbFactory;

		public BookManager(PDBFactory pdbFactory)
		{
			Log.log(Log.LOG_EXCEPTION, pdbFactory == null, "BookManager: pdbFactory is null");
			this.pdbFactory = pdbFactory;
		}

		/// <summary>
		/// One BookItem per file; a file that is no readable book gives an item of type -1.
		/// </summary>
		public BookItem[] listFrom(List<string> fileNames)
		{
			if (fileNames == null)
			{
				return null;
			}
			BookItem[] books = new BookItem[fileNames.Count];
			for (int i = 0; i < fileNames.Count; i++)
			{
				try
				{
					books[i] = new BookItem(fileNames[i], pdbFactory);
				}
				catch (InvalidBookException e)
				{
					Log.log(Log.LOG_WARNING, "not a book: " + fileNames[i] + " (" + e.Message + ")");
					books[i] = new BookItem(fileNames[i]);
				}
			}
			return books;
		}

		/// <summary>
		/// Looks the word up in the first dictionary of the factory whose input language is the
		/// given one; NoDictionaryException when there is none.
		/// </summary>
		public IndexItem[] lookup(string word, int language)
		{
			List<string> identifiers = pdbFactory.listEBooks();
			if (identifiers != null)
			{
				BookItem[] books = listFrom(identifiers);
				for (int i = 0; i < books.Length; i++)
				{
					if (books[i].isDictionary() && isInputLanguage(books[i], language))
					{
						return lookup(word, language, books[i]);
					}
				}
			}
			throw new NoDictionaryException("no dictionary for language " + language);
		}

		/// <summary>
		/// Looks the word up in the dictionary index of the given book: the entries equal to the
		/// word, then those it is an inflected form of. Each item leads to the position of its
		/// entry in the dictionary's text.
		/// </summary>
		public IndexItem[] lookup(string word, int language, BookItem dictionary)
		{
			if (dictionary == null || !dictionary.isDictionary() || !isInputLanguage(dictionary, language))
			{
				throw new NoDictionaryException("the book is no dictionary for language " + language);
			}
			ReadPDB pdb = pdbFactory.getReadPDB(dictionary.getIdentifier());
			if (pdb == null)
			{
				throw new NoDictionaryException("can't read " + dictionary.getIdentifier());
			}
			try
			{
				MobiFileHeader header = new MobiFileHeader(pdb.getHeader(), pdb.getRecord(0), false);
				Index index = new Index(pdb, header.idx_dic);
				index.attachInflectIDX(header.idx_inflect);
				IndexDescriptor descriptor = new IndexDescriptor(dictionary.getIdentifier(), dictionary.getTitle(), header.idx_dic, header.dic_lang_in,
					header.dic_lang_ou, "", "", "", "", "", IndexDescriptor.INDEX);
				List<IndexStateSearchResult> found = new List<IndexStateSearchResult>();
				index.searchCombo(word, found, true);
				IndexEntryControl control = new IndexEntryControl(index);
				IndexItem[] items = new IndexItem[found.Count];
				for (int i = 0; i < found.Count; i++)
				{
					items[i] = new IndexItem(index.getEntryText(found[i].state), control.linkPosition(found[i].state), found[i].matchType, descriptor);
				}
				return items;
			}
			catch (IndexException e)
			{
				Log.log(Log.LOG_EXCEPTION, "dictionary index not readable", e);
				throw new NoDictionaryException("the dictionary index of " + dictionary.getIdentifier() + " is not readable");
			}
			finally
			{
				pdb.close();
			}
		}

		/// <summary>
		/// A dictionary keeps its input language in the high byte of its languages.
		/// </summary>
		private static bool isInputLanguage(BookItem dictionary, int language)
		{
			return ((dictionary.getDicLanguages() >> 8) & 255) == (language & 255);
		}
	}
}
