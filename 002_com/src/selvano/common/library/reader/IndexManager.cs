namespace com.selvano.common.library.reader
{
	using System.IO;
	using DataInputStream = com.amazon.winphone.util.DataInputStream;
	using DataOutputStream = com.amazon.winphone.util.DataOutputStream;
	using EncodingConversion = com.amazon.winphone.util.EncodingConversion;
	using Log = com.selvano.common.log.Log;
	using Historizable = com.selvano.common.library.historizer.Historizable;
	using RestoreStateException = com.selvano.common.library.historizer.RestoreStateException;
	using Index = com.selvano.common.library.reader.indexes.Index;
	using IndexEntryControl = com.selvano.common.library.reader.indexes.IndexEntryControl;
	using IndexException = com.selvano.common.library.reader.indexes.IndexException;
	using IndexState = com.selvano.common.library.reader.indexes.IndexState;
	using PDBFactory = com.selvano.common.filesystem.PDBFactory;
	using ReadPDB = com.selvano.common.filesystem.ReadPDB;
	using MobiFileHeader = com.selvano.common.library.reader.book.MobiFileHeader;

	/// <summary>
	/// Keeps at most one open index and its cursor (pState). When primaryIndexFilter is set, the
	/// cursor only rests on entries that match the filter values.
	/// </summary>
	public class IndexManager : Historizable
	{
		private Index pCurrentIndex;

		private IndexDescriptor pCurrentIndexDescriptor;

		private ReadPDB pCurrentReadPdb;

		private IndexEntryControl pIndexControl;

		private readonly PDBFactory pPdbFactory;

		private readonly IndexState pState = new IndexState();

		internal int[] primaryIndexFilter;

		/// <summary>
		/// Creates an instance of IndexManagerImpl.
		/// </summary>
		/// <param name="pdbFactory">
		///            The factory used to create PDBFile. </param>
		public IndexManager(PDBFactory pdbFactory)
		{
			Log.log(Log.ERROR, pdbFactory == null, "IndexManager: pdbFactory is null");
			pPdbFactory = pdbFactory;
		}

		/// <summary>
		/// Closes the current opened index.<p>
		/// Unlike PDBFile a close/open is not needed to position the cursor in
		/// the index.
		/// </summary>
		public void closeIndex()
		{
			// Clears every field, including the filter, so isIndexOpened turns false. It can be
			// called when nothing is open.
			pCurrentIndexDescriptor = null;
			if (pCurrentReadPdb != null)
			{
				pCurrentReadPdb.close();
			}
			pCurrentReadPdb = null;
			pCurrentIndex = null;
			pIndexControl = null;
			primaryIndexFilter = null;
		}

		/// <summary>
		/// Gets the title of the current opened index.
		/// </summary>
		/// <returns> title of the current opened index. </returns>
		public string getBookTitle()
		{
			if (pCurrentIndexDescriptor == null)
			{
				Log.log(Log.ERROR, "No Index opened !");
				return null;
			}
			return pCurrentIndexDescriptor.pBookTitle;
		}

		/// <summary>
		/// Gets the current index item pointed by the cursor.
		/// </summary>
		/// <returns> infos about the current item. </returns>
		public IndexItem getCurrentIndexItem()
		{
			if (pCurrentIndex == null)
			{
				Log.log(Log.ERROR, pCurrentIndex == null, "No Index opened !");
				return null;
			}
			try
			{
				// With a filter, pState itself is advanced to the nearest matching entry, so
				// reading an item can move the cursor.
				if (primaryIndexFilter != null)
				{
					if (!pIndexControl.findNextNearIndexState(pState, primaryIndexFilter))
					{
						return null;
					}
				}

				string entryText = pCurrentIndex.getEntryText(pState);
				Log.log(Log.DEBUG, "text index: " + entryText);

				int linkPosition = -1;
				// Foreign key indexes have no link position, so -1 is returned for them.
				if (!pCurrentIndexDescriptor.isForeignKeyIndex())
				{
					linkPosition = pIndexControl.linkPosition(pState);
				}
				return new IndexItem(entryText, linkPosition, 1, pCurrentIndexDescriptor);

			}
			catch (IndexException)
			{
				Log.log(Log.ERROR, "getNextItem: Internal Error. Report it to Selvano");
				return null;
			}
		}

		/// <summary>
		/// Tests if an index has been opened.
		/// </summary>
		/// <returns> true if an index has been opened, else false. </returns>
		public bool isIndexOpened()
		{
			return !(pCurrentIndex == null);
		}

		/// <summary>
		/// Moves the cursor for the current opened index of the given amount
		/// of items.
		/// </summary>
		/// <param name="amount">
		///            the amount of items (can be negative to represent moving
		///            backward) The internal state is not changed if the book can
		///            not move that much. </param>
		/// <returns> return false if no index is opened or if it couldn't move the
		///         cursor the given amount </returns>
		public bool moveCursor(int amount)
		{
			if (pCurrentIndex == null)
			{
				Log.log(Log.ERROR, pCurrentIndex == null, "No Index opened !");
				return false;
			}
			// The move is computed on a copy so that pState stays unchanged when the move or
			// filter fails.
			IndexState nextState = new IndexState(pState.recordIndex, pState.entryIndex);
			if (!pCurrentIndex.canonize(nextState, amount))
			{
				return false;
			}

			if (primaryIndexFilter != null)
			{

				if (!pIndexControl.findNextNearIndexState(nextState, primaryIndexFilter))
				{
					return false;
				}

			}

			pState.set(nextState);
			return true;
		}

		/// <summary>
		/// Moves the cursor for the current opened index the nearest item of
		/// itemName.
		/// </summary>
		/// <param name="itemName">
		///            the name of item we are looking for </param>
		/// <returns> false if no index is oppened or if itemName is not found </returns>
		public bool moveCursor(string itemName)
		{
			if (pCurrentIndex == null)
			{
				Log.log(Log.ERROR, pCurrentIndex == null, "No Index opened !");
				return false;
			}
			try
			{
				// The search runs on a copy, and its outcome is judged by the validity of the
				// resulting state, not by a return value.
				IndexState nextState = new IndexState(pState.recordIndex, pState.entryIndex);
				pCurrentIndex.search(itemName, nextState, false, true);
				if (!pCurrentIndex.isCurrentStateValid(nextState))
				{
					return false;
				}

				if (primaryIndexFilter != null)
				{

					if (!pIndexControl.findNextNearIndexState(nextState, primaryIndexFilter))
					{
						return false;
					}

				}

				pState.set(nextState);
				return true;
			}
			catch (IndexException)
			{
				Log.log(Log.ERROR, "searchItem: Internal Error. Report it to Selvano");
				return false;
			}
		}

		/// <summary>
		/// Opens an index and prepares it to be read. If an index is already
		/// opened, it will be closed.<p>
		/// Unlike PDBFile a close/open is not needed to position the cursor in
		/// the index.
		/// </summary>
		/// <param name="indexDescriptor">
		///            the index to open. </param>
		/// <returns> true if the index has successfully been opened, else false </returns>
		public bool openIndex(IndexDescriptor indexDescriptor)
		{
			// The cursor is reset even when the same index is kept open, so openIndex always
			// leaves it at the start.
			pState.reset();

			if (pCurrentIndexDescriptor != null)
			{
				// if the same file and the same index is open, do nothing
				if (EncodingConversion.equals(pCurrentIndexDescriptor.pFileIdentifier, indexDescriptor.pFileIdentifier) && (indexDescriptor.pIndexType == pCurrentIndexDescriptor.pIndexType) && string.Equals(indexDescriptor.pIndexName, pCurrentIndexDescriptor.pIndexName) && string.Equals(indexDescriptor.pKeyIndexName, pCurrentIndexDescriptor.pKeyIndexName) && string.Equals(indexDescriptor.pKeyItemName, pCurrentIndexDescriptor.pKeyItemName))
				{
					return true;
				}
			}

			// close already ppen index even if we are going to open the same (but with a different type)
			if (pCurrentIndexDescriptor != null)
			{
				closeIndex();
			}
			pCurrentIndexDescriptor = indexDescriptor;
			// A null PDB means the file could not be opened; everything is cleared and false is
			// returned.
			pCurrentReadPdb = pPdbFactory.getReadPDB(pCurrentIndexDescriptor.pFileIdentifier);
			if (pCurrentReadPdb == null)
			{
				closeIndex();
				return false;
			}

			try
			{
				int recIndex = pCurrentIndexDescriptor.pMasterRecIndex;
				// get real entry ID
				if ((indexDescriptor.pIndexType != 0) || (!(string.IsNullOrEmpty(indexDescriptor.pIndexName))))
				{
					Index nameIndex = null;

					// attempting to get INDX index from name (or foreign key) rather than directly from file header.
					sbyte[] firstRecord = pCurrentReadPdb.getRecord(0);
					MobiFileHeader MobiHeader = null;
					MobiHeader = new MobiFileHeader(pCurrentReadPdb.getHeader(), firstRecord, false);
					// Without a name table (idx_names < 0), recIndex stays the master record
					// index.
					if (MobiHeader.idx_names >= 0)
					{
						nameIndex = new Index(pCurrentReadPdb, MobiHeader.idx_names);
						IndexEntryControl nameControl = new IndexEntryControl(nameIndex);
						// Type 2 opens the named key index itself and needs pKeyIndexName.
						if (indexDescriptor.pIndexType == 2)
						{
							if (string.IsNullOrEmpty(indexDescriptor.pKeyIndexName))
							{
								closeIndex();
								return false;
							}
							recIndex = nameControl.getNamedKeyId(indexDescriptor.pKeyIndexName);
						}
						else
						{
							recIndex = nameControl.getNamedIndexId(indexDescriptor.pIndexName);
							// Type 1 needs both a key index name and a key item name. It builds
							// primaryIndexFilter from the key index entries matching the item
							// through the linking column.
							if (indexDescriptor.pIndexType == 1)
							{
								if (string.IsNullOrEmpty(indexDescriptor.pKeyIndexName) || string.IsNullOrEmpty(indexDescriptor.pKeyItemName))
								{
									closeIndex();
									return false;
								}
								int keyIndex = nameControl.getNamedKeyId(indexDescriptor.pKeyIndexName);
								int keyColumnId = nameControl.getNamedKeyLinkingColunm(indexDescriptor.pKeyIndexName, recIndex);

								// Ids from the name table are relative to index_base. For example,
								// id 3 with base 100 is record 103.
								var tempKeyRecIndex = keyIndex + MobiHeader.index_base;
								Index keyIndexObj = new Index(pCurrentReadPdb, tempKeyRecIndex);

								IndexEntryControl keyControl = new IndexEntryControl(keyIndexObj);
								primaryIndexFilter = keyControl.getKeyFilterValues(indexDescriptor.pKeyItemName, (sbyte)keyColumnId);
								keyIndexObj = null;
								keyControl = null;
							}
						}
						recIndex = recIndex + MobiHeader.index_base;
				
						nameIndex = null;
						nameControl = null;
					}
				}

				pCurrentIndex = new Index(pCurrentReadPdb, recIndex);
			}
			catch (InvalidBookException)
			{
				closeIndex();
				return false;
			}
			catch (IndexException)
			{
				closeIndex();
				return false;
			}
			// The control is created only once the index has opened, so pIndexControl is non-null
			// exactly when pCurrentIndex is.
			pIndexControl = new IndexEntryControl(pCurrentIndex);
			return true;
		}

		/// <summary>
		/// Sets the cursor to the first item of the current opened index.
		/// </summary>
		/// <returns> false if no index is opened or if there are no more items. </returns>
		public bool reInitCursor()
		{
			if (pCurrentIndex == null)
			{
				Log.log(Log.ERROR, pCurrentIndex == null, "No Index opened !");
				return false;
			}
			// With a filter, the first item is the first matching entry, not record 0 entry 0.
			pState.reset();
			try
			{
				if (!pCurrentIndex.isCurrentStateValid(pState))
				{
					return false;
				}
				if (primaryIndexFilter != null)
				{
					if (!pIndexControl.findNextNearIndexState(pState, primaryIndexFilter))
					{
						return false;
					}
				}
				return true;
			}
			catch (IndexException)
			{
				Log.log(Log.ERROR, "getFirstItem: Internal Error. Report it to Selvano");
				return false;
			}
		}

		/// <summary>
		/// Restore the Index service from the state information.<p>
		/// Warning that an already opened index will be closed.
		/// </summary>
		/// <param name="state">
		///            is the previously saved state used to restore the index
		///            service. </param>
		/// <exception cref="RestoreStateException"> </exception>
		public virtual void restoreState(Stream state)
		{
			// open the index in the state and do not open if it is already open
			if (!openIndex(new IndexDescriptor(state)))
			{
				throw new RestoreStateException("STATE_NOT_AVAILABLE");
			}
			DataInputStream dis = new DataInputStream(state);
			// The restored position overwrites the reset done by openIndex and is not checked
			// against the index or the filter.
			pState.recordIndex = dis.readInt();
			pState.entryIndex = dis.readInt();
		}

		/// <summary>
		/// Saves the state of the Index service. Mainly the state represents
		/// the position of the cursor in the parsed index.
		/// </summary>
		/// <param name="state">
		///            represents a temporary storage of the state that can be used
		///            to restore the state of the service after having closed it.
		///            </param>
		public virtual void saveState(Stream state)
		{
			// Log only records the problem. If no index is open, the descriptor call that follows
			// throws a NullReferenceException.
			Log.log(Log.ERROR, pCurrentIndexDescriptor == null, "No Index opened !");

			// save descriptor
			pCurrentIndexDescriptor.saveState(state);

			// save index current cursor state
			DataOutputStream dos = new DataOutputStream(state);
			// The order must match restoreState: recordIndex first, then entryIndex.
			dos.writeInt(pState.recordIndex);
			dos.writeInt(pState.entryIndex);
		}
	}
}
