/*
 * Reads, edits and writes the tagged metadata block stored after a book's main header, and
 * converts it to and from a metadata collection. Loading goes through getXHD, which uses header
 * fields to locate and validate the block, then through getNextOffset and readItem, which walk and
 * decode each tagged item into the shared items array. The add methods rebuild that array through
 * addtovector, which can drop earlier items with the same identifier. Writing goes through build,
 * which packs the items into a big-endian block padded to four bytes. writeToBookHeader then makes
 * room for the block, shifts later header data and moves the stored offsets to match, before
 * copying the block in.
 */
using System.Collections.Generic;
using com.selvano.common.log;

namespace com.selvano.common.library.reader.book
{
	/// <summary>
	/// Holds the items of one header and the GUID read with them; loadFromBookHeader must run first
	/// for addStartReadingLocation to succeed.
	/// </summary>
	public class ExtraHeaderData
	{	
		#region InnerClass

		/// <summary>
		/// In-memory form of the 12-byte block header: magic value, total block size including
		/// padding, and item count.
		/// </summary>
		private class TExtraHeaderData
		{
			public int magic, hsize, nb_data;
		}

		/// <summary>
		/// In-memory form of the 8-byte item header; len counts these 8 bytes plus the item data.
		/// </summary>
		private class TExtraHeaderDataItem
		{
			public int type, len;
		}

		/// <summary>
		/// A byte span given by start and length; a length of 0 means empty.
		/// </summary>
		private class Range
		{
			internal Range()
			{
				this.start = this.length = 0;
			}

			internal Range(int start_, int length_)
			{
				this.start = start_;
				this.length = length_;
			}

			/**
			 * Enlarge this to include other
			 * @param other The other range, whose first point must appear after the first point af this.
			 */
			internal void enlargeToContain(Range other)
			{
				// An empty other leaves this unchanged, and an empty this takes other as it is.
				// Otherwise the result spans from the smaller start to the larger end, e.g.
				// (400,20) with (300,10) gives start 300 and length 120, since the end stays 420.
				if (other.length == 0) return;
				if (this.length == 0)
				{
					this.start = other.start;
					this.length = other.length;
					return;
				}
				// Despite their names, thisEnd holds the lower start and thisStart the higher end
				// of the union.
				int thisEnd = this.start;
				int thisStart = this.start + this.length;
				int otherStart = other.start;
				int otherEnd = other.start + other.length;
				if (otherStart < thisEnd) thisEnd = otherStart;
				if (otherEnd > thisStart) thisStart = otherEnd;
				this.start = thisEnd; this.length = thisStart - thisEnd;
			}
			/// <summary>
			/// Both fields are changed in place by enlargeToContain and by loadFromBookHeader while
			/// it walks the items.
			/// </summary>
			internal int length, start;
		}

		/// <summary>
		/// Layout found by getXHD for one header buffer; it depends on the buffer length, so it is
		/// computed again after the buffer grows.
		/// </summary>
		private class XhdParameters
		{
			internal MobiFileHeader mbph;

			/// <summary>
			/// Span from hsize + 16 up to the first pointed-to string, or to the end of the buffer
			/// when there is none; it is the space the block may use without shifting data.
			/// </summary>
			internal Range range;

			internal int encoding;

			/// <summary>
			/// Set only when the header's special_features contains SF_ExtraDataInHeader.
			/// </summary>
			internal bool present = false;

			/// <summary>
			/// Item count read from the block header; it stays 0 when the flag is absent.
			/// </summary>
			internal int count = 0;

			/// <summary>
			/// Union of the title, vouchers and refresh-URL spans, which lie after the block and
			/// must move if it grows.
			/// </summary>
			internal Range pointed;

		}
		#endregion
		
		#region Constants
		/** 'E' 'X' 'T' 'H' */
		private const int REC_TYPE_XHDATA = 0x45585448;
		/// <summary>
		/// Bit in special_features that marks a block as present.
		/// </summary>
		internal const int SF_ExtraDataInHeader = 0x40;
		/// <summary>
		/// Three 4-byte ints: magic, hsize and nb_data.
		/// </summary>
		private const int SIZEOF_TExtraHeaderData = 12;
		/// <summary>
		/// Two 4-byte ints: type and len.
		/// </summary>
		private const int SIZEOF_TExtraHeaderDataItem = 8;
		#endregion	
		
		#region Fields
		/// <summary>
		/// Set from the parsed header in loadFromBookHeader and compared in
		/// addStartReadingLocation.
		/// </summary>
		private string _Guid;
		/// <summary>
		/// Null until a load or an add; once built, its order is the order written by build.
		/// </summary>
		private ExtraHeaderDataItem[] items;
		#endregion
		
