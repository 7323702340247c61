using System.Linq;
// from classpath: edu.pelsaro.mathcs.backport.java.util.concurrent.helpers.NanoTimer
namespace edu {
namespace pelsaro {
namespace mathcs {
namespace backport {
namespace java {
namespace util {
namespace concurrent {
namespace helpers {
public interface NanoTimer
{
    /// <summary>
    /// Only the difference between two calls means anything; a single value is not clock time.
    /// </summary>
    long nanoTime();
}
} //package helpers
} //package concurrent
} //package util
} //package java
} //package backport
} //package mathcs
} //package pelsaro
} //root package
