/*
 * Parses and rebuilds the header at the start of an e-book's first record, optionally preceded by
 * the fixed-size database header that supplies the name, type and creator codes. The first
 * constructor reads record 0 in a fixed order: the 16-byte document header, then one block per
 * format version (readFFV2 to readFFV6Extended), each read only when the version and the declared
 * size hsize allow it, and then any leftover header bytes kept raw. The second constructor fills
 * the same fields for a new book of version 2 to 4. write emits the blocks in the same order and
 * stops where hsize ends, so a parsed header can be written back.
 */
using System;
using System.Text;
using com.selvano.common.library.reader;
using com.selvano.common.log;
using com.selvano.common.parser;

namespace com.selvano.common.library.reader.book
{
	public class MobiFileHeader
	{
		private const int BOOKTYPE_BOOK = 2;

		/// <summary>
		/// Stored in content_type for plain PalmDoc text; computeTextType maps it to TB_Nothing.
		/// </summary>
		private const int BOOKTYPE_PALMDOC = 3;

		/// <summary>
		/// computeTextType maps this content type to TB_MultiBytesCharacters.
		/// </summary>
		public const int BOOKTYPE_TEXT = 517;

		public const int CP_DocStd = 2;

		public const int CP_HuffDic = 72;

		public const int CP_None = 1;

		public const int CREATOR_MOBI = 1297039945;

		private const int CREATOR_READ = 1380270436;

		public const int CT_TextHTML = 2;

		public const int CT_TextPlain = 1;

		public const int CT_Unknown = 0;

		public const int FFV_1 = 1;

		public const int FFV_2 = 2;

		public const int FFV_3 = 3;

		public const int FFV_4 = 4;

		public const int FFV_5 = 5;

		public const int FFV_6 = 6;

		public const int FFV_7 = 7;

		public const int NO_FFV = 0;

		/// <summary>
		/// Marks an absent index, offset or length. The second constructor fills unused fields with
		/// it, and readFFV3 compares idx_dic against it.
		/// </summary>
		public const int NONE32 = -1;

		protected internal const int REC_TYPE_CRYPTO = 67;

		/// <summary>
		/// The 14 bytes read by readDocHeader plus the 2-byte dummy. hsize counts from after these
		/// bytes, so the header ends at hsize + 16 in record 0.
		/// </summary>
		public const int SIZEOF_DOCHEADERRECORD_V1 = 16;

		/// <summary>
		/// The six ints of readFFV2. Each larger size adds the next block: 116 = 24 + 23 ints, 208
		/// = 116 + 32 bytes + 15 ints, 224 = 208 + 4 ints, 228 = 224 + 1 int, 232 = 228 + 1 int.
		/// </summary>
		private const int SIZEOF_MBPHEADERRECORD_V2 = 24;

		protected internal const int SIZEOF_MBPHEADERRECORD_V3 = 116;

		public const int SIZEOF_MBPHEADERRECORD_V4 = 208;

		private const int SIZEOF_MBPHEADERRECORD_V5 = 224;

		private const int SIZEOF_MBPHEADERRECORD_V6 = 228;

		private const int SIZEOF_MBPHEADERRECORD_V6_EXTENDED = 232;

		public const int TB_EntryPositionInfo = 2;

		/// <summary>
		/// The TB_ values are bit flags 1, 2 and 4, so any combination lies in 0..7, the range
		/// readFFV6 checks.
		/// </summary>
		public const int TB_MultiBytesCharacters = 1;

		public const int TB_NonCrossablePoints = 4;

		public const int TB_Nothing = 0;

		private const int TYPE_BOOK = 1112493899;

		private const int TYPE_TEXT = 1413830772;

		public int additional_records;

		public int additional_records_count;

		public int base_language;

		public int cmp_abspostbl;

		public int cmp_abspostbllen;

		public int cmp_hufdic;

		public int cmp_hufdiclen;

		public int content_type;

		public int creator;

		/// <summary>
		/// Packed dictionary languages built by readFFV3: -1 when there is no dictionary index,
		/// otherwise input byte &lt;&lt; 8 | output byte, or 0.
		/// </summary>
		public short dic_info;

		public int dic_lang_in;

		public int dic_lang_ou;

		/// <summary>
		/// Two bytes that follow the document header. They are kept only so that write can
		/// reproduce them.
		/// </summary>
		public short dummy;

		public int dwStoryLen;

