/*
 * Keeps a journal of annotations (bookmarks, last-read positions and notes) grouped by book,
 * writes it as an XML file and rebuilds it from that file at construction. Changes arrive through
 * annotationChanged, which clones the book and annotation and files them under an entry matched by
 * ASIN. getJournal renders every entry as XML, and serialize replaces the file with that text.
 * Loading wires a SAX describer tree whose callbacks fill shared template objects, collect clones
 * into bookData, and replay them through annotationChanged for each book element. The sync-enabled
 * flag is read from settings when loading and saved back on serialize.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using com.amazon.foundation.util;
using com.amazon.foundation.util.Internal;
using com.amazon.foundation.Internal.parser.xml;
using com.amazon.kcp.reader;
using com.amazon.kcp.reader.models;
using com.amazon.kcp.reader.models.Internal;
using com.amazon.system.io;
using com.amazon.system.io.Internal;
using com.amazon.winphone.util;
using com.selvano.common.library.reader;
using com.selvano.common.log;

namespace com.amazon.kcp.application
{
	/**
	 ** This implementation of AnnotationCache handles a single book. If we need to handle multiple
	 ** books, we need to make it a container of (bookData, journal) pairs.
	 **/
	public class AnnotationCache : IAnnotationCache, IAnnotationUpdateHandler
	{
		/// <summary>
		/// Settings key for syncAnnotations; deserialize reads it with true as the fallback and
		/// serialize writes it back.
		/// </summary>
		public const string DEFAULTS_IS_SYNC_ENABLED = "autoSyncEnabled";
		
		/// <summary>
		/// Scratch list filled while one book element is parsed; the book node's code-0 callback
		/// clears it and its code-2 callback replays it into books.
		/// </summary>
		private class BookData
		{
			private List<SerializedAnnotationData> annotationDataList = new List<SerializedAnnotationData>();
			
			public void emptyAnnotations()
			{
				annotationDataList.Clear();
			}
			
			public List<SerializedAnnotationData> getAnnotations()
			{
				return annotationDataList;
			}
		}
		/// <summary>
		/// Annotation that can be filled from XML attribute strings and copied out of the parser's
		/// reusable template.
		/// </summary>
		private class SerializedAnnotationData : CMBPAnnotationData
		{
			public SerializedAnnotationData(AnnotationExport annotationExport) : base(annotationExport)
			{

			}
			
			/// <summary>
			/// Copies every export field plus action and time into a new object, so the result
			/// shares no export with the template that later elements keep overwriting.
			/// </summary>
			public SerializedAnnotationData cloneModel()
			{
				AnnotationExport annotationExport = new AnnotationExport()
				{
					begin = this.annotation.begin,
					effect = this.annotation.effect,
					end = this.annotation.end,
					page = this.annotation.page,
					pos = this.annotation.pos,
					subject = this.annotation.subject,
					state = this.annotation.state,
					text = this.annotation.text,
					type = this.annotation.type
				};

				SerializedAnnotationData clone = new SerializedAnnotationData(annotationExport);
				clone.setAction(this.getAction());
				clone.setTime(this.getTime());
				return clone;
			}
			
			/// <summary>
			/// Maps the XML action word to the numeric code that buildAnnotationSpecificTag turns
			/// back into the same word.
			/// </summary>
			public void setAction(String action)
			{
				int actionInt;
				if (action.CompareTo("create") == 0)
				{
					actionInt = 0;//CREATE;
				}
				else if (action.CompareTo("modify") == 0)
				{
					actionInt = 1;//MODIFY;
				}
				else if (action.CompareTo("delete") == 0)
				{
					actionInt = 2;//DELETE;
				}
				else
				{
					// An unrecognised action raises an assertion and then falls back to the create
					// code.
					Log.logAssert(false, "Forgot to handle a new action type in SerializedAnnotationData::setAction");
					actionInt = 0;//CREATE;
				}
				setAction(actionInt);
			}

			public void setTimestamp(String timestamp)
			{
				setTime(timestampToTime(timestamp));
			}

			/** Input: timestamp of form: 1970-01-01T00:00:00. Output: time milliseconds since epoch */
			public static long timestampToTime(string timestamp)
			{
				
				// Fields are read at fixed character offsets (year 0–3, month 5–6, day 8–9, hour
				// 11–12, minute 14–15, second 17–18); the separators between them are never
				// checked.
				int year = Convert.ToInt32(timestamp.Substring(0, 4));	
				int month = Convert.ToInt32(timestamp.Substring(5, 2));
				int day = Convert.ToInt32(timestamp.Substring(8, 2));
				int hour = Convert.ToInt32(timestamp.Substring(11, 2));
				int minute = Convert.ToInt32(timestamp.Substring(14, 2));
				int second = Convert.ToInt32(timestamp.Substring(17, 2));

				DateTime t = new DateTime(year, month, day, hour, minute, second);
				return DateTimeUtilities.ConvertToUnixMilliseconds(t);
			}
			
			/**
			 * Input: time milliseconds since epoch. Output: timestamp of form: 1970-01-01T00:00:00
			 */
			public static String timeToTimestamp(long time)
			{
				// Builds the same fixed layout that timestampToTime parses, so a written timestamp
				// reads back to the same whole second.
				StringBuilder sb = new StringBuilder();
				DateTime t = DateTimeUtilities.ConvertUnixMillisecondsToDateTime(time);
				sb.Append(zeroPadding(t.Year));
				sb.Append("-");
				sb.Append(zeroPadding(t.Month));
				sb.Append("-");
				sb.Append(zeroPadding(t.Day));
				sb.Append("T");
				sb.Append(zeroPadding(t.Hour));
				sb.Append(":");
				sb.Append(zeroPadding(t.Minute));
				sb.Append(":");
				sb.Append(zeroPadding(t.Second));
				return sb.ToString();
			}

			/// <summary>
			/// Pads single digits only, so 7 becomes "07" and 12 stays "12"; a four-digit year
			/// passes through unchanged.
			/// </summary>
			private static string zeroPadding(int value)
			{
				if (value < 10)
				{
					string prefix = "0";
					return prefix + Convert.ToString(value);
				}
				return Convert.ToString(value);
			}
		}
		
		/// <summary>
		/// Only one scratch list exists, so book elements must be parsed one after another, each
		/// cleared and replayed before the next.
		/// </summary>
		BookData bookData = new BookData();

		private PersistentSettingsHelper appSettings;

		private IFileConnectionFactory fileSystem;
		private String path;

		/// <summary>
		/// Maps each cloned book to a Set of cloned annotations; annotationChanged finds entries by
		/// comparing ASINs, not by key equality.
		/// </summary>
		private Hashtable<IBookData, Set> books = new Hashtable<IBookData,Set>();

		/// <summary>
		/// Defaults to true until deserialize loads the stored setting.
		/// </summary>
		private bool syncAnnotations = true;
		
		
		public AnnotationCache(String path, IFileConnectionFactory fileSystem, PersistentSettingsHelper appSettings)
		{
			this.path = path;
			this.fileSystem = fileSystem;
			this.appSettings = appSettings;
			
			// Loading happens in the constructor, so the journal already holds the persisted
			// annotations when construction returns.
			deserialize(path);
		}
		
		/// <summary>
		/// Ignores calls where either argument is null; otherwise merges one annotation into the
		/// journal for its book.
		/// </summary>
		public void annotationChanged(IBookData srcBook, IAnnotationData srcAnnotation)
		{
			if (srcBook != null && srcAnnotation != null)
			{
				// Clones are stored so that later changes by the caller to its own book or
				// annotation objects do not alter journal entries.
				IBookData book = srcBook.clone();
				IAnnotationData annotation = (IAnnotationData) srcAnnotation.clone();
				
				// see if there is already an entry for this book
				System.Collections.IEnumerator enumerator = books.Keys.GetEnumerator();
				IBookData matchingBook = null;
				// A book without an ASIN skips the search, so it always gets a new entry of its
				// own.
				if (book.getAsin() != null)
				{
					while (enumerator.MoveNext())
					{
						matchingBook = (IBookData) enumerator.Current;
						if (matchingBook.getAsin() != null && matchingBook.getAsin().CompareTo(book.getAsin()) == 0)
						{
							break;
						}
						// Resetting on every miss means matchingBook is non-null after the loop
						// only when the loop ended on a match.
						matchingBook = null;
					}
				}
				
				if (matchingBook == null)
				{
					Set annotations = new com.amazon.foundation.util.Internal.HashSet();
					annotations.add(annotation);
					books[book] = annotations;
				}
				else
				{
					Set annotations = books[matchingBook];
					// A new last-read (type 3) annotation replaces the existing one, so each book
					// keeps at most one; the break right after remove stops iterating a set that
					// has just changed.
					if (annotation.getType() == 3)
					{
						Iterator it = annotations.iterator();
						while (it.hasNext())
						{
							IAnnotationData a = (IAnnotationData) it.next();
							if (a.getType() == 3)
							{
								annotations.remove(a);
								a = null;
								break;
							}
						}
					}
					annotations.add(annotation);
				}
				book = null;
			}
		}
		/// <summary>
		/// Builds one self-contained element: the type picks the tag name, the attributes come from
		/// the annotation, and only a note (type 1) carries a body and a closing tag.
		/// </summary>
		private String buildAnnotationSpecificTag(IAnnotationData annotation)
		{
			StringBuilder sb = new StringBuilder();

			if (annotation.getType() == 0)
			{
				sb.Append("<bookmark");
			}
			else if (3 == annotation.getType())
			{
				sb.Append("<last_read");
			}
			else if (1 == annotation.getType())
			{
				sb.Append("<note");
			}
			
			sbyte[] state = annotation.getState();
			StringBuilder bldr = new StringBuilder();
			for (int index = 0; state != null && index < state.Length; index++)
			{
				// Each byte becomes two uppercase hex digits using the sbyte's own width, so a
				// state of {10, -1} becomes "0AFF".
				bldr.Append(state[index].ToString("X2").ToUpper()); // two hex digits
			}
			// The assertion also fires when state is null, because the loop then writes nothing.
			Log.logAssert((state != null && (state.Length * 2) == bldr.Length), "bad serialization of the state");
			
			// Last-read elements carry no action attribute; the other types write the action code
			// back as create, modify or delete.
			if (3 != annotation.getType())
			{
				if (annotation.getAction() == 0)
				{
					sb.Append(" action=\"create\"");
				}
				else if (1 == annotation.getAction())
				{
					sb.Append(" action=\"modify\"");
				}
				else if (2 == annotation.getAction())
				{
					sb.Append(" action=\"delete\"");
				}
			}
			
			sb.Append(" begin=\"" + annotation.getBegin() + "\"");
			sb.Append(" pos=\"" + annotation.getPos()+ "\"");
			sb.Append(" state=\"" + bldr.ToString()+ "\""); 
			sb.Append(" timestamp=\"" + SerializedAnnotationData.timeToTimestamp(annotation.getTime())+ "\""); 
			
			if (annotation.getType() == 0)
			{
				sb.Append("/>");
			}
			else if (3 == annotation.getType())
			{
				sb.Append("/>");
			}
			else if (1 == annotation.getType())
			{
				// Note text goes between the tags with XML markup characters escaped.
				sb.Append(">" + escapeXmlText(annotation.getUserText()) + "</note>");
			}

			return sb.ToString();
		}

		/// <summary>
		/// Ampersands are replaced first so the entities added for &lt; and &gt; are not escaped a
		/// second time; "a&lt;b&amp;c" becomes "a&amp;lt;b&amp;amp;c". A null text stays null, and
		/// concatenating null into the note adds no characters.
		/// </summary>
		private static String escapeXmlText(String text)
		{
			if (text == null)
			{
				return text;
			}
			return text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
		}

		/// <summary>
		/// Wraps every annotation of one book in a book element; the type attribute is always
		/// written as EBOK, whatever the book reports.
		/// </summary>
		private String buildBookTag(IBookData book, Set annotations)
		{
			String bookTag = "<book guid=\"" + book.getGuid() + "\"" + " key=\"" + book.getAsin() + "\"" + " type=\"EBOK\"" + " version=\"" + book.getVersion() + "\">";

			Iterator it = annotations.iterator();
			while (it.hasNext())
			{
				bookTag += buildAnnotationSpecificTag((IAnnotationData) it.next());
			}
			bookTag += "</book>";
			return bookTag;
		}

		/// <summary>
		/// Skips a null or empty path, so no file-system call is made without a target.
		/// </summary>
		private void deletePersistedFileIfExists()
		{
			if (path != null && path.Length > 0 && FileSystemHelper.exists(fileSystem, path))
			{
				FileSystemHelper.deleteFile(fileSystem, path);
			}
		}
		
		/// <summary>
		/// Replays the parsed annotations under the shared item; annotationChanged clones item, so
		/// reusing one MBPBookData for every book element leaves earlier entries unchanged.
		/// </summary>
		private void deserialize(MBPBookData item)
		{
			List<AnnotationCache.SerializedAnnotationData> annList = this.bookData.getAnnotations();
			
			
			for (int i = 0; i < annList.Count; i++)
			{
				AnnotationCache.SerializedAnnotationData tempAnnotation = annList[i];
				
				annotationChanged(item, tempAnnotation);
				
			}
			
		}
		
		/// <summary>
		/// Restores the sync flag, then, if the file exists, describes the expected XML shape as a
		/// node tree, reads the whole file and feeds it to a SAX parser whose callbacks rebuild
		/// books.
		/// </summary>
		private void deserialize(String path)
		{
			syncAnnotations = appSettings.get(DEFAULTS_IS_SYNC_ENABLED, true);

			IFileInputStream istream = null;

			// A missing file leaves istream null, so a first run starts with an empty journal and
			// only the sync flag is restored.
			if ((null != path) && (fileSystem.openFile(path).exists()))
			{
				istream = FileSystemHelper.openFileInputStream(fileSystem, path);
			}
			
			if (istream != null)
			{
				
				SAXDescriberHandler describerHandler = new SAXDescriberHandler();
				
				bool ok = true;
				SAXDescriberNode rootNode = null;
				if(ok)
				{
					SAXDescriberNode rootNodeLeft = describerHandler.getRootNode().getNewChild();
					rootNode = rootNodeLeft;

					if(rootNodeLeft != null && rootNode != null)
					{
						ok = rootNode.setName("annotations");
					}
					else
					{
						ok = false;
					}
				}
				
				SAXDescriberNode bookNode = null;

				// One template book that the book attribute mappings overwrite for each book
				// element.
				MBPBookData item = new MBPBookData(null, null);

				if (rootNode != null)
				{
					ok &= ((bookNode = rootNode.getNewChild()) != null);
				}
				
				if (ok && bookNode != null && bookNode.setName("book") && bookNode != null)
				{
					// The code-2 callback replays the scratch list into books through the
					// item-taking deserialize overload.
					if(bookNode.setTagCallback(2, new com.amazon.foundation.Internal.GenericCallback(delegate()
					{
						deserialize(item);
					}))
					&& bookNode != null)
					{
						// The code-0 callback empties the scratch list so annotations from one
						// book are not replayed under the next.
						if(bookNode.setTagCallback(0, new com.amazon.foundation.Internal.GenericCallback(delegate()
						{
							bookData.emptyAnnotations();
						}))
						&& bookNode != null)
						{
							if(bookNode.addAttributeMapping("guid", new com.amazon.foundation.Internal.StringValueMapping(delegate(string value)
							{
								item.setGuid(value);
							}))
							&& bookNode != null)
							{
								if(bookNode.addAttributeMapping("key", new com.amazon.foundation.Internal.StringValueMapping(delegate(string value)
								{
									item.setAsin(value);
								}))
								&& bookNode != null)
								{
									if(bookNode.addAttributeMapping("type", new com.amazon.foundation.Internal.StringValueMapping(delegate(string value)
									{
										item.setType(value);
									}))
									&& bookNode != null)
									{
										ok = bookNode.addAttributeMapping("version", new com.amazon.foundation.Internal.StringValueMapping(delegate(string value)
										{
											// Convert.ToInt32 throws FormatException on a
											// non-numeric version value.
											item.setVersion(Convert.ToInt32(value));
										}));
									}
									else
									{
										ok = false;
									}
								}
								else
								{
									ok = false;
								}
							}
							else
							{
								ok = false;
							}
						}
						else
						{
							ok = false;
						}
					}
					else
					{
						ok = false;
					}
				}
				else
				{
					ok = false;
				}

				SAXDescriberNode bookmarkNode = null;

				// A single template object that receives the attributes of every bookmark element
				// in turn.
				AnnotationCache.SerializedAnnotationData bookmark = new AnnotationCache.SerializedAnnotationData(new AnnotationExport());

				if (bookNode != null)
				{
					ok &= ((bookmarkNode = bookNode.getNewChild()) != null);
				}
				
				if (ok && bookmarkNode != null && bookmarkNode.setName("bookmark") && bookmarkNode != null)
				{
					if(bookmarkNode.setTagCallback(2, new com.amazon.foundation.Internal.GenericCallback(delegate()
					{
						// Cloning is required: storing the template itself would make every list
						// entry the same object, holding the last bookmark's values.
						this.bookData.getAnnotations().Add(bookmark.cloneModel());
					})))
					{
						ok = true;
					}
					else
					{
						ok = false;
					}
				}
				else
				{
					ok = false;
				}

				// The type is set on the template before parsing starts, so every element read
				// through this node is marked as a bookmark.
				bookmark.setType(0);

				if (ok && bookmarkNode != null)
				{
					if(bookmarkNode.addAttributeMapping("action", new com.amazon.foundation.Internal.StringValueMapping(delegate(string value)
					{
						bookmark.setAction(value);
					}))
					&& bookmarkNode != null)
					{
						if(bookmarkNode.addAttributeMapping("begin", new com.amazon.foundation.Internal.StringValueMapping(delegate(string value)
						{
							bookmark.setBegin(Convert.ToInt32(value));
						}))
						&& bookmarkNode != null)
						{
							if(bookmarkNode.addAttributeMapping("pos", new com.amazon.foundation.Internal.StringValueMapping(delegate(string value)
							{
								bookmark.setPos(Convert.ToInt32(value));
							}))
							&& bookmarkNode != null)
							{
								if(bookmarkNode.addAttributeMapping("state", new com.amazon.foundation.Internal.StringValueMapping(delegate(string value)
								{
									bookmark.setState(value);
								}))
								&& bookmarkNode != null)
								{
									ok = bookmarkNode.addAttributeMapping("timestamp", new com.amazon.foundation.Internal.StringValueMapping(delegate(string value)
									{
										bookmark.setTimestamp(value);
									}));
								}
								else
								{
									ok = false;
								}
							}
							else
							{
								ok = false;
							}
						}
						else
						{
							ok = false;
						}
					}
					else
					{
						ok = false;
					}
				}
				else
				{
					ok = false;
				}

				SAXDescriberNode lastreadNode = null;

				// Reused for every last_read element in the same way as the bookmark template.
				AnnotationCache.SerializedAnnotationData lastread = new AnnotationCache.SerializedAnnotationData(new AnnotationExport());

				if (bookNode != null)
				{
					ok &= ((lastreadNode = bookNode.getNewChild()) != null);
				}
				
				if (ok && lastreadNode != null && lastreadNode.setName("last_read") && lastreadNode != null)
				{
					if(lastreadNode.setTagCallback(2, new com.amazon.foundation.Internal.GenericCallback(delegate()
					{
						this.bookData.getAnnotations().Add(lastread.cloneModel());
					})))
					{
						ok = true;
					}
					else
					{
						ok = false;
					}
				}
				else
				{
					ok = false;
				}
				
				// Marks the template as type 3, the type that annotationChanged keeps to one per
				// book.
				lastread.setType(3);

				if (ok && lastreadNode != null)
				{
					if(lastreadNode.addAttributeMapping("action", new com.amazon.foundation.Internal.StringValueMapping(delegate(string value)
					{
						lastread.setAction(value);
					}))
					&& lastreadNode != null)
					{
						if(lastreadNode.addAttributeMapping("begin", new com.amazon.foundation.Internal.StringValueMapping(delegate(string value)
						{
							lastread.setBegin(Convert.ToInt32(value));
						}))
						&& lastreadNode != null)
						{
							if(lastreadNode.addAttributeMapping("pos", new com.amazon.foundation.Internal.StringValueMapping(delegate(string value)
							{
								lastread.setPos(Convert.ToInt32(value));
							}))
							&& lastreadNode != null)
							{
								if(lastreadNode.addAttributeMapping("state", new com.amazon.foundation.Internal.StringValueMapping(delegate(string value)
								{
									lastread.setState(value);
								}))
								&& lastreadNode != null)
								{
									ok = lastreadNode.addAttributeMapping("timestamp", new com.amazon.foundation.Internal.StringValueMapping(delegate(string value)
									{
										lastread.setTimestamp(value);
									}));
								}
								else
								{
									ok = false;
								}
							}
							else
							{
								ok = false;
							}
						}
						else
						{
							ok = false;
						}
					}
					else
					{
						ok = false;
					}
				}
				else
				{
					ok = false;
				}

				SAXDescriberNode noteNode = null;

				// Reused for every note element in the same way as the bookmark template.
				AnnotationCache.SerializedAnnotationData note = new AnnotationCache.SerializedAnnotationData(new AnnotationExport());

				if (bookNode != null)
				{
					ok &= ((noteNode = bookNode.getNewChild()) != null);
				}
				if (ok && noteNode != null && noteNode.setName("note") && noteNode != null)
				{
					if(noteNode.setTagCallback(2, new com.amazon.foundation.Internal.GenericCallback(delegate()
					{
						this.bookData.getAnnotations().Add(note.cloneModel());
					})))
					{
						ok = true;
					}
					else
					{
						ok = false;
					}
				}
				else
				{
					ok = false;
				}

				note.setType(1);

				if (ok && noteNode != null)
				{
					// The element's text content becomes the note's user text, which is the body
					// buildAnnotationSpecificTag writes between the note tags.
					if(noteNode.setContentMapping(new com.amazon.foundation.Internal.StringValueMapping(delegate(string value)
					{
						note.setUserText(value);
					}))
					&& noteNode != null)
					{
						if(noteNode.addAttributeMapping("action", new com.amazon.foundation.Internal.StringValueMapping(delegate(string value)
						{
							note.setAction(value);
						}))
						&& noteNode != null)
						{
							if(noteNode.addAttributeMapping("begin", new com.amazon.foundation.Internal.StringValueMapping(delegate(string value)
							{
								note.setBegin(Convert.ToInt32(value));
							}))
							&& noteNode != null)
							{
								if(noteNode.addAttributeMapping("pos", new com.amazon.foundation.Internal.StringValueMapping(delegate(string value)
								{
									note.setPos(Convert.ToInt32(value));
								}))
								&& noteNode != null)
								{
									if(noteNode.addAttributeMapping("state", new com.amazon.foundation.Internal.StringValueMapping(delegate(string value)
									{
										note.setState(value);
									}))
									&& noteNode != null)
									{
										ok = noteNode.addAttributeMapping("timestamp", new com.amazon.foundation.Internal.StringValueMapping(delegate(string value)
										{
											note.setTimestamp(value);
										}));
									}
									else
									{
										ok = false;
									}
								}
								else
								{
									ok = false;
								}
							}
							else
							{
								ok = false;
							}
						}
						else
						{
							ok = false;
						}
					}
					else
					{
						ok = false;
					}
				}
				else
				{
					ok = false;
				}
				
				// read all the contents
				long size = 0;
				byte[] buf = null;
				
				try
				{
					size = istream.size();
					// buf is sized from a long while Read takes an int count, so a file must stay
					// below int.MaxValue bytes.
					Log.logAssert(size < int.MaxValue, "The size of the sync Metadata file exceed max integer value");
					buf = new byte[size];
					istream.Read(buf, 0, (int)size);
				}
				catch (System.IO.IOException ex)
				{
					Log.log(Log.ERROR, "Synch metat data error", ex);
				}
				finally
				{
					try
					{
						istream.Close();
					}
					catch (System.IO.IOException ex)
					{
						Log.log(Log.ERROR, "Close file error", ex);
					}
				}
				
				SAXParser parser = new SAXParser(describerHandler);
				parser.initialize();
				
				if (buf != null)
				{
					// The bytes are decoded as UTF-8, the same encoding serialize writes, and
					// passed to the parser as a single chunk; the mappings and callbacks
					// registered above act on this text.
					parser.write(global::System.Text.Encoding.UTF8.GetString(buf, 0, buf.Length).ToCharArray());
				}
				
				parser.close();

				// A failure while wiring the node tree is only logged; parsing still ran with
				// whatever nodes were set up.
				if (!ok)
				{
					Log.log(Log.ERROR, "not okay in deserialization");
				}
				
			}
		}

		///<summary>Are two serialized journals identical if we ignore the journal timestamp? The journal timestamp
		///is just the time that the journal was created.</summary>
		public bool equalsIgnoreJournalTimestamp(String journal)
		{
			String local = getJournal();
			if (journal == null || local == null)
			{
				return false;
			}
			// The first 45 characters are the opening tag up to its timestamp: 24 for the tag
			// start and attribute name, 19 for the timestamp and 2 for the closing quote and
			// bracket. Cutting them compares only the book content.
			local = local.Substring(45, (local.Length - 45) - 0);
			journal = journal.Substring(45, (journal.Length - 45) - 0);
			return (local.CompareTo(journal) == 0);
		}

		///<summary>Create a string representation of the tree by serializing the xml structure.</summary>
		public String getJournal()
		{
			// The root timestamp is the current time, so two calls differ in that attribute even
			// when the content is the same; equalsIgnoreJournalTimestamp skips it for that reason.
			String annotation = "<annotations timestamp=\"";
			annotation += SerializedAnnotationData.timeToTimestamp(DateTimeUtilities.millisecondsSinceEpoch()) + "\">";
			foreach (IBookData bookData in books.Keys)
			{
				Set annotations = books[bookData];
				annotation += buildBookTag(bookData, annotations);
			}
			return annotation + "</annotations>";
		}
		
		///<summary>Is this journal empty?</summary>
		public bool isEmpty()
		{
			// Counts book entries, not annotations, so a book whose set has been emptied still
			// makes the journal non-empty.
			return (books.Count <= 0);
		}
		
		/**
		 * Gets the flag to decide whether sync annotations(e.g. notes and bookmarks) for a
		 * particular book(the current book in the paged viewer).
		 */
		public bool isSyncAnnotationsOn()
		{
			return syncAnnotations;
		}
		
		///<summary>Empty any journal that we may be representing.</summary>
		public void resetJournal()
		{
			// Clears every annotation set and the map, then deletes the file so the next
			// construction does not reload the discarded entries.
			System.Collections.IEnumerator annotationenEnumerator = books.Values.GetEnumerator();
			while (annotationenEnumerator.MoveNext())
			{
				Set annotationen = (Set)annotationenEnumerator.Current;
				annotationen.clear();
			}
			books.Clear();
			deletePersistedFileIfExists();
		}

		///<summary>Write this snapshop as an xml file so we can reconstitute it later when another
		///app reinstantiates us.</summary>
		public void serialize()
		{
			// The sync flag is stored before the path check, so it is saved even when the path is
			// empty and no file is written.
			appSettings.set(DEFAULTS_IS_SYNC_ENABLED, syncAnnotations);
			
			Log.logAssert(path.Length != 0, "Path file not valid !");
			if (path.Length != 0)
			{
				// The old file is deleted first so the new journal fully replaces it instead of
				// being written over its contents.
				deletePersistedFileIfExists();
				
				Stream s = FileSystemHelper.outputStreamFromFile(fileSystem, path, true);
				if (s != null)
				{
					try
					{
						string xmlData1 = getJournal();
						
						// UTF-8 here matches the decoding in deserialize.
						byte[] bData1 = Encoding.UTF8.GetBytes(xmlData1);
				        s.Write(bData1, 0, bData1.Length);//writes file content
					}
					catch (System.IO.IOException ex)
					{
						Log.log(Log.ERROR, "Serialization error", ex);
					}
					finally
					{
						try
						{
							s.Close();
						}
						catch (System.IO.IOException ex)
						{
							Log.log(Log.WARNING, "close error" + ex.Message, ex);
						}				
					}
					
				}
				
			}
			
		}
		
		/// <summary>
		/// Changes only the in-memory flag; it reaches settings on the next serialize.
		/// </summary>
		public void setAnnotationSyncStatus(bool syncStatus)
		{
			syncAnnotations = syncStatus;
		}
	}
}
