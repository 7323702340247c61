/*
 * Keeps a book's annotations and last reading position in a record database opened through
 * ReadWritePDB. Record 0 is a 64-byte settings record, cached in record0, that holds the book's
 * random ID, the last page position and number, the id of a saved page-stack record and a stored
 * time. The constructor checks that record and rebuilds the file when it is unreadable or belongs
 * to another book. Each annotation is one record that links by id to separate records for its
 * subject, text and page stack. Adding writes those linked records before the annotation record,
 * and deleting removes them before it.
 */
using System;
using System.IO;
using System.Collections.Generic;
using com.amazon.winphone.util;
using com.selvano.common;
using com.selvano.common.filesystem;
using com.selvano.common.log;
using com.selvano.common.library.reader;
using com.selvano.common.library.reader.annotations;
using com.selvano.common.library.reader.book;

namespace com.selvano.common.library.reader
{
	/// <summary>.bpar file manipulation. This class will manage the annotation file : read/write in .mbp file</summary>
	public class MBPFile : AnnotationManager
	{
		/// <summary>
		/// Leading int of the settings record; checkBookSettings refuses record 0 when it differs.
		/// </summary>
		public const int BPAR = unchecked((int) 0x42504152);
		/// <summary>
		/// Body size of the settings record after its two-int header, so a full record is 8 + 56 =
		/// 64 bytes, the size getDefault produces.
		/// </summary>
		private const int BPAR_LENGTH = 56;
		/// <summary>
		/// Leading int of every string record written by createStringRecord and required by
		/// getStringRecord.
		/// </summary>
		internal const int DATA = unchecked((int) 0x44415441);
		/// <summary>
		/// Marks an absent record id in the settings and annotation records; as the end argument of
		/// getListOfAnnotationsBetween it means no upper bound.
		/// </summary>
		private const int NONE = - 1;
		/// <summary>
		/// Byte offsets into record0, matching getDefault's write order: 12 is the last page
		/// position, 16 the last page number, 20 the page-stack record id and 36 the stored time.
		/// The random ID sits at 32.
		/// </summary>
		private const sbyte OFFSET_CURRENT_PAGE = 16;
		private const sbyte OFFSET_CURRENT_POS = 12;
		private const sbyte OFFSET_STACK_RECORD_ID = 20;
		private const sbyte OFFSET_TIME = 36;
		/// <summary>
		/// The stored time is written as (minutes + STUCRYPT0) XOR STUCRYPT1, both by close and by
		/// getDefault.
		/// </summary>
		private const int STUCRYPT0 = unchecked((int) 0x00BACACA);
		private const int STUCRYPT1 = unchecked((int) 0xDEADBEEF);
		/// <summary>
		/// Record store for the .mbp data; every read and write of records goes through it.
		/// </summary>
		private readonly ReadWritePDB file;
		/// <summary>
		/// Cached bytes of the settings record, set by checkBookSettings or createDefault during
		/// construction, then read and updated in place by the position getters and close.
		/// </summary>
		private sbyte[] record0 = null;
		
		/// <param name="pdbFactory">the object that will open, create the pdb file containing the annotations.</param>
		/// <param name="bookmarkFileName">the file name of the bookmark file</param>
		/// <param name="bookRandomID">The random dynamique ID of the concerned book (link between this file and the book)</param>
		/// <param name="bookPDBName">The name of the PDB (something like CALIBRE001) of the concerned book</param>
		public MBPFile(PDBFactory pdbFactory, string bookmarkFileName, int bookRandomID, string bookPDBName)
		{
			// Keeps the database name to at most 31 characters: the book name is cut to 27 and
			// "_PAR" is appended, so CALIBRE001 becomes CALIBRE001_PAR.
			string concatenatedBookPDBName = (bookPDBName.Length > 27 ? bookPDBName.Substring(0, 27) : bookPDBName) + "_PAR";
			file = new ReadWritePDB(pdbFactory, bookmarkFileName, concatenatedBookPDBName, "BPAR", new RecordComparatorForAnnotations());
			
			// An existing file is kept only if its settings record passes checkBookSettings;
			// otherwise, and for an empty file, all records are replaced by a fresh default
			// settings record.
			if (file.getRecordCount() > 0)
			{
				if (!checkBookSettings(bookRandomID))
				{
					createDefault(bookRandomID);
				}
				
				return ;
			}
			
			createDefault(bookRandomID);
		}
		