		/// <summary>
		/// Defaults to wNumRecs + 1 from readDocHeader and is replaced by the stored value when a
		/// version-3 block is read.
		/// </summary>
		public int embed_base;

		public int embedded_objects_idx;

		public int embedded_objects_types;

		public int encoding;

		public int flow_count;

		public int flows;

		public int frames_content;

		public int frames_content_len;

		public int frames_layout;

		public int frames_layout_len;

		/// <summary>
		/// Declared header length, not counting the 16-byte document header. It decides which
		/// blocks are read, how many raw bytes go into moreFFVData, and where write stops.
		/// </summary>
		public int hsize;

		public int idx_dic;

		public int idx_extra_0;

		public int idx_extra_1;

		public int idx_extra_2;

		public int idx_extra_3;

		public int idx_extra_4;

		public int idx_extra_5;

		public int idx_inflect;

		public int idx_keys;

		public int idx_names;

		public int idx_slaves;

		public int idx_toc;

		public int index_base;

		public int magic;

		public int master_fname;

		public int master_fname_len;

		public sbyte[] master_name_data;

		public int min_version;

		public int modificationDate;

		/// <summary>
		/// Header bytes between the last parsed block and hsize + 16. Stays null when nothing is
		/// left over.
		/// </summary>
		private sbyte[] moreFFVData;

		public string pdbName;

		/// <summary>
		/// Text-type flags, set through computeTextType or setTextType. They stay 0 when no
		/// version-2 block is read.
		/// </summary>
		private int pTextType;

		public int random_id;

		public int refresh_url_len;

		public int refresh_url_offset;

		public int security_flags;

		public int special_features;

		/// <summary>
		/// Starts as the database name and is replaced by the title read in readFFV3 when that
		/// title is not empty.
		/// </summary>
		private string title;

		public int title_len;

		public int title_offset;

		public int trailingByteTypes;

		public int type;

		/// <summary>
		/// Format version. It comes from the version-2 block, or the constructors set it: 2 when
		/// hsize is too small, 0 for a short Mobi record, and 0 or 1 for text books.
		/// </summary>
		public int version;

		public int vouchers_len;

		public int vouchers_offset;

		public int vouchers_tblen;

		/// <summary>
		/// Unsigned 16-bit record count. readDocHeader masks it, so a stored -1 becomes 65535.
		/// </summary>
		public int wNumRecs;

		public short wRecSize;

		public short wSpare;

		public short wSpare2;

		public short wVersion;

		/// <summary>
		/// Stream over record 0. After the first constructor it is positioned past everything that
		/// was parsed.
		/// </summary>
		private ByteDataInputStream bdis;

		public ByteDataInputStream MobiHeaderInputStream
		{
			get
			{
				return bdis;
			}
			set
			{
				bdis = value;
			}
		}

