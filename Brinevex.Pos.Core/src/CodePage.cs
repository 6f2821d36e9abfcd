/*
 * Lists the printer character code pages a setting can pick. Each member's int value matches the
 * page number in its DisplayName text. One extra member, NONE, keeps the printer's own default.
 * The display texts give readers a label for each page. The numeric values are not contiguous, so
 * code that casts an int to this enum or loops over a numeric range must expect values that have
 * no member.
 */
using System.ComponentModel;

namespace Brinevex.Pos.Core
{
    public enum CodePage
    {
        /// <summary>
        /// NONE is -1, not 0, so an unset CodePage field or default(CodePage) holds page 0 rather
        /// than NONE; code that wants the printer default must assign NONE explicitly.
        /// </summary>
        [DisplayName("None (Printer default)")]
        NONE = -1,

        /// <summary>
        /// Page 0 is what any CodePage holds until assigned, because the underlying int starts at
        /// 0; a value read back as 0 may therefore mean never set rather than chosen.
        /// </summary>
        [DisplayName("Page 0 (PC437: USA, Standard Europe)")]
        PAGE0_PC437_USA_STANDARD_EUROPE = 0,

        [DisplayName("Page 1 (Katakana)")]
        PAGE1_KATAKANA = 1,

        [DisplayName("Page 2 (PC850: Multilingual)")]
        PAGE2_PC850_MULTILINGUAL = 2,

        [DisplayName("Page 3 (PC860: Portuguese)")]
        PAGE3_PC860_PORTUGUESE = 3,

        [DisplayName("Page 4 (PC863: Canadian-French)")]
        PAGE4_PC863_CANADIAN_FRENCH = 4,

        [DisplayName("Page 5 (PC865: Nordic)")]
        PAGE5_PC865_NORDIC = 5,

        [DisplayName("Page 6 (Hiragana)")]
        PAGE6_HIRAGANA = 6,

        /// <summary>
        /// Pages 7 and 8 carry the same DisplayName text, so a lookup from display text back to a
        /// value cannot tell them apart; compare the numeric values instead.
        /// </summary>
        [DisplayName("Page 7 (One-pass printing Kanji characters)")]
        PAGE7_ONE_PASS_PRINTING_KANJI_CHARACTERS = 7,

        [DisplayName("Page 8 (One-pass printing Kanji characters)")]
        PAGE8_ONE_PASS_PRINTING_KANJI_CHARACTERS = 8,

        /// <summary>
        /// Numbering jumps from 8 to 11 here: 9 and 10 have no member, so (CodePage)9 compiles but
        /// Enum.IsDefined reports it as undefined and it has no display text.
        /// </summary>
        [DisplayName("Page 11 (PC851: Greek)")]
        PAGE11_PC851_GREEK = 11,

        [DisplayName("Page 12 (PC853: Turkish)")]
        PAGE12_PC853_TURKISH = 12,

        [DisplayName("Page 13 (PC857: Turkish)")]
        PAGE13_PC857_TURKISH = 13,

        [DisplayName("Page 14 (PC737: Greek)")]
        PAGE14_PC737_GREEK = 14,

        [DisplayName("Page 15 (ISO8859-7: Greek)")]
        PAGE15_ISO8859_7_GREEK = 15,

        [DisplayName("Page 16 (WPC1252)")]
        PAGE16_WPC1252 = 16,

        [DisplayName("Page 17 (PC866: Cyrillic #2)")]
        PAGE17_PC866_CYRILLIC_2 = 17,

        [DisplayName("Page 18 (PC852: Latin 2)")]
        PAGE18_PC852_LATIN2 = 18,

        [DisplayName("Page 19 (PC858: Euro)")]
        PAGE19_PC858_EURO = 19,

        [DisplayName("Page 20 (Thai Character Code 42)")]
        PAGE20_THAI_CHARACTER_CODE_42 = 20,

        [DisplayName("Page 21 (Thai Character Code 11)")]
        PAGE21_THAI_CHARACTER_CODE_11 = 21,

        [DisplayName("Page 22 (Thai Character Code 13)")]
        PAGE22_THAI_CHARACTER_CODE_13 = 22,

        [DisplayName("Page 23 (Thai Character Code 14)")]
        PAGE23_THAI_CHARACTER_CODE_14 = 23,

        [DisplayName("Page 24 (Thai Character Code 16)")]
        PAGE24_THAI_CHARACTER_CODE_16 = 24,

        [DisplayName("Page 25 (Thai Character Code 17)")]
        PAGE25_THAI_CHARACTER_CODE_17 = 25,

        [DisplayName("Page 26 (Thai Character Code 18)")]
        PAGE26_THAIC_HARACTER_CODE_18 = 26,