		#region Methods
		/// <summary>
		/// Copies existing items without replacement, so duplicates among them survive, then adds
		/// each new item. With replace set, every earlier item with the same identifier is removed
		/// first. A null toBeAdded throws.
		/// </summary>
		public void addExtraHeaderData(ExtraHeaderDataItem[] toBeAdded, bool replace)
		{
			List<ExtraHeaderDataItem> elements = new List<ExtraHeaderDataItem>();
			if (items != null)
			{
				for (int i = 0; i < items.Length; ++i)
				{
					addtovector(elements, items[i], false);
				}
			}
			// With replace, a later item in toBeAdded also removes an earlier item of the same
			// identifier from this same array.
			for (int i = 0; i < toBeAdded.Length; ++i)
			{
				addtovector(elements, toBeAdded[i], replace);
			}
			// The array is rebuilt rather than edited, so references obtained earlier from
			// getItems still see the old contents.
			items = new ExtraHeaderDataItem[elements.Count];
			elements.CopyTo(items);
		}

		/// <summary>
		/// Merges a metadata collection into the items, replacing any existing item for each field
		/// that is set. Empty or null strings and negative numbers add nothing, so they leave
		/// earlier values in place.
		/// </summary>
		public void addMetaDataCollection(MetaDataCollection meta)
		{
			List<ExtraHeaderDataItem> elements = new List<ExtraHeaderDataItem>();
			if (items != null)
			{
				for (int i = 0; i < items.Length; ++i)
				{
					addtovector(elements, items[i], false);
				}
			}

			/* drm informations */
			if (!string.IsNullOrEmpty(meta.drm_server_id))
			{
				addtovector(elements, new ExtraHeaderDataItem(meta.drm_server_id, 1), true);
			}
			if (!string.IsNullOrEmpty(meta.drm_commerce_id))
			{
				addtovector(elements, new ExtraHeaderDataItem(meta.drm_commerce_id, 2), true);
			}
			if (!string.IsNullOrEmpty(meta.drm_ebookbase_book_id))
			{
				addtovector(elements, new ExtraHeaderDataItem(meta.drm_ebookbase_book_id, 3), true);
			}
			/* Standard metadata from MetaDataCollection */
			if (meta.authors != null)
			{
				// The first author replaces every existing author item and later ones are
				// appended, so the new list fully replaces the old one while keeping its order.
				for (int i = 0; i < meta.authors.Length; ++i)
				{
					if (!string.IsNullOrEmpty(meta.authors[i]))
					{
						addtovector(elements, new ExtraHeaderDataItem(meta.authors[i], 100), i == 0);
					}
				}
			}
			if (!string.IsNullOrEmpty(meta.publisher))
			{
				addtovector(elements, new ExtraHeaderDataItem(meta.publisher, 101), true);
			}
			if (!string.IsNullOrEmpty(meta.imprint))
			{
				addtovector(elements, new ExtraHeaderDataItem(meta.imprint, 102), true);
			}
			if (!string.IsNullOrEmpty(meta.description))
			{
				addtovector(elements, new ExtraHeaderDataItem(meta.description, 103), true);
			}
			if (!string.IsNullOrEmpty(meta.ISBN_code))
			{
				addtovector(elements, new ExtraHeaderDataItem(meta.ISBN_code, 104), true);
			}
			if (!string.IsNullOrEmpty(meta.subject))
			{
				addtovector(elements, new ExtraHeaderDataItem(meta.subject, 105), true);
			}
			if (!string.IsNullOrEmpty(meta.subject_code))
			{
				addtovector(elements, new ExtraHeaderDataItem(meta.subject_code, 110), true);
			}
			if (!string.IsNullOrEmpty(meta.publishing_date))
			{
				addtovector(elements, new ExtraHeaderDataItem(meta.publishing_date, 106), true);
			}
			if (!string.IsNullOrEmpty(meta.contributor))
			{
				addtovector(elements, new ExtraHeaderDataItem(meta.contributor, 108), true);
			}
			if (!string.IsNullOrEmpty(meta.rights))
			{
				addtovector(elements, new ExtraHeaderDataItem(meta.rights, 109), true);
			}
			if (!string.IsNullOrEmpty(meta.asin))
			{
				addtovector(elements, new ExtraHeaderDataItem(meta.asin, 113), true);
			}
			if (!string.IsNullOrEmpty(meta.type))
			{
				addtovector(elements, new ExtraHeaderDataItem(meta.type, 111), true);
			}
			if (!string.IsNullOrEmpty(meta.title))
			{
				addtovector(elements, new ExtraHeaderDataItem(meta.title, 99), true);
			}

			// Cover record numbers exist only on the full collection; -1 means not set.
			FullMetaDataCollection fullmeta = meta as FullMetaDataCollection;
			if (fullmeta != null)
			{
				if (fullmeta.coverThumbRecord != -1)
				{
					int id = fullmeta.coverThumbRecord;
					// Big-endian layout by hand, e.g. 5 becomes 00 00 00 05; the same layout
					// writeIntBE produces.
					sbyte[] bytes = new sbyte[] { (sbyte)(id >> 24), (sbyte)((id >> 16) & 0xff), (sbyte)((id >> 8) & 0xff), 
					                           (sbyte)(id & 0xff) };
					addtovector(elements, new ExtraHeaderDataItem(bytes, 202), true);
				}
				if (fullmeta.coverRecord != -1)
				{
					int id = fullmeta.coverRecord;
					sbyte[] bytes = new sbyte[] { (sbyte)(id >> 24), (sbyte)((id >> 16) & 0xff), (sbyte)((id >> 8) & 0xff), 
					                           (sbyte)(id & 0xff) };
					addtovector(elements, new ExtraHeaderDataItem(bytes, 201), true);
				}
				
			}

			// Values below 0 mean not set, so no item is written.
			if (meta.version_number >= 0)
			{
				sbyte[] bytes = new sbyte[4];
				writeIntBE(meta.version_number, bytes, 0);
				addtovector(elements, new ExtraHeaderDataItem(bytes, 114), true);
			}
			if (meta.sample >= 0)
			{
				sbyte[] bytes = new sbyte[4];
				writeIntBE(meta.sample, bytes, 0);
				addtovector(elements, new ExtraHeaderDataItem(bytes, 115), true);
			}
			// Replaces items as a whole, as addExtraHeaderData does.
			items = new ExtraHeaderDataItem[elements.Count];
			elements.CopyTo(items);
		}

