/*
 * Parses a binary string table made of a count followed by that many length-prefixed strings, and
 * records where each entry starts so get can decode any string by index later. While scanning, it
 * compares each entry's bytes with the UTF-8 form of a fixed set of TopazStrings names. When an
 * entry matches, the StringID field for that name takes the entry's index, so callers can refer to
 * well-known strings through these fields instead of numbers. ByteArray and StringBytesChunk give
 * copied bytes and raw slices of the data a common equality and hash, so a slice can be looked up
 * in a map keyed by known strings. StringID wraps the index, and -1 means the string was not
 * found.
 */
namespace com.amazon.topaz.Internal.binxml {
    using System;

    public sealed class Dictionary {
        /// <summary>
        /// Fields declared without an initializer are assigned in the constructor, several of them
        /// as aliases of another field's StringID object.
        /// </summary>
        public readonly Dictionary.StringID LINKREL_MENU;
        public readonly Dictionary.StringID LINKREL_POPUP;
        public readonly Dictionary.StringID LINKTYPE_CONTAINER;
        public readonly Dictionary.StringID LINKTYPE_DRAWABLE;
        public readonly Dictionary.StringID LINKTYPE_EXTERNAL;
        public readonly Dictionary.StringID LINKTYPE_ID;
        public readonly Dictionary.StringID LINKTYPE_PAGE;
        public readonly Dictionary.StringID MATCHRULEKEY_CLASS;
        public readonly Dictionary.StringID MATCHRULEKEY_TAG;
        public readonly Dictionary.StringID MATCHRULEKEY_TYPE;
        public readonly Dictionary.StringID NODEATTRIB_BL;
        public readonly Dictionary.StringID NODEATTRIB_CLASS;
        public readonly Dictionary.StringID NODEATTRIB_FIRSTGLYPH;
        public readonly Dictionary.StringID NODEATTRIB_FIRSTWORD;
        public readonly Dictionary.StringID NODEATTRIB_H;
        public readonly Dictionary.StringID NODEATTRIB_ID;
        public readonly Dictionary.StringID NODEATTRIB_LASTGLYPH;
        public readonly Dictionary.StringID NODEATTRIB_LASTWORD;
        public readonly Dictionary.StringID NODEATTRIB_PAGEID;
        public readonly Dictionary.StringID NODEATTRIB_SRC;
        public readonly Dictionary.StringID NODEATTRIB_STARTID;
        public readonly Dictionary.StringID NODEATTRIB_TYPE;
        public readonly Dictionary.StringID NODEATTRIB_VALUE;
        public readonly Dictionary.StringID NODEATTRIB_W;
        public readonly Dictionary.StringID NODEATTRIB_X;
        public readonly Dictionary.StringID NODEATTRIB_Y;
        /// <summary>
        /// The whole input array. ByteArray and StringBytesChunk read string bytes directly from it
        /// by offset.
        /// </summary>
        internal readonly sbyte[] bytes;
        /// <summary>
        /// Cursor used for parsing in the constructor, then repositioned by each get call.
        /// </summary>
        internal readonly ByteArrayDeserializer deserializer;
        /// <summary>
        /// offsets[i] is the position where entry i begins, at its length prefix; get restarts the
        /// deserializer there.
        /// </summary>
        internal readonly int[] offsets;
        /// <summary>
        /// These StringIDs start at -1 and receive an index only if their string turns up in the
        /// data.
        /// </summary>
        public readonly Dictionary.StringID _LB_ = new Dictionary.StringID();
        public readonly Dictionary.StringID _LINK_ = new Dictionary.StringID();
        public readonly Dictionary.StringID NODEATTRIB_ATTR = new Dictionary.StringID();
        public readonly Dictionary.StringID NODETYPE_EMPTY = new Dictionary.StringID();
        public readonly Dictionary.StringID NODETYPE_IMAGE = new Dictionary.StringID();
        public readonly Dictionary.StringID NODETYPE_LB = new Dictionary.StringID();
        public readonly Dictionary.StringID NODETYPE_REGION = new Dictionary.StringID();
        public readonly Dictionary.StringID NODETYPE_RULE = new Dictionary.StringID();
        public readonly Dictionary.StringID NODETYPE_STYLE = new Dictionary.StringID();
        public readonly Dictionary.StringID NODETYPE_STYLESHEET = new Dictionary.StringID();
        public readonly Dictionary.StringID TABLECOL_BL = new Dictionary.StringID();
        public readonly Dictionary.StringID TABLECOL_DPI = new Dictionary.StringID();
        public readonly Dictionary.StringID TABLECOL_FIRSTGLYPH = new Dictionary.StringID();
        public readonly Dictionary.StringID TABLECOL_GLYPHID = new Dictionary.StringID();
        public readonly Dictionary.StringID TABLECOL_H = new Dictionary.StringID();
        public readonly Dictionary.StringID TABLECOL_HREF = new Dictionary.StringID();
        public readonly Dictionary.StringID TABLECOL_ID = new Dictionary.StringID();
        public readonly Dictionary.StringID TABLECOL_LEN = new Dictionary.StringID();
        public readonly Dictionary.StringID TABLECOL_LINKID = new Dictionary.StringID();
        public readonly Dictionary.StringID TABLECOL_N = new Dictionary.StringID();
        public readonly Dictionary.StringID TABLECOL_OCRTEXT = new Dictionary.StringID();
        public readonly Dictionary.StringID TABLECOL_PAGE = new Dictionary.StringID();
        public readonly Dictionary.StringID TABLECOL_PID = new Dictionary.StringID();
        public readonly Dictionary.StringID TABLECOL_PNUM = new Dictionary.StringID();
        public readonly Dictionary.StringID TABLECOL_REF = new Dictionary.StringID();
        public readonly Dictionary.StringID TABLECOL_REL = new Dictionary.StringID();
        public readonly Dictionary.StringID TABLECOL_ROOTID = new Dictionary.StringID();
        public readonly Dictionary.StringID TABLECOL_ROW = new Dictionary.StringID();
        public readonly Dictionary.StringID TABLECOL_SCALE = new Dictionary.StringID();
        public readonly Dictionary.StringID TABLECOL_SH = new Dictionary.StringID();
        public readonly Dictionary.StringID TABLECOL_STEMID = new Dictionary.StringID();
        public readonly Dictionary.StringID TABLECOL_STEMPAGE = new Dictionary.StringID();
        public readonly Dictionary.StringID TABLECOL_TITLE = new Dictionary.StringID();
        public readonly Dictionary.StringID TABLECOL_TYPE = new Dictionary.StringID();
        public readonly Dictionary.StringID TABLECOL_VTX = new Dictionary.StringID();
        public readonly Dictionary.StringID TABLECOL_W = new Dictionary.StringID();
        public readonly Dictionary.StringID TABLECOL_X = new Dictionary.StringID();
        public readonly Dictionary.StringID TABLECOL_Y = new Dictionary.StringID();
        public readonly Dictionary.StringID TABLENAME_DEHYPHEN = new Dictionary.StringID();
        public readonly Dictionary.StringID TABLENAME_GLYPH = new Dictionary.StringID();
        public readonly Dictionary.StringID TABLENAME_LINKS = new Dictionary.StringID();
        public readonly Dictionary.StringID TABLENAME_ORIGINAL = new Dictionary.StringID();
        public readonly Dictionary.StringID TABLENAME_PAGES = new Dictionary.StringID();
        public readonly Dictionary.StringID TABLENAME_PARACONT = new Dictionary.StringID();
        public readonly Dictionary.StringID TABLENAME_PARASTEMS = new Dictionary.StringID();
        public readonly Dictionary.StringID TABLENAME_STARTID = new Dictionary.StringID();
        public readonly Dictionary.StringID TABLENAME_WORD = new Dictionary.StringID();
        public readonly Dictionary.StringID TABLENAME_WORDSTEMS = new Dictionary.StringID();

