/*
 * Decodes the tagged data that follows each index entry's identifier. init reads the tag
 * definitions once from the master record: a tag, values per code group, a bit mask and an
 * end-of-control-byte flag. initEntry must run before any read; it loads the entry's control bytes
 * and sets the cursors that positionAtNextSubGroup advances one tag definition at a time.
 * getcurrentNumbers then decodes stop-encoded numbers from the current subgroup. Higher-level
 * calls look up entries through the Index and convert the numbers into links, scopes, integers or
 * pooled strings.
 */
using System;
using System.Collections.Generic;
using com.selvano.common.log;

namespace com.selvano.common.library.reader.indexes {
	/// <summary>IndexEntryControl is a helper class to manage an index. </summary>
	/// <remarks>
	/// IndexEntryControl is a helper class to manage an index.
	/// Internal :
	/// - read the index header
	/// - reads a index entry thanks to the read index header
	/// </remarks>
	public class IndexEntryControl {
		/// <summary>
		/// Read position of the next value inside the current subgroup.
		/// </summary>
		private int curCodeIndex;

		/// <summary>
		/// Read position in the area holding byte counts for subgroups whose mask bits are all set.
		/// </summary>
		private int curNBEntIndex;
		/// <summary>
		/// Starts at -1 so the first initEntry always loads a record; later calls reuse the cached
		/// record when the number matches.
		/// </summary>
		private int currentIndexRecNumber = -1;

		private IndexRecord currentIndexRec;

		private int curSubGroupNBBytes;

		private int curSubGroupStartIndex;

		/// <summary>
		/// -1 means no subgroup has been visited yet for the current entry.
		/// </summary>
		private int curTagDefIndex = -1;

		/// <summary>
		/// Control bytes of the current entry, one per tag definition flagged as the end of a
		/// control byte.
		/// </summary>
		private sbyte[] entryAllMask;

		private sbyte[] eocb;

		internal IndexEntryControlData iecd = IndexEntryControlData.theOne();

		private sbyte[] mask;

		private sbyte[] nbCodes;

		/// <summary>
		/// Index into entryAllMask of the control byte that the current tag definition reads its
		/// mask bits from.
		/// </summary>
		private int allMaskIndex;

		private int nbControlBytes;

		private readonly Index privIndex;

		private sbyte[] tag;

		private const byte TEST_COMB = unchecked((byte)(0xAA));

		/// <summary>
		/// A failed init is only logged, so the object exists even when the tag arrays were never
		/// filled.
		/// </summary>
		public IndexEntryControl(Index _index) {
			privIndex = _index;
			bool init = this.init();
			if (!init) {
				Log.log(Log.ERROR, "");
			}
		}

		/// <summary>
		/// Counts the bytes of one stop-encoded number, ending at the first byte with the high bit
		/// set: bytes 05 81 give 2.
		/// </summary>
		private int codeSize_n(int index) {
			int number = 0;
			currentIndexRec.setPosition(index);
			sbyte value = currentIndexRec.readByte();
			while (number < int.MaxValue) {
				if ((value & 0x80) == 0) {
					number++;
					value = currentIndexRec.readByte();
				} else {
					number++;
					return number;
				}
			}
			return number;
		}

		private int decode_n() {
			return currentIndexRec.readStopEncodedInt();
		}

		/// <summary>
		/// Returns the index of the first value not below minPos, or -1 if every value is smaller.
		/// It halves the range until fewer than 22 values remain, then scans linearly.
		/// </summary>
		private int find_internal(int minPos, int[] valArray) {
			if (valArray == null || valArray.Length == 0) {
				return -1;
			}
			int loBound = 0;
			int hiBound = valArray.Length;
			while (true) {
				if (hiBound - loBound < 22) {
					for (; loBound < valArray.Length && valArray[loBound] < minPos; ++loBound) {
						// void
					}
					if (loBound == valArray.Length) {
						return -1;
					}
					return loBound;
				}
				int midBound = (hiBound + loBound) >> 1;
				int val = valArray[midBound];
				if (val > minPos) {
					hiBound = midBound;
				} else {
					loBound = midBound;
				}
			}
		}