		/// <exception cref="com.selvano.common.library.reader.book.InvalidBookException"></exception>
		public MobiFileHeader(sbyte[] pdbHeader, sbyte[] rc0, bool readAllData)
		{
			// Defaults applied before parsing, so blocks that are skipped leave known values.
			encoding = 1252;
			random_id = -1;
			idx_toc = -1;
			dic_info = -1;
			if (pdbHeader != null)
			{
				ByteDataInputStream byteDataInputStream = new ByteDataInputStream(pdbHeader, true);
				try
				{
					// Database header layout: 32-byte name, 8 skipped, modification date at 40, 16
					// skipped, type at 60, creator at 64, then 4 skipped. isValidEbook reads type
					// and creator at the same offset.
					pdbName = byteDataInputStream.readString(32).Trim();
					title = pdbName;
					byteDataInputStream.readVoid(8);
					modificationDate = byteDataInputStream.readInt();
					byteDataInputStream.readVoid(16);
					type = byteDataInputStream.readInt();
					creator = byteDataInputStream.readInt();
					byteDataInputStream.readVoid(4);
				}
				catch (System.IO.IOException)
				{
					throw new InvalidBookException("Corrupted");
				}
				Log.log(Log.DEBUG, "pdbName : " + pdbName + ";modificationDate :" + modificationDate + ";type :" + type
					 + ";creator :" + creator);
			}
			else
			{
				// Without a database header, record 0 is assumed to be a Mobi book.
				type = TYPE_BOOK;
				creator = CREATOR_MOBI;
			}
			bdis = new ByteDataInputStream(rc0, true);
			if (type == TYPE_BOOK && creator == CREATOR_MOBI)
			{
				readDocHeader(bdis);
				// Forty bytes is the document header (16) plus the version-2 block (24). A shorter
				// record keeps only the document header, with version 0.
				if (rc0.Length >= 40)
				{
					try
					{
						dummy = this.bdis.readShort();
					}
					catch (System.IO.EndOfStreamException e)
					{
						Log.log(Log.ERROR, "dummy error", e);
					}
					// Also sets pTextType from the content type it reads.
					readFFV2(bdis);
					if (this.magic != MobiFileHeader.CREATOR_MOBI)
					{
						throw new InvalidBookException("BadFormat");
					}
					// Checks that a header claiming a given version is long enough for the blocks
					// it will be read with. For example, version 4 with hsize 116 is rejected as
					// Corrupted.
					if (this.hsize >= MobiFileHeader.SIZEOF_MBPHEADERRECORD_V2)
					{
						if (this.version < 2)
						{
							throw new InvalidBookException("BadFormat");
						}
						if (version >= 3 && this.hsize < MobiFileHeader.SIZEOF_MBPHEADERRECORD_V3)
						{
							throw new InvalidBookException("Corrupted");
						}
						if (version >= 4 && this.hsize < MobiFileHeader.SIZEOF_MBPHEADERRECORD_V4)
						{
							throw new InvalidBookException("Corrupted");
						}
						if (version >= 6 && this.hsize < MobiFileHeader.SIZEOF_MBPHEADERRECORD_V6)
						{
							throw new InvalidBookException("Corrupted");
						}
					}
					// if it is FFV1 or FFV2 but not a secret book, we fake the FFV thanks to the magic number
					else
					{
						version = 2;
					}
					if (version >= 3)
					{
						readFFV3(bdis);
					}
					if (version >= 4)
					{
						readFFV4(bdis);
					}
					// A version-5 header gets its block only when hsize reaches 224. Otherwise
					// those bytes end up in moreFFVData.
					if (version >= 6 || version == 5 && this.hsize >= MobiFileHeader.SIZEOF_MBPHEADERRECORD_V5)
					{
						readFFV5(bdis);
					}
					if (version >= 6)
					{
						readFFV6(bdis);
					}
					// the V7 Extended header is only 4 bytes more than the V6
					if (version >= 6 && this.hsize >= MobiFileHeader.SIZEOF_MBPHEADERRECORD_V6_EXTENDED)
					{
						readFFV6Extended(bdis);
					}
					int ffv7;
					// Bytes left before the header end. With hsize 240 and the reads ending at 248
					// (16 + 232), 8 bytes are kept raw. A negative value is only logged.
					ffv7 = this.hsize + MobiFileHeader.SIZEOF_DOCHEADERRECORD_V1 - bdis.getPosition();
					Log.log(Log.ERROR, ffv7 < 0, "error in header reading");
					if (ffv7 > 0)
					{
						readMoreFFVData(bdis, ffv7);
					}
					Log.log(Log.ERROR, (this.hsize + MobiFileHeader.SIZEOF_DOCHEADERRECORD_V1 - bdis.getPosition
						()) != 0, "Bug in the reading of the Selvano header record");
				}
				// expect it to be a PDB file
				else
				{
					version = 0;
				}
			}
			else
			{
				// Any database header other than the Mobi pair must carry the text type and
				// creator, or the book is refused.
				if (type != TYPE_TEXT || creator != CREATOR_READ)
				{
					throw new InvalidBookException("BadFormat");
				}
				// Byte 150 is tested only when the record is longer than 166 bytes. A match makes
				// the book version 1 HTML.
				if (rc0.Length > 150 + 16 && bdis.getByte(150) == 14)
				{
					readDocHeader(bdis);
					version = 1;
					content_type = MobiFileHeader.CT_TextHTML;
				}
				else
				{
					// Fewer than 14 bytes cannot hold the document header that readDocHeader
					// reads.
					if (rc0.Length < 14)
					{
						throw new InvalidBookException("PalmDocWrongFormat");
					}
					readDocHeader(bdis);
					// For a text book, wSpare2 set to 1 marks version 1. Any other value means
					// plain PalmDoc text.
					if (this.wSpare2 == 1)
					{
						version = 1;
						// No HTML yet, but CT_TextHTML allow User to know that it's FFV1
						content_type = MobiFileHeader.CT_TextHTML;
					}
					else
					{
						version = NO_FFV;
						// Plain text
						content_type = MobiFileHeader.BOOKTYPE_PALMDOC;
					}
				}
				// HTML gives TB_EntryPositionInfo and plain PalmDoc gives TB_Nothing.
				pTextType = computeTextType(content_type);
			}
			Log.log(Log.DEBUG, string.Format("    This book was FFV :{0}\n", version));
		}

