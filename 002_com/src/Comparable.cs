using System.Linq;
// from classpath: com.selvano.common.util.Comparable
namespace com {
namespace selvano {
namespace common {
namespace util {
public interface Comparable
{
    /// <summary>
    /// Negative, zero or positive as this sorts before, with or after a.
    /// </summary>
    int compareTo(object a);
}
} //package util
} //package common
} //package selvano
} //root package
