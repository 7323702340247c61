/*
 * Searches the text of an EBook for an expression, or collects its text run by run, and reports
 * each result to a SearchManager. A caller first sets the request with setSearch or setGetAllData
 * and then calls run. run picks a forward, backward or search-all scan and drives searchHTML over
 * the lexer that the constructor prepared. searchHTML turns tags and entities into plain chars and
 * feeds them to a stringChecker, which matches char by char with replay on a mismatch. The lexer
 * position, pOccurence, pFoundEnd, pCancelled and the pLastBlanks ring are shared between calls,
 * so two searches on one instance must not interleave.
 */
using System;
using System.Globalization;
using System.Text;
using com.selvano.common.library.reader;
using com.selvano.common.library.reader.bookreader;
using com.selvano.common.log;
using com.selvano.common.parser;
using com.selvano.common.parser.styles;
namespace com.selvano.common.parser
{
	public class EBookSearcher
	{
		private const int SEARCH_OPTION_INDEX_ALL = -1;
		private const int SPACES_TO_REMENBER = 3;
		private EBook pBook;
		private bool pCancelled;
		private int pCurrentPosition;
		// Where the occurrence searchHTML found last ends.
		private int pFoundEnd;
		private string pExpression;
		private int pLastBlanksIndex;
		private EBookLexer pLexer;
		private int pMaxResults;
		/// <summary>
		/// Low three bits give the direction, bit 8 asks for matching case, bit 16 asks for whole
		/// words, and -1 selects collect mode.
		/// </summary>
		private int pMode;
		/// <summary>
		/// In collect mode, the text gathered since the last break; it stays null until the first
		/// text lexeme is read.
		/// </summary>
		private StrDescriptor pOccurence;
		private bool pSearchAll;
		private int pSecurityCode;
		private SearchManager pSManager;
		/// <summary>
		/// Ring of the three latest word-break positions; pLastBlanksIndex points at the next slot
		/// to write, which holds the oldest value.
		/// </summary>
		private int[] pLastBlanks = new int[3];
		public EBookSearcher(EBook currentEBook, SearchManager searchManager)
		{
			this.pBook = currentEBook;
			this.pSManager = searchManager;
			// Picks the text or markup lexing table from the book's format; both branches set
			// pLexer.
			if (!HTMLEBookParser.isHtml(currentEBook))
			{
				this.pLexer = new EBookLexer(currentEBook);
				this.pLexer.init_lexer(LexingTables._CSearchTXTLLexerinit);
			}
			else
			{
				this.pLexer = new EBookLexer(currentEBook);
				this.pLexer.init_lexer(LexingTables._CSearchMLLLexerinit);
			}
		}
		/// <summary>
		/// Rebuilds readable text from beginPosition and saves and restores the lexer position, so
		/// a search that calls it midway resumes where it was. It stops at the lexer's end result,
		/// at endPosition, or once nbMaxWords spaces have been added. A space is added only at a
		/// flow-break tag that follows non-blank output. With nbMaxWords 5, it returns after the
		/// fifth such space.
		/// </summary>
		private string getTextAround(int beginPosition, int endPosition, int nbMaxWords)
		{
			bool lastWasBlank = true;
			StringBuilder stringBuilder = new StringBuilder();
			int wordCount = 0;
			EBookLexer eBookLexer;
			if (this.pLexer == null)
			{
				eBookLexer = new EBookLexer(this.pBook);
				eBookLexer.init_lexer(LexingTables._CSearchMLLLexerinit);
			}
			else
			{
				eBookLexer = this.pLexer;
			}
			int[] lexCode = new int[1];
			int[] lexId = new int[1];
			bool closingTag = false;
			short tag = 0;
			int savedPosition = eBookLexer.get_position();
			eBookLexer.set_position(beginPosition);
			sbyte lexResult = eBookLexer.get_one_lex(lexCode);
			bool done = false;
			while (lexResult != 2 && wordCount < nbMaxWords && !done)
			{
				// The lexeme that reaches endPosition is still processed before the loop ends.
				if (endPosition <= eBookLexer.get_position())
				{
					done = true;
				}
				int lexKind = lexResult;
				if (lexKind != 0)
				{
					switch (lexKind)
					{
					case 1:
					case 2:
					case 3:
						Log.log(Log.ERROR, "Must not be | search lex Error");
						done = true;
						break;
					}
				}
				else if (eBookLexer.interpret_lex(lexCode[0], lexId))
				{
					int id = lexId[0];
					if (id != 1)
					{
						if (id != 4)
						{
							if (id != 5)
							{
								if (id != 11)
								{
									if (id != 16)
									{
										if (id != 17)
										{
											Log.log(Log.ERROR, "search lex Error2");
										}
										else
										{
											lastWasBlank = false;
											if (eBookLexer.get_lex_parts_count() == 1)
											{
												stringBuilder.Append(eBookLexer.get_lex_part(0).ToString());
											}
											else
											{
												StrDescriptor strDescriptor = new StrDescriptor();
												strDescriptor.allocate(eBookLexer.sizeof_lex_parts());
												eBookLexer.concat_lex_parts(strDescriptor);
												stringBuilder.Append(strDescriptor.ToString());
											}
										}
									}
									else
									{
										lastWasBlank = false;
										StrDescriptor entity = new StrDescriptor();
										if (eBookLexer.unify_lex_interpret_entity(entity, false) != 0)
										{
											stringBuilder.Append(entity.ToString());
										}
										else
										{
											Log.log(Log.WARNING, "strange (EBookLexer.ID_TEXT_ENTITY)");
										}
									}
								}
								else
								{
									tag = this.pLexer.identify_html_lex();
								}
							}
							else
							{
								closingTag = false;
								tag = 0;
							}
						}
						else
						{
							tag = 0;
							closingTag = true;
						}
					}
					else if (EBookDTD.isHTMLTag(tag) && EBookCSS.isFlowBreakTag(tag, closingTag, this.pBook.fileHeader.isStrictHTML()) != 0 && !lastWasBlank)
					{
						stringBuilder.Append(' ');
						wordCount++;
						lastWasBlank = true;
					}
				}
				lexResult = eBookLexer.get_one_lex(lexCode);
			}
			eBookLexer.set_position(savedPosition);
			return stringBuilder.ToString();
		}
		/// <summary>
		/// Calls the private overload only if securityCode passes a fixed check. Four rounds XOR
		/// the key into the code and the key shifted left by the round number into the expected
		/// value, and then shift the key right by eight bits. On a mismatch it logs the code and
		/// returns an empty string.
		/// </summary>
		public string getTextAround(int securityCode, int beginPosition, int endPosition, int nbMaxWords)
		{
			int code = securityCode;
			int key = 1425611459;
			int expected = -936483661;
			for (int i = 0; i < 4; i++)
			{
				code ^= key;
				expected ^= key << i;
				key >>= 8;
			}
			string result;
			if (code != expected)
			{
				Log.log(Log.ERROR, "Wrong security code :" + securityCode);
				result = "";
			}
			else
			{
				result = this.getTextAround(beginPosition, endPosition, nbMaxWords);
			}
			return result;
		}
		public void run()
		{
			int found = -1;
			int start = 0;
			this.pCancelled = false;
			bool matchCase = (this.pMode & 8) == 8;
			bool wholeWord = (this.pMode & 16) == 16;
			int direction = this.pMode & 7;
			if (this.pLexer != null)
			{
				Log.log(Log.DEBUG, "SEARCH in a HTML book");
			}
			else
			{
				Log.log(Log.DEBUG, "SEARCH in a TEXT book");
			}
			// Collect mode needs the stored security code to pass the same check as getTextAround;
			// otherwise run returns without calling searchEnded.
			if (this.pMode == -1)
			{
				int code = this.pSecurityCode;
				int key = 1425611459;
				int expected = -936483661;
				for (int i = 0; i < 4; i++)
				{
					code ^= key;
					expected ^= key << i;
					key >>= 8;
				}
				if (code != expected)
				{
					return;
				}
			}
			// Search-all reports each hit until none is left or pMaxResults runs out. It seeds
			// every ring slot with the start, so the first hits have a valid break to begin at.
			if (this.pSearchAll)
			{
				start = this.pCurrentPosition;
				for (int i = 0; i < this.pLastBlanks.Length; i++)
				{
					this.pLastBlanks[i] = this.pCurrentPosition;
				}
				found = this.searchHTML(this.pExpression, start, 2147483647, matchCase, wholeWord, true);
				int lastFound = found;
				while (found >= 0 && this.pMaxResults > 0)
				{
					this.pMaxResults--;
					lastFound = found;
					if (this.pMode == -1)
					{
						if (this.pOccurence != null)
						{
							// In collect mode, the begin value given is the oldest remembered
							// break, and the end is the hit plus the gathered text's length. A
							// pass that gathered nothing gives the result count back.
							this.pSManager.occurenceFound(this.pLastBlanks[this.pLastBlanksIndex], found, found + this.pOccurence.length(), this.pOccurence.ToString());
						}
						else
						{
							this.pMaxResults++;
						}
					}
					else
					{
						this.pSManager.occurenceFound(this.pLastBlanks[this.pLastBlanksIndex], found, this.pFoundEnd, this.getTextAround(this.pLastBlanks[this.pLastBlanksIndex], 2147483647, 5));
					}
					// Collect mode goes on from the lexer's position; otherwise it goes on after
					// the hit. A hit at 100 for "cat" resumes at 103.
					int begin = (this.pExpression == null) ? this.pLexer.get_position() : (lastFound + this.pExpression.Length);
					found = this.searchHTML(this.pExpression, begin, 2147483647, matchCase, wholeWord, true);
				}
				found = lastFound;
				// The last hit is passed as both begin and end, or -1 if nothing was found.
				this.pSManager.searchEnded(found, found);
				return;
			}
			// Direction 0 searches forward from the start of the book and 1 from pCurrentPosition;
			// any other value searches backward.
			if (direction == 0 || direction == 1)
			{
				if (direction == 1)
				{
					start = this.pCurrentPosition;
				}
				found = this.searchHTML(this.pExpression, start, 2147483647, matchCase, wholeWord, true);
			}
			else
			{
				int end;
				if (direction == 3)
				{
					end = this.pBook.fileHeader.getTextLength() - 1;
				}
				else
				{
					end = this.pCurrentPosition;
				}
				// Going backward buffer by buffer, it searches each buffer forward from its start
				// up to end. If nothing is found, it searches again across the boundary, from
				// start minus the expression length to start plus it, so a match split between
				// buffers is still seen.
				while (end > 0 && found < 0 && !this.pCancelled)
				{
					EBook.SBuffer sBuffer = this.pBook.getSBuffer(end);
					if (sBuffer == null)
					{
						Log.log(Log.ERROR, "Must not be null");
						break;
					}
					start = sBuffer.beg_pos;
					// A true result from the manager means stop, so the search is marked
					// cancelled.
					if (this.pSManager.setCurrentPosition(start))
					{
						this.pCancelled = true;
						break;
					}
					found = this.searchHTML(this.pExpression, start, end, matchCase, wholeWord, false);
					if (found < 0 && start > 0)
					{
						int length = this.pExpression.Length;
						end = start + length;
						found = this.searchHTML(this.pExpression, start - length, end, matchCase, wholeWord, false);
					}
					if (found < 0)
					{
						end = start - 1;
					}
				}
				int lastFound = found;
				// Keeps searching after each hit up to end, so the hit reported is the last one
				// before the limit. Hits at 10 and 40 below 50 give 40.
				while (found >= 0)
				{
					lastFound = found;
					found = this.searchHTML(this.pExpression, found + 1, end, matchCase, wholeWord, false);
				}
				found = lastFound;
			}
			// pFoundEnd is written only by a successful searchHTML, so it belongs to lastFound.
			this.pSManager.searchEnded(found, this.pFoundEnd);
		}
		/// <summary>
		/// Scans lexemes from begin while the lexer is before end. It returns where the match
		/// begins and sets pFoundEnd, or it returns -1 at end, on a lexer error, or on cancel. In
		/// collect mode it gathers text from the first text lexeme up to the next break and returns
		/// where that text began.
		/// </summary>
		private int searchHTML(string expression, int begin, int end, bool matchCase, bool wholeWord, bool updatePGS)
		{
			bool lastWasBlank = true;
			bool closingTag = false;
			short tag = 0;
			int occurenceBegin = -1;
			if (begin < 0)
			{
				begin = 0;
			}
			int lastReportedPosition = begin;
			int[] lexCode = new int[1];
			int[] lexId = new int[1];
			StrDescriptor text = new StrDescriptor();
			EBookSearcher.stringChecker checker = null;
			if (this.pMode != -1)
			{
				checker = new EBookSearcher.stringChecker(expression, matchCase, wholeWord);
			}
			else
			{
				// Collect mode records begin as a break and clears any earlier occurrence, so each
				// call gathers a fresh run.
				this.pLastBlanks[this.pLastBlanksIndex] = begin;
				this.pLastBlanksIndex++;
				if (this.pLastBlanksIndex >= 3)
				{
					this.pLastBlanksIndex = 0;
				}
				this.pOccurence = null;
			}
			this.pLexer.set_position(begin);
			if (this.pLexer.get_position() < end)
			{
				// Where the text of the lexeme read next begins.
				int lexBegin = this.pLexer.get_position();
				sbyte lexResult = this.pLexer.get_one_lex(lexCode);
				while (this.pLexer.get_position() < end)
				{
					int lexKind = lexResult;
					switch (lexKind)
					{
					case 0:
						if (this.pLexer.interpret_lex(lexCode[0], lexId))
						{
							switch (lexId[0])
							{
							case 1:
								// A flow-break tag after text ends a word: in collect mode it ends
								// the gathered run, and otherwise it writes the break position
								// into the ring.
								if (EBookDTD.isHTMLTag(tag) && EBookCSS.isFlowBreakTag(tag, closingTag, this.pBook.fileHeader.isStrictHTML()) != 0)
								{
									if (!lastWasBlank)
									{
										if (this.pMode == -1 && this.pOccurence != null)
										{
											Log.log(Log.ERROR, occurenceBegin < 0, "pOccurenceBeginPosition not initialized");
											return occurenceBegin;
										}
										this.pLastBlanks[this.pLastBlanksIndex] = this.pLexer.get_position();
										// Progress is reported when the break is at least 2048
										// positions past the last report, because the shift right
										// by 11 is nonzero then.
										if (updatePGS && (this.pLastBlanks[this.pLastBlanksIndex] - lastReportedPosition >> 11) != 0)
										{
											lastReportedPosition = this.pLastBlanks[this.pLastBlanksIndex];
											if (this.pSManager.setCurrentPosition(this.pLastBlanks[this.pLastBlanksIndex]))
											{
												this.pCancelled = true;
												return -1;
											}
										}
										this.pLastBlanksIndex++;
										if (this.pLastBlanksIndex >= 3)
										{
											this.pLastBlanksIndex = 0;
										}
										lastWasBlank = true;
									}
									else
									{
										// Consecutive breaks overwrite the newest slot, so the
										// ring holds separate word breaks rather than one break
										// repeated.
										int previousIndex = this.pLastBlanksIndex - 1;
										if (previousIndex < 0)
										{
											previousIndex = 2;
										}
										this.pLastBlanks[previousIndex] = this.pLexer.get_position();
									}
									// In search mode a break is fed to the checker as a single
									// space, so words divided only by tags can match a spaced
									// expression.
									if (this.pMode != -1)
									{
										text = new StrDescriptor(new char[]
										{
											' '
										});
									}
								}
								break;
							case 4:
								text.reuse();
								tag = 0;
								closingTag = true;
								break;
							case 5:
								closingTag = false;
								tag = 0;
								text.reuse();
								break;
							case 11:
								tag = this.pLexer.identify_html_lex();
								break;
							case 16:
								lastWasBlank = false;
								if (this.pLexer.unify_lex_interpret_entity(text, false) != 0)
								{
									// A one-char entity of hyphenation class 4 acts as a
									// separator. Search mode feeds it as a space; collect mode
									// ends an open occurrence or else drops the char.
									if (text.length() == 1 && UnicodeWestern.getHyphenationClass(text.charAt(0)) == 4)
									{
										if (this.pMode == -1)
										{
											if (this.pOccurence != null)
											{
												Log.log(Log.ERROR, occurenceBegin < 0, "pOccurenceBeginPosition not initialized");
												return occurenceBegin;
											}
											text.reuse();
										}
										else
										{
											text = new StrDescriptor(new char[]
											{
												' '
											});
										}
									}
								}
								else
								{
									Log.log(Log.WARNING, "strange (EBookLexer.ID_TEXT_ENTITY)");
									text = new StrDescriptor();
								}
								break;
							case 17:
								lastWasBlank = false;
								if (this.pLexer.get_lex_parts_count() == 1)
								{
									// With a single part the lexer's part is used directly;
									// several parts are joined into text.
									text = this.pLexer.get_lex_part(0);
								}
								else
								{
									text.reuse();
									text.allocate(this.pLexer.sizeof_lex_parts());
									this.pLexer.concat_lex_parts(text);
								}
								break;
							default:
								Log.log(Log.ERROR, "search lex Error2");
								text.reuse();
								break;
							}
							// The checker gets the lexeme's begin, saved before it was read, and
							// the lexer position after it. These let a match report its exact book
							// range.
							if (this.pMode != -1 && text != null && text.length() > 0 && checker.feed(text, lexBegin, this.pLexer.get_position()))
							{
								this.pFoundEnd = checker.getEndPosition();
								return checker.getBeginPosition();
							}
							if (this.pMode == -1)
							{
								if (this.pOccurence == null)
								{
									if (text.length() > 0)
									{
										// Assumes the gathered text ends at the lexer position,
										// one position for each char.
										occurenceBegin = this.pLexer.get_position() - text.length();
										this.pOccurence = new StrDescriptor(text);
									}
								}
								else
								{
									this.pOccurence.concat(text);
								}
							}
						}
						break;
					case 1:
					case 3:
						Log.log(Log.ERROR, "EBLError");
						Log.log(Log.DEBUG, "HTMLSearch:GL_None");
						// Any lexer result other than 0 ends the scan and sets pCancelled; result
						// 2 does so too.
						this.pCancelled = true;
						return -1;
					case 2:
						Log.log(Log.DEBUG, "HTMLSearch:GL_None");
						this.pCancelled = true;
						return -1;
					}
					// The begin position of the next lexeme is captured before reading it.
					lexBegin = this.pLexer.get_position();
					lexResult = this.pLexer.get_one_lex(lexCode);
				}
			}
			return -1;
		}
		/// <summary>
		/// Sets collect mode, with no expression and pMode -1; run checks the security code stored
		/// here.
		/// </summary>
		public void setGetAllData(int maxResults, int securityCode, int searchCurrentPosition)
		{
			this.pSecurityCode = securityCode;
			this.pExpression = null;
			this.pMode = -1;
			this.pCurrentPosition = searchCurrentPosition;
			this.pSearchAll = true;
			this.pMaxResults = maxResults;
		}
		public void setSearch(string searchedExpression, int searchMode, bool searchAll, int maxResults, int searchCurrentPosition)
		{
			this.pExpression = searchedExpression;
			this.pMode = searchMode;
			this.pCurrentPosition = searchCurrentPosition;
			this.pSearchAll = searchAll;
			this.pMaxResults = maxResults;
		}
		/// <summary>
		/// Streaming matcher fed one char at a time. In whole-word mode the expression is padded
		/// with a space on each side, and chars of hyphenation class 3 or 4 are fed as spaces. A
		/// match must then have a separator on both sides.
		/// </summary>
		private class stringChecker
		{
			private char[] buffer;
			private int[] bufferPositions;
			private int[] bufferEnds;
			private int bufferIndex;
			private char[] currentlyFound;
			// Where each char of currentlyFound begins and ends in the book.
			private int[] foundPositions;
			private int[] foundEnds;
			private int foundLen;
			private bool mustMatchCase;
			private char[] searched;
			private bool searchWholeWord;
			public stringChecker(string expression, bool matchCase, bool wholeWord)
			{
				this.mustMatchCase = matchCase;
				this.searchWholeWord = wholeWord;
				if (!matchCase)
				{
					expression = expression.ToLowerInvariant();
				}
				if (this.searchWholeWord)
				{
					int length = expression.Length;
					this.searched = new char[length + 2];
					this.searched[0] = ' ';
					this.searched[length + 1] = ' ';
					Array.Copy(expression.ToCharArray(), 0, this.searched, 1, length);
				}
				else
				{
					this.searched = expression.ToCharArray();
				}
				this.currentlyFound = new char[this.searched.Length];
				this.foundPositions = new int[this.searched.Length];
				this.foundEnds = new int[this.searched.Length];
			}
			/// <summary>
			/// Feeds the chars of text, which runs from position to end in the book (the search
			/// lexer gives one char a lexeme).
			/// </summary>
			public bool feed(StrDescriptor text, int position, int end)
			{
				int i = 0;
				int count = text.length();
				while (i < count)
				{
					char c;
					if (this.mustMatchCase)
					{
						c = text.charAt(i++);
					}
					else
					{
						c = char.ToLower(text.charAt(i++), CultureInfo.InvariantCulture);
					}
					if (this.searchWholeWord)
					{
						switch (UnicodeWestern.getHyphenationClass(c))
						{
						case 3:
						case 4:
							c = ' ';
							break;
						}
					}
					if (this.feed(c, position, end))
					{
						return true;
					}
				}
				return false;
			}
			/// <summary>
			/// Extends the partial match when next equals the expected char. On a mismatch it
			/// replays the partial match, minus its first char, plus next through itself, so
			/// overlapping starts are still found. For "aab" in "aaab", the third 'a' fails after
			/// "aa"; the replay restores "aa", and 'b' completes the match.
			/// </summary>
			public bool feed(char next, int position, int end)
			{
				if (next == this.searched[this.foundLen])
				{
					this.currentlyFound[this.foundLen] = next;
					this.foundPositions[this.foundLen] = position;
					this.foundEnds[this.foundLen] = end;
					this.foundLen++;
					if (this.foundLen == this.searched.Length)
					{
						return true;
					}
				}
				else
				{
					if (this.foundLen > 0)
					{
						if (this.buffer != null)
						{
							// During a replay, a nested mismatch moves bufferIndex back by the
							// partial length. The replay then resumes one char after where that
							// partial match began.
							this.bufferIndex -= this.foundLen;
							this.foundLen = 0;
							Log.log(Log.ERROR, this.foundLen < 0, "buffer search error");
						}
						else
						{
							int length = this.foundLen;
							this.buffer = new char[length];
							this.bufferPositions = new int[length];
							this.bufferEnds = new int[length];
							Array.Copy(this.currentlyFound, 1, this.buffer, 0, length - 1);
							Array.Copy(this.foundPositions, 1, this.bufferPositions, 0, length - 1);
							Array.Copy(this.foundEnds, 1, this.bufferEnds, 0, length - 1);
							this.buffer[length - 1] = next;
							this.bufferPositions[length - 1] = position;
							this.bufferEnds[length - 1] = end;
							this.foundLen = 0;
							this.bufferIndex = 0;
							while (this.bufferIndex < length)
							{
								char[] pending = this.buffer;
								int index = this.bufferIndex;
								this.bufferIndex = index + 1;
								this.feed(pending[index], this.bufferPositions[index], this.bufferEnds[index]);
							}
							this.buffer = null;
						}
					}
				}
				return false;
			}
			/// <summary>
			/// In whole-word mode the length includes the two padding spaces.
			/// </summary>
			public int getExprLength()
			{
				return this.searched.Length;
			}
			/// <summary>
			/// Where the match begins: its first char, or in whole-word mode the first char after
			/// the separator.
			/// </summary>
			public int getBeginPosition()
			{
				return this.searchWholeWord ? this.foundPositions[1] : this.foundPositions[0];
			}
			/// <summary>
			/// Where the match ends: after its last char, or in whole-word mode after the last char
			/// before the separator.
			/// </summary>
			public int getEndPosition()
			{
				return this.foundEnds[this.searched.Length - (this.searchWholeWord ? 2 : 1)];
			}
		}
	}
}
