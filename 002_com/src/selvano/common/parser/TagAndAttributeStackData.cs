/*
 * Keeps a stack of open tags and their attributes packed into one int array, with string attribute
 * values held apart in strAttrStack. addTag appends one block per tag: a tag code, a position, the
 * attribute ints, then the same tag code again. Tag codes carry the block length, so
 * getArrayIndexOfTag finds a block by walking from index 0. attributeStackAt and completeStacks
 * decode blocks back into AttributeStack objects, and completeStacks also rebuilds the tag and
 * style stacks. saveState writes the byte layout that the sbyte[] constructor reads, and
 * getSaveStateSize predicts its byte count.
 */
using System;
using System.IO;



using com.selvano.common.library.reader.book;
using com.selvano.common.log;
using com.selvano.common.library.reader;
using com.selvano.common.parser.styles;
using com.amazon.winphone.util;

namespace com.selvano.common.parser
{
	public class TagAndAttributeStackData
	{
		/// <summary>
		/// Packed blocks; only entries below topTagIndex are meaningful, and capacity may exceed
		/// it.
		/// </summary>
		internal int[] tagAndAttributeStack;
		/// <summary>
		/// Next free slot in tagAndAttributeStack, equal to the number of ints in use.
		/// </summary>
		internal int topTagIndex;
		/// <summary>
		/// Number of tag blocks, used by getArrayIndexOfTag and completeStacks as the walk limit.
		/// </summary>
		internal int nbTags;
		/// <summary>
		/// String attribute values; packed string attribute codes refer to them by index in their
		/// high 16 bits.
		/// </summary>
		internal StrAttrStack strAttrStack;

		public const short VA_Top = 0;
		public const short VA_Middle = 1;
		public const short VA_Bottom = 2;
		public const short VA_BaseLine = 3;
		public const short VA_TextTop = 4;
		public const short VA_TextBottom = 5;
		public const short VA_SuperScript = 6;
		public const short VA_LowerScript = 7;
		public const short VA_Default = 8;
		public const short VA_AbsMiddle = 9;
		public const short VA_AbsBottom = 10;


		/// <summary>
		/// Stack of StrDescriptor values indexed from the bottom; the copy constructor appends
		/// toCopy's entries in the same order.
		/// </summary>
		internal class StrAttrStack:Stack<StrDescriptor>
		{

			public StrAttrStack()
				: base()
			{

			}
			public StrAttrStack(StrAttrStack toCopy)
				: this()
			{
				for (int i = 0; i < toCopy.Count; i++)
				{
					StrDescriptor replicaStr = toCopy[i];
					addElement(replicaStr);
				}
			}


			// Utility Methods
			internal void pop(int count)
			{
				// Removes the topmost count entries from the end.
				RemoveRange(Count - count, count);
				return;
			}


			public int totalSizeInUTF16()
			{
				int totalSizeInUTF16 = 0;

				for (int i = 0; i < Count; i++)
				{
					// Two bytes per character: the UTF-16 byte size that saveState records and the
					// loader reads.
					totalSizeInUTF16 += base[i].length() * 2;
				}

				return totalSizeInUTF16;
			}
		}



		/// <summary>
		/// Copies only the used prefix, so the new array is exactly topTagIndex long and the first
		/// addTag on it reallocates.
		/// </summary>
		internal TagAndAttributeStackData(TagAndAttributeStackData toCopy)
		{
			Log.log(Log.ERROR, (toCopy == null), "Wrong call to TagAndAttributeStack constructor");

			topTagIndex = toCopy.topTagIndex;
			tagAndAttributeStack = new int[topTagIndex];
			for (int i = 0; i < topTagIndex; i++)
			{
				tagAndAttributeStack[i] = toCopy.tagAndAttributeStack[i];
			}
			nbTags = toCopy.nbTags;
			strAttrStack = new StrAttrStack(toCopy.strAttrStack);
		}

		//ex: new TagAndAttributeStack(50); <-> new int[50];
		internal TagAndAttributeStackData(int initialSize)
		{
			tagAndAttributeStack = new int[initialSize];
			topTagIndex = 0;
			nbTags = 0;
			strAttrStack = new StrAttrStack();
		}