		/// <param name="pdbFactory">the object that will open, create the pdb file containing the annotations.</param>
		/// <param name="bookFileName">the file name of the concerned mobi book</param>
		/// <param name="bookPDBName">The name of the PDB (something like CALIBRE001) of the concerned book</param>
		public MBPFile(PDBFactory pdbFactory, string bookFileName, string bookPDBName, int randomID) : this(pdbFactory, pdbFactory.getBookSettings(bookFileName), randomID, bookPDBName)
		{
		}
		
		public override AnnotationItem add(AnnotationExport annotationExport)
		{
			// Type 128 is handled as a request to store the reading position (pos, page, state)
			// rather than as an annotation, so nothing is added and null is returned.
			if (annotationExport.type == 128)
			{
				close(annotationExport.pos, annotationExport.page, annotationExport.state);
				return null;
			}
			
			return addAnnotation(annotationExport.begin, annotationExport.end, annotationExport.pos, annotationExport.page, annotationExport.subject, annotationExport.text, annotationExport.state, annotationExport.effect, annotationExport.type);
		}
		
		/// <summary>
		/// Stores one annotation after reconciling it with existing ones of the same kind in
		/// [begin, end]. Returns the new item, or null when input is incomplete or a write or save
		/// fails; in that case the records this call added are removed again.
		/// </summary>
		private AnnotationItem addAnnotation(int begin, int end, int pagePos, int pageNumber, string subject, string note, sbyte[] currentPageImageStack, int effect, int bkType)
		{
			//merge existing annotations
			
			AnnotationItem[] annotations = null;
			
			// Without a page stack the annotation is refused below, so it merges with nothing.
			annotations = currentPageImageStack == null ? new AnnotationItem[0] : getListOfAnnotationsBetween(begin, end);
			
			// Only same-type pairs are reconciled here, and only page bookmarks and notes;
			// highlights are reconciled in addHighlight before it calls this.
			for (int i = 0; i < annotations.Length; i++)
			{
				if (bkType == AnnotationItem.BKM_PAGE && bkType == annotations[i].getType())
				{
					// A page bookmark with exactly the same range is replaced by the new one.
					if (annotations[i].getBeginPosition() == begin && annotations[i].getEndPosition() == end)
					{
						delete(annotations[i]);
					}
					//we have two page bookmark at the same place
				}
				else if (bkType == AnnotationItem.BKM_NOTE && bkType == annotations[i].getType())
				{
					// If either note contains the other, the old note is deleted. A partly
					// overlapping note with the same effect is merged instead: the range grows to
					// cover both and titles join in reading order, so old [10,30] "A" plus new
					// [20,40] "B" gives [10,40] "AB".
					if ((annotations[i].getBeginPosition() <= begin && annotations[i].getEndPosition() >= end) || (annotations[i].getBeginPosition() >= begin && annotations[i].getEndPosition() <= end))
					{
						//We overlap another annotation
						//The level of knowledge of the library doesn't allow us to do better
						//for the moment
						delete(annotations[i]);
					}
					else if (annotations[i].getEffect() == effect)
					{
						if (annotations[i].getBeginPosition() <= begin)
						{
							begin = annotations[i].getBeginPosition();
							subject = annotations[i].getTitle() + subject;
						}
						else
						{
							end = annotations[i].getEndPosition();
							subject = subject + annotations[i].getTitle();
						}
						
						delete(annotations[i]);
					}
					else
					{
						//create another annotation lower than min(annotation.begin, begin)
						//and another one greater than max(annotation.end, end)
						int beginOfOtherAnnotation;
						int endOfOtherAnnotation;
						
						// With a different effect, the old note keeps only its part outside the
						// new range, re-added as a separate annotation. Old [10,30] with new
						// [20,40] leaves [10,20]; old [30,50] with new [20,40] leaves [40,50].
						if (annotations[i].getBeginPosition() <= begin)
						{
							beginOfOtherAnnotation = annotations[i].getBeginPosition();
							endOfOtherAnnotation = begin;
						}
						else
						{
							beginOfOtherAnnotation = end;
							endOfOtherAnnotation = annotations[i].getEndPosition();
						}
						
						// The recursive call reuses the old note's page data, title, text and page
						// stack; the old record is deleted afterwards.
						addAnnotation(beginOfOtherAnnotation, endOfOtherAnnotation, annotations[i].getPosition(), annotations[i].getPageNumber(), annotations[i].getTitle(), annotations[i].getText(), getStateInfo(annotations[i]), annotations[i].getEffect(), annotations[i].getType());
						delete(annotations[i]);
					}
				}
			}
			
			//check parameter
			sbyte[] subjectToSaveInStringRecord = null;
			// String records are built before anything is written, so a failed encoding refuses
			// the annotation without leaving partial records.
			if (subject != null)
			{
				subjectToSaveInStringRecord = createStringRecord(subject);
			}
			
			sbyte[] noteToSaveInStringRecord = null;
			if (note != null)
			{
				noteToSaveInStringRecord = createStringRecord(note);
			}
			
			// The annotation is refused when a string could not be encoded, when there is neither
			// a subject nor a note, or when no page stack is given.
			if ((note != null && noteToSaveInStringRecord == null) || (subject != null && subjectToSaveInStringRecord == null) || (note == null && subject == null) || currentPageImageStack == null)
			{
				Log.log(Log.ERROR, "Incomplete information in order to save this annotation");
				return null;
			}
			
			// The page stack gets its own record. Its id, and those of the subject and note
			// records, are stored in the annotation record so deleteAnnotation can find them.
			int currentStackRecordID = file.addRecord(currentPageImageStack);
			
			//Now save text and title in string records
			Annotation annotationToSave = new Annotation(begin, end, pagePos, pageNumber, effect, bkType);
			
			annotationToSave.saveAnnotationStack(currentStackRecordID);
			
			int subjectRecordID = - 1;
			if (subject != null)
			{
				subjectRecordID = file.addRecord(subjectToSaveInStringRecord);
				annotationToSave.saveAnnotationSubject(subjectRecordID);
			}
			
			int noteRecordID = - 1;
			if (note != null)
			{
				noteRecordID = file.addRecord(noteToSaveInStringRecord);
				annotationToSave.saveAnnotationText(noteRecordID);
			}
			
			// If serializing fails, the records just added for the stack, note and subject are
			// removed before returning null.
			sbyte[] serializedAnnotation = annotationToSave.serialize();
			
			//really save annotation in record
			if (serializedAnnotation == null)
			{
				Log.log(Log.ERROR, "annotationToSave must not be null");
				file.deleteRecordOfID(currentStackRecordID);
				if (noteRecordID > 0)
				{
					file.deleteRecordOfID(noteRecordID);
				}
				
				if (subjectRecordID > 0)
				{
					file.deleteRecordOfID(subjectRecordID);
				}
				
				return null;
			}
			
			// The annotation record is added last, once every record it points to exists, and then
			// the whole file is saved.
			int recordId = file.addRecord(serializedAnnotation);
			bool noProblem = file.save();
			
			if (noProblem)
			{
				// The returned item carries the annotation's record id, which delete and
				// modifyTitle use later.
				return new AnnotationItem(recordId, annotationToSave, subject, note, currentPageImageStack);
			}
			
			//if there is a problem, remove everything we've added in the file
			Log.log(Log.ERROR, "Add annotation: File save error");
			// On a failed save, every record added by this call is removed again, including the
			// annotation record.
			file.deleteRecordOfID(currentStackRecordID);
			if (noteRecordID > 0)
			{
				file.deleteRecordOfID(noteRecordID);
			}
			
			if (subjectRecordID > 0)
			{
				file.deleteRecordOfID(subjectRecordID);
			}
			
			file.deleteRecordOfID(recordId);
			
			return null;
		}
		