        public Dictionary(sbyte[] data) {
          // Field initializers have already run, so the TABLECOL_ and TABLENAME_ objects exist and
          // these aliases share them. For example, NODEATTRIB_X and TABLECOL_X are one object, so
          // finding that one string sets both.
          NODEATTRIB_BL = TABLECOL_BL;
          NODEATTRIB_CLASS = new Dictionary.StringID();
          NODEATTRIB_FIRSTGLYPH = TABLECOL_FIRSTGLYPH;
          NODEATTRIB_FIRSTWORD = new Dictionary.StringID();
          NODEATTRIB_H = TABLECOL_H;
          NODEATTRIB_ID = TABLECOL_ID;
          NODEATTRIB_LASTGLYPH = new Dictionary.StringID();
          NODEATTRIB_LASTWORD = new Dictionary.StringID();
          NODEATTRIB_PAGEID = new Dictionary.StringID();
          NODEATTRIB_SRC = new Dictionary.StringID();
          NODEATTRIB_STARTID = TABLENAME_STARTID;
          NODEATTRIB_TYPE = TABLECOL_TYPE;
          NODEATTRIB_VALUE = new Dictionary.StringID();
          NODEATTRIB_W = TABLECOL_W;
          NODEATTRIB_X = TABLECOL_X;
          NODEATTRIB_Y = TABLECOL_Y;
          LINKREL_MENU = new Dictionary.StringID();
          LINKREL_POPUP = new Dictionary.StringID();
          LINKTYPE_CONTAINER = new Dictionary.StringID();
          LINKTYPE_DRAWABLE = new Dictionary.StringID();
          LINKTYPE_EXTERNAL = new Dictionary.StringID();
          LINKTYPE_ID = TABLECOL_ID;
          LINKTYPE_PAGE = TABLECOL_PAGE;
          // Depends on NODEATTRIB_CLASS being assigned above. Moved before that line, it would
          // copy null and never receive an index.
          MATCHRULEKEY_CLASS = NODEATTRIB_CLASS;
          MATCHRULEKEY_TAG = new Dictionary.StringID();
          MATCHRULEKEY_TYPE = TABLECOL_TYPE;

          bytes = data;
          deserializer = new ByteArrayDeserializer(data);
          int count = deserializer.readInt();
          // A count below zero, or larger than the bytes left after it, is rejected before it
          // sizes the offsets array, so a corrupt count cannot cause a huge allocation.
          if (count < 0 || count > data.Length - deserializer.getIndex()) {
            throw new ArgumentException("Invalid string count in dictionary data");
          }
          int[] stringOffsets = new int[count];
          offsets = stringOffsets;
          // Maps the UTF-8 bytes of each known name to the StringID that should receive its index;
          // the capacity of 70 covers the 61 entries added below. Add throws if two TopazStrings
          // values have identical bytes. Every public StringID field is either registered here or
          // shares its object with one that is.
          System.Collections.Generic.Dictionary<Dictionary.ByteArray, Dictionary.StringID> allKnownStrings = new System.Collections.Generic.Dictionary<Dictionary.ByteArray, Dictionary.StringID>(70);
          allKnownStrings.Add(new Dictionary.ByteArray(TopazStrings._LB_), _LB_);
          allKnownStrings.Add(new Dictionary.ByteArray(TopazStrings._LINK_), _LINK_);
          allKnownStrings.Add(new Dictionary.ByteArray(TopazStrings.NODETYPE_EMPTY), NODETYPE_EMPTY);
          allKnownStrings.Add(new Dictionary.ByteArray(TopazStrings.NODETYPE_IMAGE), NODETYPE_IMAGE);
          allKnownStrings.Add(new Dictionary.ByteArray(TopazStrings.NODETYPE_LB), NODETYPE_LB);
          allKnownStrings.Add(new Dictionary.ByteArray(TopazStrings.NODETYPE_REGION), NODETYPE_REGION);
          allKnownStrings.Add(new Dictionary.ByteArray(TopazStrings.NODETYPE_RULE), NODETYPE_RULE);
          allKnownStrings.Add(new Dictionary.ByteArray(TopazStrings.NODETYPE_STYLE), NODETYPE_STYLE);
          allKnownStrings.Add(new Dictionary.ByteArray(TopazStrings.NODETYPE_STYLESHEET), NODETYPE_STYLESHEET);
          allKnownStrings.Add(new Dictionary.ByteArray(TopazStrings.TABLENAME_DEHYPHEN), TABLENAME_DEHYPHEN);
          allKnownStrings.Add(new Dictionary.ByteArray(TopazStrings.TABLENAME_GLYPH), TABLENAME_GLYPH);
          allKnownStrings.Add(new Dictionary.ByteArray(TopazStrings.TABLENAME_LINKS), TABLENAME_LINKS);
          allKnownStrings.Add(new Dictionary.ByteArray(TopazStrings.TABLENAME_ORIGINAL), TABLENAME_ORIGINAL);
          allKnownStrings.Add(new Dictionary.ByteArray(TopazStrings.TABLENAME_PAGES), TABLENAME_PAGES);
          allKnownStrings.Add(new Dictionary.ByteArray(TopazStrings.TABLENAME_PARACONT), TABLENAME_PARACONT);
          allKnownStrings.Add(new Dictionary.ByteArray(TopazStrings.TABLENAME_PARASTEMS), TABLENAME_PARASTEMS);
          allKnownStrings.Add(new Dictionary.ByteArray(TopazStrings.TABLENAME_STARTID), TABLENAME_STARTID);
          allKnownStrings.Add(new Dictionary.ByteArray(TopazStrings.TABLENAME_WORD), TABLENAME_WORD);
          allKnownStrings.Add(new Dictionary.ByteArray(TopazStrings.TABLENAME_WORDSTEMS), TABLENAME_WORDSTEMS);
          allKnownStrings.Add(new Dictionary.ByteArray(TopazStrings.TABLECOL_BL), TABLECOL_BL);
          allKnownStrings.Add(new Dictionary.ByteArray(TopazStrings.TABLECOL_DPI), TABLECOL_DPI);
          allKnownStrings.Add(new Dictionary.ByteArray(TopazStrings.TABLECOL_FIRSTGLYPH), TABLECOL_FIRSTGLYPH);
          allKnownStrings.Add(new Dictionary.ByteArray(TopazStrings.TABLECOL_GLYPHID), TABLECOL_GLYPHID);
          allKnownStrings.Add(new Dictionary.ByteArray(TopazStrings.TABLECOL_H), TABLECOL_H);
          allKnownStrings.Add(new Dictionary.ByteArray(TopazStrings.TABLECOL_HREF), TABLECOL_HREF);
          allKnownStrings.Add(new Dictionary.ByteArray(TopazStrings.TABLECOL_ID), TABLECOL_ID);
          allKnownStrings.Add(new Dictionary.ByteArray(TopazStrings.TABLECOL_LEN), TABLECOL_LEN);
          allKnownStrings.Add(new Dictionary.ByteArray(TopazStrings.TABLECOL_LINKID), TABLECOL_LINKID);
          allKnownStrings.Add(new Dictionary.ByteArray(TopazStrings.TABLECOL_N), TABLECOL_N);
          allKnownStrings.Add(new Dictionary.ByteArray(TopazStrings.TABLECOL_OCRTEXT), TABLECOL_OCRTEXT);
          allKnownStrings.Add(new Dictionary.ByteArray(TopazStrings.TABLECOL_PAGE), TABLECOL_PAGE);
          allKnownStrings.Add(new Dictionary.ByteArray(TopazStrings.TABLECOL_PID), TABLECOL_PID);
          allKnownStrings.Add(new Dictionary.ByteArray(TopazStrings.TABLECOL_PNUM), TABLECOL_PNUM);
          allKnownStrings.Add(new Dictionary.ByteArray(TopazStrings.TABLECOL_REF), TABLECOL_REF);
          allKnownStrings.Add(new Dictionary.ByteArray(TopazStrings.TABLECOL_REL), TABLECOL_REL);
          allKnownStrings.Add(new Dictionary.ByteArray(TopazStrings.TABLECOL_ROOTID), TABLECOL_ROOTID);
          allKnownStrings.Add(new Dictionary.ByteArray(TopazStrings.TABLECOL_ROW), TABLECOL_ROW);
          allKnownStrings.Add(new Dictionary.ByteArray(TopazStrings.TABLECOL_SCALE), TABLECOL_SCALE);
          allKnownStrings.Add(new Dictionary.ByteArray(TopazStrings.TABLECOL_SH), TABLECOL_SH);
          allKnownStrings.Add(new Dictionary.ByteArray(TopazStrings.TABLECOL_STEMID), TABLECOL_STEMID);
          allKnownStrings.Add(new Dictionary.ByteArray(TopazStrings.TABLECOL_STEMPAGE), TABLECOL_STEMPAGE);
          allKnownStrings.Add(new Dictionary.ByteArray(TopazStrings.TABLECOL_TITLE), TABLECOL_TITLE);
          allKnownStrings.Add(new Dictionary.ByteArray(TopazStrings.TABLECOL_TYPE), TABLECOL_TYPE);
          allKnownStrings.Add(new Dictionary.ByteArray(TopazStrings.TABLECOL_VTX), TABLECOL_VTX);
          allKnownStrings.Add(new Dictionary.ByteArray(TopazStrings.TABLECOL_W), TABLECOL_W);
          allKnownStrings.Add(new Dictionary.ByteArray(TopazStrings.TABLECOL_X), TABLECOL_X);
          allKnownStrings.Add(new Dictionary.ByteArray(TopazStrings.TABLECOL_Y), TABLECOL_Y);
          allKnownStrings.Add(new Dictionary.ByteArray(TopazStrings.NODEATTRIB_ATTR), NODEATTRIB_ATTR);
          allKnownStrings.Add(new Dictionary.ByteArray(TopazStrings.NODEATTRIB_CLASS), NODEATTRIB_CLASS);
          allKnownStrings.Add(new Dictionary.ByteArray(TopazStrings.NODEATTRIB_FIRSTWORD), NODEATTRIB_FIRSTWORD);
          allKnownStrings.Add(new Dictionary.ByteArray(TopazStrings.NODEATTRIB_LASTGLYPH), NODEATTRIB_LASTGLYPH);
          allKnownStrings.Add(new Dictionary.ByteArray(TopazStrings.NODEATTRIB_LASTWORD), NODEATTRIB_LASTWORD);
          allKnownStrings.Add(new Dictionary.ByteArray(TopazStrings.NODEATTRIB_PAGEID), NODEATTRIB_PAGEID);
          allKnownStrings.Add(new Dictionary.ByteArray(TopazStrings.NODEATTRIB_SRC), NODEATTRIB_SRC);
          allKnownStrings.Add(new Dictionary.ByteArray(TopazStrings.NODEATTRIB_VALUE), NODEATTRIB_VALUE);
          allKnownStrings.Add(new Dictionary.ByteArray(TopazStrings.LINKREL_MENU), LINKREL_MENU);
          allKnownStrings.Add(new Dictionary.ByteArray(TopazStrings.LINKREL_POPUP), LINKREL_POPUP);
          allKnownStrings.Add(new Dictionary.ByteArray(TopazStrings.LINKTYPE_CONTAINER), LINKTYPE_CONTAINER);
          allKnownStrings.Add(new Dictionary.ByteArray(TopazStrings.LINKTYPE_DRAWABLE), LINKTYPE_DRAWABLE);
          allKnownStrings.Add(new Dictionary.ByteArray(TopazStrings.LINKTYPE_EXTERNAL), LINKTYPE_EXTERNAL);
          allKnownStrings.Add(new Dictionary.ByteArray(TopazStrings.MATCHRULEKEY_TAG), MATCHRULEKEY_TAG);
          // One chunk is reused for every entry, with only offset and length changing. The lookup
          // copies its bytes into a new ByteArray key.
          Dictionary.StringBytesChunk chunk = new Dictionary.StringBytesChunk(this);
          for (int i = 0; i < count; i++) {
            // Records the position before the length prefix, which is where get later restarts
            // reading.
            stringOffsets[i] = deserializer.getIndex();
            Dictionary.StringID stringID;
            int length = deserializer.readInt();
            chunk.offset = deserializer.getIndex();
            // The bound is written as length > data.Length - offset rather than offset + length >
            // data.Length, so a very large length cannot overflow int and pass the check.
            if (length < 0 || chunk.offset < 0 || chunk.offset > data.Length || length > data.Length - chunk.offset) {
              throw new ArgumentException("Invalid string length in dictionary data");
            }
            chunk.length = length;
            // Matches by content: the map hashes the key by its first byte and confirms with a
            // full byte comparison. An unknown string leaves stringID null. If a known string
            // appears twice, the later entry's index overwrites the earlier one.
            allKnownStrings.TryGetValue(new Dictionary.ByteArray(chunk), out stringID);
            if (stringID != null) {
              stringID.id = i;
            }
            // Moves past the string bytes to the next entry's length prefix.
            deserializer.skip(length);
          }
      }

