using System.Linq;
// from classpath: edu.pelsaro.mathcs.backport.java.util.concurrent.Future
namespace edu {
namespace pelsaro {
namespace mathcs {
namespace backport {
namespace java {
namespace util {
namespace concurrent {
public interface Future
{
    bool cancel(bool mayInterruptIfRunning);
    /// <summary>
    /// Blocks until the task is done; the timed overload throws on timeout rather than returning
    /// null.
    /// </summary>
    object get();
    object get(long timeout, global::edu.pelsaro.mathcs.backport.java.util.concurrent.TimeUnit unit);
    bool isCancelled();
    bool isDone();
}
} //package concurrent
} //package util
} //package java
} //package backport
} //package mathcs
} //package pelsaro
} //root package
