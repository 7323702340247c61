/*
 * Column-oriented table of integers loaded from a binary stream, where each column is identified
 * by a dictionary string ID and all columns share one height. deserialize fills it after clearing,
 * or initAsEmpty builds zero-filled columns; reads then go through getInt, getColumn or getString,
 * the last turning a cell's integer into text through the shared Dictionary. ID lookups go through
 * a sorted map from ID to column index. Several methods are marked Synchronized, which locks on
 * the Table instance, but getColNum, size and iteration are not.
 */
using System.Runtime.CompilerServices;
using com.amazon.foundation.util;
using com.amazon.foundation.util.Internal;
using com.amazon.topaz.exception;
using com.amazon.topaz.Internal.performance;

namespace com.amazon.topaz.Internal.binxml {
    public sealed class Table {
        /// <summary>
        /// Yields row indexes 0 to size()-1 as boxed ints, not row data; hasNext reads the table's
        /// current size on each call, so a later clear or deserialize changes where it stops.
        /// </summary>
        public sealed class TableRowIterator : Iterator {
            private Table outer_Table;
            private int row_;
            internal TableRowIterator(Table table, int row) {
                outer_Table = table;
                row_ = row;
            }

            public bool hasNext() {
                return row_ < outer_Table.size();
            }

            /// <summary>
            /// Returns the current index, then advances it; after the last row it returns null
            /// instead of throwing.
            /// </summary>
            public object next() {
                if (this.hasNext()) {
                    int a;
                    row_ = (a = row_) + 1;
                    return a;
                }
                return (object)null;
            }

            public void remove() {
                throw new UnsupportedOperationException();
            }
        }
        /// <summary>
        /// Column-major: columns[c][r] is row r of column c. It is null after construction and
        /// after clear.
        /// </summary>
        private int[][] columns;
        private int height;
        private Map idToColumnIndexMapping;
        private Dictionary nameIDMapping;
        public Table(Dictionary dict) {
            nameIDMapping = dict;
            idToColumnIndexMapping = new TreeMap((Comparator)Dictionary.StringID.getComparator());
            height = 0;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void clear() {
            idToColumnIndexMapping.clear();
            columns = null;
            height = 0;
        }

        /// <summary>
        /// Reads a sentinel, a column count, then an ID and an int vector per column. A negative
        /// count, or any column whose length differs from the one before it, throws
        /// MismatchedColumnSizeException; lengths 5, 5, 4 fail on the third with "5 != 4". On a
        /// throw, columns stays null while the mappings already read remain.
        /// </summary>
        public void deserialize(Deserializer ins) {
            ins.skipSentinel(116);
            clear();
            int a = ins.readInt();
            if (a < 0) {
                throw new MismatchedColumnSizeException("column count " + a);
            }
            System.Collections.Generic.List<int[]> e = new System.Collections.Generic.List<int[]>();
            for (int b = 0; b < a; b++) {
                int c = ins.readInt();
                idToColumnIndexMapping.put(new Dictionary.StringID(c), b);
                int[] d = ins.readVector();
                e.Add(d);
                if (b != 0 && height != d.Length) {
                    throw new MismatchedColumnSizeException(height + " != " + d.Length);
                }
                height = d.Length;
            }
            columns = e.ToArray();
            TopazPerfCounters.TABLE_BYTES_LOADED.increment(getAllocSize());
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public int getAllocSize() {
            // Four bytes per int cell: 3 columns of 100 rows report 1200.
            if (columns != null) {
                return 4 * height * columns.Length;
            }
            return 0;
        }

        /// <summary>
        /// Returns -1 for an unknown ID; the int overloads then index columns[-1], which throws
        /// IndexOutOfRangeException.
        /// </summary>
        public int getColNum(Dictionary.StringID id) {
            int? a = (int?)idToColumnIndexMapping.get(id);
            if (a != null) {
                return a.Value;
            }
            return -1;
        }

        public int[] getColumn(Dictionary.StringID colID) {
            return getColumn(getColNum(colID));
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public int[] getColumn(int col) {
            return columns[col];
        }

        internal Dictionary getDictionary() {
            return nameIDMapping;
        }

        public int getInt(int row, Dictionary.StringID colID) {
            return getInt(row, getColNum(colID));
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public int getInt(int row, int col) {
            return columns[col][row];
        }

        public string getString(int row, Dictionary.StringID colID) {
            return getString(row, getColNum(colID));
        }

        /// <summary>
        /// The cell holds a string ID, which the constructor's Dictionary turns back into text.
        /// </summary>
        public string getString(int row, int col) {
            int a = getInt(row, col);
            return nameIDMapping.get(a);
        }

        /// <summary>
        /// Adds mappings without clearing old ones and sets height to the given row count.
        /// </summary>
        public void initAsEmpty(Dictionary.StringID[] colIDs, int height) {
            // Column arrays are new and zero-filled, replacing any earlier columns.
            columns = new int[colIDs.Length][];
            this.height = height;
            for (int a = 0; a < colIDs.Length; a++) {
                idToColumnIndexMapping.put(colIDs[a], a);
                columns[a] = new int[height];
            }
        }

        public TableRowIterator iterator() {
            return new TableRowIterator(this, 0);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void setValue(int row, Dictionary.StringID colID, int value) {
            columns[getColNum(colID)][row] = value;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void setValue(int row, int column, int value) {
            columns[column][row] = value;
        }

        public int size() {
            return height;
        }
    }
}