        /// <summary>
        /// Decodes the string that a StringID points at. An id still at -1 fails in the indexer
        /// below and yields an empty string.
        /// </summary>
        public string get(Dictionary.StringID id) {
          return get(id.intValue());
        }

        /// <summary>
        /// Any exception is caught and returned as an empty string, including an index outside
        /// offsets such as -1 or a read failure. Callers therefore cannot tell a missing entry from
        /// an empty one.
        /// </summary>
        public string get(int id) {
          string result;
          try {
            deserializer.resetAt(offsets[id]);
            result = deserializer.readString();
          } catch (System.Exception) {
            result = "";
          }
          return result;
        }

        /// <summary>
        /// Holds its own copy of string bytes and serves as the map key. Its Equals also accepts a
        /// StringBytesChunk and compares against that chunk's region of the data.
        /// </summary>
        internal class ByteArray {
            internal sbyte[] data;

            /// <summary>
            /// Copies chunk.length bytes starting at chunk.offset. BlockCopy counts bytes, which
            /// equals the element count for sbyte.
            /// </summary>
            internal ByteArray(Dictionary.StringBytesChunk chunk) {
                this.data = new sbyte[chunk.length];
                System.Buffer.BlockCopy(chunk.outer_Dictionary.bytes, chunk.offset, this.data, 0, this.data.Length);
            }

