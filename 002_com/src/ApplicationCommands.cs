/*
 * Declares the commands a reader can ask its host to perform, taking book, annotation and index
 * items from the reader namespace. These cover buying or showing a book with a fallback URL, table
 * navigation, phone calls, links, images, tooltips and screen refresh.
 */
using System.Linq;
// from classpath: com.selvano.common.library.reader.ApplicationCommands
namespace com {
namespace selvano {
namespace common {
namespace library {
namespace reader {
public interface ApplicationCommands
{
    void buyBook(global::com.selvano.common.library.reader.BookItem book, string fallBackURL);
    void drawTableNavigation(global::com.amazon.system.drawing.Graphics graphics, int direction, bool selected);
    void makePhoneCall(string phoneNumber);
    /// <summary>
    /// Returns a bool, unlike drawTableNavigation, which takes the same direction int with a
    /// Graphics and a selected flag.
    /// </summary>
    bool onTableNavigation(int x, int y, int direction);
    void openAnnotation(global::com.selvano.common.library.reader.AnnotationItem annotation);
    void openExternalLink(string url);
    void openImage(sbyte[] data);
    void openIndex(global::com.selvano.common.library.reader.IndexDescriptor index);
    void refreshBookScreen();
    void showMarketingBookDetails(global::com.selvano.common.library.reader.BookItem book, string fallBackURL);
    void toolTip(string text);
}
} //package reader
} //package library
} //package common
} //package selvano
} //root package