		public AnnotationItem addHighlight(int beginPos, int endPos, int pagePos, int pageNumber, string subject, sbyte[] currentPageImageStack, int color)
		{
			// Packs the colour into the effect: the low three bytes of color are reversed into the
			// top three bytes and 15 fills the lowest. For example, 0x123456 becomes 0x5634120F.
			int effect = 15 | ((int) (((uint) (color & 255)) << 24)) | ((int) (((uint) (color & 65280)) << 8)) | ((int) (((uint) (color & 16711680)) >> 8));
			
			// Without a page stack addAnnotation refuses the highlight, so it merges with nothing.
			AnnotationItem[] items = currentPageImageStack == null ? new AnnotationItem[0] : getListOfAnnotationsBetween(beginPos, endPos);
			
			// Applies the same conflict rules as notes in addAnnotation, but to highlights:
			// merging requires the same color rather than the same effect, and re-added remainders
			// keep no note text.
			for (int i = 0; i < items.Length; i++)
			{
				if (items[i].getType() == AnnotationItem.BKM_HIGHLIGHT)
				{
					if ((items[i].getBeginPosition() <= beginPos && items[i].getEndPosition() >= endPos) || (items[i].getBeginPosition() >= beginPos && items[i].getEndPosition() <= endPos))
					{
						//We overlap another highlight
						//The level of knowledge of the library doesn't allow us to do better
						//for the moment
						delete(items[i]);
					}
					else if (items[i].getColor() == color)
					{
						if (items[i].getBeginPosition() <= beginPos)
						{
							beginPos = items[i].getBeginPosition();
							subject = items[i].getTitle() + subject;
						}
						else
						{
							endPos = items[i].getEndPosition();
							subject = subject + items[i].getTitle();
						}
						
						delete(items[i]);
					}
					else
					{
						//create another annotation lower than min(annotation.begin, begin)
						//and another one greater than max(annotation.end, end)
						int beginOfOtherAnnotation;
						int endOfOtherAnnotation;
						
						if (items[i].getBeginPosition() <= beginPos)
						{
							beginOfOtherAnnotation = items[i].getBeginPosition();
							endOfOtherAnnotation = beginPos;
						}
						else
						{
							beginOfOtherAnnotation = endPos;
							endOfOtherAnnotation = items[i].getEndPosition();
						}
						
						// The split-off remainder keeps the old highlight's effect, so its colour
						// survives.
						addAnnotation(beginOfOtherAnnotation, endOfOtherAnnotation, items[i].getPosition(), items[i].getPageNumber(), items[i].getTitle(), null, getStateInfo(items[i]), items[i].getEffect(), AnnotationItem.BKM_HIGHLIGHT);
						delete(items[i]);
					}
				}
			}
			
			// The highlight itself is stored through addAnnotation, whose own loop leaves
			// highlights alone.
			return addAnnotation(beginPos, endPos, pagePos, pageNumber, subject, null, currentPageImageStack, effect, AnnotationItem.BKM_HIGHLIGHT);
		}
		