            internal ByteArray(string text) {
                try {
                    // The cast through object reinterprets the UTF-8 byte[] as sbyte[], which the
                    // runtime allows between same-size integer arrays. Bytes of 128 and above read
                    // as negative but still equal the same bytes read from the data.
                    this.data = (sbyte[])(object)System.Text.Encoding.UTF8.GetBytes(text);
                } catch (System.IO.IOException) {
                    this.data = new sbyte[0];
                }
            }

            /// <summary>
            /// A chunk is compared by content. Any other argument is cast to ByteArray, and a
            /// reference-equal one returns true without comparing.
            /// </summary>
            public override bool Equals(object obj) {
                if (obj is Dictionary.StringBytesChunk) {
                    return ((Dictionary.StringBytesChunk)obj).EqualsTo(this.data);
                } else {
                    Dictionary.ByteArray that = (Dictionary.ByteArray)obj;
                    if (this != that) {
                        if (data.Length != that.data.Length) {
                            return false;
                        }
                        for (int i = 0; i < data.Length; i++) {
                            if (data[i] != that.data[i]) {
                                return false;
                            }
                        }
                    }
                    return true;
                }
            }

            /// <summary>
            /// Hashes on the first byte only, the same rule StringBytesChunk uses, so equal content
            /// hashes equally across both types, and empty content hashes to 0. Keys that share a
            /// first byte fall back to Equals.
            /// </summary>
            public override int GetHashCode() {
                if (data.Length != 0) {
                    return data[0];
                }
                return 0;
            }
        }