		/// <summary>
		/// Reads the layout written by saveState in this order: tag-array length, the tag ints,
		/// string count, UTF-16 byte size, a marker that must equal 65002, the string bytes,
		/// padding to a 4-byte boundary, then one length per string.
		/// </summary>
		internal TagAndAttributeStackData(sbyte[] srcToLoad)
		{
			ByteDataInputStream bis = new ByteDataInputStream(srcToLoad, true);

			int tagAndAttrStackSize = bis.readInt();
			// Each int takes four bytes, so a count above Length/4 cannot be backed by the input
			// and is rejected before allocation.
			if (tagAndAttrStackSize < 0 || tagAndAttrStackSize > srcToLoad.Length / 4)
				throw new Exception("wrong size");
			tagAndAttributeStack = new int[tagAndAttrStackSize];
			topTagIndex = tagAndAttrStackSize;
			nbTags = 0;
			strAttrStack = new StrAttrStack();

			// Rebuilds nbTags. closedTags holds how many ints remain in the current block; at 0
			// the next int is a header whose size starts a new count. Example: blocks of sizes 3
			// and 5 count 3,2,1 then 5..1, end at 0 and give nbTags 2.
			int closedTags = 0;
			for (int i = 0; i < tagAndAttrStackSize; i++)
			{
				tagAndAttributeStack[i] = bis.readInt();
				if (closedTags <= 0)
				{
					closedTags = codeToTagSize(tagAndAttributeStack[i]);
					nbTags++;
				}
				closedTags--;
			}

			Log.log(Log.ERROR, (closedTags != 0), "pb");

			int nbOfStrAttr = bis.readInt();
			int sizeOfStrAttrInUtf16 = bis.readInt();
			if (nbOfStrAttr < 0 || nbOfStrAttr > srcToLoad.Length / 4 || sizeOfStrAttrInUtf16 < 0 || sizeOfStrAttrInUtf16 > srcToLoad.Length)
				throw new Exception("wrong size");

			int charEncoding = bis.readInt();
			if (charEncoding != 65002)
				throw new Exception("wrong encoding");

			sbyte[] bytesBuffer = bis.readBytes(sizeOfStrAttrInUtf16);

			// We have read sizeOfStrAttrInUtf16 but in fact we have written some padding to have a next strAttr at an int location
			int sizeOf4BytesAlignementPadding = 4 - sizeOfStrAttrInUtf16 % 4;
			// 4 - n%4 yields 4 when n is already aligned (e.g. n=8), which needs no padding; n=6
			// gives 2.
			if (sizeOf4BytesAlignementPadding >= 4)
				sizeOf4BytesAlignementPadding = 0;
			bis.readVoid(sizeOf4BytesAlignementPadding);


			int totalRead = 0;
			for (int i = 0; i < nbOfStrAttr; i++)
			{
				int strLength = bis.readInt();
				if (strLength < 0 || strLength > sizeOfStrAttrInUtf16)
					throw new Exception("wrong size");

				string strRead = null;
				// A length that would run past the string bytes yields an empty string, but
				// totalRead still advances by that string's byte size.
				if ((totalRead + (strLength << 1)) <= bytesBuffer.Length)
				{
					strRead = UnicodeUtils.stringFromUTF16BE(bytesBuffer, totalRead, strLength * 2);
				}
				else
				{
					strRead = "";
				}
				strAttrStack.push(new StrDescriptor(strRead));

				totalRead += (strLength << 1);
			}
		}

