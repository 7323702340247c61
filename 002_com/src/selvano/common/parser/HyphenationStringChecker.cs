/*
 * Searches for an expression in text that arrives in pieces, feeding one character at a time into
 * a matcher. foundLen and currentlyFound carry progress between feed calls, so a match can span
 * pieces. Each matched character records its begin and end positions, which are read back once
 * feed returns true. Ignoring case lowercases both sides with invariant rules. Whole-word search
 * pads the expression with spaces and turns break characters in the text into spaces.
 */
using System.Globalization;
using com.selvano.common.log;
namespace com.selvano.common.parser
{
    public class HyphenationStringChecker
    {
        private class CharacterEntry
        {
            public int beginPosition;
            public char character;
            public int endPosition;
        }
        /// <summary>
        /// buffer is set only while a partial match is being replayed, and bufferIndex is the
        /// replay position within it.
        /// </summary>
        private CharacterEntry[] buffer;
        private int bufferIndex;
        private CharacterEntry[] currentlyFound;
        private int foundLen;
        private bool mustMatchCase;
        private char[] searched;
        private bool searchWholeWord;

        public HyphenationStringChecker(string expression, bool matchCase, bool wholeWord)
        {
            mustMatchCase = matchCase;
            searchWholeWord = wholeWord;
            if (!matchCase)
            {
                expression = expression.ToLowerInvariant();
            }
            // For example, "cat" becomes " cat ", so a match needs a break on both sides.
            if (searchWholeWord)
            {
                var expressionLength = expression.Length;
                searched = new char[expressionLength + 2];
                searched[0] = ' ';
                searched[expressionLength + 1] = ' ';
                System.Array.Copy(expression.ToCharArray(), 0, searched, 1, expressionLength);
            }
            else
            {
                searched = expression.ToCharArray();
            }
            currentlyFound = new CharacterEntry[searched.Length];
        }

        public bool feed(StrDescriptor text, int parserBeginPosition, int parserEndPosition)
        {
            for (int index = 0, length = text.length(); index < length; index++)
            {
                char ch;
                if (mustMatchCase)
                {
                    ch = text.charAt(index);
                }
                else
                {
                    ch = char.ToLower(text.charAt(index), CultureInfo.InvariantCulture);
                }
                // Characters of either break class count as spaces, so they can fill the padding
                // around the word.
                if (searchWholeWord)
                {
                    switch (UnicodeWestern.getHyphenationClass(ch))
                    {
                        case UnicodeWestern.HyphenationClass.BEFORE_BREAK:
                        case UnicodeWestern.HyphenationClass.AFTER_BREAK:
                            ch = ' ';
                            break;
                    }
                }
                // Spreads the piece's span over its characters. For begin 100, end 110 and 5
                // characters, each end is 100 + 2 + index, so index 3 gets 105. An empty piece
                // never reaches this division.
                var endPosition = parserBeginPosition + ((parserEndPosition - parserBeginPosition)/text.length()) + index;
                if (feed(ch, parserBeginPosition + index, endPosition))
                {
                    return true;
                }
            }
            return false;
        }

        private bool feed(char next, int beginPosition, int endPosition)
        {
            if (next == searched[foundLen])
            {
                if (currentlyFound[foundLen] == null)
                {
                    currentlyFound[foundLen] = new CharacterEntry();
                }
                currentlyFound[foundLen].beginPosition = beginPosition;
                currentlyFound[foundLen].endPosition = endPosition;
                currentlyFound[foundLen].character = next;
                foundLen++;
                if (foundLen == searched.Length)
                {
                    return true;
                }
            }
            else if (foundLen > 0)
            {
                // A mismatch during a replay rewinds bufferIndex to where this partial match
                // began. After the caller's increment, the replay resumes one entry later.
                if (buffer != null)
                {
                    bufferIndex -= foundLen;
                    foundLen = 0;
                    Log.log(Log.ERROR, foundLen < 0, "buffer search error");
                }
                else
                {
                    // On a first mismatch, the matched characters except the first, plus the
                    // current one, are fed again from an empty match so that overlapping starts
                    // are not missed. For example, when searching "aab" in "aaab", the third "a"
                    // breaks the match "aa". The replayed "a", "a" then match two characters, and
                    // the following "b" completes the match.
                    var replayLength = foundLen;
                    buffer = new CharacterEntry[replayLength];
                    for (var i = 1; i < replayLength; i++)
                    {
                        buffer[i - 1] = currentlyFound[i];
                    }
                    buffer[replayLength - 1] = new CharacterEntry();
                    buffer[replayLength - 1].character = next;
                    buffer[replayLength - 1].beginPosition = beginPosition;
                    buffer[replayLength - 1].endPosition = endPosition;
                    foundLen = 0;
                    bufferIndex = 0;
                    while (bufferIndex < replayLength)
                    {
                        feed(buffer[bufferIndex].character, buffer[bufferIndex].beginPosition,
                             buffer[bufferIndex].endPosition);
                        bufferIndex++;
                    }
                    buffer = null;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first matched character's begin position; in whole-word mode this is the
        /// leading break. It returns -1 only for an empty expression without padding.
        /// </summary>
        public int getBeginPosition()
        {
            if ((currentlyFound != null) && (currentlyFound.Length > 0))
            {
                return currentlyFound[0].beginPosition;
            }
            return -1;
        }

        public int getEndPosition()
        {
            if ((currentlyFound != null) && (currentlyFound.Length > 0))
            {
                return currentlyFound[currentlyFound.Length - 1].endPosition;
            }
            return -1;
        }
    }
}