		/// <summary>
		/// Moves state to the first xlink in the sorted valArray at or after state's own xlink.
		/// Returns false and leaves state unchanged when the link cannot be made, found or
		/// converted back.
		/// </summary>
		public bool findNextNearIndexState(IndexState state, int[] valArray) {
			bool ret = false;
			if (valArray == null || valArray.Length == 0 || state == null) {
				Log.log(Log.ERROR, "wrong parameter for findNextNearIndexState method");
				return ret;
			}
			int pos_valArray = -1;
			int link = privIndex.makeXlink(state);
			if (link != -1) {
				pos_valArray = find_internal(link, valArray);
			}
			if ((pos_valArray != -1) && (pos_valArray < valArray.Length)) {
				var convertedIndexState = privIndex.followXlink(valArray[pos_valArray]);
				if (convertedIndexState != null) {
					state.set(convertedIndexState.recordIndex, convertedIndexState.entryIndex);
					ret = true;
				} else {
					Log.log(Log.ERROR, "can't convert " + valArray[pos_valArray] + " into indexState");
				}
			}
			return ret;
		}

		/// <summary>
		/// Reads the first number of the given link tag as a global entry index and re-canonizes
		/// state to it. The state is left as is when the tag is absent or empty, or the index is
		/// out of range.
		/// </summary>
		internal bool followLink(IndexState state, sbyte tag) {
			Log.log(Log.ERROR, tag < iecd.XTAG_LINK_FIRST || tag > iecd.XTAG_LINK_LAST, "must not be called with this tag");
			initEntry(state);
			if (positionAtTaggedSubGroup(tag) && curSubGroupNBBytes > 0) {
				Log.log(Log.ERROR, nbCodes[curTagDefIndex] != 1, "");
				int[] l = getcurrentNumbers(true);
				int i = l[0];
				Log.log(Log.ERROR, i >= privIndex.master.total_nb_ent, "");
				if (i < privIndex.master.total_nb_ent) {
					state.reset();
					privIndex.canonize(state, i);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Decodes one group of nbCodes numbers from the current subgroup and returns null once its
		/// bytes are used up. With advance set, repeated calls step through successive groups;
		/// without it, they return the same group.
		/// </summary>
		internal int[] getcurrentNumbers(bool advance) {
			int nbCodes = this.nbCodes[curTagDefIndex];
			int[] number = new int[nbCodes];
			// Bytes of the subgroup not yet consumed: the size minus the distance from its start
			// to the code cursor.
			int remaining = curSubGroupNBBytes - (curCodeIndex - curSubGroupStartIndex);
			Log.log(Log.ERROR, remaining < 0, "");
			if (remaining <= 0) {
				return null;
			}
			currentIndexRec.setPosition(curCodeIndex);
			for (int i = 0; i < nbCodes; i++) {
				remaining = curSubGroupNBBytes - (currentIndexRec.getPosition() - curSubGroupStartIndex);
				Log.log(Log.ERROR, remaining < 0, "");
				number[i] = decode_n();
				if (advance) {
					curCodeIndex = currentIndexRec.getPosition();
				}
			}
			return number;
		}

		// /\cond EXCLUDE_SECTION
		public int[] getEntryScope(int xlink) {
			// The result is {found, offset, length}; it stays {0,-1,-1} unless both the entry tag
			// and the entry-length tag are found in the entry.
			var entryScope = new int[3];
			entryScope[1] = -1;
			entryScope[2] = -1;
			int[] ret = entryScope;
			IndexState idxState = this.privIndex.followXlink(xlink);
			if (idxState != null) {
				this.initEntry(idxState);
				int offsetInIdxRec = -1;
				int lengthInIdxRec = -1;
				IndexEntryControlData iecd = IndexEntryControlData.theOne();
				sbyte currentTag = -1;
				// Walks every subgroup until both values are seen or positionAtNextSubGroup
				// returns -1.
				do {
					currentTag = this.positionAtNextSubGroup();
					int[] curNb = null;
					if (currentTag == (sbyte)iecd.XTAG_ENTRY) {
						curNb = this.getcurrentNumbers(true);
						if (curNb != null && curNb.Length == 1) {
							offsetInIdxRec = curNb[0];
						} else {
							Log.log(Log.ERROR, "Only one value expected for tag " + currentTag);
						}
					} else if (currentTag == (sbyte)iecd.XTAG_ENTRY_LEN) {
						curNb = this.getcurrentNumbers(true);
						if (curNb != null && curNb.Length == 1) {
							lengthInIdxRec = curNb[0];
						} else {
							Log.log(Log.ERROR, "Only one value expected for tag " + currentTag);
						}
					}
					if (offsetInIdxRec != -1 && lengthInIdxRec != -1) {
						ret[0] = 1;
						ret[1] = offsetInIdxRec;
						ret[2] = lengthInIdxRec;
						return ret;
					}
				} while (currentTag != -1);
			}
			return ret;
		}

		// /\endcond
		// /\cond EXCLUDE_SECTION
		public int[] getKeyFilterValues(string keyItem, sbyte columnNumber) {
			var res = new List<IndexStateSearchResult>();
			try {
				this.privIndex.searchCombo(keyItem, res, false);
			} catch (IndexException) {
				Log.log(Log.ERROR, "Error when retrieveing the fileter values in foreign key table - Can't find the key:" + keyItem);
			}
			int[] ret = null;
			for (int i = 0; i < res.Count; i++) {
				IndexStateSearchResult issr = res[i];
				IndexState is_ = issr.state;
				try {
					ret = this.getTaggedIntegerValueArray(is_, columnNumber);
				} catch (System.IO.EndOfStreamException) {
					Log.log(Log.ERROR, "Error when retrieveing the fileter values in foreign key table - can't get the filter column:" + columnNumber);
				}
			}
			return ret;
		}

		// /\endcond
		// /\cond EXCLUDE_SECTION
		private int[] getNamedElement(string key, int tag) {
			var res = new List<IndexStateSearchResult>();
			int[] retA = null;
			try {
				this.privIndex.searchCombo(key, res, false);
				for (int i = 0; i < res.Count; i++) {
					IndexStateSearchResult issr = res[i];
					IndexState is_ = issr.state;
					if (tag == iecd.XTAG_INDEXREC) {
						retA = this.getTaggedIntegerValueArray(is_, iecd.XTAG_INDEXREC);
					} else if (tag == iecd.XTAG_KEYREC) {
						retA = this.getTaggedIntegerValueArray(is_, iecd.XTAG_KEYREC);
					} else if (tag == iecd.XTAG_KEY_LINKING) {
						retA = this.getTaggedIntegerValueArray(is_, iecd.XTAG_KEY_LINKING);
					}
				}
			} catch (IndexException) {
				return retA;
			} catch (System.IO.EndOfStreamException) {
				return retA;
			}
			return retA;
		}

		// /\endcond
		// /\cond EXCLUDE_SECTION
		public int getNamedIndexId(string indexTableName) {
			int res = -1;
			var unamedIdRecords = this.getNamedElement(indexTableName, iecd.XTAG_INDEXREC);
			if (unamedIdRecords != null && unamedIdRecords.Length > 0) {
				res = unamedIdRecords[0];
			}
			return res;
		}

		// /\endcond
		// /\cond EXCLUDE_SECTION
		public int getNamedKeyId(string foreignKeyIndexTableName) {
			int res = -1;
			var unamedKeyRecords = this.getNamedElement(foreignKeyIndexTableName, iecd.XTAG_KEYREC);
			if (unamedKeyRecords != null && unamedKeyRecords.Length > 0) {
				res = unamedKeyRecords[0];
			}
			return res;
		}

		// /\endcond
		// /\cond EXCLUDE_SECTION
		public int getNamedKeyLinkingColunm(string foreignKeyIndexTableName, int tab) {
			try {
				var unamedKeysLinkingRecords = this.getNamedElement(foreignKeyIndexTableName, iecd.XTAG_KEY_LINKING);
				for (int i = 0; unamedKeysLinkingRecords != null && i + 1 < unamedKeysLinkingRecords.Length; i += 2) {
					if ((int)unamedKeysLinkingRecords[i] == tab) {
						return unamedKeysLinkingRecords[i + 1];
					}
				}
			} catch (System.IO.EndOfStreamException) {
				Log.log(Log.ERROR, "EndOfStreamException during Naming table manipulation");
			}
			return -1;
		}

		// /\endcond
		internal int getTaggedIntegerValue(IndexState state, int tag) {
			int integerValue = -1;
			if (positionAtTaggedSubGroup(state, (sbyte)tag)) {
				int[] l = getcurrentNumbers(false);
				if (l == null) {
					return integerValue;
				}
				if (l.Length == 1) {
					integerValue = l[0];
					return integerValue;
				}
				Log.log(Log.ERROR, "Only one value expected but found " + l.Length + " values for tag " + tag);
			}
			return integerValue;
		}

		/// <summary>
		/// Collects all groups of the tag's subgroup into one flat array: nbCodes 2 with four
		/// stored numbers gives a 4-element array. Returns null when the tag is absent or holds
		/// nothing.
		/// </summary>
		internal int[] getTaggedIntegerValueArray(IndexState state, int tag) {
			var integerValues = new List<int>();
			int[] retvalues = null;
			if (!positionAtTaggedSubGroup(state, (sbyte)tag)) {
				return null;
			}
			while (true) {
				int[] curIntValues = null;
				curIntValues = getcurrentNumbers(true);
				if (curIntValues == null) {
					if (integerValues.Count > 0) {
						retvalues = new int[integerValues.Count];
						for (int i = 0; i < integerValues.Count; i++) {
							retvalues[i] = integerValues[i];
						}
						return retvalues;
					} else {
						return null;
					}
				}
				var len = curIntValues.Length;
				for (int i = 0; i < len; i++) {
					integerValues.Add(curIntValues[i]);
				}
			}
		}

		/// <summary>
		/// The tag's single value is a position in the Index string pool; the pooled characters are
		/// converted and passed through html_entities_code. Null is returned for a missing value or
		/// an empty string.
		/// </summary>
		internal string getTaggedStringValue(IndexState state, int tag) {
			string stringValue = null;

			var stringPoolPosition = getTaggedIntegerValue(state, tag);
			if (stringPoolPosition != -1) {
				var tmpData = privIndex.getPooledString(stringPoolPosition);
				if (tmpData != null && tmpData.Length > 0) {
					stringValue = com.selvano.common.parser.TernaryTree.html_entities_code(com.amazon.winphone.util.EncodingConversion.charsToString(tmpData));
				}
			}
			return stringValue;
		}

		/// <summary>
		/// Empty pooled strings are dropped, and null is returned when none remain.
		/// </summary>
		internal string[] getTaggedStringValueArray(IndexState state, int tag) {
			string[] stringValues = null;
			var stringPoolPositions = getTaggedIntegerValueArray(state, tag);
			if (stringPoolPositions != null) {
				var tmpList = new List<string>();
				for (int i = 0; i < stringPoolPositions.Length; i++) {
					var tmpByteArray = privIndex.getPooledString(stringPoolPositions[i]);
					if (tmpByteArray != null && tmpByteArray.Length > 0) {
						var tmpString = com.selvano.common.parser.TernaryTree.html_entities_code(com.amazon.winphone.util.EncodingConversion.charsToString(tmpByteArray));
						tmpList.Add(tmpString);
					}
				}
				if (tmpList.Count > 0) {
					stringValues = new string[tmpList.Count];
					for (int i_1 = 0; i_1 < tmpList.Count; i_1++) {
						stringValues[i_1] = tmpList[i_1];
					}
				} else {
					// no adding
					return stringValues;
				}
			}
			return stringValues;
		}

		/// <summary>
		/// Reads the tag table located after the master record's hsize-byte header. It rejects the
		/// table if its type is wrong or its size is out of range. It also rejects it if the count
		/// of definitions flagged as control-byte ends differs from nbControlBytes.
		/// </summary>
		private bool init() {
			int size;
			MasterIndexRecord master = privIndex.master;
			int hsize = master.hsize;
			master.setPosition(0);
			if (hsize >= master.getAvailableLength() - iecd.INDEX_ENTRY_CTRL_HEADER_SIZE) {
				return false;
			}
			master.readVoid(hsize);
			try {
				int type = master.readInt();
				if (type != iecd.IDX_TYPE_TAGTAB) {
					return false;
				}
				// The stored length includes the table header, which is subtracted to get the
				// bytes of tag definitions.
				size = master.readInt() - iecd.INDEX_ENTRY_CTRL_HEADER_SIZE;
				nbControlBytes = master.readInt();
			} catch (System.IO.EndOfStreamException) {
				return false;
			}
			if (size < 0 || size > master.getAvailableLength() || nbControlBytes < 0) {
				Log.log(Log.ERROR, "bad data");
				return false;
			}
			int hmNbControlBytes = 0;
			try {
				int nbOfTagsDefs = size / iecd.INDEX_TAG_DEF_SIZE;
				tag = new sbyte[nbOfTagsDefs];
				nbCodes = new sbyte[nbOfTagsDefs];
				mask = new sbyte[nbOfTagsDefs];
				eocb = new sbyte[nbOfTagsDefs];
				// Each definition is four bytes: tag, values per group, mask and the
				// end-of-control-byte flag.
				for (int i = 0; i < nbOfTagsDefs; i++) {
					tag[i] = master.readByte();
					nbCodes[i] = master.readByte();
					mask[i] = master.readByte();
					eocb[i] = master.readByte();
					if (eocb[i] != 0) {
						hmNbControlBytes++;
					}
				}
			} catch (System.IO.EndOfStreamException) {
				return false;
			}
			if (hmNbControlBytes != nbControlBytes) {
				// bad file format
				Log.log(Log.ERROR, "bad data");
				return false;
			}
			return true;
		}

		/// <summary>
		/// The entry's control bytes sit just after its identifier. Both cursors start after them,
		/// then the pre-scan skips one byte count for each multi-bit mask whose bits are all set.
		/// This leaves curNBEntIndex on those counts and curCodeIndex on the first value.
		/// </summary>
		private void initEntry(IndexState state) {
			if (state.recordIndex != currentIndexRecNumber) {
				currentIndexRec = privIndex.getIndexRecord(state.recordIndex);
				currentIndexRecNumber = state.recordIndex;
			}
			int endIdentifierEntryDataIndex = currentIndexRec.getEndIdentifierEntryDataIndex(state.entryIndex);
			curTagDefIndex = 0;
			entryAllMask = new sbyte[nbControlBytes];
			currentIndexRec.setPosition(endIdentifierEntryDataIndex);
			for (int i = 0; i < nbControlBytes; i++) {
				entryAllMask[i] = currentIndexRec.readByte();
			}
			allMaskIndex = 0;
			curNBEntIndex = endIdentifierEntryDataIndex + nbControlBytes;
			curCodeIndex = endIdentifierEntryDataIndex + nbControlBytes;
			while (allMaskIndex < nbControlBytes) {
				if (eocb[curTagDefIndex] != 0) {
					allMaskIndex++;
				} else if (nbBits(mask[curTagDefIndex]) > 1 && isMax(entryAllMask[allMaskIndex], mask[curTagDefIndex])) {
					curCodeIndex += codeSize_n(curCodeIndex);
				}
				curTagDefIndex++;
			}
			// Resets the cursors so the next positionAtNextSubGroup starts with the first tag
			// definition and the first control byte.
			curTagDefIndex = -1;
			allMaskIndex = 0;
		}

		private static bool isMax(sbyte data, sbyte mask) {
			data &= mask;
			return (data == mask);
		}

		public int linkPosition(IndexState state) {
			try {
				var s = state.cloneIndexState();
				followLink(s, (sbyte)iecd.XTAG_BASEFORM_LINK);
				followLink(s, (sbyte)iecd.XTAG_SINGLELINK);
				initEntry(s);
				if (!positionAtTaggedSubGroup((sbyte)iecd.XTAG_ENTRY)) {
					Log.log(Log.ERROR, "must not be");
					return -1;
				}
				Log.log(Log.ERROR, nbCodes[curTagDefIndex] != 1, "must not be");
				int[] ret = getcurrentNumbers(true);
				return ret[0];
			} catch (IndexException e) {
				Log.log(Log.ERROR, "", e);
				return -1;
			} catch (System.IO.EndOfStreamException e) {
				Log.log(Log.ERROR, "", e);
				return -1;
			}
		}
		// /\endcond
		private static int nbBits(sbyte mask) {
			if (mask == 0) {
				return 0;
			} else if (((((byte)mask) | TEST_COMB) == TEST_COMB) || ((mask | (~TEST_COMB)) == (~TEST_COMB))) {
				return 1;
			} else {
				int number = 0;
				while ((mask & 1) == 0) {
					mask = unchecked((sbyte)(((byte)mask >> 1) & 0x7f));
				}
				while ((mask & 1) == 1) {
					mask = unchecked((sbyte)(((byte)mask >> 1) & 0x7f));
					number++;
				}
				return number;
			}
		}

		/// <summary>
		/// Masked field value shifted down to bit 0: data 0x0B with mask 0x0C gives 0x08, shifted
		/// twice, so 2.
		/// </summary>
		private static int number(sbyte data, sbyte mask) {
			data &= mask;
			if (mask != 0 && data != 0) {
				while ((mask & 1) == 0) {
					mask = unchecked((sbyte)(((byte)mask >> 1) & 0x7f));
					data = unchecked((sbyte)(((byte)data >> 1) & 0x7f));
				}
				return data;
			}
			return 0;
		}

		/// <summary>
		/// Moves to the next tag definition and sets the subgroup start and byte size. It returns
		/// the subgroup's tag, or -1 after the last control byte. The index is stepped back on -1
		/// so that further calls keep returning -1.
		/// </summary>
		private sbyte positionAtNextSubGroup() {
			if (curTagDefIndex < 0) {
				curTagDefIndex = 0;
				curSubGroupNBBytes = 0;
				curSubGroupStartIndex = curCodeIndex;
			} else {
				curTagDefIndex++;
				if (eocb[curTagDefIndex] != 0) {
					allMaskIndex++;
					if (allMaskIndex >= nbControlBytes) {
						allMaskIndex--;
						curTagDefIndex--;
						return -1;
					} else {
						curTagDefIndex++;
					}
				}
			}
			// Subgroups are stored back to back, so each one starts where the previous one ended.
			curSubGroupStartIndex += curSubGroupNBBytes;
			curCodeIndex = curSubGroupStartIndex;
			if (allMaskIndex >= nbControlBytes) {
				return -1;
			}
			// No mask bits set means the tag is absent: an empty subgroup whose tag is still
			// returned.
			if ((entryAllMask[allMaskIndex] & mask[curTagDefIndex]) == 0) {
				curSubGroupNBBytes = 0;
				return tag[curTagDefIndex];
			}
			// A single-bit mask means exactly one group, so its size is the byte length of nbCodes
			// encoded numbers.
			if (nbBits(mask[curTagDefIndex]) == 1) {
				for (int i = 0; i < nbCodes[curTagDefIndex]; i++) {
					curCodeIndex += codeSize_n(curCodeIndex);
				}
				curSubGroupNBBytes = curCodeIndex - curSubGroupStartIndex;
				curCodeIndex = curSubGroupStartIndex;
				return tag[curTagDefIndex];
			}
			// When the mask is only partly set, its value is the group count, and the size is the
			// byte length of nbCodes times that many numbers.
			if (!isMax(entryAllMask[allMaskIndex], mask[curTagDefIndex])) {
				var nb = number(entryAllMask[allMaskIndex], mask[curTagDefIndex]);
				for (int i = 0; i < nbCodes[curTagDefIndex] * nb; i++) {
					curCodeIndex += codeSize_n(curCodeIndex);
				}
				curSubGroupNBBytes = curCodeIndex - curSubGroupStartIndex;
				curCodeIndex = curSubGroupStartIndex;
				return tag[curTagDefIndex];
			}
			// A fully set mask takes the subgroup's byte count from the count area filled in by
			// initEntry's pre-scan.
			currentIndexRec.setPosition(curNBEntIndex);
			curSubGroupNBBytes = decode_n();
			curNBEntIndex = currentIndexRec.getPosition();
			if (curSubGroupNBBytes == 0) {
				Log.log(Log.ERROR, "this should never happen!!!");
				return -1;
			}
			return tag[curTagDefIndex];
		}

		/// <summary>
		/// Stops at the first subgroup carrying tag and returns whether one was found; a matching
		/// subgroup may still be empty.
		/// </summary>
		internal bool positionAtTaggedSubGroup(sbyte tag) {
			sbyte in_ = -1;
			do {
				in_ = positionAtNextSubGroup();
			} while (in_ != tag && in_ != -1);
			return in_ != -1;
		}

		/// <summary>
		/// Reinitializes from state first, so any cursor progress in a previously loaded entry is
		/// discarded.
		/// </summary>
		internal bool positionAtTaggedSubGroup(IndexState state, sbyte tag) {
			try {
				initEntry(state);
				return positionAtTaggedSubGroup(tag);
			} catch (IndexException e) {
				Log.log(Log.ERROR, "strange", e);
				return false;
			} catch (System.IO.EndOfStreamException e) {
				Log.log(Log.ERROR, "strange", e);
				return false;
			}
		}
	}
}
