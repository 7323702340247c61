using System.Linq;
using System.Threading;
// from classpath: edu.pelsaro.mathcs.backport.java.util.concurrent.ThreadFactory
namespace edu {
namespace pelsaro {
namespace mathcs {
namespace backport {
namespace java {
namespace util {
namespace concurrent {
public interface ThreadFactory
{
    /// <summary>
    /// Returns a thread that will run r, not yet started.
    /// </summary>
    global::System.Threading.Thread newThread(global::com.amazon.winphone.util.Runnable r);
}
} //package concurrent
} //package util
} //package java
} //package backport
} //package mathcs
} //package pelsaro
} //root package
