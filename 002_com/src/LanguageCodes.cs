/// <summary>
/// Groups named sbyte constants for language identifiers: LID_ values name a primary language and
/// SUBLID_ values name a regional or script variant of one of those languages. The class is
/// abstract with a protected constructor, so it cannot be created directly and exists only to hold
/// the constants. Because they are const, each value is copied into the code that reads it, so
/// changing a number here needs every consumer to be rebuilt.
/// </summary>
public abstract class LanguageCodes
{
    /// <summary>
    /// Every primary and sublanguage value here lies between 0 and 97, well inside the sbyte range
    /// of -128 to 127; a new entry above 127 would not compile as an sbyte constant.
    /// </summary>
    public const sbyte LID_AFRIKAANS = 54;

    public const sbyte LID_ALBANIAN = 28;

    public const sbyte LID_ARABIC = 1;

    public const sbyte LID_ARMENIAN = 43;

    public const sbyte LID_ASSAMESE = 77;

    public const sbyte LID_AZERI = 44;

    public const sbyte LID_BASQUE = 45;

    public const sbyte LID_BELARUSIAN = 35;

    public const sbyte LID_BENGALI = 69;

    public const sbyte LID_BULGARIAN = 2;

    public const sbyte LID_CATALAN = 3;

    public const sbyte LID_CHINESE = 4;

    /// <summary>
    /// Croatian shares the value 26 with LID_SERBIAN, so a primary identifier of 26 alone cannot
    /// tell the two apart; for Serbian the sublanguage constants further down carry the difference.
    /// </summary>
    public const sbyte LID_CROATIAN = 26;

    public const sbyte LID_CZECH = 5;

    public const sbyte LID_DANISH = 6;

    public const sbyte LID_DUTCH = 19;

    public const sbyte LID_ENGLISH = 9;

    public const sbyte LID_ESTONIAN = 37;

    public const sbyte LID_FAEROESE = 56;

    public const sbyte LID_FARSI = 41;

    public const sbyte LID_FINNISH = 11;

    public const sbyte LID_FRENCH = 12;

    public const sbyte LID_GEORGIAN = 55;

    public const sbyte LID_GERMAN = 7;

    public const sbyte LID_GREEK = 8;

    public const sbyte LID_GUJARATI = 71;

    public const sbyte LID_HEBREW = 13;

    public const sbyte LID_HINDI = 57;

    public const sbyte LID_HUNGARIAN = 14;

    public const sbyte LID_ICELANDIC = 15;

    public const sbyte LID_INDONESIAN = 33;

    public const sbyte LID_ITALIAN = 16;

    public const sbyte LID_JAPANESE = 17;

    public const sbyte LID_KANNADA = 75;

    public const sbyte LID_KAZAK = 63;

    public const sbyte LID_KONKANI = 87;

    public const sbyte LID_KOREAN = 18;

    public const sbyte LID_LATVIAN = 38;

    public const sbyte LID_LITHUANIAN = 39;

    public const sbyte LID_MACEDONIAN = 47;

    public const sbyte LID_MALAY = 62;

    public const sbyte LID_MALAYALAM = 76;

    public const sbyte LID_MALTESE = 58;

    public const sbyte LID_MARATHI = 78;

    /// <summary>
    /// At 97 this is the largest primary identifier in the class, and the primary values are not
    /// contiguous.
    /// </summary>
    public const sbyte LID_NEPALI = 97;

    /// <summary>
    /// Zero marks the neutral primary language, matching SUBLID_NEUTRAL below.
    /// </summary>
    public const sbyte LID_NEUTRAL = 0;

    public const sbyte LID_NORWEGIAN = 20;

    public const sbyte LID_ORIYA = 72;

    public const sbyte LID_POLISH = 21;

    public const sbyte LID_PORTUGUESE = 22;

    public const sbyte LID_PUNJABI = 70;

    public const sbyte LID_RHAETOROMANIC = 23;

    public const sbyte LID_ROMANIAN = 24;

    public const sbyte LID_RUSSIAN = 25;

    public const sbyte LID_SAMI = 59;

    public const sbyte LID_SANSKRIT = 79;

    /// <summary>
    /// Same number as LID_CROATIAN; code that switches on primary identifiers cannot have separate
    /// cases for both constants, because duplicate case labels do not compile.
    /// </summary>
    public const sbyte LID_SERBIAN = 26;

    public const sbyte LID_SLOVAK = 27;