        /// <summary>
        /// Names a dictionary string by its index in the data. The internal constructor sets -1,
        /// and the Dictionary constructor later assigns the real index if the string is present.
        /// </summary>
        public class StringID {
            public static readonly Dictionary.StringID.Comparator comparator = new Dictionary.StringID.Comparator();

            internal int id;

            internal StringID() {
                this.id = -1;
            }

            public StringID(int id) {
                this.id = id;
            }

            /// <summary>
            /// Equality and hash use only the id, so two StringIDs that were never found both hold
            /// -1 and compare equal.
            /// </summary>
            public override bool Equals(object obj) {
                return (obj is Dictionary.StringID) && (((Dictionary.StringID)obj).id == this.id);
            }

            public static Dictionary.StringID.Comparator getComparator() {
                return comparator;
            }

            public override int GetHashCode() {
                return id;
            }

            public int intValue() {
                return id;
            }

            /// <summary>
            /// Orders StringIDs by index. Ids run from -1 to the string count minus one, so the
            /// subtraction below stays within int range.
            /// </summary>
            public sealed class Comparator : com.amazon.foundation.util.Comparator {
                public int compare (object o1, object o2) {
                    // Any argument that is not a StringID, null included, throws
                    // InvalidCastException instead of being ordered.
                    if (!(o1 is Dictionary.StringID) || !(o2 is Dictionary.StringID)) {
                        throw new System.InvalidCastException();
                    }
                    int id1 = ((Dictionary.StringID)o1).id;
                    int id2 = ((Dictionary.StringID)o2).id;
                    return id1 - id2;
                }

