/*
 * Declares saving and restoring an object's state through a caller-supplied Stream.
 */
using System.Linq;
// from classpath: com.selvano.common.library.historizer.Historizable
using System.IO;

namespace com.selvano.common.library.historizer {
public interface Historizable
{
    void restoreState(Stream state);
    void saveState(Stream state);
}
}