		/// <summary>
		/// Builds a header for a new book from given values. Only versions 2, 3 and 4 are accepted,
		/// and every later field gets an absent or zero default.
		/// </summary>
		public MobiFileHeader(short compression, int storyLength, int nbTextRecords, short
			 recordSize, short encryption, int contentType, int bookEncoding, int randomID, 
			int ffv)
		{
			encoding = 1252;
			random_id = -1;
			idx_toc = -1;
			dic_info = -1;
			wVersion = compression;
			dwStoryLen = storyLength;
			wNumRecs = nbTextRecords;
			wRecSize = recordSize;
			wSpare2 = encryption;
			magic = MobiFileHeader.CREATOR_MOBI;
			// hsize is set to the exact block size, so write stops right after the last block and
			// never reaches the null moreFFVData.
			switch (ffv)
			{
				case MobiFileHeader.FFV_2:
				{
					hsize = SIZEOF_MBPHEADERRECORD_V2;
					break;
				}

				case MobiFileHeader.FFV_3:
				{
					hsize = SIZEOF_MBPHEADERRECORD_V3;
					break;
				}

				case MobiFileHeader.FFV_4:
				{
					hsize = SIZEOF_MBPHEADERRECORD_V4;
					break;
				}

				default:
				{
					throw new InvalidBookException("BookNotSupported");
				}
			}
			content_type = contentType;
			encoding = bookEncoding;
			random_id = randomID;
			version = ffv;
			idx_dic = MobiFileHeader.NONE32;
			idx_inflect = MobiFileHeader.NONE32;
			idx_names = MobiFileHeader.NONE32;
			idx_keys = MobiFileHeader.NONE32;
			idx_extra_0 = MobiFileHeader.NONE32;
			idx_extra_1 = MobiFileHeader.NONE32;
			idx_extra_2 = MobiFileHeader.NONE32;
			idx_extra_3 = MobiFileHeader.NONE32;
			idx_extra_4 = MobiFileHeader.NONE32;
			idx_extra_5 = MobiFileHeader.NONE32;
			index_base = MobiFileHeader.NONE32;
			title_offset = MobiFileHeader.NONE32;
			title_len = 0;
			title = "";
			base_language = 0;
			dic_lang_in = 0;
			dic_lang_ou = 0;
			min_version = 4;
			embed_base = 0;
			cmp_hufdic = MobiFileHeader.NONE32;
			cmp_hufdiclen = MobiFileHeader.NONE32;
			cmp_abspostbl = MobiFileHeader.NONE32;
			cmp_abspostbllen = MobiFileHeader.NONE32;
			special_features = 0;
			// Thirty-two zero bytes, the width that readFFV4 and write use for this field.
			master_name_data = new sbyte[32];
			idx_slaves = MobiFileHeader.NONE32;
			vouchers_offset = 0;
			vouchers_tblen = MobiFileHeader.NONE32;
			vouchers_len = MobiFileHeader.NONE32;
			security_flags = 0;
			refresh_url_offset = 0;
			refresh_url_len = 0;
			flows = MobiFileHeader.NONE32;
			flow_count = MobiFileHeader.NONE32;
			frames_content = MobiFileHeader.NONE32;
			frames_content_len = 0;
			frames_layout = MobiFileHeader.NONE32;
			frames_layout_len = 0;
			master_fname = MobiFileHeader.NONE32;
			master_fname_len = 0;
			idx_toc = MobiFileHeader.NONE32;
		}

		/// <summary>
		/// Maps a content type to text-type flags: PalmDoc 3 gives 0, 517 gives 1, and any other
		/// value, HTML included, gives 2.
		/// </summary>
		public int computeTextType(int contentType)
		{
			if (contentType == MobiFileHeader.BOOKTYPE_PALMDOC)
			{
				return MobiFileHeader.TB_Nothing;
			}
			if (contentType == MobiFileHeader.BOOKTYPE_TEXT)
			{
				return MobiFileHeader.TB_MultiBytesCharacters;
			}
			return MobiFileHeader.TB_EntryPositionInfo;
		}

		public string getGUID()
		{
			return getGUID(pdbName, random_id);
		}

