using System.Linq;
// from classpath: com.selvano.common.util.Comparator
namespace com {
namespace selvano {
namespace common {
namespace util {
public interface Comparator
{
    /// <summary>
    /// Negative, zero or positive as o1 sorts before, equal to or after o2.
    /// </summary>
    int compare(object o1, object o2);
}
} //package util
} //package common
} //package selvano
} //root package
