/*
 * Declares a service that accepts work as a Callable, or as a Runnable with a result object. Each
 * submit returns a Future, and poll and take also yield Futures. Results are therefore read
 * through the Future interface.
 */
using System.Linq;
// from classpath: edu.pelsaro.mathcs.backport.java.util.concurrent.CompletionService
namespace edu {
namespace pelsaro {
namespace mathcs {
namespace backport {
namespace java {
namespace util {
namespace concurrent {
public interface CompletionService
{
    global::edu.pelsaro.mathcs.backport.java.util.concurrent.Future poll();
    /// <summary>
    /// Takes a long together with a TimeUnit, the same timeout pair used by BlockingQueue's timed
    /// offer and poll.
    /// </summary>
    global::edu.pelsaro.mathcs.backport.java.util.concurrent.Future poll(long timeout, global::edu.pelsaro.mathcs.backport.java.util.concurrent.TimeUnit unit);
    global::edu.pelsaro.mathcs.backport.java.util.concurrent.Future submit(global::edu.pelsaro.mathcs.backport.java.util.concurrent.Callable task);
    global::edu.pelsaro.mathcs.backport.java.util.concurrent.Future submit(global::com.amazon.winphone.util.Runnable task, object result);
    global::edu.pelsaro.mathcs.backport.java.util.concurrent.Future take();
}
} //package concurrent
} //package util
} //package java
} //package backport
} //package mathcs
} //package pelsaro
} //root package