		/**
		 * Save in extra header the start reading location for book
		 * @param guid the book guid
		 * @param startReadingPosition the start reading ref location
		 */
		public bool addStartReadingLocation(string guid, int startReadingPosition)
		{
			// Writes only when guid matches the GUID read at load time; before any load that GUID
			// is null and the call returns false.
			if (guid.Equals(_Guid))
			{
				sbyte[] positionBytes = new sbyte[4];
				writeIntBE(startReadingPosition, positionBytes, 0);
				addExtraHeaderData(new ExtraHeaderDataItem[] { new ExtraHeaderDataItem(positionBytes, 116) }, true);
				return true;
			}
			Log.log(Log.ERROR, "Wrong GUID");
			return false;
		}

		/// <summary>
		/// With replace, removes every element with the item's identifier, advancing i only when
		/// nothing is removed so no element is skipped. The item is always appended at the end.
		/// </summary>
		private static void addtovector(List<ExtraHeaderDataItem> elements, ExtraHeaderDataItem item, bool replace)
		{
			if (replace)
			{
				int i = 0;
				while (i< elements.Count)
				{
					ExtraHeaderDataItem eh = (ExtraHeaderDataItem)elements[i];
					if (eh.getIdentifier() == item.getIdentifier())
						elements.RemoveAt(i);
					else
						++i;
				}
			}
			elements.Add(item);
		}

		/// <summary>
		/// Returns null when there are no items. Otherwise it first encodes string items with the
		/// header's encoding, then sums the sizes and writes the block header followed by each item
		/// header and its data.
		/// </summary>
		private sbyte[] build(int encoding)
		{
			if (getItems().Length == 0)
				return null;
			int totalsize = 0;
			ExtraHeaderDataItem item;
			totalsize += SIZEOF_TExtraHeaderData;
			// The size is added in the for-increment, after the body has set binaryValue for
			// string items, so their encoded length is the one counted.
			for (int i = 0; i < getItems().Length; totalsize += getItems()[i].getBinaryValue().Length, totalsize += SIZEOF_TExtraHeaderDataItem, i++)
			{
				item = getItems()[i];
				// Encoding 1252 selects Windows-1252 and any other value selects UTF-8.
				if (!item.isBinary)
				{
					try
					{
						if (encoding == 1252)
							item.binaryValue = com.amazon.winphone.util.EncodingConversion.stringToBytes(item.getStringValue(), "WINDOWS-1252");
						else
							item.binaryValue = com.amazon.winphone.util.EncodingConversion.stringToBytes(item.getStringValue(), "UTF-8");
					}
					catch (com.amazon.winphone.util.UnsupportedEncodingException)
					{
						// When the first encoding is unsupported, 1252 falls back to ISO-8859-1
						// and others retry UTF-8; if that also fails, binaryValue keeps whatever
						// it held before.
						try
						{
							if (encoding == 1252)
								item.binaryValue = com.amazon.winphone.util.EncodingConversion.stringToBytes(item.getStringValue(), "ISO-8859-1");
							else
								item.binaryValue = com.amazon.winphone.util.EncodingConversion.stringToBytes(item.getStringValue(), "UTF-8");
						}
						catch (com.amazon.winphone.util.UnsupportedEncodingException)
						{
						}
					}
				}
			}
			// Rounds up to a multiple of 4, e.g. 12 + (8 + 5) = 25 becomes 28; the padding bytes
			// stay zero because the array is new.
			for (; (totalsize & 3) != 0; ++totalsize) { }
			sbyte[] buffer = new sbyte[totalsize];
			int pos = 0;
			TExtraHeaderData xhd = new TExtraHeaderData();
			xhd.magic = REC_TYPE_XHDATA;
			xhd.hsize = totalsize;
			xhd.nb_data = getItems().Length;
			// Each writeIntBE returns 4, which moves pos past the field it wrote.
			pos += writeIntBE(xhd.magic, buffer, pos);
			pos += writeIntBE(xhd.hsize, buffer, pos);
			pos += writeIntBE(xhd.nb_data, buffer, pos);
			TExtraHeaderDataItem hdr = new TExtraHeaderDataItem();
			for (int i = 0; i < getItems().Length; i++)
			{
				ExtraHeaderDataItem item1 = getItems()[i];
				hdr.type = item1.getIdentifier();
				// Item length includes its own 8-byte header, matching what readItem checks on
				// load.
				hdr.len = item1.getBinaryValue().Length + SIZEOF_TExtraHeaderDataItem;
				pos += writeIntBE(hdr.type, buffer, pos);
				pos += writeIntBE(hdr.len, buffer, pos);
				System.Buffer.BlockCopy(item1.getBinaryValue(), 0, buffer, pos, item1.getBinaryValue().Length); pos += item1.getBinaryValue().Length;
			}
			return buffer;
		}