		/// <summary>
		/// Appends one block and consumes attributeStack, popping one entry per attribute, so
		/// attributes are stored in order from the top of the stack down. The header slot first
		/// gets a placeholder code; at the end it is overwritten with the final code, which is also
		/// written as the footer.
		/// </summary>
		public void addTag(short tag, AttributeStack attributeStack, int position)
		{
			short attrName;
			int attrCode;
			int attrValue;
			int tagCode;

			int attrStackSize = attributeStack == null ? 0 : attributeStack.Count;
			// Upper bound on the ints the block can take: header, position and footer, plus two
			// per attribute, though a string attribute needs only one.
			int vectorTagSize = attrStackSize * 2 + 3;
			int i = attrStackSize - 1;
			// intAttrSize counts the ints in the block (3 fixed, +1 per string attribute, +2 per
			// encoded one), and strAttrSize counts string attributes; both go into the tag code.
			int intAttrSize = 3;
			int strAttrSize = 0;
			int closingTagIndex = topTagIndex;

			allocateTagAndAttribute(vectorTagSize);
			nbTags++;
			tagAndAttributeStack[topTagIndex++] = getTagcode(tag, 2, 0);
			tagAndAttributeStack[topTagIndex++] = position;
			while (i >= 0)
			{
				attrName = attributeStack.peekAttributeName();
				if (EBookDTD.isAttributeStringCoded(attrName))
				{
					strAttrStack.push(attributeStack.peekAttributeValue());
					// One int: attribute name in the low 16 bits, strAttrStack index in the high
					// 16 bits.
					tagAndAttributeStack[topTagIndex++] = getAttrCode(attrName, strAttrStack.Count - 1);
					intAttrSize++;
					strAttrSize++;
				}
				else
				{
					attrValue = attributeStack.peekEncodedAttributeValue();
					// An encoded value of -1 stores nothing for this attribute, though the
					// attribute is still popped.
					if (attrValue != -1)
					{
						// Attribute 51 values are remapped to compact codes. Values 23 to 29 also
						// switch the name to 91, with codes equal to the VA_ constants; e.g. 27
						// becomes 91 with 9, the value of VA_AbsMiddle. Unknown values are logged
						// and kept as they are.
						if (attrName == 51)
						{
							switch (attrValue)
							{
								case 17:
									attrCode = 1;
									break;
								case 18:
									attrCode = 3;
									break;
								case 19:
									attrCode = 2;
									break;
								case 20:
									attrCode = 4;
									break;
								case 22:
									attrCode = 5;
									break;
								case 23:
									attrCode = 0;
									attrName = 91;
									break;
								case 24:
									attrCode = 1;
									attrName = 91;
									break;
								case 25:
									attrCode = 2;
									attrName = 91;
									break;
								case 26:
									attrCode = 3;
									attrName = 91;
									break;
								case 27:
									attrCode = 9;
									attrName = 91;
									break;
								case 28:
									attrCode = 10;
									attrName = 91;
									break;
								case 29:
									attrCode = 4;
									attrName = 91;
									break;
								default:
									attrCode = attrValue;
									Log.log(Log.ERROR, true, "ERROR");
									break;
							}

						}
						else
						{
							attrCode = attrValue;
						}

						// Two ints: the name with 65535 in the high half, which marks a non-string
						// attribute, then the value.
						tagAndAttributeStack[topTagIndex++] = getAttrCode(attrName);
						tagAndAttributeStack[topTagIndex++] = attrCode;
						intAttrSize += 2;
					}
				}
				if (attributeStack.Count > 0)
				{
					attributeStack.pop();
				}
				i--;
			}

			tagCode = getTagcode(tag, intAttrSize, strAttrSize);
			tagAndAttributeStack[topTagIndex++] = tagCode;
			// Header and footer hold the same code, so getTopElement returns the last tag's full
			// code.
			tagAndAttributeStack[closingTagIndex] = tagCode;
		}

		internal void allocateTagAndAttribute(int size)
		{
			if (topTagIndex + size > tagAndAttributeStack.Length)
			{
				// Doubles the length and adds the requested size, copying only the used part; e.g.
				// length 50, top 48 and size 7 give 107.
				int[] newTagAndAttributeStack = new int[tagAndAttributeStack.Length * 2 + size];
				Array.Copy(tagAndAttributeStack, 0, newTagAndAttributeStack, 0, topTagIndex);
				tagAndAttributeStack = newTagAndAttributeStack;
			}
		}

