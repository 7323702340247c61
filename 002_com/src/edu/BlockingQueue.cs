/*
 * Declares a queue contract that extends both the Queue interface and the foundation Collection.
 * Its own members add put and take without a timeout, timed offer and poll, draining into another
 * Collection, and a remaining-capacity query.
 */
using System.Collections.Generic;
using System.Linq;
// from classpath: edu.pelsaro.mathcs.backport.java.util.concurrent.BlockingQueue
namespace edu {
namespace pelsaro {
namespace mathcs {
namespace backport {
namespace java {
namespace util {
namespace concurrent {
public interface BlockingQueue : global::edu.pelsaro.mathcs.backport.java.util.Queue, global::com.amazon.foundation.util.Collection
{
    int drainTo(global::com.amazon.foundation.util.Collection c);
    /// <summary>
    /// Takes the same Collection plus a maxElements bound; both drainTo overloads return an int.
    /// </summary>
    int drainTo(global::com.amazon.foundation.util.Collection c, int maxElements);
    bool offer(object e, long timeout, global::edu.pelsaro.mathcs.backport.java.util.concurrent.TimeUnit unit);
    object poll(long timeout, global::edu.pelsaro.mathcs.backport.java.util.concurrent.TimeUnit unit);
    void put(object e);
    int remainingCapacity();
    object take();
}
} //package concurrent
} //package util
} //package java
} //package backport
} //package mathcs
} //package pelsaro
} //root package