		public AnnotationItem addNote(int beginPos, int endPos, int pagePos, int pageNumber, string subject, string note, sbyte[] currentPageImageStack)
		{
			// Notes use effect 32 and the selected range [beginPos, endPos].
			return addAnnotation(beginPos, endPos, pagePos, pageNumber, subject, note, currentPageImageStack, 32, AnnotationItem.BKM_NOTE);
		}
		
		public AnnotationItem addPageBookmark(int pos, int pageNumber, string subject, sbyte[] currentPageImageStack)
		{
			// A page bookmark spans a single position. It stores its label in the text slot with
			// no subject, which is the slot getIdOfTitleRecord looks in first.
			return addAnnotation(pos, pos, pos, pageNumber, null, subject, currentPageImageStack, 0, AnnotationItem.BKM_PAGE);
		}
		
		public AnnotationItem addPageNote(int pagePos, int endPagePosition, int pageNumber, string subject, string note, sbyte[] currentPageImageStack)
		{
			// Same as addNote, except the range starts at the page position itself.
			return addAnnotation(pagePos, endPagePosition, pagePos, pageNumber, subject, note, currentPageImageStack, 32, AnnotationItem.BKM_NOTE);
		}
		
		/// <summary>Add an annotation with private format.</summary>
		internal AnnotationItem addReservedAnnotation(int beginPos, int endPos, int pagePos, int pageNumber, string text, string userNote, sbyte[] currentPageImageStack, int bkType)
		{
			// Uses effect 0 and the caller's type; the merge rules in addAnnotation apply only if
			// that type is a page bookmark or a note.
			return addAnnotation(beginPos, endPos, pagePos, pageNumber, text, userNote, currentPageImageStack, 0, bkType);
		}
		
