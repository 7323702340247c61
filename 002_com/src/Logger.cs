using System.Linq;
// from classpath: com.selvano.common.log.Logger
namespace com {
namespace selvano {
namespace common {
namespace log {
/// <summary>
/// A log sink that takes whole lines.
/// </summary>
public interface Logger
{
    void close();
    /// <summary>
    /// Each call writes one line; close ends the output.
    /// </summary>
    void output(string lineToLog);
}
} //package log
} //package common
} //package selvano
} //root package
