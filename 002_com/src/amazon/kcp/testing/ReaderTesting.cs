/*
 * Holds one process-wide book navigator and one test driver in static fields so test code can
 * register them and read them back; both stay null until set, and each setter replaces the earlier
 * value.
 */
using com.amazon.kcp.reader.models;

namespace com.amazon.kcp.testing
{

    /**
     * <p>
     * Global static convenience accessors and setter methods for globals that
     * are very useful in testing
     * <p>
     */
    public sealed class ReaderTesting
    {
        private static IBookNavigator bookNavigator = null;

        private static IReaderTestDriver testDriver = null;

        /// <summary>
        /// The private constructor leaves the class usable only through its static members.
        /// </summary>
        private ReaderTesting()
        {
        }

        public static IBookNavigator getBookNavigator()
        {
            return bookNavigator;
        }

        public static IReaderTestDriver getTestDriver()
        {
            return testDriver;
        }

        public static void setBookNavigator(IBookNavigator bookNavigator) 
        {
            ReaderTesting.bookNavigator = bookNavigator;
        }

        public static void setTestDriver(IReaderTestDriver testDriver)
        {
            ReaderTesting.testDriver = testDriver;
        }

    }
}
