/*
 * Turns measurement strings into small integer tags and back. getTagForString hands out tags as
 * consecutive list indices, with a map providing reverse lookup so a repeated string gets its
 * existing tag. format and write turn a tag back into its string. All registration happens under a
 * lock on the type, and when profiling is disabled nothing is registered and every string gets tag
 * 0.
 */
using System;
using System.IO;

using com.amazon.kcp.Internal;
using com.amazon.foundation.util.Internal;

namespace com.amazon.foundation.Internal.performance {
    /// <summary>
    /// <p>A MeasurementTagFormatter implementation that uses strings unique tags,
    /// and also maintains a registry of those strings.</p>
    /// </summary>
    public sealed class StringMeasurementTagFormatter : MeasurementTagFormatter {
        private static readonly StringMeasurementTagFormatter instance = new StringMeasurementTagFormatter();
        /// <summary>
        /// Maps each registered string to its boxed tag; kept in step with tagToString.
        /// </summary>
        private static readonly HashMap /* <String, int> */ stringToTag = new HashMap ();
        /// <summary>
        /// A string's position in this list is its tag.
        /// </summary>
        private static readonly ArrayList /* <String> */    tagToString = new ArrayList ();

        private StringMeasurementTagFormatter() {
        }

        public string format(int tag) {
            return (string)tagToString.get(tag);
        }

        /// <summary>Gets a shared singleton instance.</summary>
        public static StringMeasurementTagFormatter getInstance() {
            return instance;
        }

        public static int getTagForString(string str) {
            if (!KCPConditionalLinking.PERFORMANCE_PROFILING) {
                return 0;
            }
            lock (typeof(StringMeasurementTagFormatter)) {
                // -1 marks "not yet registered", since real tags start at 0.
                int     tag = -1;
                Object  existingTag = stringToTag.get (str);
                if (existingTag != null) {
                    tag = (int)existingTag;
                }
                if (tag == -1) {
                    // The next tag is the current list size. The first new string gets 0 and the
                    // second gets 1, and a repeated string returns its stored tag from the map
                    // lookup above.
                    tag = tagToString.size ();
                    tagToString.add (str);
                    stringToTag.put (str, tag);
                }
                return tag;
            }
        }

        public void write(StreamWriter o, int tag) {
            o.Write(format(tag));
        }
    }
}
