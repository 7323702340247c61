using System;
using System.IO;
using com.amazon.winphone.util;
using com.selvano.common;
using com.selvano.common.log;
using com.selvano.common.library.reader;
using com.selvano.common.library.reader.book;

namespace com.selvano.common.library.reader.annotations
{
	/// <summary>See AnnotationItem to the description of annotation type and effect.  That object only retrieves the data.</summary>
	public sealed class Annotation
	{
		/// <summary>
		/// Annotation records start with this tag, followed by a size field (52 in the base format)
		/// and 13 ints, making 60 bytes.
		/// </summary>
		public const int BKMK = unchecked((int) 0x424B4D4B);
		private const int BKSIZE = 60;
		private const int NONE = - 1;
		private readonly int begin;
		private readonly int effect;
		private readonly int end;
		private readonly int page;
		private readonly int pos;
		private int rawDataRecordID;
		private int secondaryBKRecordID;
		private int stackRecordID;
		private int subjectRecordID;
		private int textRecordID;
		private readonly int type;
		private sbyte[] unknowInformation;
		private int urlencRecordID;
		private int urlRecordID;
		
		/// <param name="annotationToLoad">load an annotation in the specified record</param>
		public Annotation(sbyte[] annotationToLoad)
		{
			subjectRecordID = NONE;
			textRecordID = NONE;
			stackRecordID = NONE;
			rawDataRecordID = NONE;
			secondaryBKRecordID = NONE;
			urlRecordID = NONE;
			urlencRecordID = NONE;
			// Defaults apply when a shorter record ends early. Any trailing bytes beyond the known
			// fields are kept and written back by serialize.
			unknowInformation = new sbyte[0]; // no information
			
			ByteDataInputStream stream;
			try
			{
				stream = new ByteDataInputStream(annotationToLoad, true);
				if (stream.readInt() != BKMK)
				{
					throw new Annotation.NotAnAnnotationException("Not an annotation");
				}
				// A size field other than 52, or a length other than 60, is only logged. Parsing
				// continues.
				if ((stream.readInt() != 52) || (annotationToLoad.Length != BKSIZE))
				{
					Log.log(Log.WARNING, "mbp not full compatible");
				}
				begin = stream.readInt();
				end = stream.readInt();
				pos = stream.readInt();
				page = stream.readInt();
				effect = stream.readInt();
				type = stream.readInt();
			}
			catch (System.IO.EndOfStreamException)
			{
				throw new Annotation.NotAnAnnotationException("Annotation corrupted");
			}
			
			try
			{
				subjectRecordID = stream.readInt();
				textRecordID = stream.readInt();
				stackRecordID = stream.readInt();
				rawDataRecordID = stream.readInt();
				secondaryBKRecordID = stream.readInt();
				urlRecordID = stream.readInt();
				urlencRecordID = stream.readInt();
				unknowInformation = stream.readBytes(-1);
			}
			catch (System.IO.EndOfStreamException)
			{
				Log.log(Log.WARNING, "mbp not full compatible");
			}
		}
		
		/// <summary>Create a new Annotation item</summary>
		public Annotation(int _begin, int _end, int pageBeginPos, int pageNumber, int _effect, int _type)
		{
			subjectRecordID = NONE;
			textRecordID = NONE;
			stackRecordID = NONE;
			rawDataRecordID = NONE;
			secondaryBKRecordID = NONE;
			urlRecordID = NONE;
			urlencRecordID = NONE;
			unknowInformation = new sbyte[0]; // no information
			
			begin = _begin;
			end = _end;
			pos = pageBeginPos;
			page = pageNumber;
			effect = _effect;
			type = _type;
		}
		
		/// <summary>Get the begin of this annotation</summary>
		public int getBegin()
		{
			return begin;
		}
		
		/// <summary>Get the position of the page were the annotation was created</summary>
		public int getBeginPagePos()
		{
			return pos;
		}
		
		/// <summary>Get the effect of the annotation</summary>
		public int getEffect()
		{
			return effect;
		}
		
		/// <summary>Get the end of this annotation</summary>
		public int getEnd()
		{
			return end;
		}
		
		public int getIDOfRawDataRecord()
		{
			return rawDataRecordID;
		}
		
		public int getIDOfSecondaryBKRecord()
		{
			return secondaryBKRecordID;
		}
		
		/// <summary>Return the id of the stack record (in fact the id of the record associated with the page appearance)</summary>
		public int getIDOfStackRecord()
		{
			return stackRecordID;
		}
		
		/// <summary>Return the id of the title of the record (NONE if no title of that kind of annotation)</summary>
		public int getIDOfSubjectRecord()
		{
			return subjectRecordID;
		}
		
		/// <summary>Return the id of the text of the annotation (NONE if no text for that kind of annotation)</summary>
		public int getIDOfTextRecord()
		{
			return textRecordID;
		}
		
		public int getIDOfUrlencRecord()
		{
			return urlencRecordID;
		}
		
		public int getIDOfUrlRecord()
		{
			return urlRecordID;
		}
		
		/// <summary>Get the page number where this annotation is</summary>
		public int getPage()
		{
			return page;
		}
		
		/// <summary>Get the type of this annotation</summary>
		public int getType()
		{
			return type;
		}
		
		public void saveAnnotationStack(int id)
		{
			stackRecordID = id;
		}
		
		/// <summary>Save the id of the string record holding the subject of this annotation</summary>
		public void saveAnnotationSubject(int id)
		{
			subjectRecordID = id;
		}
		
		/// <summary>Save the id of the string record holding the text of this annotation</summary>
		public void saveAnnotationText(int id)
		{
			textRecordID = id;
		}
		
		/// <returns>the annotation in the version 1 mbp format version (60 bytes during launch) (null if error)</returns>
		public sbyte[] serialize()
		{
			sbyte[] buffer = null;
			MemoryStream buff = null;
			DataOutputStream dos = null;
			try
			{
				buff = new MemoryStream(BKSIZE);
				dos = new DataOutputStream(buff);
				
				dos.writeInt(BKMK);
				// The size field grows by the number of preserved unknown bytes, so a round trip
				// keeps the record intact.
				dos.writeInt(52 + unknowInformation.Length);
				dos.writeInt(begin);
				dos.writeInt(end);
				dos.writeInt(pos);
				dos.writeInt(page);
				dos.writeInt(effect);
				dos.writeInt(type);
				
				dos.writeInt(subjectRecordID);
				dos.writeInt(textRecordID);
				dos.writeInt(stackRecordID);
				dos.writeInt(rawDataRecordID);
				dos.writeInt(secondaryBKRecordID);
				dos.writeInt(urlRecordID);
				dos.writeInt(urlencRecordID);
				
				// Flushes the writer before raw bytes are appended to the underlying stream, which
				// keeps the fields in order.
				dos.flush();
				buff.Write((byte[]) (object) unknowInformation, 0, unknowInformation.Length);
				
				buffer = System.Array.ConvertAll(buff.ToArray(), b => (sbyte) b);
			}
			catch (IOException exception)
			{
				Log.log(Log.WARNING, "Write error", exception);
				buffer = null;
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
			
			
			Log.log(Log.ERROR, buffer.Length != (BKSIZE + unknowInformation.Length), "Size ERROR");
			
			return buffer;
		}
		
		internal sealed class NotAnAnnotationException:System.Exception
		{
			internal NotAnAnnotationException(string message):base(message)
			{
			}
		}
	}
}