		/// <summary>
		/// Returns true when record 0 is a settings record of this book. A short settings record is
		/// first extended to 64 bytes, keeping its own bytes and taking the rest from a default
		/// record. Any read error counts as false, which makes the constructor rebuild the file.
		/// </summary>
		private bool checkBookSettings(int bookRandomID)
		{
			try
			{
				record0 = file.getRecord(0);
				ByteDataInputStream bdis = new ByteDataInputStream(record0, true);
				if (bdis.readInt() != BPAR)
				{
					Log.log(Log.ERROR, true, "Wrong file format");
					return false;
				}
				
				int size = bdis.readInt();
				if (size < BPAR_LENGTH || record0.Length < (8 + BPAR_LENGTH))
				{
					sbyte[] defaultRecord = getDefault(bookRandomID);
					// Copies at most the declared length plus the header, and never more than the
					// record holds. A 40-byte record declaring 32 keeps bytes 0..39 and takes
					// bytes 40..63 from the default.
					int recCopiedLen = size + 8 > record0.Length?record0.Length:size + 8;
					
					sbyte[] newRecord0 = new sbyte[8 + BPAR_LENGTH];
					Array.Copy((System.Array) record0, 0, (System.Array) newRecord0, 0, recCopiedLen);
					Array.Copy((System.Array) defaultRecord, recCopiedLen, (System.Array) newRecord0, recCopiedLen, (defaultRecord.Length) - recCopiedLen);
					
					this.file.modifyRecordOfID(record0 = newRecord0, 0);
				}
				
				//We now check if the random ID is the right one
				if (getRandomID() != bookRandomID)
				{
					// The random ID ties this file to one book; a mismatch makes the constructor
					// replace the file with a default one.
					Log.log(Log.WARNING, "Random ID doesn\'t match --> mbp recreated");
					return false;
				}
				
				return true;
			}
			catch (System.Exception e)
			{
				Log.log(Log.DEBUG, "Error in reading the .mbp file --> recreated", e);
				return false;
			}
		}
		
		/// <summary>Close this mbp file. Save needed information before closing.</summary>
		public bool close(int currentPos, int currentPage, sbyte[] currentPageImageStack)
		{
			// Without a page stack, only the save is done and the position and page are left
			// unchanged.
			if (currentPageImageStack != null)
			{
				if (file.getRecordCount() <= 0)
				{
					Log.log(Log.ERROR, "must not be!!");
				}
				
				
				// Reuses the page-stack record already linked from the settings record. The first
				// time, a new record is added and its id is written at offset 20.
				int currentStackRecordID = ByteDataInputStream.readInt(record0, OFFSET_STACK_RECORD_ID, true);
				if (currentStackRecordID != NONE)
				{
					file.modifyRecordOfID(currentPageImageStack, currentStackRecordID);
				}
				else
				{	// saving stack id
					currentStackRecordID = file.addRecord(currentPageImageStack);
					ByteDataInputStream.writeInt(record0, OFFSET_STACK_RECORD_ID, true, currentStackRecordID);
				}
				
				// Position, page and stored time are written into the cached record0 bytes.
				ByteDataInputStream.writeInt(record0, OFFSET_CURRENT_POS, true, currentPos);
				ByteDataInputStream.writeInt(record0, OFFSET_CURRENT_PAGE, true, currentPage);
				
				int now = com.amazon.winphone.util.DateTimeUtilities.minutesSinceEpoch();
				ByteDataInputStream.writeInt(record0, OFFSET_TIME, true, ((now + STUCRYPT0) ^ STUCRYPT1));
			}
			// Returns the result of saving the whole file.
			bool noProblemWhenSaving = file.save();
			return noProblemWhenSaving;
		}
		
		private void createDefault(int randomID)
		{
			// Removes every record, annotations included, and makes the default settings record
			// the only one.
			file.deleteAll();
			file.addRecord(record0 = getDefault(randomID));
		}
		
