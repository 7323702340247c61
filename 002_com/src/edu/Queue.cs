using System.Collections.Generic;
using System.Linq;
// from classpath: edu.pelsaro.mathcs.backport.java.util.Queue
namespace edu {
namespace pelsaro {
namespace mathcs {
namespace backport {
namespace java {
namespace util {
public interface Queue : global::com.amazon.foundation.util.Collection
{
    /// <summary>
    /// element and remove throw on an empty queue; peek and poll return null instead.
    /// </summary>
    object element();
    bool offer(object e);
    object peek();
    object poll();
    object remove();
}
} //package util
} //package java
} //package backport
} //package mathcs
} //package pelsaro
} //root package