		/// <summary>
		/// Formats randomID as eight uppercase hex digits, most significant nibble first, behind
		/// the name and a colon. The unsigned shift keeps negatives intact, for example "Book" and
		/// 6699 give "Book:00001A2B" and -1 gives "Book:FFFFFFFF".
		/// </summary>
		public static string getGUID(string pdbName, int randomID)
		{
			StringBuilder temp = new StringBuilder();
			for (int i = 7; i >= 0; i--)
			{
				int nibble = (int)((uint)randomID >> (i << 2) & 15);
				char c = nibble >= 10 ? (char)('A' + (nibble - 10)) : (char)('0' + nibble);
				temp.Append(c);
			}
			Log.log(Log.ERROR, temp.Length != 8, "must not be");
			return pdbName + ":" + temp.ToString();
		}

		public string getMasterName()
		{
			// Decodes the 32-byte master name and trims surrounding spaces.
			return ByteDataInputStream.readString(master_name_data, 0, -1).Trim();
		}

		public static string getPdbName(string guid)
		{
			// Splits at the last colon, so names that contain colons survive. At least one
			// character must lie on each side of it, or the method returns null.
			int pos = guid.LastIndexOf(':');
			if (pos >= 1 && pos < guid.Length - 1)
			{
				return guid.Substring(0, pos);
			}
			else
			{
				Log.log(Log.ERROR, "invalid GUID");
				return null;
			}
		}

		public static int getRandomId(string guid)
		{
			int pos = guid.LastIndexOf(':');
			if (pos >= 1 && pos < guid.Length - 1)
			{
				// Parsing as long accepts "FFFFFFFF", and the cast keeps the low 32 bits, which
				// gives -1 and inverts getGUID. A string without a valid colon yields NONE32.
				return (int)long.Parse(guid.Substring(pos + 1), System.Globalization.NumberStyles.HexNumber
					, System.Globalization.CultureInfo.InvariantCulture);
			}
			else
			{
				Log.log(Log.ERROR, "invalid GUID");
				return MobiFileHeader.NONE32;
			}
		}

		public int getTextLength()
		{
			return dwStoryLen;
		}

		public int getTextType()
		{
			return pTextType;
		}

		public string getTitle()
		{
			return title;
		}

		public bool isStrictHTML()
		{
			// Loose HTML is assumed when either the version or min_version is 1.
			return !(version == 1 || min_version == 1);
		}