		/// <summary>
		/// Builds a string record: the marker, the byte length of the text, then two bytes per
		/// character, so "abc" gives 8 + 6 = 14 bytes. Returns null on a write error, which makes
		/// addAnnotation refuse the annotation.
		/// </summary>
		private static sbyte[] createStringRecord(string toSaveInStringRecord)
		{
			sbyte[] result;
			int numberOfChar = toSaveInStringRecord.Length;
			int sizeOfRecord = toSaveInStringRecord.Length * 2 + 8;
			MemoryStream buff = null;
			DataOutputStream dos = null;
			try
			{
				buff = new MemoryStream(sizeOfRecord);
				dos = new DataOutputStream(buff);
				
				dos.writeInt(DATA);
				dos.writeInt(sizeOfRecord - 8);
				
				for (int i = 0; i < numberOfChar; i++)
				{
					dos.writeChar(toSaveInStringRecord[i]);
				}
				
				result = System.Array.ConvertAll(buff.ToArray(), b => (sbyte) b);
				// Logs only when the built size differs from the expected one.
				Log.log(Log.ERROR, result.Length != sizeOfRecord, "Size ERROR");
			}
			catch (IOException exception)
			{
				Log.log(Log.ERROR, "Write error", exception);
				result = null;
			}
			finally
			{
				if (dos != null)
				{
					dos.Close();
				}
				else if (buff != null)
				{
					buff.Close();
				}
			}
			
			return result;
		}
		
		/// <summary>
		/// Deletes every annotation in the range whose begin, end, page position and type all
		/// match. The result is that of the last matching delete, or false if none matched.
		/// </summary>
		public override bool delete(AnnotationExport annotationExport)
		{
			bool noProblem = false;
			AnnotationItem[] annotations = getListOfAnnotationsBetween(annotationExport.begin, annotationExport.end);
			for (int i = 0; i < annotations.Length; i++)
			{
				if (annotations[i].getBeginPosition() == annotationExport.begin && annotations[i].getEndPosition() == annotationExport.end && annotations[i].getPosition() == annotationExport.pos && annotations[i].getType() == annotationExport.type)
				{
					noProblem = delete(annotations[i]);
				}
			}
			
			return noProblem;
		}
		
		public override bool delete(AnnotationItem bki)
		{
			return deleteAnnotation(bki.getID());
		}
		
		/// <summary>
		/// Deletes each record linked from the annotation record whose id is not NONE, then the
		/// annotation record itself. An unreadable record or any other failure returns false.
		/// </summary>
		internal bool deleteAnnotation(int id)
		{
			try
			{
				Annotation annotationToDelete = new Annotation(file.getRecordOfId(id));
				
				int idOfRecord = annotationToDelete.getIDOfSubjectRecord();
				if (idOfRecord != NONE)
				{
					file.deleteRecordOfID(idOfRecord);
				}
				
				idOfRecord = annotationToDelete.getIDOfTextRecord();
				if (idOfRecord != NONE)
				{
					file.deleteRecordOfID(idOfRecord);
				}
				
				idOfRecord = annotationToDelete.getIDOfStackRecord();
				if (idOfRecord != NONE)
				{
					file.deleteRecordOfID(idOfRecord);
				}
				// reserved
				idOfRecord = annotationToDelete.getIDOfRawDataRecord();
				if (idOfRecord != NONE)
				{
					file.deleteRecordOfID(idOfRecord);
				}
				// reserved
				idOfRecord = annotationToDelete.getIDOfSecondaryBKRecord();
				if (idOfRecord != NONE)
				{
					file.deleteRecordOfID(idOfRecord);
				}
				// reserved
				idOfRecord = annotationToDelete.getIDOfUrlRecord();
				if (idOfRecord != NONE)
				{
					file.deleteRecordOfID(idOfRecord);
				}
				// reserved
				idOfRecord = annotationToDelete.getIDOfUrlencRecord();
				if (idOfRecord != NONE)
				{
					file.deleteRecordOfID(idOfRecord);
				}
				
				file.deleteRecordOfID(id);
				
				return true;
			}
			catch (System.Exception e)
			{
				Log.log(Log.ERROR, "error in deleting bookmark", e);
				return false;
			}
		}
		
		/// <summary>
		/// NONE as the end bound makes getListOfAnnotationsBetween return every supported
		/// annotation, whatever its range.
		/// </summary>
		public override AnnotationItem[] getAll()
		{
			return getListOfAnnotationsBetween(0, NONE);
		}
		
		/// <summary>
		/// Copies every field of the item into a plain export, the reverse of what add takes apart.
		/// </summary>
		public override AnnotationExport getAnnotationExport(AnnotationItem annotation)
		{
			AnnotationExport exp = new AnnotationExport();
			
			exp.begin = annotation.getBeginPosition();
			exp.end = annotation.getEndPosition();
			exp.pos = annotation.getPosition();
			exp.page = annotation.getPageNumber();
			exp.effect = annotation.getEffect();
			exp.type = annotation.getType();
			exp.subject = annotation.getSubject();
			exp.text = annotation.getText();
			exp.state = annotation.getState();
			
			return exp;
		}
		
