using System.IO;
using com.amazon.winphone.util;

namespace com.selvano.common.library.reader
{
	/// <summary>
	/// Names an index of a book: the book file, the master record of its dictionary index, its
	/// languages, and for named indexes the index and key names and the captions of their views.
	/// An INDEX lists entries that lead into the book, a LOOKUP lists the keys of a foreign key
	/// index (each opens a NAVIGATION of the entries that carry that key).
	/// </summary>
	public class IndexDescriptor
	{
		public const int INDEX = 0;
		public const int NAVIGATION = 1;
		public const int LOOKUP = 2;

		public readonly string pBookTitle;
		public readonly int pDicLangIn;
		public readonly int pDicLangOut;
		public readonly string pFileIdentifier;
		public readonly string pIndexName;
		public readonly int pIndexType;
		public readonly string pKeyIndexName;
		public readonly string pKeyItemName;
		public readonly int pMasterRecIndex;
		public readonly string pPrimarySearchViewCaption;
		public readonly string pSecondarySearchViewCaption;

		public IndexDescriptor(string fileIdentifier, string bookTitle, int masterRecIndex, int dicLangIn, int dicLangOut, string indexName, string keyIndexName,
			string keyItemName, string primarySearchViewCaption, string secondarySearchViewCaption, int indexType)
		{
			pFileIdentifier = fileIdentifier;
			pBookTitle = bookTitle;
			pMasterRecIndex = masterRecIndex;
			pDicLangIn = dicLangIn;
			pDicLangOut = dicLangOut;
			pIndexName = indexName;
			pKeyIndexName = keyIndexName;
			pKeyItemName = keyItemName;
			pPrimarySearchViewCaption = primarySearchViewCaption;
			pSecondarySearchViewCaption = secondarySearchViewCaption;
			pIndexType = indexType;
		}

		/// <summary>
		/// Reads a descriptor written by saveState.
		/// </summary>
		public IndexDescriptor(Stream state)
		{
			DataInputStream input = new DataInputStream(state);
			pFileIdentifier = input.readUTF();
			pBookTitle = input.readUTF();
			pMasterRecIndex = input.readInt();
			pDicLangIn = input.readInt();
			pDicLangOut = input.readInt();
			pIndexName = input.readUTF();
			pKeyIndexName = input.readUTF();
			pKeyItemName = input.readUTF();
			pPrimarySearchViewCaption = input.readUTF();
			pSecondarySearchViewCaption = input.readUTF();
			pIndexType = input.readInt();
		}

		/// <summary>
		/// The entries of a LOOKUP are keys of another index and lead to no book position.
		/// </summary>
		public bool isForeignKeyIndex()
		{
			return pIndexType == LOOKUP;
		}

		public void saveState(Stream state)
		{
			DataOutputStream output = new DataOutputStream(state);
			output.writeUTF(pFileIdentifier);
			output.writeUTF(pBookTitle ?? "");
			output.writeInt(pMasterRecIndex);
			output.writeInt(pDicLangIn);
			output.writeInt(pDicLangOut);
			output.writeUTF(pIndexName ?? "");
			output.writeUTF(pKeyIndexName ?? "");
			output.writeUTF(pKeyItemName ?? "");
			output.writeUTF(pPrimarySearchViewCaption ?? "");
			output.writeUTF(pSecondarySearchViewCaption ?? "");
			output.writeInt(pIndexType);
		}
	}
}
