using System.Linq;
// from classpath: com.selvano.common.library.reader.hyphenation.HyphenationEngine
namespace com {
namespace selvano {
namespace common {
namespace library {
namespace reader {
namespace hyphenation {
/// <summary>
/// Breaks words for line wrapping; getSupportedLanguageIds lists the language ids an engine covers.
/// </summary>
public interface HyphenationEngine
{
    string getHyphenSymbol();
    int[] getSupportedLanguageIds();
    global::com.selvano.common.library.reader.hyphenation.Hyphenation hyphenate(string word);
}
} //package hyphenation
} //package reader
} //package library
} //package common
} //package selvano
} //root package
