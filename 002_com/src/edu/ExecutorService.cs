/*
 * Extends Executor with lifecycle control and task submission that returns a Future. Work enters
 * through the inherited execute or one of three submit overloads. invokeAll and invokeAny take a
 * Collection of tasks, and their timed variants add a long and a TimeUnit. shutdown, shutdownNow,
 * isShutdown, isTerminated and awaitTermination form the shutdown side.
 */
using System.Collections.Generic;
using System.Linq;
// from classpath: edu.pelsaro.mathcs.backport.java.util.concurrent.ExecutorService
namespace edu {
namespace pelsaro {
namespace mathcs {
namespace backport {
namespace java {
namespace util {
namespace concurrent {
public interface ExecutorService : global::edu.pelsaro.mathcs.backport.java.util.concurrent.Executor
{
    bool awaitTermination(long timeout, global::edu.pelsaro.mathcs.backport.java.util.concurrent.TimeUnit unit);
    global::com.amazon.foundation.util.List invokeAll(global::com.amazon.foundation.util.Collection tasks);
    global::com.amazon.foundation.util.List invokeAll(global::com.amazon.foundation.util.Collection tasks, long timeout, global::edu.pelsaro.mathcs.backport.java.util.concurrent.TimeUnit unit);
    /// <summary>
    /// Returns a single object, whereas both invokeAll overloads return a List.
    /// </summary>
    object invokeAny(global::com.amazon.foundation.util.Collection tasks);
    object invokeAny(global::com.amazon.foundation.util.Collection tasks, long timeout, global::edu.pelsaro.mathcs.backport.java.util.concurrent.TimeUnit unit);
    bool isShutdown();
    bool isTerminated();
    void shutdown();
    /// <summary>
    /// Unlike shutdown, which returns void, this returns a List.
    /// </summary>
    global::com.amazon.foundation.util.List shutdownNow();
    global::edu.pelsaro.mathcs.backport.java.util.concurrent.Future submit(global::com.amazon.winphone.util.Runnable task);
    global::edu.pelsaro.mathcs.backport.java.util.concurrent.Future submit(global::edu.pelsaro.mathcs.backport.java.util.concurrent.Callable task);
    /// <summary>
    /// Has the same parameter shape as CompletionService's submit(Runnable, object).
    /// </summary>
    global::edu.pelsaro.mathcs.backport.java.util.concurrent.Future submit(global::com.amazon.winphone.util.Runnable task, object result);
}
} //package concurrent
} //package util
} //package java
} //package backport
} //package mathcs
} //package pelsaro
} //root package
