/*
 * Declares navigation over a table of contents built from TOCItem values. getFirstTocSection and
 * getFirstTocTarget take no argument and give starting items. Every other method takes an item and
 * returns a related item, except isLeaf, which returns a bool.
 */
using System.Linq;
// from classpath: com.selvano.common.library.reader.TOC
namespace com {
namespace selvano {
namespace common {
namespace library {
namespace reader {
public interface TOC
{
    /// <summary>
    /// getFirstChild and getLastChild start from a parent, and getNextSibling and
    /// getPreviousSibling step from an item, so together they walk one item's children in either
    /// direction.
    /// </summary>
    global::com.selvano.common.library.reader.TOCItem getFirstChild(global::com.selvano.common.library.reader.TOCItem parent);
    global::com.selvano.common.library.reader.TOCItem getFirstTocSection();
    global::com.selvano.common.library.reader.TOCItem getFirstTocTarget();
    global::com.selvano.common.library.reader.TOCItem getLastChild(global::com.selvano.common.library.reader.TOCItem parent);
    global::com.selvano.common.library.reader.TOCItem getNext(global::com.selvano.common.library.reader.TOCItem section);
    global::com.selvano.common.library.reader.TOCItem getNextSibling(global::com.selvano.common.library.reader.TOCItem section);
    /// <summary>
    /// getParent goes the other way, from a child back up to its parent item.
    /// </summary>
    global::com.selvano.common.library.reader.TOCItem getParent(global::com.selvano.common.library.reader.TOCItem child);
    global::com.selvano.common.library.reader.TOCItem getPrevious(global::com.selvano.common.library.reader.TOCItem section);
    global::com.selvano.common.library.reader.TOCItem getPreviousSibling(global::com.selvano.common.library.reader.TOCItem section);
    bool isLeaf(global::com.selvano.common.library.reader.TOCItem section);
}
} //package reader
} //package library
} //package common
} //package selvano
} //root package