		/// <summary>
		/// Maps item identifiers to fields of a new collection; a null or empty array gives an
		/// empty collection. When an identifier repeats, the last item wins, except authors, which
		/// are gathered in order.
		/// </summary>
		public static FullMetaDataCollection constructMetaData(ExtraHeaderDataItem[] localItems)
		{
			int i;
			FullMetaDataCollection constructed_meta = new FullMetaDataCollection();
			int authorsCount = 0;
			// Authors are only counted in this pass, so the array can be sized before the second
			// pass fills it.
			for (i = 0;localItems != null && i < localItems.Length; ++i)
			{
				ExtraHeaderDataItem item = localItems[i];
				switch (item.getIdentifier())
				{
				case 1:
					constructed_meta.drm_server_id = item.getStringValue();
					break;
				case 2:
					constructed_meta.drm_commerce_id = item.getStringValue();
					break;
				case 3:
					constructed_meta.drm_ebookbase_book_id = item.getStringValue();
					break;
				// Counted here and filled in the second pass below.
				case 100:
					++authorsCount;
					break;
				case 101:
					constructed_meta.publisher = item.getStringValue();
					break;
				case 102:
					constructed_meta.imprint = item.getStringValue();
					break;
				case 103:
					constructed_meta.description = item.getStringValue();
					break;
				case 104:
					constructed_meta.ISBN_code = item.getStringValue();
					break;
				case 105:
					constructed_meta.subject = item.getStringValue();
					break;
				case 106:
					constructed_meta.publishing_date = item.getStringValue();
					break;
				case 107:
					constructed_meta.review = item.getStringValue();
					break;
				case 108:
					constructed_meta.contributor = item.getStringValue();
					break;
				case 109:
					constructed_meta.rights = item.getStringValue();
					break;
				case 110:
					constructed_meta.subject_code = item.getStringValue();
					break;
				case 111:
					constructed_meta.type = item.getStringValue();
					break;
				case 112:
					constructed_meta.source = item.getStringValue();
					break;
				case 113:
					constructed_meta.asin = item.getStringValue();
					break;
				case 114:
					constructed_meta.version_number = ByteDataInputStream.readInt(item.getBinaryValue(), 0, true);
					break;
				case 115:
					constructed_meta.sample = ByteDataInputStream.readInt(item.getBinaryValue(), 0, true);
					break;
				case 116: 
					constructed_meta.startReadingPosition = ByteDataInputStream.readInt(item.getBinaryValue(), 0, true);
					break;
				case 117: 					
					constructed_meta.adult = item.getStringValue();
					break;
				case 118: 					
					constructed_meta.price = item.getStringValue();
					break;
				case 119: 					
					constructed_meta.pricecurrency = item.getStringValue();
					break;
				case 201: 					
					constructed_meta.coverRecord = ByteDataInputStream.readInt(item.getBinaryValue(), 0, true);
					break;
				case 202: 					
					constructed_meta.coverThumbRecord = ByteDataInputStream.readInt(item.getBinaryValue(), 0, true);
					break;
				case 203: 					
					constructed_meta.hasFakeCover = ByteDataInputStream.readInt(item.getBinaryValue(), 0, true);
					break;
				case 204: 					
					constructed_meta.creatorsoftwarenumber = ByteDataInputStream.readInt(item.getBinaryValue(), 0, true);
					// Known numbers also set a software name; any other number leaves that name
					// unset.
					switch (constructed_meta.creatorsoftwarenumber)
					{
						case 1:
							constructed_meta.creatorsoftware = "mobigen";
							break;
						case 2:
							constructed_meta.creatorsoftware = "Selvano Creator";
							break;
						case 200:
							constructed_meta.creatorsoftware = "kindlegen (Windows)";
							break;
						case 201:
							constructed_meta.creatorsoftware = "kindlegen (Linux)";
							break;
						case 202:
							constructed_meta.creatorsoftware = "kindlegen (Mac)";
							break;
						default:
							break;
					}
					break;
				case 205: 					
					constructed_meta.creatormajorversion = ByteDataInputStream.readInt(item.getBinaryValue(), 0, true);
					break;
				case 206: 					
					constructed_meta.creatorminorversion = ByteDataInputStream.readInt(item.getBinaryValue(), 0, true);
					break;
				case 207: 					
					constructed_meta.creatorbuildnumber = ByteDataInputStream.readInt(item.getBinaryValue(), 0, true);
					break;
				case 208: 					
					constructed_meta.watermark = item.getStringValue();
					break;
				// Known identifiers that are deliberately not stored; any identifier without a
				// case is ignored in the same way.
				case 209:
				case 300:
				case 401:
				case 402:
				case 404:
					break;
				case 501:
					constructed_meta.cdetype = item.getStringValue();
					break;
				// Several identifiers map to the title, so the last such item in the array decides
				// it.
				case 99:
				case 502:
				case 503:
					constructed_meta.title = item.getStringValue();
					break;
				}
			}
			// Fills authors in array order; only reached when localItems is non-null, since
			// authorsCount is then 0 otherwise.
			if (authorsCount > 0)
			{
				int index = 0;
				constructed_meta.authors = new string[authorsCount];
				for (i = 0; i < localItems.Length; ++i)
				{
					if (localItems[i].getIdentifier() == 100)
						constructed_meta.authors[index++] = localItems[i].getStringValue();
				}
			}
			return constructed_meta;
		}


