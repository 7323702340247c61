using System.Linq;
// from classpath: com.selvano.common.library.reader.TOCItem
namespace com {
namespace selvano {
namespace common {
namespace library {
namespace reader {
public interface TOCItem
{
    int getLength();
    int getLevel();
    /// <summary>
    /// Both named-tag getters take the same id and can return several values, as bytes or as
    /// strings.
    /// </summary>
    sbyte[][] getNamedTagBinary(string id);
    string[] getNamedTagString(string id);
    int getStartPosition();
    string getTitle();
    string getTocClass();
    bool isSection();
    bool isTarget();
    bool isTargetListTitle();
    string ToString();
}
} //package reader
} //package library
} //package common
} //package selvano
} //root package