    public const sbyte LID_SLOVENIAN = 36;

    public const sbyte LID_SORBIAN = 46;

    public const sbyte LID_SPANISH = 10;

    public const sbyte LID_SUTU = 48;

    public const sbyte LID_SWAHILI = 65;

    public const sbyte LID_SWEDISH = 29;

    public const sbyte LID_TAMIL = 73;

    public const sbyte LID_TATAR = 68;

    public const sbyte LID_TELUGU = 74;

    public const sbyte LID_THAI = 30;

    public const sbyte LID_TSONGA = 49;

    public const sbyte LID_TSWANA = 50;

    public const sbyte LID_TURKISH = 31;

    public const sbyte LID_UKRAINIAN = 34;

    public const sbyte LID_URDU = 32;

    public const sbyte LID_UZBEK = 67;

    public const sbyte LID_VIETNAMESE = 42;

    public const sbyte LID_XHOSA = 52;

    public const sbyte LID_ZULU = 53;

    /// <summary>
    /// Sublanguage numbers are only unique within one primary language: 1 means Saudi Arabia for
    /// Arabic, US for English and the base variant for French, so a SUBLID_ value means nothing
    /// without its LID_ value.
    /// </summary>
    public const sbyte SUBLID_ARABIC_ALGERIA = 5;

    public const sbyte SUBLID_ARABIC_BAHRAIN = 15;

    public const sbyte SUBLID_ARABIC_EGYPT = 3;

    public const sbyte SUBLID_ARABIC_IRAQ = 2;

    public const sbyte SUBLID_ARABIC_JORDAN = 11;

    public const sbyte SUBLID_ARABIC_KUWAIT = 13;

    public const sbyte SUBLID_ARABIC_LEBANON = 12;

    public const sbyte SUBLID_ARABIC_LIBYA = 4;

    public const sbyte SUBLID_ARABIC_MOROCCO = 6;

    public const sbyte SUBLID_ARABIC_OMAN = 8;

    public const sbyte SUBLID_ARABIC_QATAR = 16;

    /// <summary>
    /// The Arabic variants use every number from 1 to 16, with Saudi Arabia at 1 and Qatar at 16.
    /// </summary>
    public const sbyte SUBLID_ARABIC_SAUDI_ARABIA = 1;

    public const sbyte SUBLID_ARABIC_SYRIA = 10;

    public const sbyte SUBLID_ARABIC_TUNISIA = 7;

    public const sbyte SUBLID_ARABIC_UAE = 14;

    public const sbyte SUBLID_ARABIC_YEMEN = 9;

    /// <summary>
    /// Azeri, Serbian and Uzbek use their sublanguage to choose between Latin and Cyrillic script
    /// rather than a country.
    /// </summary>
    public const sbyte SUBLID_AZERI_CYRILLIC = 2;

    public const sbyte SUBLID_AZERI_LATIN = 1;

    public const sbyte SUBLID_CHINESE_HONGKONG = 3;

    public const sbyte SUBLID_CHINESE_SIMPLIFIED = 2;

    public const sbyte SUBLID_CHINESE_SINGAPORE = 4;

    public const sbyte SUBLID_CHINESE_TRADITIONAL = 1;

    /// <summary>
    /// For Dutch, French, German, Italian, Spanish and Swedish, the variant named after the
    /// language alone is 1, and regional variants take higher numbers.
    /// </summary>
    public const sbyte SUBLID_DUTCH = 1;

    public const sbyte SUBLID_DUTCH_BELGIAN = 2;

    public const sbyte SUBLID_ENGLISH_AUS = 3;

    public const sbyte SUBLID_ENGLISH_BELIZE = 10;

    public const sbyte SUBLID_ENGLISH_CAN = 4;

    public const sbyte SUBLID_ENGLISH_EIRE = 6;

    public const sbyte SUBLID_ENGLISH_JAMAICA = 8;

    public const sbyte SUBLID_ENGLISH_NZ = 5;

    public const sbyte SUBLID_ENGLISH_PHILIPPINES = 13;

    public const sbyte SUBLID_ENGLISH_SOUTH_AFRICA = 7;

    public const sbyte SUBLID_ENGLISH_TRINIDAD = 11;

    public const sbyte SUBLID_ENGLISH_UK = 2;

    /// <summary>
    /// US English is 1 and UK English is 2; the English variants run up to 13 for the Philippines.
    /// </summary>
    public const sbyte SUBLID_ENGLISH_US = 1;