                /// <summary>
                /// A comparator equals only itself.
                /// </summary>
                public override bool Equals(object obj) {
                    return this == obj;
                }

                public override int GetHashCode() {
                    return base.GetHashCode();
                }
            }
        }

        /// <summary>
        /// A view of length bytes at offset within the owning Dictionary's bytes. It copies nothing
        /// itself, so one instance can be moved from entry to entry while scanning.
        /// </summary>
        public class StringBytesChunk {
            internal int length;

            internal int offset;

            internal Dictionary outer_Dictionary;

            public StringBytesChunk(Dictionary dictionary) {
                this.outer_Dictionary = dictionary;
            }

            /// <summary>
            /// Against a ByteArray it defers to the ByteArray's content comparison. Against another
            /// chunk it compares position and length, not content, so chunks over identical bytes
            /// at different offsets are unequal.
            /// </summary>
            public override bool Equals(object obj) {
                if (obj is Dictionary.ByteArray) {
                    return obj.Equals(this);
                } else {
                    Dictionary.StringBytesChunk that = (Dictionary.StringBytesChunk)obj;
                    if (this != that) {
                        if (this.offset != that.offset) {
                            return false;
                        }
                        if (this.length != that.length) {
                            return false;
                        }
                    }
                    return true;
                }
            }

            /// <summary>
            /// Compares this region with bytes, byte by byte. The length check fails first on a
            /// mismatch, which also keeps the loop inside bytes.
            /// </summary>
            internal bool EqualsTo(sbyte[] bytes) {
                if (bytes.Length != this.length) {
                    return false;
                }
                for (int i = 0; i < this.length; i++) {
                    if (bytes[i] != this.outer_Dictionary.bytes[this.offset + i]) {
                        return false;
                    }
                }
                return true;
            }

            /// <summary>
            /// First byte of the region, or 0 when empty, matching ByteArray.GetHashCode.
            /// </summary>
            public override int GetHashCode() {
                if (this.length != 0) {
                    return this.outer_Dictionary.bytes[this.offset];
                }
                return 0;
            }
        }
    }
}
