using System.Linq;
// from classpath: com.selvano.common.net.DownloadEventListener
namespace com {
namespace selvano {
namespace common {
namespace net {
public interface DownloadEventListener
{
    void begin(int pMax);
    void end();
    void error(string pMessage);
    /// <summary>
    /// pCurrent counts toward the pMax given to begin; 50 of 200 is a quarter done.
    /// </summary>
    bool progress(int pCurrent);
    void warn(string pMessage);
}
} //package net
} //package common
} //package selvano
} //root package