        /// <summary>
        /// Pages 27 to 29 have no member; pages 30 and 31 share one display text, just as 7 and 8
        /// do.
        /// </summary>
        [DisplayName("Page 30 (TCVN-3: Vietnamese)")]
        PAGE30_TCVN_3_VIETNAMESE = 30,

        [DisplayName("Page 31 (TCVN-3: Vietnamese)")]
        PAGE31_TCVN_3_VIETNAMESE = 31,

        [DisplayName("Page 32 (PC720: Arabic)")]
        PAGE32_PC720_ARABIC = 32,

        [DisplayName("Page 33 (WPC775: Baltic Rim)")]
        PAGE33_WPC775_BALTICRIM = 33,

        [DisplayName("Page 34 (PC855: Cyrillic)")]
        PAGE34_PC855_CYRILLIC = 34,

        [DisplayName("Page 35 (PC861: Icelandic)")]
        PAGE35_PC861_ICELANDIC = 35,

        [DisplayName("Page 36 (PC862: Hebrew)")]
        PAGE36_PC862_HEBREW = 36,

        [DisplayName("Page 37 (PC864: Arabic)")]
        PAGE37_PC864_ARABIC = 37,

        [DisplayName("Page 38 (PC869: Greek)")]
        PAGE38_PC869_GREEK = 38,

        [DisplayName("Page 39 (ISO8859-2: Latin 2)")]
        PAGE39_ISO8859_2_LATIN2 = 39,

        [DisplayName("Page 40 (ISO8859-15: Latin 9)")]
        PAGE40_ISO8859_15_LATIN9 = 40,

        [DisplayName("Page 41 (PC1098: Farsi)")]
        PAGE41_PC1098_FARSI = 41,

        [DisplayName("Page 42 (PC1118: Lithuanian)")]
        PAGE42_PC1118_LITHUANIAN = 42,

        [DisplayName("Page 43 (PC1119: Lithuanian)")]
        PAGE43_PC1119_LITHUANIAN = 43,

        [DisplayName("Page 44 (PC1125: Ukrainian)")]
        PAGE44_PC1125_UKRAINIAN = 44,

        [DisplayName("Page 45 (WPC1250: Latin 2)")]
        PAGE45_WPC1250_LATIN2 = 45,

        [DisplayName("Page 46 (WPC1251: Cyrillic)")]
        PAGE46_WPC1251_CYRILLIC = 46,

        [DisplayName("Page 47 (WPC1253: Greek)")]
        PAGE47_WPC1253_GREEK = 47,

        [DisplayName("Page 48 (WPC1254: Turkish)")]
        PAGE48_WPC1254_TURKISH = 48,

        [DisplayName("Page 49 (WPC1255: Hebrew)")]
        PAGE49_WPC1255_HEBREW = 49,

        [DisplayName("Page 50 (WPC1256: Arabic)")]
        PAGE50_WPC1256_ARABIC = 50,

        [DisplayName("Page 51 (WPC1257: Baltic Rim)")]
        PAGE51_WPC1257_BALTICRIM = 51,

        [DisplayName("Page 52 (WPC1258: Vietnamese)")]
        PAGE52_WPC1258_VIETNAMESE = 52, // Windows Vietnam

        [DisplayName("Page 53 (KZ-1048: Kazakhstan)")]
        PAGE53_KZ_1048_KAZAKHSTAN = 53,

        /// <summary>
        /// After 53 the numbering resumes at 66, leaving 54 to 65 unlisted; 76 to 81 are likewise
        /// skipped before Marathi at 82.
        /// </summary>
        [DisplayName("Page 66 (Devanagari)")]
        PAGE66_DEVANAGARI = 66,

        [DisplayName("Page 67 (Bengali)")]
        PAGE67_BENGALI = 67,

        [DisplayName("Page 68 (Tamil)")]
        PAGE68_TAMIL = 68,

        [DisplayName("Page 69 (Telugu)")]
        PAGE69_TELUGU = 69,

        [DisplayName("Page 70 (Assamese)")]
        PAGE70_ASSAMESE = 70,

        [DisplayName("Page 71 (Oriya)")]
        PAGE71_ORIYA = 71,

        [DisplayName("Page 72 (Kannada)")]
        PAGE72_KANNADA = 72,

        [DisplayName("Page 73 (Malayalam)")]
        PAGE73_MALAYALAM = 73,

        [DisplayName("Page 74 (Gujarati)")]
        PAGE74_GUJARATI = 74,

        [DisplayName("Page 75 (Punjabi)")]
        PAGE75_PUNJABI = 75,

        [DisplayName("Page 82 (Marathi)")]
        PAGE82_MARATHI = 82,

        /// <summary>
        /// Pages 254 and 255 are the highest values and carry only their number as display text;
        /// nothing from 83 to 253 is listed.
        /// </summary>
        [DisplayName("Page 254")]
        PAGE254 = 254,

        [DisplayName("Page 255")]
        Page255 = 255 
    }
}