		public static bool isValidEbook(sbyte[] pdbHeader)
		{
			// Checks only the type and creator codes at offset 60. It returns true for a Mobi book
			// or a text book, and a short header throws Corrupted.
			ByteDataInputStream bdis = new ByteDataInputStream(pdbHeader, true);
			int type = NO_FFV;
			int creator = NO_FFV;
			try
			{
				bdis.readVoid(60);
				type = bdis.readInt();
				creator = bdis.readInt();
			}
			catch (System.IO.IOException)
			{
				throw new InvalidBookException("Corrupted");
			}
			if (type != TYPE_BOOK || creator != CREATOR_MOBI)
			{
				if (type != TYPE_TEXT || creator != CREATOR_READ)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Reads 14 bytes: version, spare, story length, record count, record size and wSpare2.
		/// Read errors are logged and swallowed, so fields may keep earlier values.
		/// </summary>
		private void readDocHeader(ByteDataInputStream bdis)
		{
			try
			{
				wVersion = bdis.readShort();
				wSpare = bdis.readShort();
				dwStoryLen = bdis.readInt();
				wNumRecs = bdis.readShort() & 65535;
				embed_base = wNumRecs + 1;
				wRecSize = bdis.readShort();
				wSpare2 = bdis.readShort();
				Log.log(Log.DEBUG, "wVersion : " + wVersion + ";  dwStoryLen :" + dwStoryLen + ";  wNumRecs :"
					 + wNumRecs + ";  wRecSize :" + wRecSize + ";  wSpare2 :" + wSpare2);
			}
			catch (Exception e)
			{
				Log.log(Log.ERROR, "read error", e);
			}
		}

		private void readFFV2(ByteDataInputStream bdis)
		{
			try
			{
				// magic must later equal CREATOR_MOBI, or the constructor refuses the book.
				magic = bdis.readInt();
				hsize = bdis.readInt();
				content_type = bdis.readInt();
				pTextType = computeTextType(content_type);
				encoding = bdis.readInt();
				random_id = bdis.readInt();
				version = bdis.readInt();
				Log.log(Log.DEBUG, "magic : " + magic + ";  hsize :" + hsize + ";  type :" + type + ";  content_type :"
					 + content_type + ";  encoding :" + encoding + ":" + encoding + ";  random_id :" + 
					random_id + ";  version :" + version);
			}
			catch (Exception e)
			{
				Log.log(Log.ERROR, "read error", e);
			}
		}

		/// <summary>
		/// Reads the 23 ints of the version-3 block, then decodes the title from title_offset and
		/// title_len according to the encoding code page.
		/// </summary>
		private void readFFV3(ByteDataInputStream bdis)
		{
			try
			{
				idx_dic = bdis.readInt();
				idx_inflect = bdis.readInt();
				idx_names = bdis.readInt();
				idx_keys = bdis.readInt();
				idx_extra_0 = bdis.readInt();
				idx_extra_1 = bdis.readInt();
				idx_extra_2 = bdis.readInt();
				idx_extra_3 = bdis.readInt();
				idx_extra_4 = bdis.readInt();
				idx_extra_5 = bdis.readInt();
				index_base = bdis.readInt();
				title_offset = bdis.readInt();
				title_len = bdis.readInt();
				base_language = bdis.readInt();
				dic_lang_in = bdis.readInt();
				dic_lang_ou = bdis.readInt();
				if (idx_dic != NONE32)
				{
					dic_info = 0;
					// For a non-negative dic_lang_in, the low bytes are packed: in 0x09 and out
					// 0x0C give 0x090C. A negative dic_lang_in leaves 0.
					if (dic_lang_in >> 31 == 0)
					{
						dic_info = (short)(dic_lang_in & 255);
						dic_info = (short)(dic_info << 8 | dic_lang_ou & 255);
					}
				}
				else
				{
					dic_info = -1;
				}
				min_version = bdis.readInt();
				embed_base = bdis.readInt();
				cmp_hufdic = bdis.readInt();
				cmp_hufdiclen = bdis.readInt();
				cmp_abspostbl = bdis.readInt();
				cmp_abspostbllen = bdis.readInt();
				special_features = bdis.readInt();
				Log.log(Log.DEBUG, "Index :" + idx_dic + " " + idx_inflect + " " + idx_names + " " + idx_keys
					 + " " + idx_extra_0 + " " + idx_extra_1 + " " + idx_extra_2 + " " + idx_extra_3 +
					 " " + idx_extra_4 + " " + idx_extra_5 + " " + index_base);
				Log.log(Log.DEBUG, "titleOffset :" + title_offset + ";  title_len :" + title_len + ";  title :"
					 + title + "; minVersion:" + min_version + "; embedBase:" + embed_base);
				Log.log(Log.DEBUG, "Huffman : hufdic : " + cmp_hufdic + ";  hufdiclen :" + cmp_hufdiclen + 
					";  absTable :" + cmp_abspostbl + "; tableLen:" + cmp_abspostbllen);
				// Code pages 65001 (UTF-8) and 1252 (Western) are decoded. For any other code page
				// the title keeps its prior value.
				if (encoding == 65001)
				{
					title = bdis.readUTF8String(title_offset, title_len);
				}
				else
				{
					if (encoding == 1252)
					{
						title = bdis.readWesternString(title_offset, title_len);
					}
					else
					{
						Log.log(Log.ERROR, "encoding non supported");
					}
				}
				if (title.Length == 0)
				{
					title = pdbName;
				}
				// Convert HTML entities in real unicode characters before display.
				title = TernaryTree.html_entities_code(title);
				Log.log(Log.DEBUG, "New big title :" + title);
			}
			catch (Exception e)
			{
				Log.log(Log.ERROR, "read error", e);
			}
		}

		private void readFFV4(ByteDataInputStream bdis)
		{
			try
			{
				// A 32-byte master name is followed by 15 ints, which makes 92 bytes.
				master_name_data = bdis.readBytes(32);
				idx_slaves = bdis.readInt();
				vouchers_offset = bdis.readInt();
				vouchers_tblen = bdis.readInt();
				vouchers_len = bdis.readInt();
				security_flags = bdis.readInt();
				refresh_url_offset = bdis.readInt();
				refresh_url_len = bdis.readInt();
				flows = bdis.readInt();
				flow_count = bdis.readInt();
				frames_content = bdis.readInt();
				frames_content_len = bdis.readInt();
				frames_layout = bdis.readInt();
				frames_layout_len = bdis.readInt();
				master_fname = bdis.readInt();
				master_fname_len = bdis.readInt();
				Log.log(Log.DEBUG, "FFV4: idx_slaves :" + idx_slaves + "; voucherOffset :" + vouchers_offset
					 + "; voucher_tblen :" + vouchers_tblen + "; voucher_len :" + vouchers_len + "; flow_count :"
					 + flow_count);
			}
			catch (Exception e)
			{
				Log.log(Log.ERROR, "read error", e);
			}
		}

		private void readFFV5(ByteDataInputStream bdis)
		{
			try
			{
				additional_records = bdis.readInt();
				additional_records_count = bdis.readInt();
				embedded_objects_idx = bdis.readInt();
				embedded_objects_types = bdis.readInt();
			}
			catch (Exception e)
			{
				Log.log(Log.ERROR, "read error", e);
			}
		}

		private void readFFV6(ByteDataInputStream bdis)
		{
			try
			{
				trailingByteTypes = bdis.readInt();
				// Values outside 0..7 cannot be formed from the TB_ flags, so they are only
				// logged.
				Log.log(Log.ERROR, trailingByteTypes < 0 || trailingByteTypes > 7, "Wrong trailingByteTypes"
					);
			}
			catch (Exception e)
			{
				Log.log(Log.ERROR, "read error", e);
			}
		}

		private void readFFV6Extended(ByteDataInputStream bdis)
		{
			try
			{
				idx_toc = bdis.readInt();
				Log.log(Log.DEBUG, "header FFV6, idx=" + idx_toc);
			}
			catch (Exception e)
			{
				Log.log(Log.ERROR, "read error", e);
			}
		}

		// Read all remaining data of the FFVheader into moreFFVData.
		// This data is written back by write().
		private void readMoreFFVData(ByteDataInputStream bdis, int size)
		{
			try
			{
				moreFFVData = bdis.readBytes(size);
			}
			catch (Exception e)
			{
				Log.log(Log.ERROR, "read error", e);
			}
		}

		public void setTextType(int textType)
		{
			pTextType = textType;
		}

		//Does not write the PDB part
		public int write(sbyte[] header, int offset)
		{
			// Writes from the start of header in the read order: 16 bytes of document header and
			// dummy, then the blocks. After each block, reaching hsize + 16 ends the write. If the
			// header's version equals the block just written, the raw tail is appended instead. It
			// returns the bytes written, or -1 when the buffer runs out.
			Log.log(Log.ERROR, version < 2, "Header write supported for FFV >= 2");
			ByteDataInputStream tmp_bdis = new ByteDataInputStream(header, true);
			try
			{
				tmp_bdis.writeShort(wVersion);
				tmp_bdis.writeShort(wSpare);
				tmp_bdis.writeInt(dwStoryLen);
				tmp_bdis.writeShort((short)(wNumRecs & 65535));
				tmp_bdis.writeShort(wRecSize);
				tmp_bdis.writeShort(wSpare2);
				tmp_bdis.writeShort(dummy);
				tmp_bdis.writeInt(magic);
				tmp_bdis.writeInt(hsize);
				tmp_bdis.writeInt(content_type);
				tmp_bdis.writeInt(encoding);
				tmp_bdis.writeInt(random_id);
				tmp_bdis.writeInt(version);
				// With hsize 24, the position is now 40 = 24 + 16, so a version-2 header ends
				// here.
				if (this.hsize + MobiFileHeader.SIZEOF_DOCHEADERRECORD_V1 <= tmp_bdis.getPosition
					())
				{
					return tmp_bdis.getPosition();
				}
				if (version == FFV_2)
				{
					tmp_bdis.writeBytes(moreFFVData);
					return tmp_bdis.getPosition();
				}
				tmp_bdis.writeInt(idx_dic);
				tmp_bdis.writeInt(idx_inflect);
				tmp_bdis.writeInt(idx_names);
				tmp_bdis.writeInt(idx_keys);
				tmp_bdis.writeInt(idx_extra_0);
				tmp_bdis.writeInt(idx_extra_1);
				tmp_bdis.writeInt(idx_extra_2);
				tmp_bdis.writeInt(idx_extra_3);
				tmp_bdis.writeInt(idx_extra_4);
				tmp_bdis.writeInt(idx_extra_5);
				tmp_bdis.writeInt(index_base);
				tmp_bdis.writeInt(title_offset);
				tmp_bdis.writeInt(title_len);
				tmp_bdis.writeInt(base_language);
				tmp_bdis.writeInt(dic_lang_in);
				tmp_bdis.writeInt(dic_lang_ou);
				tmp_bdis.writeInt(min_version);
				tmp_bdis.writeInt(embed_base);
				tmp_bdis.writeInt(cmp_hufdic);
				tmp_bdis.writeInt(cmp_hufdiclen);
				tmp_bdis.writeInt(cmp_abspostbl);
				tmp_bdis.writeInt(cmp_abspostbllen);
				tmp_bdis.writeInt(special_features);
				if (this.hsize + MobiFileHeader.SIZEOF_DOCHEADERRECORD_V1 <= tmp_bdis.getPosition
					())
				{
					return tmp_bdis.getPosition();
				}
				if (version == FFV_3)
				{
					tmp_bdis.writeBytes(moreFFVData);
					return tmp_bdis.getPosition();
				}
				tmp_bdis.writeBytes(master_name_data);
				tmp_bdis.writeInt(idx_slaves);
				tmp_bdis.writeInt(vouchers_offset);
				tmp_bdis.writeInt(vouchers_tblen);
				tmp_bdis.writeInt(vouchers_len);
				tmp_bdis.writeInt(security_flags);
				tmp_bdis.writeInt(refresh_url_offset);
				tmp_bdis.writeInt(refresh_url_len);
				tmp_bdis.writeInt(flows);
				tmp_bdis.writeInt(flow_count);
				tmp_bdis.writeInt(frames_content);
				tmp_bdis.writeInt(frames_content_len);
				tmp_bdis.writeInt(frames_layout);
				tmp_bdis.writeInt(frames_layout_len);
				tmp_bdis.writeInt(master_fname);
				tmp_bdis.writeInt(master_fname_len);
				if (this.hsize + MobiFileHeader.SIZEOF_DOCHEADERRECORD_V1 <= tmp_bdis.getPosition
					())
				{
					return tmp_bdis.getPosition();
				}
				if (version == FFV_4)
				{
					tmp_bdis.writeBytes(moreFFVData);
					return tmp_bdis.getPosition();
				}
				tmp_bdis.writeInt(additional_records);
				tmp_bdis.writeInt(additional_records_count);
				tmp_bdis.writeInt(embedded_objects_idx);
				tmp_bdis.writeInt(embedded_objects_types);
				if (this.hsize + MobiFileHeader.SIZEOF_DOCHEADERRECORD_V1 <= tmp_bdis.getPosition
					())
				{
					return tmp_bdis.getPosition();
				}
				if (version == FFV_5)
				{
					tmp_bdis.writeBytes(moreFFVData);
					return tmp_bdis.getPosition();
				}
				tmp_bdis.writeInt(trailingByteTypes);
				// Matches the read side, where idx_toc exists only when hsize is at least 232.
				if (this.hsize >= SIZEOF_MBPHEADERRECORD_V6_EXTENDED)
				{
					tmp_bdis.writeInt(idx_toc);
				}
				sbyte[] exth_string = UnicodeUtils.stringToEncoding("EXTH", 1252);
				// The tag starts the metadata block, so it is written only where the header ends
				// and only when the header declares that block; elsewhere it would overwrite kept
				// header bytes or the title.
				if ((special_features & ExtraHeaderData.SF_ExtraDataInHeader) != 0 && this.hsize + MobiFileHeader.SIZEOF_DOCHEADERRECORD_V1 <= tmp_bdis.getPosition
					())
				{
					tmp_bdis.writeBytes(exth_string);
				}
				if (this.hsize + MobiFileHeader.SIZEOF_DOCHEADERRECORD_V1 <= tmp_bdis.getPosition
					())
				{
					return tmp_bdis.getPosition();
				}
				if (version == FFV_6)
				{
					tmp_bdis.writeBytes(moreFFVData);
					return tmp_bdis.getPosition();
				}
				//remaining data in header
				if (this.hsize + MobiFileHeader.SIZEOF_DOCHEADERRECORD_V1 > tmp_bdis.getPosition
					())
				{
					tmp_bdis.writeBytes(moreFFVData);
				}
			}
			catch (System.IO.EndOfStreamException e)
			{
				Log.log(Log.ERROR, "Write header error:", e);
				return -1;
			}
			return tmp_bdis.getPosition();
		}
	}
}