		/// <summary>
		/// Reads the layout written by serializeExtraHeaderDataItem: a count, then for each item a
		/// type, a binary flag, and either a length with bytes or a UTF string. A null stream gives
		/// null.
		/// </summary>
		public static ExtraHeaderDataItem[] deserializeExtraHeaderDataItem(com.amazon.winphone.util.DataInputStream dis)
		{
			ExtraHeaderDataItem[] localRessources = null;
			if (dis != null)
			{
				int size = dis.readInt();
				localRessources = new ExtraHeaderDataItem[size];
				for (int i = 0; i < size; i++)
				{
					int type = dis.readInt();
					// The flag chooses which constructor builds the item, so binary and string
					// items come back as the same kind they were saved as.
					if (dis.readBoolean())
					{
						sbyte[] content = new sbyte[dis.readInt()];
						dis.readFully(content);
						localRessources[i] = new ExtraHeaderDataItem(content, type);
					}
					else
					{
						string content = dis.readUTF();
						localRessources[i] = new ExtraHeaderDataItem(content, type);
					}

				}
			}
			return localRessources;
		}

		/// <returns> return the metadata as a MetaDataCollection (level 1)
		/// </returns>
		public MetaDataCollection getAsMetadataCollection()
		{
			return constructMetaData(items);
		}

		/// <summary>
		/// Returns the field itself, not a copy, so callers see changes made by a later load or
		/// add.
		/// </summary>
		public ExtraHeaderDataItem[] getItems()
		{
			return items;
		}

		/// <summary>
		/// At the block header, which carries the magic value, it steps over its 12 bytes to the
		/// first item. At an item, it steps over the item's full len.
		/// </summary>
		private static int getNextOffset(sbyte[] header, int offset)
		{
			if (readIntBE(header, offset) == REC_TYPE_XHDATA)
			{
				offset += SIZEOF_TExtraHeaderData;
				return offset;
			}
			TExtraHeaderDataItem hdr = new TExtraHeaderDataItem();
			hdr.type = readIntBE(header, offset);
			hdr.len = readIntBE(header, offset + 4);
			offset += hdr.len;
			return offset;
		}

