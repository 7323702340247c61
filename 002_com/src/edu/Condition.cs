using System;
using System.Linq;
// from classpath: edu.pelsaro.mathcs.backport.java.util.concurrent.locks.Condition
namespace edu {
namespace pelsaro {
namespace mathcs {
namespace backport {
namespace java {
namespace util {
namespace concurrent {
namespace locks {
/// <summary>
/// Call only while holding the lock whose newCondition made it; waiting releases that lock until
/// woken.
/// </summary>
public interface Condition
{
    void Await();
    /// <summary>
    /// Returns false if the time ran out before a signal.
    /// </summary>
    bool Await(long time, global::edu.pelsaro.mathcs.backport.java.util.concurrent.TimeUnit unit);
    void awaitUninterruptibly();
    bool awaitUntil(global::System.DateTime deadline);
    void signal();
    void signalAll();
}
} //package locks
} //package concurrent
} //package util
} //package java
} //package backport
} //package mathcs
} //package pelsaro
} //root package
