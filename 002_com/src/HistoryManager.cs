using System.Linq;
// from classpath: com.selvano.common.library.historizer.HistoryManager
namespace com {
namespace selvano {
namespace common {
namespace library {
namespace historizer {
/// <summary>
/// Moves through a back and forward list of saved states.
/// </summary>
public interface HistoryManager
{
    void addHistoryState();
    void addListener(EventListener historyListener);
    void back();
    void clean();
    void forward();
    /// <summary>
    /// hasBack and hasForward report whether back or forward has a state to move to.
    /// </summary>
    bool hasBack();
    bool hasForward();
    void removeHistoryState();
    void removeListener(EventListener historyListener);
}
} //package historizer
} //package library
} //package common
} //package selvano
} //root package