		/// <summary>
		/// Builds the 64-byte default settings record from sixteen ints: the random ID at offset
		/// 32, no page-stack record (-1 at offset 20), last position 0 and last page 1.
		/// </summary>
		private sbyte[] getDefault(int randomID)
		{
			MemoryStream buff = null;
			DataOutputStream dos = null;
			sbyte[] data;
			try
			{
				buff = new MemoryStream();
				dos = new DataOutputStream(buff);
				try
				{
					dos.writeInt(BPAR);
					dos.writeInt(BPAR_LENGTH);
					dos.writeInt(- 1);
					dos.writeInt(0);
					dos.writeInt(1);
					dos.writeInt(- 1);
					dos.writeInt(- 1);
					dos.writeInt(127);
					dos.writeInt(randomID);
					
					int now = com.amazon.winphone.util.DateTimeUtilities.minutesSinceEpoch();
					dos.writeInt((now + STUCRYPT0) ^ STUCRYPT1);
					
					dos.writeInt(- 1);
					dos.writeInt(- 1);
					dos.writeInt(- 1);
					dos.writeInt(- 1);
					
					dos.writeInt(0);
					dos.writeInt(0);
				}
				catch (IOException exception)
				{
					Log.log(Log.ERROR, "Write error", exception);
				}
				
				
				// Only logs if the record is not the expected 8 + BPAR_LENGTH bytes.
				Log.log(Log.ERROR, buff.ToArray().Length != 64, "bad MBP File implementation");
				
				data = System.Array.ConvertAll(buff.ToArray(), b => (sbyte) b);
			}
			finally
			{
				if (dos != null)
				{
					dos.Close();
				}
				else if (buff != null)
				{
					buff.Close();
				}
			}
			return data;
		}
		
		/// <summary>
		/// Returns the id of the record shown as the annotation's title: the text record when there
		/// is one, otherwise the subject record.
		/// </summary>
		private int getIdOfTitleRecord(Annotation annotation)
		{
			int bookmarkID = annotation.getIDOfTextRecord();
			
			if (bookmarkID < 0)
			{
				bookmarkID = annotation.getIDOfSubjectRecord();
			}
			
			Log.log(Log.ERROR, bookmarkID <= 0, "Big ERROR : No Text");
			
			return bookmarkID;
		}
		
		/// <summary>Return the number of the last displayed page</summary>
		public int getLastOpenedPageNumber()
		{
			// Read straight from the cached settings record, so it gives the value from the last
			// close or from the file as loaded.
			return ByteDataInputStream.readInt(record0, OFFSET_CURRENT_PAGE, true);
		}
		
		/// <summary>Return the position of the last opened page</summary>
		public int getLastOpenedPagePosition()
		{
			return ByteDataInputStream.readInt(record0, OFFSET_CURRENT_POS, true);
		}
		
		/// <summary>Return the image info of the last opened page</summary>
		public sbyte[] getLastOpenedPageStackInformation()
		{
			int currentStackRecordID = ByteDataInputStream.readInt(record0, OFFSET_STACK_RECORD_ID, true);
			// NONE means no page stack has been saved yet, as in a freshly created default record.
			if (currentStackRecordID == NONE)
			{
				return null;
			}
			
			return file.getRecordOfId(currentStackRecordID);
		}
		
