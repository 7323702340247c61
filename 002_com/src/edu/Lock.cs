using System.Linq;
// from classpath: edu.pelsaro.mathcs.backport.java.util.concurrent.locks.Lock
namespace edu {
namespace pelsaro {
namespace mathcs {
namespace backport {
namespace java {
namespace util {
namespace concurrent {
namespace locks {
public interface Lock
{
    void Lock();
    void lockInterruptibly();
    global::edu.pelsaro.mathcs.backport.java.util.concurrent.locks.Condition newCondition();
    /// <summary>
    /// Returns false at once instead of waiting when the lock is held elsewhere.
    /// </summary>
    bool tryLock();
    bool tryLock(long time, global::edu.pelsaro.mathcs.backport.java.util.concurrent.TimeUnit unit);
    /// <summary>
    /// Each successful Lock, lockInterruptibly or tryLock needs exactly one unlock, usually in a
    /// finally block.
    /// </summary>
    void unlock();
}
} //package locks
} //package concurrent
} //package util
} //package java
} //package backport
} //package mathcs
} //package pelsaro
} //root package
