/*
 * Represents one hit from an index lookup: the entry's title, its position in the book, how the
 * term matched, and the descriptor of the index it came from. save writes an item to a stream and
 * the stream constructor rebuilds it, reading the same fields in the same order: a UTF title, two
 * ints, then the descriptor's own state. The language getters unpack fields of the descriptor's
 * packed language codes.
 */
namespace com.selvano.common.library.reader
{
    using System.IO;

    using com.amazon.winphone.util;
    using com.selvano.common.library.reader.book;
    using com.selvano.common.log;
    using com.selvano.common.parser;

    public class IndexItem
    {
        public const int MATCH_CANONIZATION = 2;
        public const int MATCH_DESINFLECTION = 3;
        public const int MATCH_NOT_A_MATCH = 1;
        private readonly int pBookPos;
        private readonly IndexDescriptor pIndexDescriptor;
        private readonly string pIndexItemTitle;
        private readonly int pMatchType;

        /// <summary>
        /// Reads fields in the order save writes them; a stream written any other way misaligns
        /// every later field.
        /// </summary>
        public IndexItem(Stream state)
        {
            DataInputStream stream = new DataInputStream(state);
            this.pIndexItemTitle = stream.readUTF();
            this.pBookPos = stream.readInt();
            this.pMatchType = stream.readInt();
            this.pIndexDescriptor = new IndexDescriptor(state);
        }

        internal IndexItem(string indexItemTitle, int absPos, int matchType, IndexDescriptor indexDescriptor)
        {
            this.pIndexItemTitle = indexItemTitle;
            this.pBookPos = absPos;
            this.pMatchType = matchType;
            this.pIndexDescriptor = indexDescriptor;
            // Logs an error when matchType lies outside 1 to 3 (MATCH_NOT_A_MATCH to
            // MATCH_DESINFLECTION); the item is still built.
            Log.log(LogLevel.Error, matchType < MATCH_NOT_A_MATCH || matchType > MATCH_DESINFLECTION, "matchType not right initialized !");
        }

        public string getDicTitle()
        {
            return this.pIndexDescriptor.pBookTitle;
        }

        internal string getIdentifier()
        {
            return this.pIndexDescriptor.pFileIdentifier;
        }

        internal IndexDescriptor getIndexDescriptor()
        {
            return this.pIndexDescriptor;
        }

        public sbyte getLanguageIn()
        {
            // The low 8 bits of the packed code give the language; the sbyte cast makes values
            // above 127 come back negative.
            return (sbyte)(this.pIndexDescriptor.pDicLangIn & 255);
        }

        public sbyte getLanguageOut()
        {
            return (sbyte)(this.pIndexDescriptor.pDicLangOut & 255);
        }

        public int getMatchType()
        {
            return this.pMatchType;
        }

        internal int getPos()
        {
            return this.pBookPos;
        }

        public sbyte getSubLanguageIn()
        {
            // The sub-language is the 8 bits starting at bit 10. Example: a code of 0x0C09 gives
            // language 0x09 and sub-language (0x0C09 >> 10) & 255 = 3.
            return (sbyte)((this.pIndexDescriptor.pDicLangIn >> 10) & 255);
        }

        public sbyte getSubLanguageOut()
        {
            return (sbyte)((this.pIndexDescriptor.pDicLangOut >> 10) & 255);
        }

        public string getTitle()
        {
            return this.pIndexItemTitle;
        }

        /// <summary>
        /// Writes the title, position and match type, then the descriptor's state to the same
        /// underlying stream; this is the layout the stream constructor reads back.
        /// </summary>
        public void save(Stream state)
        {
            DataOutputStream stream = new DataOutputStream(state);
            stream.writeUTF(this.pIndexItemTitle);
            stream.writeInt(this.pBookPos);
            stream.writeInt(this.pMatchType);
            this.pIndexDescriptor.saveState(state);
        }

        /// <summary>
        /// False when there is no descriptor, otherwise whatever the descriptor reports about being
        /// a foreign-key index.
        /// </summary>
        public bool willOpenAnotherIndex()
        {
            bool opensAnotherIndex = false;
            if (this.pIndexDescriptor != null)
            {
                opensAnotherIndex = this.pIndexDescriptor.isForeignKeyIndex();
            }
            return opensAnotherIndex;
        }
    }
}