		/// <summary>
		/// Requires header version 4 or later. Sets range to start at hsize + 16 and end where the
		/// first pointed-to string begins, e.g. hsize 232 and title at 400 gives start 248 and
		/// length 152. When the flag bit is set, it checks the magic value and the item count,
		/// throwing on either.
		/// </summary>
		private static XhdParameters getXHD(MobiFileHeader mfh, sbyte[] header)
		{
			XhdParameters result = new XhdParameters();
			result.mbph = mfh;
			if (result.mbph.version < 4)
				throw new ExtraHeaderDataException("File format too old. Must be FFV 4 at least.");
			// The block begins hsize + 16 bytes into the buffer.
			result.range = new Range(result.mbph.hsize + 16, 0);
			result.encoding = result.mbph.encoding;
			result.pointed = new Range(result.mbph.title_offset, result.mbph.title_len);
			result.pointed.enlargeToContain(new Range(result.mbph.vouchers_offset, result.mbph.vouchers_len));
			result.pointed.enlargeToContain(new Range(result.mbph.refresh_url_offset, result.mbph.refresh_url_len));
			// With no title, vouchers or URL span, the block may extend to the end of the buffer,
			// so the length grows with the buffer.
			if (result.pointed.length == 0)
			{
				result.range.length = header.Length - result.range.start;
			}
			else
			{
				result.range.length = result.pointed.start - result.range.start;
			}
			if ((result.mbph.special_features & ExtraHeaderData.SF_ExtraDataInHeader) != 0)
			{
				result.present = true;
				// The 12-byte block header must fit inside the buffer before it is read.
				if (result.range.start < 0 || result.range.start > header.Length - SIZEOF_TExtraHeaderData)
				{
					Log.log(Log.ERROR, "Invalid file format for metadata");
					throw new ExtraHeaderDataException("Invalid file format");
				}
				TExtraHeaderData xhd = new TExtraHeaderData();
				xhd.magic = readIntBE(header, result.range.start);
				xhd.hsize = readIntBE(header, result.range.start + 4);
				xhd.nb_data = readIntBE(header, result.range.start + 8);
				if (xhd.magic != ExtraHeaderData.REC_TYPE_XHDATA)
				{
					Log.log(Log.ERROR, "Invalid file format for metadata");
					throw new ExtraHeaderDataException("Invalid file format");
				}
				// Each item needs at least 8 bytes, so the count can't exceed the bytes left after
				// the block header divided by 8, e.g. (1000 - 248 - 12) / 8 = 92.
				if (xhd.nb_data < 0 ||
					xhd.nb_data > (header.Length - result.range.start - SIZEOF_TExtraHeaderData) / SIZEOF_TExtraHeaderDataItem)
				{
					Log.log(Log.ERROR, "Invalid file format for metadata");
					throw new ExtraHeaderDataException("Invalid file format");
				}
				result.count = xhd.nb_data;
			}
			return result;
		}
		
		/// <summary>
		/// Read extradata record located at the end of the header
		/// The header must be already uncompressed/ unencrypted
		/// </summary>
		/// <param name="mfh">the mfh parameter is used because loadFromBookHeader is called before the new pdb header is loaded</param>
		/// <param name="header">Can be more than 32K
		/// </param>
		public void loadFromBookHeader(MobiFileHeader mfh, sbyte[] header)
		{
			int i;
			XhdParameters xhd;
			// Items are read in file order. Each step first moves range.start with getNextOffset:
			// the first step skips the block header and later steps skip the previous item.
			xhd = getXHD(mfh, header);
			_Guid = xhd.mbph.getGUID();
			if (xhd.count > 0)
				items = new ExtraHeaderDataItem[xhd.count];
			else
			{
				items = new ExtraHeaderDataItem[0];
				return;
			}
			for (i = 0; i < xhd.count; i++)
			{
				// range.start is reused as the walking cursor, so xhd no longer describes the
				// block afterwards.
				xhd.range.start = getNextOffset(header, xhd.range.start);
				items[i] = readItem(header, xhd.range.start, xhd.encoding);
			}
		}

		/// <summary>
		/// Parses the header first and reports a parse failure as ExtraHeaderDataException.
		/// </summary>
		public void loadFromBookHeader(sbyte[] pdbHeader, sbyte[] header)
		{
			MobiFileHeader mbph;
			try
			{
				mbph = new MobiFileHeader(pdbHeader, header, true);
			}
			catch (InvalidBookException)
			{
				throw new ExtraHeaderDataException("Invalid book exception.");
			}
			loadFromBookHeader(mbph, header);
		}

		/// <summary>
		/// Shifts everything from hole.start towards the end by hole.length bytes and zeroes the
		/// gap. Bytes pushed past the end of the buffer are lost. Stored offsets at or after the
		/// hole are moved by the same amount, while -1 marks an offset that is not used.
		/// </summary>
		private void open_hole(sbyte[] header, Range hole, MobiFileHeader mbph)
		{
			// Copies from the last byte backwards so that overlapping source bytes are read before
			// they are overwritten.
			for (int i = header.Length - hole.start - hole.length - 1; i >= 0; i--)
			{
				header[hole.start + hole.length + i] = header[hole.start + i];
			}
			for (int i = 0; i < hole.length; i++)
			{
				header[hole.start + i] = 0;
			}
			// Only the header object is changed here; the caller writes it back into the buffer
			// afterwards.
			if ((mbph.title_offset != -1) &&
				(mbph.title_offset >= hole.start))
			{
				mbph.title_offset += hole.length;
			}
			if ((mbph.vouchers_offset != -1) &&
				(mbph.vouchers_offset >= hole.start))
			{
				mbph.vouchers_offset += hole.length;
			}
			if ((mbph.refresh_url_offset != -1) &&
				(mbph.refresh_url_offset >= hole.start))
			{
				mbph.refresh_url_offset += hole.length;
			}
			// This adjustment is made together with the offset changes, so the following
			// mbph.write stores it too.
			if ((mbph.flows == -1) && (mbph.flow_count == 0x1000000))
			{
				mbph.flow_count = 1;
			}
		}