		/// <summary>
		/// Returns an empty AttributeStack when tagIndex is out of range.
		/// </summary>
		public AttributeStack attributeStackAt(int tagIndex)
		{
			int attributeStackIndex;
			int intAttrSize;
			int strAttrSize;
			AttributeStack attributeStack = new AttributeStack();

			attributeStackIndex = getArrayIndexOfTag(tagIndex);
			if ((attributeStackIndex >= 0) && (attributeStackIndex < topTagIndex))
			{
				attributeStack.Clear();
				intAttrSize = codeToTagSize(tagAndAttributeStack[attributeStackIndex]);
				strAttrSize = codeToStrAttrSize(tagAndAttributeStack[attributeStackIndex]);
				attributeStackIndex++;
				// Each string attribute adds 1 to both sizes and each encoded one adds 2 to
				// intAttrSize, so halving the sum counts attributes. Example: one of each gives
				// intAttrSize 6 and strAttrSize 1, and (6+1-3)>>1 = 2.
				int nbAttributes = (intAttrSize + strAttrSize - 3) >> 1;
				for (int j = 0; j < nbAttributes; j++)
				{
					attributeStackIndex++;
					short attr = codeToAttrName(tagAndAttributeStack[attributeStackIndex]);

					// Unsupported attributes are skipped; a 65535 high half means a value int
					// follows, and that int is stepped over too.
					if (!EBookDTD.isAttributeSupported(attr))
					{
						if (codeToStrAttrIndex(tagAndAttributeStack[attributeStackIndex]) == 65535)
							attributeStackIndex++;
					}
					else
					{
						if (EBookDTD.isAttributeStringCoded(attr))
						{
							int strIndex = codeToStrAttrIndex(tagAndAttributeStack[attributeStackIndex]);
							Log.log(Log.ERROR, (strIndex >= 65535), "THIS IS A DECODED ATTRIBUTE NOT A STR");

							// Indexes outside strAttrStack are dropped instead of read.
							if (strIndex >= 0 && strIndex < strAttrStack.Count)
							{
								attributeStack.pushNewAttribute(attr);
								attributeStack.peekAttributeValue().copy(strAttrStack[strIndex]);
							}
						}
						else
						{
							attributeStackIndex++;
							// Reverses addTag's attribute 51 mapping for codes 1 to 5, e.g. stored
							// 3 becomes 18. Attribute 91 codes take the other branch and come back
							// unchanged.
							if (codeToAttrName(tagAndAttributeStack[attributeStackIndex - 1]) == 51)
							{
								short alignment;

								switch (tagAndAttributeStack[attributeStackIndex] & 65535)
								{
									case 1:
										alignment = 17;
										break;
									case 2:
										alignment = 19;
										break;
									case 3:
										alignment = 18;
										break;
									case 4:
										alignment = 20;
										break;
									case 5:
										alignment = 22;
										break;
									default:
										Log.log(Log.ERROR, "wrong attribute for the tag REA_ALIGN");
										alignment = (short)(tagAndAttributeStack[attributeStackIndex] & 65535);
										break;
								}

								attributeStack.pushNewDecodedAttribute(attr, alignment);
							}
							else
							{
								attributeStack.pushNewDecodedAttribute(attr, tagAndAttributeStack[attributeStackIndex]);
							}
						}
					}
				}
				attributeStackIndex++; // Go next Tag "<"
				attributeStackIndex++; // Go next thang Beginning->0 or End->TagSize;
			}

			return attributeStack;
		}

		private static short codeToAttrName(int attrCode)
		{
			return (short)(attrCode & 65535);
		}

		private static int codeToStrAttrIndex(int attrCode)
		{
			// Arithmetic shift; for a string attribute this is the strAttrStack index, and for an
			// encoded one it is 65535.
			return attrCode >> 16;
		}

		internal static int codeToStrAttrSize(int tagCode)
		{
			// Tag code layout: name in bits 0-15, block size in bits 16-23, string-attribute count
			// from bit 24.
			return tagCode >> 24;
		}

		internal static short codeToTagName(int tagCode)
		{
			return (short)(tagCode & 65535);
		}

		

		internal static int codeToTagSize(int tagCode)
		{
			return (tagCode >> 16) & 255;
		}

