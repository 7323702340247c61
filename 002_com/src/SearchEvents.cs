using System.Linq;
// from classpath: com.selvano.common.library.reader.SearchEvents
namespace com {
namespace selvano {
namespace common {
namespace library {
namespace reader {
public interface SearchEvents
{
    void close(bool found);
    void found(global::com.selvano.common.library.reader.FoundItem founditem);
    /// <summary>
    /// Sets the range that later setPogression calls count within, up to maxProgression.
    /// </summary>
    void init(int currentProgression, int maxProgression);
    /// <summary>
    /// Returning true asks the running search to stop.
    /// </summary>
    bool mustStop();
    void setPogression(int currentProgression);
}
} //package reader
} //package library
} //package common
} //package selvano
} //root package