		/// <summary>Return all the annotations between begin and end.</summary>
		public AnnotationItem[] getListOfAnnotationsBetween(int begin, int end)
		{
			// Scans records from the last one down and stops at the first record that does not
			// start with the annotation marker, so only the final run of annotation records is
			// read. The settings record at index 0 also stops the scan.
			int count;
			List<AnnotationItem> result = new List<AnnotationItem>();
			bool everything = end == NONE;
			
			try
			{
				int count2 = this.file.getRecordCount();
				while (count2 > 0)
				{
					count2--;
					sbyte[] anaRecord = file.getRecord(count2);
					ByteDataInputStream bdis = new ByteDataInputStream(anaRecord, true);
					if (bdis.readInt() != Annotation.BKMK)
					{
						break;
					}
					
					Annotation annotation = new Annotation(anaRecord);
					if (AnnotationItem.isTypeSupported(annotation.getType()))
					{
						// The range test is inclusive at both ends: with begin 10 and end 20, an
						// annotation at [20,30] is included and one at [21,30] is not.
						if (everything || (annotation.getBegin() <= end && annotation.getEnd() >= begin))
						{
							int recordId;
							string textOfBookmark = null;
							string titleOfBookmark = null;
							
							recordId = this.file.getIDOfRecord(count2);
							
							int textRecordId = annotation.getIDOfSubjectRecord();
							if (textRecordId != NONE)
							{
								titleOfBookmark = getStringRecord(this.file.getRecordOfId(textRecordId));
							}
							
							textRecordId = annotation.getIDOfTextRecord();
							if (textRecordId != NONE)
							{
								textOfBookmark = getStringRecord(this.file.getRecordOfId(textRecordId));
							}
							
							// Annotations with neither a subject nor a text are left out.
							if (textOfBookmark != null || titleOfBookmark != null)
							{
								result.Add(new AnnotationItem(recordId, annotation, titleOfBookmark, textOfBookmark, getStateInfo(recordId)));
							}
						}
					}
				}
			}
			catch (Annotation.NotAnAnnotationException)
			{
			}
			catch (System.Exception exception)
			{
				// Any other failure while reading wipes the file back to a default settings
				// record, keeping the current random ID, and returns null instead of an array.
				int currentRandomID = getRandomID();
				Log.log(Log.DEBUG, "Error in the bookmark part of the .mbp file --> recreated", exception);
				Log.log(Log.ERROR, currentRandomID == 0, "real random ID of the book ?");
				createDefault(currentRandomID);
				return null;
			}
			
			// The list was built from the end backwards, so copying it in reverse returns the
			// annotations in record order.
			count = result.Count;
			AnnotationItem[] tabResult = new AnnotationItem[count];
			for (int i = 0; i < count; i++)
			{
				tabResult[i] = (AnnotationItem) (result[(count - 1) - i]);
			}
			return tabResult;
		}
		
		/// <summary>Return the current random ID</summary>
		public int getRandomID()
		{
			// The random ID is the ninth int of the settings record, at byte 32.
			return ByteDataInputStream.readInt(record0, 32, true);
		}
		
		/// <summary>Return the stack information of the page where the viewer was</summary>
		public sbyte[] getStateInfo(AnnotationItem bki)
		{
			return getStateInfo(bki.getID());
		}
		
		/// <summary>
		/// Returns the page-stack record linked from the annotation with this record id, or null if
		/// that annotation record cannot be read.
		/// </summary>
		private sbyte[] getStateInfo(int id)
		{
			Annotation annotation;
			
			try
			{
				annotation = new Annotation(file.getRecordOfId(id));
			}
			catch (System.Exception)
			{
				Log.log(Log.ERROR, "why read error ?");
				return null;
			}
			
			return file.getRecordOfId(annotation.getIDOfStackRecord());
		}
		
		/// <summary>Return the string from the string record</summary>
		private static string getStringRecord(sbyte[] record)
		{
			// Reads the format written by createStringRecord; a record with any other leading int
			// is rejected with an IOException.
			ByteDataInputStream stream = new ByteDataInputStream(record, true);
			if (stream.readInt() != DATA)
			{
				throw new System.IO.IOException("record not good formated");
			}
			
			int sizeToRead = stream.readInt();
			return stream.readStringUTF16BE(sizeToRead);
		}
		
		public override bool modifyTitle(AnnotationItem annotationItem, string newTitle)
		{
			try
			{
				// Only the string record is rewritten; the annotation record keeps pointing at the
				// same id.
				int titleRecordOfID = getIdOfTitleRecord(new Annotation(file.getRecordOfId(annotationItem.getID())));
				
				// Ids of zero or below are treated as having no title record, and false is
				// returned.
				if (titleRecordOfID > 0)
				{
					file.modifyRecordOfID(createStringRecord(newTitle), titleRecordOfID);
					annotationItem.setTitle(newTitle);
					
					return true;
				}
			}
			catch (Annotation.NotAnAnnotationException)
			{
				Log.log(Log.ERROR, "must not be");
			}
			
			return false;
		}
		
		override public bool saveFile() {
			// Saves the record store and returns whether that succeeded.
			return file.save();
		}
	}
}
