using System.Linq;
// from classpath: edu.pelsaro.mathcs.backport.java.util.concurrent.Executor
namespace edu {
namespace pelsaro {
namespace mathcs {
namespace backport {
namespace java {
namespace util {
namespace concurrent {
public interface Executor
{
    /// <summary>
    /// The command may run on a new thread, a pooled one or the caller's.
    /// </summary>
    void execute(global::com.amazon.winphone.util.Runnable command);
}
} //package concurrent
} //package util
} //package java
} //package backport
} //package mathcs
} //package pelsaro
} //root package
