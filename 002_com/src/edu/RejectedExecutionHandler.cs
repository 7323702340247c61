using System.Linq;
// from classpath: edu.pelsaro.mathcs.backport.java.util.concurrent.RejectedExecutionHandler
namespace edu {
namespace pelsaro {
namespace mathcs {
namespace backport {
namespace java {
namespace util {
namespace concurrent {
public interface RejectedExecutionHandler
{
    /// <summary>
    /// Called when the executor cannot take r, for example after shutdown or when its pool and
    /// queue are full.
    /// </summary>
    void rejectedExecution(global::com.amazon.winphone.util.Runnable r, global::edu.pelsaro.mathcs.backport.java.util.concurrent.ThreadPoolExecutor executor);
}
} //package concurrent
} //package util
} //package java
} //package backport
} //package mathcs
} //package pelsaro
} //root package