		/// <summary>
		/// Replaces tagStack and styleStack with a root entry (tag 1 and a copy of defaultStyle),
		/// then one entry per stored tag. Each tag's style is derived from a copy of the current
		/// top style. The attribute walk matches attributeStackAt. currentActiveArea[0] is
		/// overwritten by each qualifying tag, so the last one wins, and it is left unchanged when
		/// no tag qualifies.
		/// </summary>
		public void completeStacks(TagStack tagStack, StyleStack styleStack, StyleDescriptor defaultStyle, ActiveArea[] currentActiveArea)
		{
			int strAttrSize = 0;
			short tag = 1;
			short attrName = 0;
			int intAttrSize = 0;
			int i = 0;
			AttributeStack attrStack = new AttributeStack();
			StyleDescriptor styleDesc;

			tagStack.Clear();
			styleStack.Clear();
			tagStack.push(1);
			styleStack.push(new StyleDescriptor(defaultStyle));

			for (int iTag = 0; iTag < nbTags; iTag++)
			{
				styleDesc = new StyleDescriptor(styleStack.peek());
				attrStack.Clear();
				tag = codeToTagName(tagAndAttributeStack[i]);
				intAttrSize = codeToTagSize(tagAndAttributeStack[i]);
				strAttrSize = codeToStrAttrSize(tagAndAttributeStack[i]);

				i++;
				int nbAttributes = (intAttrSize + strAttrSize - 3) >> 1;
				for (int j = 0; j < nbAttributes; j++)
				{
					i++;
					attrName = codeToAttrName(tagAndAttributeStack[i]);

					if (!EBookDTD.isAttributeSupported(attrName))
					{
						if (codeToStrAttrIndex(tagAndAttributeStack[i]) == 65535)
							i++;
					}
					else
					{
						if (EBookDTD.isAttributeStringCoded(attrName))
						{
							int strIndex = codeToStrAttrIndex(tagAndAttributeStack[i]);
							Log.log(Log.ERROR, (strIndex >= 65535), "THIS IS A DECODED ATTRIBUTE NOT A STR");

							if (strIndex >= 0 && strIndex < strAttrStack.Count)
							{
								attrStack.pushNewAttribute(attrName);
								attrStack.peekAttributeValue().copy(strAttrStack[strIndex]);
							}
						}
						else
						{
							i++;
							if (codeToAttrName(tagAndAttributeStack[i - 1]) == 51)
							{
								short alignment;

								switch (tagAndAttributeStack[i] & 65535)
								{
									case 1:
										alignment = 17;
										break;
									case 2:
										alignment = 19;
										break;
									case 3:
										alignment = 18;
										break;
									case 4:
										alignment = 20;
										break;
									case 5:
										alignment = 22;
										break;
									default:
										Log.log(Log.ERROR, "wrong attribute for the tag REA_ALIGN");
										alignment = (short)(tagAndAttributeStack[i] & 65535);
										break;
								}

								attrStack.pushNewDecodedAttribute(attrName, alignment);
							}
							else
							{
								attrStack.pushNewDecodedAttribute(attrName, tagAndAttributeStack[i]);
							}
						}
					}
				}

				i++; // Go next Tag "<"
				i++; // Go next thang Beginning->0 or End->TagSize;

				styleDesc.derive(tag, attrStack);

				// Tag 48 sets a link area only when computeLink accepts the attributes; other tags
				// that have string attribute 5 and no attribute 59 get a title area.
				if (tag == 48)
				{
					ActiveArea area = new ActiveArea(0);
					if (area.computeLink(attrStack))
					{
						styleDesc.addLinkProperties();
						currentActiveArea[0] = area;
					}
				}
				else
				{
                    string title = attrStack.attributeStringValue(5);
					if (title != null && attrStack.attributeStringValue(59) == null)
					{
						styleDesc.addTitleProperty(title);
						ActiveArea area = new ActiveArea(6);
						area.computeTitle(title);
						currentActiveArea[0] = area;
					}
				}

				tagStack.push(tag);
				styleStack.push(styleDesc);
			}
		}

		/// <summary>
		/// Adds up block sizes read from the headers. For tagIndex outside 0..nbTags-1 it returns
		/// the end of the last block, which callers reject by comparing with topTagIndex.
		/// </summary>
		internal int getArrayIndexOfTag(int tagIndex)
		{
			int attributeStackIndex = 0;

			for (int i = 0; i < nbTags; i++)
			{
				if (i == tagIndex)
					return attributeStackIndex;
				attributeStackIndex = attributeStackIndex + codeToTagSize(tagAndAttributeStack[attributeStackIndex]);
			}

			return attributeStackIndex;
		}

		private static int getAttrCode(short attr)
		{
			// 65535 in the high half marks a non-string attribute for the decoders.
			return getAttrCode(attr, 65535);
		}

		private static int getAttrCode(short attr, int strIndex)
		{
			Log.log(Log.ERROR, (strIndex > 65535), "strIndex too big");
			return attr | strIndex << 16;
		}


		/// <summary>
		/// Returns the string-attribute count from the tag header, or 0 for an out-of-range index.
		/// </summary>
		public int getAttributeStackSizeAt(int tagIndex)
		{
			int attributeStackIndex = getArrayIndexOfTag(tagIndex);
			int strAttrSize = 0;
			if ((attributeStackIndex >= 0) && (attributeStackIndex < topTagIndex))
			{
				strAttrSize = codeToStrAttrSize(tagAndAttributeStack[attributeStackIndex]);
			}
			return strAttrSize;
		}