		/// <param name="data">data
		/// </param>
		/// <param name="offset">Offset in data
		/// </param>
		/// <returns> Big-endian int
		/// </returns>
		private static int readIntBE(sbyte[] data, int offset)
		{
			// b0 is not masked, so its sign carries into the result, e.g. FF FF FF FE reads as -2.
			int b0, b1, b2, b3;
			int value = 0;
			b0 = data[offset];
			b1 = data[offset + 1] & 0xff;
			b2 = data[offset + 2] & 0xff;
			b3 = data[offset + 3] & 0xff;
			value = b0;
			value = (value << 8) + b1;
			value = (value << 8) + b2;
			value = (value << 8) + b3;
			return value;
		}

		/// <summary>
		/// Checks that the 8-byte item header and the whole item fit in the buffer, copies the item
		/// data, then decodes it as text for the listed identifiers and for 500 to 599; isBinary is
		/// set to false only in those cases.
		/// </summary>
		private static ExtraHeaderDataItem readItem(sbyte[] header, int offset, int encoding)
		{
			TExtraHeaderDataItem item = new TExtraHeaderDataItem();
			if (offset < 0 || offset > header.Length - SIZEOF_TExtraHeaderDataItem)
			{
				Log.log(Log.ERROR, "Invalid file format for metadata");
				throw new ExtraHeaderDataException("Invalid file format");
			}
			item.type = readIntBE(header, offset);
			item.len = readIntBE(header, offset + 4);
			// len must at least cover its own 8-byte header, otherwise the data length below would
			// be negative.
			if (item.len < SIZEOF_TExtraHeaderDataItem || item.len > header.Length - offset)
			{
				Log.log(Log.ERROR, "Invalid file format for metadata");
				throw new ExtraHeaderDataException("Invalid file format");
			}
			// The data length is len minus the 8 header bytes.
			ExtraHeaderDataItem item2 = new ExtraHeaderDataItem(new sbyte[item.len - SIZEOF_TExtraHeaderDataItem], item.type);
			System.Buffer.BlockCopy(header, offset + SIZEOF_TExtraHeaderDataItem, item2.getBinaryValue(), 0, item2.getBinaryValue().Length);
			// Text decoding follows the same encoding choice and fallback as build; if both
			// attempts fail, stringValue is left unset.
			switch (item2.getIdentifier())
			{
				case 1:
				case 2:
				case 3:
				case 99:
				case 100:
				case 101:
				case 102:
				case 103:
				case 104:
				case 105:
				case 106:
				case 107:
				case 108:
				case 109:
				case 110:
				case 111:
				case 112:
				case 113:
				case 208:
					item2.isBinary = false;
					try
					{
						if (encoding == 1252)
							item2.stringValue = com.amazon.winphone.util.EncodingConversion.bytesToString(item2.getBinaryValue(), "WINDOWS-1252");
						else
							item2.stringValue = com.amazon.winphone.util.EncodingConversion.bytesToString(item2.getBinaryValue(), "UTF-8");
					}
					catch (com.amazon.winphone.util.UnsupportedEncodingException)
					{
						try
						{
							if (encoding == 1252)
								item2.stringValue = com.amazon.winphone.util.EncodingConversion.bytesToString(item2.getBinaryValue(), "ISO-8859-1");
							else
								item2.stringValue = com.amazon.winphone.util.EncodingConversion.bytesToString(item2.getBinaryValue(), "UTF-8");
						}
						catch (com.amazon.winphone.util.UnsupportedEncodingException)
						{
						}
					}
					break;

				default:
					// Identifiers from 500 to 599 are also decoded as text even though they have
					// no case of their own.
					if (item2.getIdentifier() >= 500 && item2.getIdentifier() <= 599)
					{
						item2.isBinary = false;
						try
						{
							if (encoding == 1252)
								item2.stringValue = com.amazon.winphone.util.EncodingConversion.bytesToString(item2.getBinaryValue(), "WINDOWS-1252");
							else
								item2.stringValue = com.amazon.winphone.util.EncodingConversion.bytesToString(item2.getBinaryValue(), "UTF-8");
						}
						catch (com.amazon.winphone.util.UnsupportedEncodingException)
						{
							try
							{
								if (encoding == 1252)
									item2.stringValue = com.amazon.winphone.util.EncodingConversion.bytesToString(item2.getBinaryValue(), "ISO-8859-1");
								else
									item2.stringValue = com.amazon.winphone.util.EncodingConversion.bytesToString(item2.getBinaryValue(), "UTF-8");
							}
							catch (com.amazon.winphone.util.UnsupportedEncodingException)
							{
							}
						}
					}
					break;
			}
			return item2;
		}