    public const sbyte SUBLID_ENGLISH_ZIMBABWE = 12;

    public const sbyte SUBLID_FRENCH = 1;

    public const sbyte SUBLID_FRENCH_BELGIAN = 2;

    public const sbyte SUBLID_FRENCH_CANADIAN = 3;

    public const sbyte SUBLID_FRENCH_LUXEMBOURG = 5;

    public const sbyte SUBLID_FRENCH_MONACO = 6;

    public const sbyte SUBLID_FRENCH_SWISS = 4;

    public const sbyte SUBLID_GERMAN = 1;

    public const sbyte SUBLID_GERMAN_AUSTRIAN = 3;

    public const sbyte SUBLID_GERMAN_LIECHTENSTEIN = 5;

    public const sbyte SUBLID_GERMAN_LUXEMBOURG = 4;

    public const sbyte SUBLID_GERMAN_SWISS = 2;

    public const sbyte SUBLID_ITALIAN = 1;

    public const sbyte SUBLID_ITALIAN_SWISS = 2;

    public const sbyte SUBLID_KOREAN = 1;

    public const sbyte SUBLID_LITHUANIAN = 1;

    public const sbyte SUBLID_MALAY_BRUNEI_DARUSSALAM = 2;

    public const sbyte SUBLID_MALAY_MALAYSIA = 1;

    /// <summary>
    /// Zero is the neutral sublanguage, shared by every primary language.
    /// </summary>
    public const sbyte SUBLID_NEUTRAL = 0;

    public const sbyte SUBLID_NORWEGIAN_BOKMAL = 1;

    public const sbyte SUBLID_NORWEGIAN_NYNORSK = 2;

    /// <summary>
    /// Portuguese reverses the usual pattern: the plain variant is 2 and Brazilian is 1, so code
    /// must not assume that 1 always means the base variant.
    /// </summary>
    public const sbyte SUBLID_PORTUGUESE = 2;

    public const sbyte SUBLID_PORTUGUESE_BRAZILIAN = 1;

    /// <summary>
    /// Serbian variants start at 2, Latin, and Cyrillic is 3; there is no Serbian sublanguage 1
    /// here.
    /// </summary>
    public const sbyte SUBLID_SERBIAN_CYRILLIC = 3;

    public const sbyte SUBLID_SERBIAN_LATIN = 2;

    public const sbyte SUBLID_SPANISH = 1;

    public const sbyte SUBLID_SPANISH_ARGENTINA = 11;

    public const sbyte SUBLID_SPANISH_BOLIVIA = 16;

    public const sbyte SUBLID_SPANISH_CHILE = 13;

    public const sbyte SUBLID_SPANISH_COLOMBIA = 9;

    public const sbyte SUBLID_SPANISH_COSTA_RICA = 5;

    public const sbyte SUBLID_SPANISH_DOMINICAN_REPUBLIC = 7;

    public const sbyte SUBLID_SPANISH_ECUADOR = 12;

    public const sbyte SUBLID_SPANISH_EL_SALVADOR = 17;

    public const sbyte SUBLID_SPANISH_GUATEMALA = 4;

    public const sbyte SUBLID_SPANISH_HONDURAS = 18;

    public const sbyte SUBLID_SPANISH_MEXICAN = 2;

    public const sbyte SUBLID_SPANISH_NICARAGUA = 19;

    public const sbyte SUBLID_SPANISH_PANAMA = 6;

    public const sbyte SUBLID_SPANISH_PARAGUAY = 15;

    public const sbyte SUBLID_SPANISH_PERU = 10;

    /// <summary>
    /// At 20, Puerto Rico is the highest sublanguage value in the class.
    /// </summary>
    public const sbyte SUBLID_SPANISH_PUERTO_RICO = 20;

    public const sbyte SUBLID_SPANISH_URUGUAY = 14;

    public const sbyte SUBLID_SPANISH_VENEZUELA = 8;

    public const sbyte SUBLID_SWEDISH = 1;

    public const sbyte SUBLID_SWEDISH_FINLAND = 2;

    public const sbyte SUBLID_UZBEK_CYRILLIC = 2;

    public const sbyte SUBLID_UZBEK_LATIN = 1;

    /// <summary>
    /// Protected, so only a subclass can call it; with the abstract modifier this stops the
    /// constant holder from being instantiated.
    /// </summary>
    protected LanguageCodes()
    {
    }
}