		public int getSaveStateSize()
		{
			int sizeOfStrAttrInUTF16 = strAttrStack.totalSizeInUTF16();
			int sizeOf4BytesAlignementPadding = 4 - sizeOfStrAttrInUTF16 % 4;

			if (sizeOf4BytesAlignementPadding >= 4)
				sizeOf4BytesAlignementPadding = 0;

			int strAttrStackSize = strAttrStack.Count;

			// Mirrors saveState: a 4-byte count, 4 per tag int, 12 for three header ints, the
			// string bytes, padding, and 4 per string length. Example: 6 ints and one 3-char
			// string give 4+24+12+6+2+4 = 52.
			int sizeOfState = 4 + topTagIndex * 4 + 12 + sizeOfStrAttrInUTF16 + sizeOf4BytesAlignementPadding + strAttrStackSize * 4;
			return sizeOfState;
		}

		private static int getTagcode(short tag, int intAttrSize, int strAttrSize)
		{
			Log.log(Log.ERROR, (intAttrSize > 127 || strAttrSize > 127), "too big");
			// intAttrSize must fit the 8 bits that codeToTagSize masks; values above 127 are
			// logged but still packed.
			return tag | intAttrSize << 16 | strAttrSize << 24;
		}

		internal int getTopElement()
		{
			// Returns 0 on an empty stack; otherwise it returns the last footer, which is the most
			// recent tag's code.
			if (topTagIndex <= 0)
				return 0;
			return tagAndAttributeStack[topTagIndex - 1];
		}

		/// <summary>
		/// Resets the counters only; old ints stay in the array beyond topTagIndex and are
		/// overwritten by later tags.
		/// </summary>
		public void popAll()
		{
			topTagIndex = 0;
			nbTags = 0;
			strAttrStack.Clear();
		}


		/// <summary>
		/// String bytes are written before the per-string lengths, so the loader reads the whole
		/// byte block, skips the padding, then slices the block using the lengths.
		/// </summary>
		public void saveState(Stream state)
		{
			int sizeOfStrAttrInUTF16 = strAttrStack.totalSizeInUTF16();
			int sizeOf4BytesAlignementPadding = 4 - sizeOfStrAttrInUTF16 % 4;
			if (sizeOf4BytesAlignementPadding >= 4)
				sizeOf4BytesAlignementPadding = 0;

			int strAttrStackSize = strAttrStack.Count;
			com.amazon.winphone.util.DataOutputStream dos = new DataOutputStream(state);
			dos.writeInt(topTagIndex); // 4
			for (int i = 0; i < topTagIndex; i++)
			{
				dos.writeInt(tagAndAttributeStack[i]); // 4 * topTagIndex
			}

			dos.writeInt(strAttrStackSize);       // 4
			dos.writeInt(sizeOfStrAttrInUTF16);     // 4
			dos.writeInt(65002); // 4

			for (int i = 0; i < strAttrStackSize; i++) // MALLOC "sizeOfStrAttrInUTF16"
			{
				strAttrStack[i].serialize(dos);
			}

			for (int i = 0; i < sizeOf4BytesAlignementPadding; i++)
			{
				dos.writeByte(0);
			}

			for (int i = 0; i < strAttrStackSize; i++) // 4 * strAttrStackSize
			{
				dos.writeInt(strAttrStack[i].length());
			}
		}

		public int size()
		{
			return nbTags;
		}

		public int tagElementAt(int tagIndex)
		{
			int attributeStackIndex;
			int tag = -1;

			attributeStackIndex = getArrayIndexOfTag(tagIndex);

			if ((attributeStackIndex >= 0) && (attributeStackIndex < topTagIndex))
			{
				tag = codeToTagName(tagAndAttributeStack[attributeStackIndex]);
			}

			return tag;
		}

		public int tagElementPositionAt(int tagIndex)
		{
			int attributeStackIndex;
			int position = -1;

			attributeStackIndex = getArrayIndexOfTag(tagIndex);
			// The position sits one slot after the header, hence the topTagIndex - 1 bound.
			if ((attributeStackIndex >= 0) && (attributeStackIndex < topTagIndex - 1))
			{
				position = tagAndAttributeStack[attributeStackIndex + 1];
			}

			return position;
		}

		public override string ToString()
		{
			String result = "";

			// Each iteration rescans the blocks from the start; the output reads like "<12>:@340;"
			// per tag.
			for (int i = 0; i < size(); i++)
			{
				int tag = tagElementAt(i);
				int pos = tagElementPositionAt(i);

				result = result + "<" + tag + ">:@" + pos + ";";
			}
			return result;
		}
	}
}