		/// <summary>
		/// Writes a count, then for each item a type, a binary flag, and either a length with bytes
		/// or a UTF string. A null array writes nothing.
		/// </summary>
		public static void serializeExtraHeaderDataItem(com.amazon.winphone.util.DataOutputStream dos, ExtraHeaderDataItem[] localItems)
		{
			if (localItems != null)
			{
				dos.writeInt(localItems.Length);
				for (int i = 0; i < localItems.Length; i++)
				{
					dos.writeInt(localItems[i].getIdentifier());
					dos.writeBoolean(localItems[i].isBinary);
					if (localItems[i].isBinary)
					{
						dos.writeInt(localItems[i].getBinaryValue().Length);
						dos.writeBytes(localItems[i].getBinaryValue());
					}
					else
					{
						dos.writeUTF(localItems[i].getStringValue());
					}
				}
			}
		}
		
		/// <summary>Write big endian int 
		/// </summary>
		/// <returns> Number of bytes written
		/// </returns>
		private static int writeIntBE(int value, sbyte[] data, int offset)
		{
			// Stores the most significant byte first; the returned 4 lets callers advance their
			// position.
			data[offset] = (sbyte)((value >> 24) & 0xff);
			data[offset + 1] = (sbyte)((value >> 16) & 0xff);
			data[offset + 2] = (sbyte)((value >> 8) & 0xff);
			data[offset + 3] = (sbyte)(value & 0xff);
			return 4;
		}

		/// <summary>
		/// Write the metadata items into the book header as an "EXTH" block
		/// </summary>
		/// <param name="header">The book header; replaced by a larger one when the metadata does not fit</param>
		public void writeToBookHeader(ref sbyte[] header)
		{
			// Parses the header, builds the block in the header's encoding, and grows the buffer
			// when the block won't fit before the end of the pointed-to strings. It then lays the
			// block out again, sets or clears the flag bit, shifts later data to open a gap where
			// needed, writes back the header fields, clears the old span and copies in the block.
			MobiFileHeader mbph;
			try
			{
				// No database header is passed; only the book header buffer is parsed.
				mbph = new MobiFileHeader((sbyte[])null, header, true);
			}
			catch (InvalidBookException)
			{
				throw new ExtraHeaderDataException("Invalid Book Header");
			}
			XhdParameters xhd;
			sbyte[] extraHeaderData;
			xhd = getXHD(mbph, header);
			// With no items, build returns null, which is treated as an empty block so the flag is
			// cleared below.
			extraHeaderData = build(xhd.encoding);
			if (extraHeaderData == null)
				extraHeaderData = new sbyte[0];
			// Growth is needed only when the block is larger than its span and shifting the
			// pointed-to strings by the difference would pass the end of the buffer.
			if ((extraHeaderData.Length > xhd.range.length) &&
				(xhd.pointed.start + xhd.pointed.length + extraHeaderData.Length - xhd.range.length
					> header.Length))
			{
				int needed = xhd.pointed.start + xhd.pointed.length +
				             extraHeaderData.Length - xhd.range.length;
				// The new buffer is two bytes larger than needed; its tail is zero.
				sbyte[] newHeader = new sbyte[needed + 2]; //just to avoid overflow
				System.Buffer.BlockCopy(header, 0, newHeader, 0, header.Length);
				header = newHeader;
			}
			// Recomputed because the buffer may have been replaced and the span can depend on its
			// length. The same mbph object is reused, so the flag change below is kept.
			xhd = getXHD(mbph, header);
			if (extraHeaderData.Length > 0)
			{
				// The flag is changed after getXHD, so the validation above still used the old
				// flag.
				xhd.mbph.special_features |= ExtraHeaderData.SF_ExtraDataInHeader;
			}
			else
			{
				xhd.mbph.special_features &= ~ ExtraHeaderData.SF_ExtraDataInHeader;
			}
			// Repeats the size test against the recomputed layout and fails if the buffer is still
			// too short.
			if ((extraHeaderData.Length > xhd.range.length) &&
				(xhd.pointed.start + xhd.pointed.length + extraHeaderData.Length - xhd.range.length
					> header.Length))
			{
				throw new ExtraHeaderDataException("master record too small for new metadata");
			}
			// The gap opens at the end of the current span and is as large as the shortfall, which
			// moves the pointed-to strings and their offsets after the new block.
			if (extraHeaderData.Length > xhd.range.length)
			{
				open_hole(
					header, new Range(
						xhd.range.start + xhd.range.length, extraHeaderData.Length - xhd.range.length), xhd.mbph);
			}
			// Written after open_hole so the moved offsets and the flag reach the buffer.
			xhd.mbph.write(header, 0);
			// Clears the old span so any bytes the new, possibly shorter, block does not cover
			// become zero.
			for (int i = 0; i < xhd.range.length; i++)
			{
				header[xhd.range.start + i] = 0;
			}
			// Copies the new block to the start of the span; an empty block copies nothing.
			System.Buffer.BlockCopy(extraHeaderData, 0, header, xhd.range.start, extraHeaderData.Length);
		}

		#endregion
	}
}
