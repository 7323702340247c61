/*
 * Reads a sorted index stored as a run of records fetched through ReadPDB: a master record at
 * masterRecIndex, child records holding the entries right after it, then string-pool records.
 * Positions are IndexState pairs of a 1-based child record and an entry within it; canonize moves
 * them across record boundaries, and makeXlink and followXlink convert them to and from a global
 * entry number. A lookup runs master find, then child find, then an optional walk to the first or
 * last equal entry, with one child record cached in currentRec. searchCombo stores the exact hits
 * and then, if attachInflectIDX attached an inflection index, derives base forms with either the
 * V1 suffix-table scheme or the V2 rule-string scheme, skipping duplicate results. FoundItem,
 * declared alongside, is an immutable search-hit record with a book identifier, page numbers and
 * character positions.
 */
namespace com.selvano.common.library.reader.indexes {
    using com.amazon.winphone.util;
    using com.selvano.common.parser;
    using com.selvano.common.util;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    public class Index
    {
        /// <summary>
        /// Index type codes; attachInflectIDX accepts an inflection index only when its master type
        /// is 2, the IDX_INFLECT value.
        /// </summary>
        internal const int IDX_INFLECT = 2;
        internal const int IDX_NORMAL = 0;
        /// <summary>
        /// 0x100 is the same cap searchInflectedV1 puts on a word's significant length.
        /// </summary>
        private const int IDX_STR_MAX_SIZE = 0x100;
        internal const int IDX_STRING = 3;
        private const int IDXB_INFLECT_RULE_LIMIT = 2;
        /// <summary>
        /// Marker values of V2 rule strings as applyInflexionV2 reads them: 1 and 4 switch between
        /// prefix add and prefix delete, 2 and 3 between suffix insert and suffix delete, and
        /// 10..0x13 (IX_ZERO..IX_NMAX) mean keep (value - 10) characters of the word; the literals
        /// used in the rule code equal these constants.
        /// </summary>
        private const int IX_iADD = 2;
        private const int IX_iDEL = 3;
        private const int IX_NMAX = 0x13;
        private const int IX_pADD = 1;
        private const int IX_pDEL = 4;
        private const int IX_ZERO = 10;
        /// <summary>
        /// Equals the 30-character pattern buffer in tryInflectionV2Rule and the cap it passes to
        /// setupInflectionV2Prefix.
        /// </summary>
        private const int PREF_MAXLEN = 30;
        private readonly com.selvano.common.filesystem.ReadPDB currentEbook;
        /// <summary>
        /// One cached child record and its record number, -1 when none is loaded;
        /// setCurrentChildRecord replaces it, so any call that moves to another record swaps what
        /// currentRec refers to.
        /// </summary>
        private IndexRecord currentRec;
        private int currentStateRecord;
        /// <summary>
        /// Second Index over the inflection data, set by attachInflectIDX; while it is null,
        /// inflVersion returns 0 and de-inflection finds nothing.
        /// </summary>
        private Index inflectIndex;
        internal readonly MasterIndexRecord master;
        private readonly int masterRecIndex;
        public string name;
        /// <summary>
        /// One cached string-pool record shared by getInflexionString and getPooledString; the
        /// index starts at -1 so the first access always loads.
        /// </summary>
        private sbyte[] pStrRecord;
        private int pStrRecordIndex = -1;

        public Index(com.selvano.common.filesystem.ReadPDB ebook, int recIndex)
        {
            this.currentEbook = ebook;
            sbyte[] record = this.currentEbook.getRecord(recIndex);
            this.masterRecIndex = recIndex;
            this.master = new MasterIndexRecord(record);
            // The master record must parse, or construction fails with IndexException;
            // attachInflectIDX catches that to reject a bad inflection index.
            if (!this.master.init())
            {
                throw new IndexException("error init master");
            }
            // No child record is cached yet, so the first lookup loads one.
            this.currentStateRecord = -1;
            this.currentRec = null;
            this.inflectIndex = null;
            this.name = this.master.name;
        }

        /// <summary>
        /// Applies a V2 rule to word A and returns a new array, or null when A is null or, with
        /// check_rule_applies, the text the rule deletes is not in A; a null rule yields a plain
        /// copy. fwd=true inflects and fwd=false undoes the same rule, which flips the meaning of
        /// every marker. The result is built back to front in builder (suffix edits, then the
        /// untouched middle of A from its end, then added prefix characters) and reversed once at
        /// the end.
        /// </summary>
        private char[] applyInflexionV2(bool fwd, char[] A, char[] rule, bool check_rule_applies)
        {
            int index;
            char[] result;
            bool applies = true;
            if (A == null)
            {
                return null;
            }
            int length = A.Length;
            if (rule == null)
            {
                result = new char[A.Length];
                Array.Copy(A, 0, result, 0, A.Length);
                return result;
            }
            int ruleLength = rule.Length;
            int prefixAddCount = 0;
            int prefixDelCount = 0;
            int suffixStart = ruleLength;
            bool inPrefixDel = false;
            // First pass over the prefix part, which ends at the first suffix marker (2, 3 or
            // 10..0x13). Markers 1 and 4 switch between add and delete mode, with the direction
            // set by fwd, and every other character counts as one prefix character to add or
            // delete. Characters before any marker count as additions. suffixStart stays at
            // ruleLength when the rule has no suffix marker.
            for (index = 0; index < ruleLength; index++)
            {
                if (((rule[index] == '\x0002') || (rule[index] == '\x0003')) || ((rule[index] >= '\n') && (rule[index] <= 0x13)))
                {
                    suffixStart = index;
                    break;
                }
                if (rule[index] == '\x0004')
                {
                    inPrefixDel = fwd;
                }
                else if (rule[index] == '\x0001')
                {
                    inPrefixDel = !fwd;
                }
                else if (inPrefixDel)
                {
                    prefixDelCount++;
                }
                else
                {
                    prefixAddCount++;
                }
            }
            StringBuilder builder = new StringBuilder();
            int consumed = 0;
            bool inserting = false;
            // Second pass over the suffix part, which lists characters from the end of the word
            // backward. Markers 2 and 3 turn insert mode on or off depending on fwd; inserted
            // characters go straight into builder, and any other character is deleted from A's
            // end, advancing consumed.
            for (index = suffixStart; index < ruleLength; index++)
            {
                if (rule[index] == '\x0003')
                {
                    inserting = !fwd;
                }
                else if (rule[index] == '\x0002')
                {
                    inserting = fwd;
                }
                else if ((rule[index] >= '\n') && (rule[index] <= 0x13))
                {
                    // A keep marker copies up to (value - 10) characters of A unchanged, so '\v'
                    // (11) keeps one; the copy stops early at the start of A.
                    int keepCount = rule[index] - 10;
                    for (int j = 0; (j < keepCount) && (length > consumed); j++)
                    {
                        builder.Append(A[(length - consumed) - 1]);
                        consumed++;
                    }
                }
                else if (inserting)
                {
                    builder.Append(rule[index]);
                }
                else
                {
                    // A deleted character must equal the character of A at the same distance from
                    // its end; a mismatch, or running past A's start, fails the rule only when
                    // check_rule_applies is set, so inflectV2 never rejects.
                    if (check_rule_applies && ((consumed >= length) || (A[(length - consumed) - 1] != rule[index])))
                    {
                        applies = false;
                    }
                    consumed++;
                }
            }
            if (!applies)
            {
                return null;
            }
            // Copies the rest of A from its end toward its start, stopping before the
            // prefixDelCount leading characters that the rule removes.
            for (index = consumed; (index + prefixDelCount) < length; index++)
            {
                builder.Append(A[(length - index) - 1]);
            }
            inserting = false;
            // Finds the first prefix marker that turns adding on for this direction; the loop
            // leaves index one past that marker, and the add characters are read from there, so
            // they must follow it directly.
            for (index = 0; (index < suffixStart) && !inserting; index++)
            {
                if (rule[index] == '\x0001')
                {
                    inserting = fwd;
                }
                else if (rule[index] == '\x0004')
                {
                    inserting = !fwd;
                }
            }
            if (inserting)
            {
                for (int i = 0; i < prefixAddCount; i++)
                {
                    // Appended last to first so that the final reversal puts them at the start of
                    // the word in rule order.
                    builder.Append(rule[(prefixAddCount + index) - i - 1]);
                }
            }
            if (check_rule_applies)
            {
                bool deleting = false;
                // Checks the deleted prefix: A must begin with the prefixDelCount characters that
                // follow the delete marker in the rule.
                for (index = 0; (index < suffixStart) && !deleting; index++)
                {
                    if (rule[index] == '\x0001')
                    {
                        deleting = !fwd;
                    }
                    else if (rule[index] == '\x0004')
                    {
                        deleting = fwd;
                    }
                }
                if (deleting)
                {
                    for (int k = 0; k < prefixDelCount; k++)
                    {
                        if ((k >= length) || (A[k] != rule[index + k]))
                        {
                            applies = false;
                        }
                    }
                }
                if (!applies)
                {
                    return null;
                }
            }
            // Example, undoing rule [2,'s'] on "cats" with fwd=false: 2 turns insert mode off, 's'
            // matches A[3] and is skipped (consumed 1), the middle appends 't','a','c', and the
            // reversal gives "cat". Inflecting "cat" with the same rule and fwd=true inserts 's'
            // first and yields "cats".
            result = builder.ToString().ToCharArray();
            this.reverseCharArray(result);
            return result;
        }

        /// <summary>
        /// Loads the inflection index at inflectRecIndex from the same book. It returns false and
        /// leaves inflectIndex null when the index is negative, the master record fails to
        /// initialise, or the index type is not 2. A successful call replaces any index attached
        /// before.
        /// </summary>
        public bool attachInflectIDX(int inflectRecIndex)
        {
            if (inflectRecIndex < 0)
            {
                return false;
            }
            try
            {
                this.inflectIndex = new Index(this.currentEbook, inflectRecIndex);
            }
            catch (IndexException exception)
            {
                com.selvano.common.log.Log.log(com.selvano.common.log.Log.ERROR, "not good", exception);
                this.inflectIndex = null;
                return false;
            }
            if (this.inflectIndex.master.type != 2)
            {
                com.selvano.common.log.Log.log(com.selvano.common.log.Log.ERROR, "not good");
                this.inflectIndex = null;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Moves state by offset entries and normalises it so that entryIndex falls inside its
        /// child record, crossing into earlier or later records by the per-child entry counts held
        /// in the master (child record r has the count at master position r-1). state changes only
        /// on success; false means the target lies before the first or after the last entry, or a
        /// count could not be read. Offset 0 therefore only validates a state.
        /// </summary>
        public bool canonize(IndexState state, int offset)
        {
            com.selvano.common.log.Log.log(com.selvano.common.log.Log.ERROR, state.recordIndex <= 0, "error");
            int recordIndex = state.recordIndex;
            int entryIndex = state.entryIndex + offset;
            if (entryIndex < 0)
            {
                // Backward: adds the counts of whole earlier records until the index is
                // non-negative. Example: state (3,0) with offset -1 gives -1; adding record 2's
                // count of 5 gives (2,4), the last entry of record 2.
                for (int i = (recordIndex - 1) - 1; i >= 0; i--)
                {
                    com.selvano.common.log.Log.log(com.selvano.common.log.Log.TODO, "verify this part");
                    try
                    {
                        int childNBEntry = this.master.getChildNBEntry(i);
                        entryIndex += childNBEntry;
                    }
                    catch (EndOfStreamException)
                    {
                        com.selvano.common.log.Log.log(com.selvano.common.log.Log.ERROR, "");
                        return false;
                    }
                    recordIndex--;
                    if (entryIndex >= 0)
                    {
                        state.set(recordIndex, entryIndex);
                        return true;
                    }
                }
            }
            else
            {
                // Forward: subtracts each record's count until the index fits. Example: state
                // (2,4) with offset 1, where record 2 holds 5 entries, gives 5, which is not below
                // 5, so it becomes entry 0 of record 3.
                for (int j = recordIndex - 1; j < this.master.getNBEntries(); j++)
                {
                    try
                    {
                        int childEntries = this.master.getChildNBEntry(j);
                        if (entryIndex < childEntries)
                        {
                            state.set(recordIndex, entryIndex);
                            return true;
                        }
                        entryIndex -= childEntries;
                        recordIndex++;
                    }
                    catch (EndOfStreamException)
                    {
                        com.selvano.common.log.Log.log(com.selvano.common.log.Log.ERROR, "");
                        return false;
                    }
                }
            }
            return false;
        }

        private char[] disinflectV2(char[] B, char[] rule)
        {
            return this.applyInflexionV2(false, B, rule, true);
        }

        /// <summary>
        /// Turns a global entry number from makeXlink back into a state by moving a fresh
        /// IndexState forward by entryIndex through canonize; returns null when the number lies
        /// past the last entry.
        /// </summary>
        public IndexState followXlink(int entryIndex)
        {
            IndexState record = new IndexState();
            if (!this.canonize(record, entryIndex))
            {
                record = null;
            }
            return record;
        }

        /// <summary>
        /// Loads the record of state into the cache and throws IndexException if entryIndex is past
        /// its end; a read failure inside the record is logged and returns null. getEntryText below
        /// works the same way but decodes the entry as text.
        /// </summary>
        public sbyte[] getEntryString(IndexState state)
        {
            this.setNewState(state);
            try
            {
                return this.currentRec.getEntryString(state.entryIndex, this.master);
            }
            catch (EndOfStreamException)
            {
                com.selvano.common.log.Log.log(com.selvano.common.log.Log.ERROR, "error");
                return null;
            }
        }

        public string getEntryText(IndexState state)
        {
            this.setNewState(state);
            try
            {
                return this.currentRec.getEntryText(state.entryIndex, this.master);
            }
            catch (EndOfStreamException)
            {
                com.selvano.common.log.Log.log(com.selvano.common.log.Log.ERROR, "error");
                return null;
            }
        }

        /// <summary>
        /// Returns the cached child record when recNumber matches it; otherwise it loads and
        /// initialises a new IndexRecord without updating the cache. Throws IndexException when the
        /// record is missing or fails init.
        /// </summary>
        internal IndexRecord getIndexRecord(int recNumber)
        {
            if (recNumber == this.currentStateRecord)
            {
                return this.currentRec;
            }
            sbyte[] record = this.currentEbook.getRecord(this.masterRecIndex + recNumber);
            if (record == null)
            {
                throw new IndexException("bad record index");
            }
            IndexRecord indexRecord = new IndexRecord(record);
            if (!indexRecord.init())
            {
                throw new IndexException("index init exception");
            }
            return indexRecord;
        }

        /// <summary>
        /// Reads strLength bytes from the string pool and decodes them with the master encoding.
        /// strId packs a pool record number in its high 16 bits and a byte offset in its low 16
        /// bits. Returns null for an out-of-range record, a negative length, or a string that would
        /// run past the end of its record.
        /// </summary>
        private char[] getInflexionString(int strId, int strLength)
        {
            int i;
            int recordNumber = strId >> 0x10;
            int offset = strId & 0xffff;
            if ((recordNumber < 0) || (recordNumber >= this.master.getNumberStringRecord()) || (strLength < 0))
            {
                return null;
            }
            // Pool records follow the master and its child records. Example: masterRecIndex 100, 3
            // master entries and strId 0x00010020 give record 100 + 3 + 1 + 1 = 105 and offset
            // 0x20.
            recordNumber += (this.master.getNBEntries() + 1) + this.masterRecIndex;
            if (recordNumber != this.pStrRecordIndex)
            {
                this.pStrRecordIndex = recordNumber;
                this.pStrRecord = this.currentEbook.getRecord(this.pStrRecordIndex);
            }
            if ((this.pStrRecord == null) || (strLength > (this.pStrRecord.Length - offset)))
            {
                com.selvano.common.log.Log.log(com.selvano.common.log.Log.ERROR, "must not be");
                return null;
            }
            sbyte[] buf = new sbyte[strLength];
            for (i = 0; i < strLength; i++)
            {
                buf[i] = this.pStrRecord[offset + i];
            }
            return UnicodeUtils.stringFromEncoding(buf, 0, strLength, this.master.encoding).ToCharArray();
        }

        public int getMasterRecIndex()
        {
            return this.masterRecIndex;
        }

        /// <summary>
        /// Uses the same record and offset addressing as getInflexionString, but the byte length is
        /// stored in the pool as a stop-encoded integer at the offset, and the text starts right
        /// after it. Returns null when the record is out of range or the stored length is negative
        /// or overruns the record.
        /// </summary>
        internal char[] getPooledString(int strId)
        {
            char[] buf = null;
            int recordNumber = strId >> 0x10;
            int pos = strId & 0xffff;
            if ((recordNumber < 0) || (recordNumber >= this.master.getNumberStringRecord()))
            {
                return buf;
            }
            recordNumber += (this.master.getNBEntries() + 1) + this.masterRecIndex;
            if (recordNumber != this.pStrRecordIndex)
            {
                this.pStrRecordIndex = recordNumber;
                this.pStrRecord = this.currentEbook.getRecord(this.pStrRecordIndex);
            }
            com.selvano.common.library.reader.book.ByteDataInputStream stream = new com.selvano.common.library.reader.book.ByteDataInputStream(this.pStrRecord, true);
            stream.setPosition(pos);
            int nbtotreads = stream.readStopEncodedInt();
            int position = stream.getPosition();
            if ((nbtotreads < 0) || (nbtotreads > (this.pStrRecord.Length - position)))
            {
                com.selvano.common.log.Log.log(com.selvano.common.log.Log.ERROR, "must not be");
                return buf;
            }
            return stream.readFromEncoding(position, nbtotreads, this.master.encoding).ToCharArray();
        }

        internal sbyte[] getRecord(int recNum)
        {
            return this.currentEbook.getRecord(recNum);
        }

        /// <summary>
        /// hasNextState, hasPreviousState and isCurrentStateValid probe on a clone, so the caller's
        /// state never moves; setNextState and setPreviousState move it in place.
        /// </summary>
        public bool hasNextState(IndexState state)
        {
            return this.canonize(state.cloneIndexState(), 1);
        }

        public bool hasPreviousState(IndexState state)
        {
            return this.canonize(state.cloneIndexState(), -1);
        }

        private char[] inflectV2(char[] A, char[] rule)
        {
            return this.applyInflexionV2(true, A, rule, false);
        }

        /// <summary>
        /// Picks the de-inflection scheme by probing the inflection index at a fresh IndexState for
        /// three tags. An inflection or grammatical-inflection group gives 1, and it is checked
        /// first, so it wins when both kinds exist; a V2 link group alone gives 2; otherwise the
        /// result is 0. The result is also 0 when no inflection index is attached.
        /// </summary>
        private int inflVersion()
        {
            if (this.inflectIndex != null)
            {
                IndexEntryControl control = new IndexEntryControl(this.inflectIndex);
                IndexEntryControlData data = IndexEntryControlData.theOne();
                bool hasInfl2Link = control.positionAtTaggedSubGroup(new IndexState(), (sbyte) data.XTAG_LINK_INFL2_GRP);
                bool hasGramInfl = control.positionAtTaggedSubGroup(new IndexState(), (sbyte) data.XTAG_GRAM_INFL);
                bool hasInflection = control.positionAtTaggedSubGroup(new IndexState(), (sbyte) data.XTAG_INFLECTION);
                if (hasInflection || hasGramInfl)
                {
                    return 1;
                }
                if (hasInfl2Link)
                {
                    return 2;
                }
                com.selvano.common.log.Log.log(com.selvano.common.log.Log.WARNING, "strange but ok...");
            }
            return 0;
        }

        public bool isCurrentStateValid(IndexState state)
        {
            return this.canonize(state.cloneIndexState(), 0);
        }

        /// <summary>
        /// True for markers 1, 2, 3 and 4 and for the keep markers 10..0x13; tryInflectionV2Rule
        /// uses it to find where the matched part of a rule ends.
        /// </summary>
        private bool isInflRuleCtrlChar(char a)
        {
            return ((a == '\x0002') || (a == '\x0003')) || (a == '\x0001') || ((a == '\x0004') || ((a >= '\n') && (a <= 0x13)));
        }

        /// <summary>
        /// Converts a state to a global entry number by adding the entry counts of every child
        /// record before state.recordIndex. Example: (3,2), with records 1 and 2 holding 5 and 4
        /// entries, gives 2 + 5 + 4 = 11. Returns -1 for a record index below 1 or when a count
        /// cannot be read.
        /// </summary>
        public int makeXlink(IndexState state)
        {
            int entryIndex = -1;
            if (state.recordIndex <= 0)
            {
                com.selvano.common.log.Log.log(com.selvano.common.log.Log.ERROR, "error the state is incorrect for makeXlink method");
                return -1;
            }
            entryIndex = state.entryIndex;
            for (int i = 1; i < state.recordIndex; i++)
            {
                try
                {
                    entryIndex += this.master.getChildNBEntry(i - 1);
                }
                catch (EndOfStreamException)
                {
                    com.selvano.common.log.Log.log(com.selvano.common.log.Log.ERROR, "EndOfStreamException when trying to execute makeXlink method");
                    return -1;
                }
            }
            return entryIndex;
        }

        /// <summary>
        /// Moves state one entry forward or back in place and reports whether the new entry
        /// compares equal to the text of the old one. If no move is possible, state is unchanged
        /// and the result is false; if the move succeeds but the text differs, state has still
        /// moved, so a loop that stops on false leaves it one past the equal run.
        /// </summary>
        private bool next_prev_equal_entry(IndexState state, bool next)
        {
            this.setNewState(state);
            char[] text = this.currentRec.getEntryText(state.entryIndex, this.master).ToCharArray();
            if (next)
            {
                if (!this.setNextState(state))
                {
                    return false;
                }
            }
            else
            {
                if (!this.setPreviousState(state))
                {
                    return false;
                }
            }
            this.setNewState(state);
            return (this.currentRec.compareWithEntry(text, state.entryIndex, this.master) == 0);
        }

        /// <summary>
        /// Reverses in place; the middle element of an odd-length array stays where it is.
        /// </summary>
        private void reverseCharArray(char[] buf)
        {
            for (int i = 0; i < (buf.Length / 2); i++)
            {
                char ch = buf[(buf.Length - i) - 1];
                buf[(buf.Length - i) - 1] = buf[i];
                buf[i] = ch;
            }
        }

        /// <summary>
        /// Writes src[0..len) into dest[destPos..destPos+len) in reverse order; reading always
        /// starts at src index 0, whatever srcPos is.
        /// </summary>
        private void reverseCopy(char[] src, int srcPos, char[] dest, int destPos, int len)
        {
            for (int i = 0; i < len; i++)
            {
                dest[(destPos + len) - i - 1] = src[i];
            }
        }

        /// <summary>
        /// Converts src to the index's own character form before searching: unicode-collating
        /// indexes use convertToUnicodeIndexEncoding, indexes with a ligature table use
        /// convertToIndexEncoding, and the rest compare raw characters. The char[] overload skips
        /// this step, so chars passed to it must already be in index form.
        /// </summary>
        public bool search(string src, IndexState state, bool noEquals, bool firstEqual)
        {
            char[] textToMatch;
            if (this.master.unicode_collating)
            {
                textToMatch = this.master.convertToUnicodeIndexEncoding(src);
            }
            else if (this.master.lig_tab_size > 0)
            {
                textToMatch = this.master.convertToIndexEncoding(src);
            }
            else
            {
                textToMatch = src.ToCharArray();
            }
            return this.search(textToMatch, state, noEquals, firstEqual);
        }

        /// <summary>
        /// Two-level lookup: master.find picks the child record and that record's find picks the
        /// entry. state is set even when the entry lands past the record's end and false is
        /// returned, so it still holds a position after a miss. Returns true only for an exact
        /// match; read errors during the lookup become IndexException.
        /// </summary>
        private bool search(char[] characters, IndexState state, bool noEquals, bool firstEqual)
        {
            bool stateFound = false;
            try
            {
                int currentEntry = this.master.find(characters, this.master);
                // A result past the last master entry is clamped to the last child record; master
                // entry e describes child record e + 1.
                if (currentEntry >= this.master.nb_ent)
                {
                    currentEntry = this.master.nb_ent - 1;
                }
                int recIndex = currentEntry + 1;
                this.setCurrentChildRecord(recIndex);
                int entryIndex = this.currentRec.find(characters, this.master);
                state.set(recIndex, entryIndex);
                if (entryIndex >= this.currentRec.nb_ent)
                {
                    return false;
                }
                stateFound = this.currentRec.compareWithEntry(characters, entryIndex, this.master) == 0;
            }
            catch (EndOfStreamException)
            {
                throw new IndexException("An error occur during the search");
            }
            // On a match, a probe walks the run of equal entries, backward to the first one when
            // firstEqual is set and forward to the last one otherwise; state follows only while
            // the probe still matches. noEquals keeps the position that find returned.
            if (stateFound && !noEquals)
            {
                bool lastEqual = false;
                IndexState probe = state.cloneIndexState();
                while (!lastEqual)
                {
                    try
                    {
                        // lastEqual becomes true when the probe cannot move or its new entry
                        // differs; a read error also ends the walk.
                        lastEqual = !this.next_prev_equal_entry(probe, !firstEqual);
                    }
                    catch (EndOfStreamException exception)
                    {
                        com.selvano.common.log.Log.log(com.selvano.common.log.Log.ERROR, "must not be", exception);
                        lastEqual = true;
                    }
                    if (!lastEqual)
                    {
                        state.set(probe);
                    }
                }
            }
            return stateFound;
        }

        /// <summary>
        /// Collects every exact match of src into statesFound with match type 2 and then, if
        /// desinflect is set, the base forms found through the inflection index with match type 3.
        /// Returns true when the exact search matched or a de-inflection step reports success. An
        /// error in one step is logged and the results gathered so far are kept.
        /// </summary>
        public bool searchCombo(string src, List<IndexStateSearchResult> statesFound, bool desinflect)
        {
            IndexState state = new IndexState();
            bool found = false;
            IndexEntryControl entryControl = new IndexEntryControl(this);
            // firstEqual=true puts state on the first of several equal entries, so storeAllEqual,
            // which walks forward only, sees all of them.
            if (this.search(src, state, false, true))
            {
                found = true;
                try
                {
                    this.storeAllEqual(state, 2, statesFound, entryControl);
                }
                catch (IndexException exception)
                {
                    com.selvano.common.log.Log.log(com.selvano.common.log.Log.ERROR, "", exception);
                }
                catch (EndOfStreamException exception)
                {
                    com.selvano.common.log.Log.log(com.selvano.common.log.Log.ERROR, "", exception);
                }
            }
            if (!desinflect)
            {
                return found;
            }
            switch (this.inflVersion())
            {
                case 0:
                {
                    return found;
                }
                case 1:
                {
                    try
                    {
                        found |= this.searchInflectedV1(src, statesFound, entryControl);
                        return found;
                    }
                    catch (IndexException exception)
                    {
                        com.selvano.common.log.Log.log(com.selvano.common.log.Log.ERROR, "", exception);
                        return found;
                    }
                    catch (EndOfStreamException exception)
                    {
                        com.selvano.common.log.Log.log(com.selvano.common.log.Log.ERROR, "", exception);
                        return found;
                    }
                }
                case 2:
                {
                    try
                    {
                        return (found | this.searchInflectedV2(src, statesFound, entryControl));
                    }
                    catch (IndexException exception)
                    {
                        com.selvano.common.log.Log.log(com.selvano.common.log.Log.ERROR, "", exception);
                        return found;
                    }
                    catch (EndOfStreamException exception)
                    {
                        com.selvano.common.log.Log.log(com.selvano.common.log.Log.ERROR, "", exception);
                        return found;
                    }
                }
            }
            com.selvano.common.log.Log.log(com.selvano.common.log.Log.ERROR, "not allowed or not supported");
            return found;
        }

        /// <summary>
        /// V1 de-inflection: splits the word into a stem of at least two characters and a suffix,
        /// looks the suffix up in the inflection index, and for each replacement ending listed in
        /// its groups searches stem + ending in this index. Every equal hit is stored with match
        /// type 3 and mustNotFollow set, so an entry whose base-form link is followed is not
        /// stored.
        /// </summary>
        private bool searchInflectedV1(string word, List<IndexStateSearchResult> statesFound, IndexEntryControl entryControl)
        {
            bool found = false;
            bool searchFound = false;
            bool done = false;
            IndexState inflectState = new IndexState();
            int[] numbers = new int[0];
            if (this.inflectIndex == null)
            {
                return false;
            }
            int length = this.master.significativeLength(word.ToCharArray());
            // Words of two significant characters or fewer are not de-inflected; longer ones are
            // cut to 0x100 characters.
            if (length <= 2)
            {
                return false;
            }
            if (length > 0x100)
            {
                length = 0x100;
            }
            IndexEntryControl inflControl = new IndexEntryControl(this.inflectIndex);
            IndexEntryControl linkControl = new IndexEntryControl(this.inflectIndex);
            IndexEntryControlData data = IndexEntryControlData.theOne();
            // Suffix lengths run from length - 2 down to 0, longest first. Example: length 5 tries
            // suffixes of 3, 2, 1 and 0 characters, with stems of 2, 3, 4 and 5 characters.
            for (int suffixLength = length - 2; !done; suffixLength--)
            {
                char[] suffix = new char[suffixLength];
                Array.Copy(word.ToCharArray(), length - suffixLength, suffix, 0, suffixLength);
                try
                {
                    searchFound = this.inflectIndex.search(suffix, inflectState, false, true);
                }
                catch (IndexException exception)
                {
                    com.selvano.common.log.Log.log(com.selvano.common.log.Log.ERROR, "must not be", exception);
                    searchFound = false;
                }
                if (searchFound)
                {
                    linkControl.positionAtTaggedSubGroup(inflectState.cloneIndexState(), (sbyte) data.XTAG_LINK_GRAM);
                    sbyte ruleTag = (sbyte) data.XTAG_INFLECTION;
                    bool again = true;
                    while (again)
                    {
                        // Two passes per suffix, over the XTAG_INFLECTION groups first and then
                        // the XTAG_GRAM_INFL groups; each pass positions inflControl from a clone,
                        // so inflectState stays on the suffix entry.
                        bool noMore = !inflControl.positionAtTaggedSubGroup(inflectState.cloneIndexState(), ruleTag);
                        if (!noMore)
                        {
                            numbers = inflControl.getcurrentNumbers(true);
                            if (numbers == null)
                            {
                                noMore = true;
                            }
                        }
                        // Logs when a group has an unexpected count of numbers: 2 is expected for
                        // inflection groups and 3 for grammatical ones.
                        com.selvano.common.log.Log.log(com.selvano.common.log.Log.ERROR, !noMore && (((ruleTag == data.XTAG_INFLECTION) && (numbers.Length != 2)) || ((ruleTag == data.XTAG_GRAM_INFL) && (numbers.Length != 3))), "");
                        while (!noMore)
                        {
                            // numbers[0] is passed as the ending's byte length and numbers[1] as
                            // its pool string id; a null ending moves on to the next group.
                            char[] ending = this.inflectIndex.getInflexionString(numbers[1], numbers[0]);
                            if (ending != null)
                            {
                                // Candidate = stem + ending. Example: length 7, suffix length 3
                                // and a 2-character ending give the first 4 word characters
                                // followed by the ending, 6 characters in all.
                                char[] candidate = new char[(length - suffixLength) + ending.Length];
                                Array.Copy(word.ToCharArray(), 0, candidate, 0, length - suffixLength);
                                Array.Copy(ending, 0, candidate, length - suffixLength, ending.Length);
                                IndexState candidateState = new IndexState();
                                string candidateText = EncodingConversion.charsToString(candidate);
                                searchFound = this.search(candidateText, candidateState, false, true);
                                while (searchFound)
                                {
                                    if (this.storeBaseForm(candidateState, statesFound, entryControl, ruleTag, 3, true))
                                    {
                                        found = true;
                                    }
                                    try
                                    {
                                        searchFound = this.next_prev_equal_entry(candidateState, true);
                                    }
                                    catch (EndOfStreamException)
                                    {
                                        searchFound = false;
                                    }
                                }
                            }
                            numbers = inflControl.getcurrentNumbers(true);
                            if (numbers == null)
                            {
                                noMore = true;
                            }
                        }
                        if (ruleTag == ((sbyte) data.XTAG_INFLECTION))
                        {
                            ruleTag = (sbyte) data.XTAG_GRAM_INFL;
                        }
                        else
                        {
                            again = false;
                        }
                    }
                }
                // The empty suffix is tried last, and the loop ends after it.
                done = suffixLength == 0;
            }
            return found;
        }

        /// <summary>
        /// V2 de-inflection: the word, cut to its significant length, is encoded with a code page
        /// chosen by unicode_collating and converted to chars, then each of the 23 rule families
        /// 0..0x16 is tried by tryInflectionV2Rule. Every family runs even after a success, and
        /// each reuses istate as its search position in the inflection index.
        /// </summary>
        private bool searchInflectedV2(string word, List<IndexStateSearchResult> statesFound, IndexEntryControl entryControl)
        {
            char[] chars;
            IndexState istate = new IndexState();
            bool found = false;
            if (this.inflectIndex == null)
            {
                com.selvano.common.log.Log.log(com.selvano.common.log.Log.ERROR, "inflection index not loaded");
                return false;
            }
            char[] chIn = word.ToCharArray();
            int length = this.master.significativeLength(chIn);
            IndexEntryControl entryInfl = new IndexEntryControl(this.inflectIndex);
            // tryUseInflectionRuleV2 makes the same code-page choice to turn de-inflected chars
            // back into a string, so the two places must stay in step.
            if (this.master.unicode_collating)
            {
                chars = Arrays.byteToChar(UnicodeUtils.stringToEncoding(word.Substring(0, length), 0xfde9));
            }
            else
            {
                chars = Arrays.byteToChar(UnicodeUtils.stringToEncoding(word.Substring(0, length), 0x4e4));
            }
            for (int i = 0; i < 0x17; i++)
            {
                if (this.tryInflectionV2Rule(i, chars, istate, statesFound, entryControl, entryInfl))
                {
                    found = true;
                }
            }
            return found;
        }

        /// <summary>
        /// Loads child record recIndex (counted from the master record) into the cache unless it is
        /// already there; throws IndexException if the record is missing or fails init.
        /// </summary>
        private void setCurrentChildRecord(int recIndex)
        {
            if (recIndex != this.currentStateRecord)
            {
                this.currentStateRecord = recIndex;
                sbyte[] record = this.currentEbook.getRecord(this.masterRecIndex + this.currentStateRecord);
                if (record == null)
                {
                    throw new IndexException("bad record index");
                }
                this.currentRec = new IndexRecord(record);
                if (!this.currentRec.init())
                {
                    throw new IndexException("index init exception");
                }
            }
        }

        /// <summary>
        /// Makes the record of state current and checks entryIndex against its entry count; callers
        /// read currentRec right after this call.
        /// </summary>
        private void setNewState(IndexState state)
        {
            this.setCurrentChildRecord(state.recordIndex);
            if (state.entryIndex >= this.currentRec.getNBEntries())
            {
                throw new IndexException("bad entry requested in the record index");
            }
        }

        public bool setNextState(IndexState state)
        {
            return this.canonize(state, 1);
        }

        public bool setPreviousState(IndexState state)
        {
            return this.canonize(state, -1);
        }

        /// <summary>
        /// Builds the pattern for a keep-n rule family: marker 10 + n, marker 2, then the first len
        /// - n characters of word in reverse, capped at pref_maxlen characters in total. minplen is
        /// 2, so at the shortest only the two markers must match. A word of n or fewer characters
        /// skips the family. Example: len 8 and n 2 give preflen 2 + 6 = 8.
        /// </summary>
        private void setupInflectionV2Prefix(InflectionResult result, int n, char[] prefix, int pref_maxlen, char[] word, int len)
        {
            bool skip = false;
            int preflen = 2;
            int minplen = 2;
            prefix[0] = (char) (10 + n);
            prefix[1] = '\x0002';
            if (len > n)
            {
                if ((len - n) < (pref_maxlen - 2))
                {
                    preflen = 2 + (len - n);
                }
                else
                {
                    preflen = pref_maxlen;
                }
                this.reverseCopy(word, 0, prefix, 2, preflen - 2);
            }
            else
            {
                skip = true;
            }
            result.skip = skip;
            result.preflen = preflen;
            result.minplen = minplen;
        }

        /// <summary>
        /// Stores the entry at firstFoundState and every following equal entry, working on a clone
        /// so the caller's state stays put. Each is stored with the given matchType and
        /// mustNotFollow false, so it is kept whether or not a base-form link exists. A read or
        /// index error ends the walk with a warning.
        /// </summary>
        private void storeAllEqual(IndexState firstFoundState, int matchType, List<IndexStateSearchResult> statesFound, IndexEntryControl entryControl)
        {
            IndexEntryControlData.theOne();
            bool hasMore = true;
            IndexState state = firstFoundState.cloneIndexState();
            while (hasMore)
            {
                this.storeBaseForm(state, statesFound, entryControl, -1, matchType, false);
                try
                {
                    hasMore = this.next_prev_equal_entry(state, true);
                }
                catch (EndOfStreamException exception)
                {
                    com.selvano.common.log.Log.log(com.selvano.common.log.Log.WARNING, "EndOfStreamException StoreAllEqual", exception);
                    hasMore = false;
                }
                catch (IndexException exception)
                {
                    com.selvano.common.log.Log.log(com.selvano.common.log.Log.WARNING, "IndexException StoreAllEqual", exception);
                    hasMore = false;
                }
            }
        }

        /// <summary>
        /// Shortcut used by V2 de-inflection: match type 3, rule tag -1 and mustNotFollow false.
        /// </summary>
        private bool storeBaseForm(IndexState state, List<IndexStateSearchResult> statesFound, IndexEntryControl entryControl)
        {
            return this.storeBaseForm(state, statesFound, entryControl, -1, 3, false);
        }

        /// <summary>
        /// Adds a result unless an equal state is already in statesFound, and returns true only
        /// when it adds one. The stored state is a clone that has been passed to followLink with
        /// the base-form link tag, so it is whatever followLink leaves in it. With mustNotFollow
        /// set, an entry whose link was followed is not stored.
        /// </summary>
        private bool storeBaseForm(IndexState state, List<IndexStateSearchResult> statesFound, IndexEntryControl entryControl, int currentRuleTag, int matchType, bool mustNotFollow)
        {
            bool alreadyStored = false;
            IndexEntryControlData data = IndexEntryControlData.theOne();
            IndexState clone = state.cloneIndexState();
            bool linkFollowed = entryControl.followLink(clone, (sbyte) data.XTAG_BASEFORM_LINK);
            if (!mustNotFollow || !linkFollowed)
            {
                // Linear duplicate check using IndexState.Equals; the whole list is scanned even
                // after a hit.
                for (int i = 0; i < statesFound.Count; i++)
                {
                    IndexStateSearchResult result = statesFound[i];
                    if (clone.Equals(result.state))
                    {
                        alreadyStored = true;
                    }
                }
                if (!alreadyStored)
                {
                    IndexStateSearchResult item = new IndexStateSearchResult(clone, matchType);
                    statesFound.Add(item);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds the search prefix for one V2 rule family, then shortens it one character at a
        /// time down to minplen. Each length scans the matching inflection entries and tries their
        /// rules on word.
        /// </summary>
        private bool tryInflectionV2Rule(int ruleIndex, char[] word, IndexState istate, List<IndexStateSearchResult> statesFound, IndexEntryControl entryControl, IndexEntryControl entryInfl)
        {
            int length = word.Length;
            // The 30-character buffer is the PREF_MAXLEN bound for every pattern built below.
            char[] pattern = new char[30];
            bool found = false;
            InflectionResult result = new InflectionResult();
            result.skip = false;
            result.minplen = 1;
            switch (ruleIndex)
            {
                // Family 0 is marker 2 followed by the word in reverse; it matches rules that,
                // when undone, delete a suffix the word ends with. preflen is capped at 30 for
                // words of 29 characters or more.
                case 0:
                    pattern[0] = '\x0002';
                    if (length >= 0x1d)
                    {
                        result.preflen = 30;
                    }
                    else
                    {
                        result.preflen = 1 + length;
                    }
                    this.reverseCopy(word, 0, pattern, 1, result.preflen - 1);
                    break;

                // Families 1, 3 and 4 search only their single marker (3, 4 or keep-0), so every
                // rule that starts with that marker is tried.
                case 1:
                    pattern[0] = '\x0003';
                    result.preflen = 1;
                    break;

                // Family 2 is marker 1 followed by the word in order; it matches rules that, when
                // undone, delete a prefix the word starts with.
                case 2:
                    pattern[0] = '\x0001';
                    if (length >= 0x1d)
                    {
                        result.preflen = 30;
                    }
                    else
                    {
                        result.preflen = 1 + length;
                    }
                    Array.Copy(word, 0, pattern, 1, result.preflen - 1);
                    break;

                case 3:
                    pattern[0] = '\x0004';
                    result.preflen = 1;
                    break;

                case 4:
                    pattern[0] = '\n';
                    result.preflen = 1;
                    break;

                // Families 5..13 are the keep-n families for n = 1..9; see
                // setupInflectionV2Prefix.
                case 5:
                    this.setupInflectionV2Prefix(result, 1, pattern, 30, word, length);
                    break;

                case 6:
                    this.setupInflectionV2Prefix(result, 2, pattern, 30, word, length);
                    break;

                case 7:
                    this.setupInflectionV2Prefix(result, 3, pattern, 30, word, length);
                    break;

                case 8:
                    this.setupInflectionV2Prefix(result, 4, pattern, 30, word, length);
                    break;

                case 9:
                    this.setupInflectionV2Prefix(result, 5, pattern, 30, word, length);
                    break;

                case 10:
                    this.setupInflectionV2Prefix(result, 6, pattern, 30, word, length);
                    break;

                case 11:
                    this.setupInflectionV2Prefix(result, 7, pattern, 30, word, length);
                    break;

                case 12:
                    this.setupInflectionV2Prefix(result, 8, pattern, 30, word, length);
                    break;

                case 13:
                    this.setupInflectionV2Prefix(result, 9, pattern, 30, word, length);
                    break;

                // Families 14..22 use the two-character pattern keep-n (n = 1..9) followed by
                // marker 3; preflen equals minplen, so the do-while runs once.
                case 14:
                    pattern[0] = '\v';
                    pattern[1] = '\x0003';
                    result.preflen = 2;
                    result.minplen = 2;
                    break;

                case 15:
                    pattern[0] = '\f';
                    pattern[1] = '\x0003';
                    result.preflen = 2;
                    result.minplen = 2;
                    break;

                case 0x10:
                    pattern[0] = '\r';
                    pattern[1] = '\x0003';
                    result.preflen = 2;
                    result.minplen = 2;
                    break;

                case 0x11:
                    pattern[0] = '\x000e';
                    pattern[1] = '\x0003';
                    result.preflen = 2;
                    result.minplen = 2;
                    break;

                case 0x12:
                    pattern[0] = '\x000f';
                    pattern[1] = '\x0003';
                    result.preflen = 2;
                    result.minplen = 2;
                    break;

                case 0x13:
                    pattern[0] = '\x0010';
                    pattern[1] = '\x0003';
                    result.preflen = 2;
                    result.minplen = 2;
                    break;

                case 20:
                    pattern[0] = '\x0011';
                    pattern[1] = '\x0003';
                    result.preflen = 2;
                    result.minplen = 2;
                    break;

                case 0x15:
                    pattern[0] = '\x0012';
                    pattern[1] = '\x0003';
                    result.preflen = 2;
                    result.minplen = 2;
                    break;

                case 0x16:
                    pattern[0] = '\x0013';
                    pattern[1] = '\x0003';
                    result.preflen = 2;
                    result.minplen = 2;
                    break;
            }
            if (!result.skip)
            {
                // Searches shorter and shorter prefixes: preflen, preflen - 1 and so on down to
                // minplen + 1. A pattern of exactly minplen characters is searched only when it is
                // also the starting length. Example: family 0 on a 4-character word starts at 5
                // and searches lengths 5, 4, 3 and 2.
                do
                {
                    char[] prefix = new char[result.preflen];
                    Array.Copy(pattern, 0, prefix, 0, result.preflen);
                    this.inflectIndex.search(prefix, istate, false, true);
                    // A search miss can leave istate past a record's end; isCurrentStateValid
                    // catches that before any entry is read.
                    bool valid = this.inflectIndex.isCurrentStateValid(istate);
                    while (valid)
                    {
                        char[] entry = Arrays.byteToChar(this.inflectIndex.getEntryString(istate));
                        int maxLength = entry.Length;
                        // While the prefix is longer than minplen, an entry passes only if the
                        // character right after the prefix is a rule marker, so the prefix covers
                        // a whole rule segment; the first entry that fails ends the scan for this
                        // length.
                        if (((result.preflen > result.minplen) && (result.preflen < maxLength)) && !this.isInflRuleCtrlChar(entry[result.preflen]))
                        {
                            break;
                        }
                        // Compares only the overlap of entry and prefix, so an entry shorter than
                        // the prefix can still match; the first entry that differs ends the scan.
                        if (result.preflen < maxLength)
                        {
                            maxLength = result.preflen;
                        }
                        char[] head = new char[maxLength];
                        Array.Copy(entry, 0, head, 0, maxLength);
                        if (this.master.compare(head, prefix) != 0)
                        {
                            break;
                        }
                        if (this.tryUseInflectionRuleV2(word, statesFound, istate, entryInfl, entryControl))
                        {
                            found = true;
                        }
                        // Steps istate forward; false at the end of the inflection index stops the
                        // scan.
                        valid = this.inflectIndex.setNextState(istate);
                    }
                    result.preflen--;
                }
                while (result.preflen > result.minplen);
            }
            return found;
        }

        /// <summary>
        /// Strips the rule in istate from word, searches the result as a word, and accepts it only
        /// if some equal entry carries an inflection group id that also appears in the rule's group
        /// list. Both id lists are expected to be in ascending order, so the inner scan stops once
        /// inflId passes linkId.
        /// </summary>
        private bool tryUseInflectionRuleV2(char[] word, List<IndexStateSearchResult> statesFound, IndexState istate, IndexEntryControl entryInfl, IndexEntryControl entryControl)
        {
            int[] numbers;
            bool found = false;
            IndexState state = new IndexState();
            IndexEntryControlData data = IndexEntryControlData.theOne();
            if (!entryInfl.positionAtTaggedSubGroup(istate.cloneIndexState(), (sbyte) data.XTAG_LINK_INFL2_GRP))
            {
                return found;
            }
            // The rule is the inflection entry's raw string, undone on word with checks on; null
            // means the text the rule deletes is not in the word.
            char[] rule = Arrays.byteToChar(this.inflectIndex.getEntryString(istate));
            char[] baseForm = this.disinflectV2(word, rule);
            bool baseFound = false;
            if ((baseForm != null) && (baseForm.Length > 0))
            {
                string text = "";
                // Turns the de-inflected chars back into bytes and decodes them with the code page
                // that searchInflectedV2 used to encode the word.
                sbyte[] buf = Arrays.charToByte(baseForm);
                if (this.master.unicode_collating)
                {
                    text = UnicodeUtils.stringFromEncoding(buf, 0, buf.Length, 0xfde9);
                }
                else
                {
                    text = UnicodeUtils.stringFromEncoding(buf, 0, buf.Length, 0x4e4);
                }
                baseFound = this.search(text, state, false, true);
            }
            if (!baseFound)
            {
                return found;
            }
            // Tries each main-index entry equal to the base form until one matches;
            // next_prev_equal_entry advances state, and the short-circuit leaves state on the
            // matched entry.
            bool matched = false;
            do
            {
                if (entryControl.positionAtTaggedSubGroup(state.cloneIndexState(), (sbyte) data.XTAG_XLNK_INFL2_GRP))
                {
                    while (!matched)
                    {
                        numbers = entryControl.getcurrentNumbers(true);
                        if (numbers == null)
                        {
                            break;
                        }
                        int linkId = numbers[0];
                        while (!matched)
                        {
                            numbers = entryInfl.getcurrentNumbers(true);
                            if (numbers == null)
                            {
                                break;
                            }
                            int inflId = numbers[0];
                            if (linkId == inflId)
                            {
                                matched = true;
                            }
                            if (inflId > linkId)
                            {
                                break;
                            }
                        }
                        // Rewinds the rule's group so the next linkId is compared from its first
                        // id again. Example: rule ids [3,7] and entry ids [5,7]: for 5 the scan
                        // reads 3, then 7 > 5 stops it; after the rewind, 7 reads 3 and then 7,
                        // which matches.
                        entryInfl.positionAtTaggedSubGroup(istate.cloneIndexState(), (sbyte) data.XTAG_LINK_INFL2_GRP);
                    }
                }
            }
            while (!matched && this.next_prev_equal_entry(state, true));
            // The matched entry is stored as a base form; found is true even when storeBaseForm
            // finds it already stored.
            if (matched)
            {
                this.storeBaseForm(state, statesFound, entryControl);
                found = true;
            }
            return found;
        }

        /// <summary>
        /// Per-family search window for tryInflectionV2Rule: preflen is the current pattern length,
        /// minplen the bound the shortening loop stops above, and skip marks a family that cannot
        /// apply to the word.
        /// </summary>
        private class InflectionResult
        {
            public int minplen;
            public int preflen;
            public bool skip;
        }
    }
}

namespace com.selvano.common.library.reader {
    /// <summary>
    /// Immutable search hit holding a book identifier, page number and page count, the start
    /// position of its extract, the begin and end positions of the match, and optional text.
    /// </summary>
    public class FoundItem
    {
        private readonly int pBeginExtractPosition;
        private readonly int pBeginPosition;
        private readonly string pBookIdentifier;
        private readonly int pEndPosition;
        private readonly int pMaxPageNumber;
        private readonly int pPage;
        private readonly string pText;

        /// <summary>
        /// Single-position hit: page and page count are 0, the end is one past beginPos, there is
        /// no text, and pageBeginPos becomes the extract start that getPageBeginPos returns.
        /// </summary>
        public FoundItem(string bookIdentifier, int pageBeginPos, int beginPos) : this(bookIdentifier, 0, 0, pageBeginPos, beginPos, beginPos + 1, null)
        {
        }

        internal FoundItem(string bookIdentifier, int pageNumber, int maxPageNumber, int beginExtractPos, int beginPos, int endPos, string text)
        {
            // Negative positions and a null identifier are only logged; the object is still built
            // with those values.
            com.selvano.common.log.Log.log(com.selvano.common.log.Log.ERROR, (beginExtractPos < 0) || (beginPos < 0), "Positions must be >=0");
            com.selvano.common.log.Log.log(com.selvano.common.log.Log.ERROR, bookIdentifier == null, "Book identifier must not be null !");
            this.pBookIdentifier = bookIdentifier;
            this.pPage = pageNumber;
            this.pMaxPageNumber = maxPageNumber;
            this.pBeginExtractPosition = beginExtractPos;
            this.pBeginPosition = beginPos;
            this.pEndPosition = endPos;
            this.pText = text;
        }

        public int getBeginPosition()
        {
            return this.pBeginPosition;
        }

        public int getBookMaxPages()
        {
            return this.pMaxPageNumber;
        }

        public int getEndPosition()
        {
            return this.pEndPosition;
        }

        internal string getIdentifier()
        {
            return this.pBookIdentifier;
        }

        public int getPage()
        {
            return this.pPage;
        }

        public int getPageBeginPos()
        {
            return this.pBeginExtractPosition;
        }

        public string getText()
        {
            return this.pText;
        }
    }
}
