using System.Linq;
// from classpath: edu.pelsaro.mathcs.backport.java.util.concurrent.Callable
namespace edu {
namespace pelsaro {
namespace mathcs {
namespace backport {
namespace java {
namespace util {
namespace concurrent {
public interface Callable
{
    /// <summary>
    /// Unlike a Runnable, returns a result, which a Future later gives back through get.
    /// </summary>
    object call();
}
} //package concurrent
} //package util
} //package java
} //package backport
} //package mathcs
} //package pelsaro
} //root package
