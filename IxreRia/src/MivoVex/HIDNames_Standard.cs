/*
 * Resolves a display label for a HID keyboard usage ID, optionally through one of several override
 * tables chosen by a string key. The static constructor calls each private builder once and stores
 * its table in HIDNames under a fixed key, while STANDARD_KEYS holds the fallback labels.
 * GetHIDName looks up the table for the given key and returns its entry for the usage ID. It falls
 * back to STANDARD_KEYS when either the key or the entry is missing. Builders catch and log any
 * exception, so a table can come back partly filled rather than absent.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxreRia.MivoVex
{
    /// <summary>
    /// Every member is static, so callers use the class without creating an instance.
    /// </summary>
    public class HIDNames_Standard
    {
        /// <summary>
        /// Maps a table key such as "21" to its override table. It is filled by the static
        /// constructor, but it is public and not readonly, so other code can reassign it or add and
        /// replace tables after the type initializes.
        /// </summary>
        public static Dictionary<string, Dictionary<uint, string>> HIDNames = new Dictionary<string, Dictionary<uint, string>>();
        /// <summary>
        /// Fallback labels indexed by keyboard usage ID, from 4 to 231. There are gaps: nothing
        /// below 4, nothing for 135–143 (134 is followed by 144), and nothing for 166–174 (165 is
        /// followed by 175). Being readonly only fixes the reference, so the dictionary's contents
        /// can still change.
        /// </summary>
        public static readonly Dictionary<uint, string> STANDARD_KEYS = new Dictionary<uint, string>() { {4,"a"}, {5,"b"}, {6,"c"}, {7,"d"}, {8,"e"}, {9,"f"}, {10,"g"}, {11,"h"}, {12,"i"}, {13,"j"}, {14,"k"}, {15,"l"}, {16,"m"}, {17,"n"}, {18,"o"}, {19,"p"}, {20,"q"}, {21,"r" }, {22,"s"}, {23,"t"}, {24,"u"}, {25,"v"}, {26,"w"}, {27,"x"}, {28,"y"}, {29,"z"}, {30,"1"}, {31,"2"}, {32,"3"}, {33,"4"}, {34,"5"}, {35,"6"}, {36,"7"}, {37,"8"}, {38,"9"}, {39,"0"}, {40,"Return (ENTER)"}, {41,"ESCAPE"}, {42,"DELETE (Backspace)"}, {43,"Tab"}, {44,"Spacebar"}, {45,"-"}, {46,"="}, { 47, "[" }, { 48,"]"}, { 49,"\\"}, { 50,"Non-US #"}, {51,";"}, {52,"‘"}, {53,"Grave Accent"}, {54,","}, {55,"."}, {56,"/"}, {57,"Caps Lock"}, {58,"F1"}, {59,"F2"}, {60,"F3"}, {61,"F4"}, {62,"F5"}, {63,"F6"}, {64,"F7"}, {65,"F8"}, {66,"F9"}, {67,"F10"}, {68,"F11"},
                                                                    {69,"F12"}, {70,"PrintScreen"}, {71,"Scroll Lock"}, {72, "Pause"}, {73,"Insert"}, {74,"Home"}, {75, "PageUp"}, {76, "Delete Forward"}, {77,"End"},{78,"PageDown"}, {79,"RightArrow"}, {80,"LeftArrow"}, {81,"DownArrow"}, {82,"UpArrow"}, {83,"Keypad Num Lock"}, {84,"Keypad /"}, {85, "Keypad *"}, {86,"Keypad -" },
                                                                    {87,"Keypad +"}, {88,"Keypad ENTER" }, {89,"Keypad 1"}, {90,"Keypad 2"}, { 91, "Keypad 3" }, { 92,"Keypad 4" }, {93,"Keypad 5" }, {94,"Keypad 6"}, {95, "Keypad 7"}, {96,"Keypad 8"}, {97,"Keypad 9"}, {98,"Keypad 0"}, {99,"Keypad ." }, {100,"Non-US \\" },{101,"Application"},
                                                                    {102,"Power"}, {103,"Keypad ="},{104,"F13"}, {105,"F14"}, {106,"F15"}, {107,"F16"}, {108,"F17"}, {109,"F18"}, {110,"F19"}, {111,"F20"},{112,"F21"}, {113,"F22"}, {114,"F23"}, {115, "F24"}, {116,"Execute"}, {117,"Help"}, {118,"Menu"}, {119,"Select"}, {120,"Stop"}, 
                                                                    {121,"Again"}, {122,"Undo"},{123,"Cut"}, {124,"Copy"}, {125,"Paste"}, {126,"Find"}, {127,"Mute"}, {128,"Volume Up"}, {129,"Volume Down"}, {130,"Locking Caps Lock"}, {131,"Locking Num Lock"}, {132, "Locking Scroll Lock"}, 
                                                                    {133,"Keypad Comma"}, {134,"Keypad Equal Sign"}, {144,"LANG125"}, {145,"LANG226"}, {146,"LANG330"}, {147,"LANG431"},{148,"LANG532"}, {149,"LANG68"}, {150,"LANG78"}, {151,"LANG88"},{152,"LANG98"}, {153,"Alternate Erase"}, {154, "SysReq/Attention"},
                                                                    {155,"Cancel"}, {156,"Clear"}, {157,"Prior"}, {158,"Return"}, {159,"Separator"}, {160,"Out"},{ 161, "Oper" }, {162,"Clear/Again"}, {163,"CrSel/Props"}, {164,"ExSel"}, {165,"Reserved "}, {175, "Reserved " }, {176,"Keypad 0"},
                                                                    {177,"Keypad 0"}, {178,"Thousands Separator"}, {179,"Decimal Separator"}, {180,"Currency Unit"}, {181,"Currency Sub-unit"}, {182, "Keypad (" }, {183, "Keypad )" }, {184, "Keypad {"}, {185, "Keypad }"},
                                                                    { 186, "Keypad Tab" }, {187,"Keypad Backspace"}, {188,"Keypad A"}, {189,"Keypad B"}, {190,"Keypad C"}, {191,"Keypad D"}, {192,"Keypad E"}, {193,"Keypad F"}, {194,  "Keypad XOR" }, {195,"Keypad ^"}, {196,"Keypad %" }, {197,"Keypad <" },
                                                                    {198,"Keypad >"}, {199,"Keypad &"}, {200,"Keypad &&"}, {201,"Keypad |"}, {202,"Keypad ||"}, {203,"Keypad :"}, {204,"Keypad #"}, {205,"Keypad Space"}, { 206,"Keypad @" }, { 207,"Keypad !"}, {208,"Keypad Memory Store"},
                                                                    {209,"Keypad Memory Recall"}, {210,"Keypad Memory Clear"},{211,"Keypad Memory Add"}, {212,"Keypad Memory Subtract"}, {213, "Keypad Memory Multiply"}, {214,"Keypad Memory Divide"}, {215,"Keypad +/-"}, 
                                                                    {216,"Keypad Clear"},{217,"Keypad Clear Entry"}, {218,"Keypad Binary"}, {219,"Keypad Octal"}, {220, "Keypad Decimal" }, {221,"Keypad Hexadecimal"}, {222,"Reserved "}, {223,"Reserved "}, {224,"Left Ctrl"}, {225,"Left Shift"},
                                                                    {226, "Left Alt" }, {227,"Left GUI"}, {228,"Right Ctrl" }, {229,"Right Shift"}, {230,"Right Alt"}, {231,"Right GUI"} };

        /// <summary>
        /// Runs once, before the first use of any static member, and after the field initializers,
        /// so HIDNames already exists here. Dictionary.Add throws on a repeated key, so each table
        /// key may appear only once in this list. A throw here would surface as
        /// TypeInitializationException on every later use of the type.
        /// </summary>
        static HIDNames_Standard()
        {
            // The insertion order has no effect on GetHIDName, because tables are found by key.
            HIDNames.Add("20", HIDNames_20());
            HIDNames.Add("21", HIDNames_21());
            HIDNames.Add("22", HIDNames_22());
            HIDNames.Add("23", HIDNames_23());
            HIDNames.Add("24", HIDNames_24());
            HIDNames.Add("27", HIDNames_27());
            HIDNames.Add("28", HIDNames_28());
            HIDNames.Add("30", HIDNames_30());
            HIDNames.Add("50", HIDNames_50());
            HIDNames.Add("51", HIDNames_51());
            HIDNames.Add("53", HIDNames_53());
            HIDNames.Add("54", HIDNames_54());
        }

        /// <summary>
        /// Full table that relabels letters and digits. For example, usage 4 reads "q" here where
        /// STANDARD_KEYS says "a", and 20 reads "a" instead of "q". IDs it leaves out, such as 49
        /// and 225 (Left Shift), still resolve through the STANDARD_KEYS fallback in GetHIDName.
        /// </summary>
        private static Dictionary<uint, string> HIDNames_23()
        {
            Dictionary<uint, string> tempNames = new Dictionary<uint, string>();
            try
            {
                tempNames.Add(4, "q");
                tempNames.Add(5, "b");
                tempNames.Add(6, "c");
                tempNames.Add(7, "d");
                tempNames.Add(8, "e");
                tempNames.Add(9, "f");
                tempNames.Add(10, "g");
                tempNames.Add(11, "h");
                tempNames.Add(12, "i");
                tempNames.Add(13, "j");
                tempNames.Add(14, "k");
                tempNames.Add(15, "l");
                tempNames.Add(16, ",");
                tempNames.Add(17, "n");
                tempNames.Add(18, "o");
                tempNames.Add(19, "p");
                tempNames.Add(20, "a");
                tempNames.Add(21, "r");
                tempNames.Add(22, "s");
                tempNames.Add(23, "t");
                tempNames.Add(24, "u");
                tempNames.Add(25, "v");
                tempNames.Add(26, "z");
                tempNames.Add(27, "x");
                tempNames.Add(28, "y");
                tempNames.Add(29, "w");
                // Digit-row IDs 30–39 carry symbols in this table, so 30 gives "&" rather than
                // "1".
                tempNames.Add(30, "&");
                tempNames.Add(31, "é");
                tempNames.Add(32, "\"");
                tempNames.Add(33, "'");
                tempNames.Add(34, "(");
                tempNames.Add(35, "-");
                tempNames.Add(36, "è");
                tempNames.Add(37, "_");
                tempNames.Add(38, "ç");
                tempNames.Add(39, "à");
                // Control keys 40–44 get shorter labels than STANDARD_KEYS: 40 becomes "Enter"
                // instead of "Return (ENTER)", and 42 becomes "Backspace" instead of "DELETE
                // (Backspace)".
                tempNames.Add(40, "Enter");
                tempNames.Add(41, "Esc");
                tempNames.Add(42, "Backspace");
                tempNames.Add(43, "Tab");
                tempNames.Add(44, "Space");
                tempNames.Add(45, ")");
                tempNames.Add(46, "=");
                tempNames.Add(47, "^");
                tempNames.Add(48, "$");
                tempNames.Add(50, "*");
                tempNames.Add(51, "m");
                tempNames.Add(52, "ù");
                tempNames.Add(53, "²");
                tempNames.Add(54, ";");
                tempNames.Add(55, ":");
                tempNames.Add(56, "!");
                tempNames.Add(57, "Caps");
                tempNames.Add(58, "F1");
                tempNames.Add(59, "F2");
                tempNames.Add(60, "F3");
                tempNames.Add(61, "F4");
                tempNames.Add(62, "F5");
                tempNames.Add(63, "F6");
                tempNames.Add(64, "F7");
                tempNames.Add(65, "F8");
                tempNames.Add(66, "F9");
                tempNames.Add(67, "F10");
                tempNames.Add(68, "F11");
                tempNames.Add(69, "F12");
                tempNames.Add(100, "<");
                tempNames.Add(101, "App");
                // STANDARD_KEYS names IDs 104–108 as F13–F17 and 115 as F24. This table replaces
                // those names with text labels.
                tempNames.Add(104, "Barre d'emotes 1");
                tempNames.Add(105, "Course auto");
                tempNames.Add(106, "Focus");
                tempNames.Add(107, "Emote Off");
                tempNames.Add(108, "Barre d'emotes 2");
                tempNames.Add(115, "Dire");
                // STANDARD_KEYS names 117 "Help"; here it reads "Space", the same label as 44.
                tempNames.Add(117, "Space");
                // 134 overrides "Keypad Equal Sign" with "*", the same label this table gives 50.
                tempNames.Add(134, "*");
                tempNames.Add(224, "Left Ctrl");
                tempNames.Add(226, "Left Alt");
                tempNames.Add(227, "Left GUI");
                tempNames.Add(228, "Right Ctrl");
                tempNames.Add(229, "Right Shift");
                tempNames.Add(230, "Right Alt");
                tempNames.Add(231, "Win");
            }
            catch (Exception exc)
            {
                // Any exception from Add, such as ArgumentException for a key added twice, stops
                // filling at that entry. The exception is logged, and the entries added before it
                // are still returned, so the table ends up partial rather than missing.
                Utilities.LogWriter.LogSystem(exc.ToString());
                exc.ToString();
            }

            return tempNames;
        }

        /// <summary>
        /// Full table that keeps digits 30–39 as in STANDARD_KEYS but swaps 28 and 29 and relabels
        /// punctuation IDs 45–56. Its entry for 50 comes late in the list, which has no effect on
        /// lookup.
        /// </summary>
        private static Dictionary<uint,string> HIDNames_21()
        {
            Dictionary<uint, string> tempNames = new Dictionary<uint, string>();
            try
            {
                tempNames.Add(4, "a");
                tempNames.Add(5, "b");
                tempNames.Add(6, "c");
                tempNames.Add(7, "d");
                tempNames.Add(8, "e");
                tempNames.Add(9, "f");
                tempNames.Add(10, "g");
                tempNames.Add(11, "h");
                tempNames.Add(12, "i");
                tempNames.Add(13, "j");
                tempNames.Add(14, "k");
                tempNames.Add(15, "l");
                tempNames.Add(16, "m");
                tempNames.Add(17, "n");
                tempNames.Add(18, "o");
                tempNames.Add(19, "p");
                tempNames.Add(20, "q");
                tempNames.Add(21, "r");
                tempNames.Add(22, "s");
                tempNames.Add(23, "t");
                tempNames.Add(24, "u");
                tempNames.Add(25, "v");
                tempNames.Add(26, "w");
                tempNames.Add(27, "x");
                // Example: GetHIDName("21", 28) returns "z", while an unregistered key such as
                // "99" with 28 returns "y".
                tempNames.Add(28, "z");
                tempNames.Add(29, "y");
                tempNames.Add(30, "1");
                tempNames.Add(31, "2");
                tempNames.Add(32, "3");
                tempNames.Add(33, "4");
                tempNames.Add(34, "5");
                tempNames.Add(35, "6");
                tempNames.Add(36, "7");
                tempNames.Add(37, "8");
                tempNames.Add(38, "9");
                tempNames.Add(39, "0");
                tempNames.Add(40, "Enter");
                tempNames.Add(41, "Esc");
                tempNames.Add(42, "Backspace");
                tempNames.Add(43, "Tab");
                tempNames.Add(44, "Space");
                tempNames.Add(45, "ß");
                // "\'" is the same one-character string as "'".
                tempNames.Add(46, "\'");
                tempNames.Add(47, "ü");
                tempNames.Add(48, "+");
                tempNames.Add(51, "ö");
                tempNames.Add(52, "ä");
                tempNames.Add(53, "^");
                tempNames.Add(54, ",");
                tempNames.Add(55, ".");
                tempNames.Add(56, "-");
                // Spelled "CapsLock" here, whereas tables without an entry for 57 fall back to
                // "Caps Lock".
                tempNames.Add(57, "CapsLock");
                tempNames.Add(58, "F1");
                tempNames.Add(59, "F2");
                tempNames.Add(60, "F3");
                tempNames.Add(61, "F4");
                tempNames.Add(62, "F5");
                tempNames.Add(63, "F6");
                tempNames.Add(64, "F7");
                tempNames.Add(65, "F8");
                tempNames.Add(66, "F9");
                tempNames.Add(67, "F10");
                tempNames.Add(68, "F11");
                tempNames.Add(69, "F12");
                tempNames.Add(100, "<");
                tempNames.Add(101, "App");
                tempNames.Add(104, "[F1]");
                tempNames.Add(105, "Gehen");
                tempNames.Add(106, "Automat.");
                tempNames.Add(107, "[X]");
                tempNames.Add(108, "[F2]");
                tempNames.Add(115, "Sagen");
                tempNames.Add(117, "Space");
                tempNames.Add(50, "#");
                tempNames.Add(224, "Left Ctrl");
                tempNames.Add(226, "Left Alt");
                tempNames.Add(227, "Left GUI");
                tempNames.Add(228, "Right Ctrl");
                tempNames.Add(229, "Right Shift");
                tempNames.Add(230, "Right Alt");
                tempNames.Add(231, "Win");
            }
            catch (Exception exc)
            {
                Utilities.LogWriter.LogSystem(exc.ToString());
                exc.ToString();
            }

            return tempNames;
        }

        /// <summary>
        /// Full table with standard letters and digits but no entries for 57–69. Caps Lock and
        /// F1–F12 therefore resolve from STANDARD_KEYS: GetHIDName("24", 58) returns "F1", and 57
        /// returns "Caps Lock".
        /// </summary>
        private static Dictionary<uint, string> HIDNames_24()
        {
            Dictionary<uint, string> tempNames = new Dictionary<uint, string>();
            try
            {
                tempNames.Add(4, "a");
                tempNames.Add(5, "b");
                tempNames.Add(6, "c");
                tempNames.Add(7, "d");
                tempNames.Add(8, "e");
                tempNames.Add(9, "f");
                tempNames.Add(10, "g");
                tempNames.Add(11, "h");
                tempNames.Add(12, "i");
                tempNames.Add(13, "j");
                tempNames.Add(14, "k");
                tempNames.Add(15, "l");
                tempNames.Add(16, "m");
                tempNames.Add(17, "n");
                tempNames.Add(18, "o");
                tempNames.Add(19, "p");
                tempNames.Add(20, "q");
                tempNames.Add(21, "r");
                tempNames.Add(22, "s");
                tempNames.Add(23, "t");
                tempNames.Add(24, "u");
                tempNames.Add(25, "v");
                tempNames.Add(26, "w");
                tempNames.Add(27, "x");
                tempNames.Add(28, "y");
                tempNames.Add(29, "z");
                tempNames.Add(30, "1");
                tempNames.Add(31, "2");
                tempNames.Add(32, "3");
                tempNames.Add(33, "4");
                tempNames.Add(34, "5");
                tempNames.Add(35, "6");
                tempNames.Add(36, "7");
                tempNames.Add(37, "8");
                tempNames.Add(38, "9");
                tempNames.Add(39, "0");
                tempNames.Add(40, "Enter");
                tempNames.Add(41, "Esc");
                tempNames.Add(42, "Backspace");
                tempNames.Add(43, "Tab");
                tempNames.Add(44, "Space");
                tempNames.Add(45, "'");
                tempNames.Add(46, "¡");
                tempNames.Add(47, "`");
                tempNames.Add(48, "+");
                tempNames.Add(51, "ñ");
                tempNames.Add(52, "´");
                tempNames.Add(53, "º");
                tempNames.Add(54, ",");
                tempNames.Add(55, ".");
                tempNames.Add(56, "-");
                tempNames.Add(101, "App");
                tempNames.Add(104, "[F1]");
                tempNames.Add(105, "Caminar");
                tempNames.Add(106, "Correr auto");
                tempNames.Add(107, "[X]");
                tempNames.Add(108, "[F2]");
                tempNames.Add(115, "Decir");
                tempNames.Add(117, "Space");
                tempNames.Add(50, "}");
                tempNames.Add(224, "Left Ctrl");
                tempNames.Add(226, "Left Alt");
                tempNames.Add(227, "Left GUI");
                tempNames.Add(228, "Right Ctrl");
                tempNames.Add(229, "Right Shift");
                tempNames.Add(230, "Right Alt");
                tempNames.Add(231, "Win");
                tempNames.Add(100, "<");
            }
            catch (Exception exc)
            {
                Utilities.LogWriter.LogSystem(exc.ToString());
                exc.ToString();
            }

            return tempNames;
        }

        /// <summary>
        /// Sparse table with only two overrides, so every other ID falls through. For example,
        /// GetHIDName("20", 4) yields "a" from STANDARD_KEYS, while 100 yields a single backslash
        /// instead of "Non-US \".
        /// </summary>
        private static Dictionary<uint, string> HIDNames_20()
        {
            Dictionary<uint, string> tempNames = new Dictionary<uint, string>();
            try
            {
                // "\\" is one backslash character.
                tempNames.Add(100, "\\");
                tempNames.Add(50, "#");
            }
            catch (Exception exc)
            {
                Utilities.LogWriter.LogSystem(exc.ToString());
                exc.ToString();
            }

            return tempNames;
        }

        /// <summary>
        /// Sparse table that overrides punctuation IDs 45–56, 100 and 50. Both 46 and 53 map to a
        /// backslash, so the label alone does not tell those two keys apart.
        /// </summary>
        private static Dictionary<uint, string> HIDNames_27()
        {
            Dictionary<uint, string> tempNames = new Dictionary<uint, string>();
            try
            {
                tempNames.Add(45, "+");
                tempNames.Add(46, "\\");
                tempNames.Add(47, "å");
                tempNames.Add(48, "¨");
                tempNames.Add(51, "ø");
                tempNames.Add(52, "æ");
                tempNames.Add(53, "\\");
                tempNames.Add(56, "-");
                tempNames.Add(100, "<");
                tempNames.Add(50, "'");
            }
            catch (Exception exc)
            {
                Utilities.LogWriter.LogSystem(exc.ToString());
                exc.ToString();
            }

            return tempNames;
        }

        /// <summary>
        /// Sparse table in which only 45–48, 50–53, 56 and 100 change. Letters, digits and control
        /// keys all come from STANDARD_KEYS.
        /// </summary>
        private static Dictionary<uint, string> HIDNames_22()
        {
            Dictionary<uint, string> tempNames = new Dictionary<uint, string>();
            try
            {
                tempNames.Add(45, "'");
                tempNames.Add(46, "ì");
                tempNames.Add(47, "è");
                tempNames.Add(48, "+");
                tempNames.Add(51, "ò");
                tempNames.Add(52, "à");
                tempNames.Add(53, "\\");
                tempNames.Add(56, "-");
                tempNames.Add(100, "<");
                tempNames.Add(50, "ù");
            }
            catch (Exception exc)
            {
                Utilities.LogWriter.LogSystem(exc.ToString());
                exc.ToString();
            }

            return tempNames;
        }

        /// <summary>
        /// Sparse table that relabels a letter key: usage 12, "i" in STANDARD_KEYS, becomes "ı",
        /// while 52 becomes "i". It also overrides 49, 54 and 55, which the other sparse tables
        /// leave to STANDARD_KEYS.
        /// </summary>
        private static Dictionary<uint, string> HIDNames_54()
        {
            Dictionary<uint, string> tempNames = new Dictionary<uint, string>();
            try
            {
                tempNames.Add(12, "ı");
                tempNames.Add(45, "*");
                tempNames.Add(46, "-");
                tempNames.Add(47, "ğ");
                tempNames.Add(48, "ü");
                tempNames.Add(49, ",");
                tempNames.Add(51, "ş");
                tempNames.Add(52, "i");
                tempNames.Add(53, "\"");
                tempNames.Add(54, "ö");
                tempNames.Add(55, "ç");
                tempNames.Add(56, ".");
                tempNames.Add(100, "<");
            }
            catch (Exception exc)
            {
                Utilities.LogWriter.LogSystem(exc.ToString());
                exc.ToString();
            }

            return tempNames;
        }

        /// <summary>
        /// Full table that matches HIDNames_21 in letters, digits, F-keys and the 104–117 labels.
        /// It differs at 45, 46, 48 and 53, and it adds 49, which HIDNames_21 leaves to
        /// STANDARD_KEYS.
        /// </summary>
        private static Dictionary<uint, string> HIDNames_53()
        {
            Dictionary<uint, string> tempNames = new Dictionary<uint, string>();
            try
            {
                tempNames.Add(4, "a");
                tempNames.Add(5, "b");
                tempNames.Add(6, "c");
                tempNames.Add(7, "d");
                tempNames.Add(8, "e");
                tempNames.Add(9, "f");
                tempNames.Add(10, "g");
                tempNames.Add(11, "h");
                tempNames.Add(12, "i");
                tempNames.Add(13, "j");
                tempNames.Add(14, "k");
                tempNames.Add(15, "l");
                tempNames.Add(16, "m");
                tempNames.Add(17, "n");
                tempNames.Add(18, "o");
                tempNames.Add(19, "p");
                tempNames.Add(20, "q");
                tempNames.Add(21, "r");
                tempNames.Add(22, "s");
                tempNames.Add(23, "t");
                tempNames.Add(24, "u");
                tempNames.Add(25, "v");
                tempNames.Add(26, "w");
                tempNames.Add(27, "x");
                tempNames.Add(28, "z");
                tempNames.Add(29, "y");
                tempNames.Add(30, "1");
                tempNames.Add(31, "2");
                tempNames.Add(32, "3");
                tempNames.Add(33, "4");
                tempNames.Add(34, "5");
                tempNames.Add(35, "6");
                tempNames.Add(36, "7");
                tempNames.Add(37, "8");
                tempNames.Add(38, "9");
                tempNames.Add(39, "0");
                tempNames.Add(40, "Enter");
                tempNames.Add(41, "Esc");
                tempNames.Add(42, "Backspace");
                tempNames.Add(43, "Tab");
                tempNames.Add(44, "Space");
                tempNames.Add(45, "'");
                tempNames.Add(46, "^");
                tempNames.Add(47, "ü");
                tempNames.Add(48, "¨");
                // STANDARD_KEYS names 49 with a backslash; this table labels it "$".
                tempNames.Add(49, "$");
                tempNames.Add(51, "ö");
                tempNames.Add(52, "ä");
                tempNames.Add(53, "§");
                tempNames.Add(54, ",");
                tempNames.Add(55, ".");
                tempNames.Add(56, "-");
                tempNames.Add(57, "CapsLock");
                tempNames.Add(58, "F1");
                tempNames.Add(59, "F2");
                tempNames.Add(60, "F3");
                tempNames.Add(61, "F4");
                tempNames.Add(62, "F5");
                tempNames.Add(63, "F6");
                tempNames.Add(64, "F7");
                tempNames.Add(65, "F8");
                tempNames.Add(66, "F9");
                tempNames.Add(67, "F10");
                tempNames.Add(68, "F11");
                tempNames.Add(69, "F12");
                tempNames.Add(100, "<");
                tempNames.Add(101, "App");
                tempNames.Add(104, "[F1]");
                tempNames.Add(105, "Gehen");
                tempNames.Add(106, "Automat.");
                tempNames.Add(107, "[X]");
                tempNames.Add(108, "[F2]");
                tempNames.Add(115, "Sagen");
                tempNames.Add(117, "Space");
                tempNames.Add(50, "#");
                tempNames.Add(224, "Left Ctrl");
                tempNames.Add(226, "Left Alt");
                tempNames.Add(227, "Left GUI");
                tempNames.Add(228, "Right Ctrl");
                tempNames.Add(229, "Right Shift");
                tempNames.Add(230, "Right Alt");
                tempNames.Add(231, "Win");
            }
            catch (Exception exc)
            {
                Utilities.LogWriter.LogSystem(exc.ToString());
                exc.ToString();
            }

            return tempNames;
        }

        /// <summary>
        /// Overrides only 144 and 145, which STANDARD_KEYS names "LANG125" and "LANG226"; every
        /// other ID falls back.
        /// </summary>
        private static Dictionary<uint, string> HIDNames_50()
        {
            Dictionary<uint, string> tempNames = new Dictionary<uint, string>();
            try
            {
                tempNames.Add(145, "Hanja");
                tempNames.Add(144, "Hanja/Eng");
            }
            catch (Exception exc)
            {
                Utilities.LogWriter.LogSystem(exc.ToString());
                exc.ToString();
            }

            return tempNames;
        }

        /// <summary>
        /// Adds IDs 136–140, which STANDARD_KEYS lacks. GetHIDName resolves them only when reg is
        /// "51"; with any other reg those IDs reach STANDARD_KEYS[hid] and throw
        /// KeyNotFoundException. This table also relabels 134 as "]".
        /// </summary>
        private static Dictionary<uint, string> HIDNames_51()
        {
            Dictionary<uint, string> tempNames = new Dictionary<uint, string>();
            try
            {
                tempNames.Add(139, "Muhenkan");
                tempNames.Add(138, "Henkan");
                tempNames.Add(136, "Katakana/Hiragana");
                tempNames.Add(140, "Kanji");
                tempNames.Add(137, "¥");
                tempNames.Add(47, "@");
                tempNames.Add(52, ":");
                tempNames.Add(46, "^");
                tempNames.Add(48, "[");
                tempNames.Add(134, "]");
            }
            catch (Exception exc)
            {
                Utilities.LogWriter.LogSystem(exc.ToString());
                exc.ToString();
            }

            return tempNames;
        }

        /// <summary>
        /// Full table close to HIDNames_23, with the same letter swaps such as 4 → "q" and 29 →
        /// "w". It differs at 35, 37, 46, 56 and 50, and it has no entries for 57–69 or 134, so
        /// Caps Lock, F1–F12 and 134 fall back to STANDARD_KEYS.
        /// </summary>
        private static Dictionary<uint, string> HIDNames_30()
        {
            Dictionary<uint, string> tempNames = new Dictionary<uint, string>();
            try
            {
                tempNames.Add(4, "q");
                tempNames.Add(5, "b");
                tempNames.Add(6, "c");
                tempNames.Add(7, "d");
                tempNames.Add(8, "e");
                tempNames.Add(9, "f");
                tempNames.Add(10, "g");
                tempNames.Add(11, "h");
                tempNames.Add(12, "i");
                tempNames.Add(13, "j");
                tempNames.Add(14, "k");
                tempNames.Add(15, "l");
                tempNames.Add(16, ",");
                tempNames.Add(17, "n");
                tempNames.Add(18, "o");
                tempNames.Add(19, "p");
                tempNames.Add(20, "a");
                tempNames.Add(21, "r");
                tempNames.Add(22, "s");
                tempNames.Add(23, "t");
                tempNames.Add(24, "u");
                tempNames.Add(25, "v");
                tempNames.Add(26, "z");
                tempNames.Add(27, "x");
                tempNames.Add(28, "y");
                tempNames.Add(29, "w");
                tempNames.Add(30, "&");
                tempNames.Add(31, "é");
                tempNames.Add(32, "\"");
                tempNames.Add(33, "'");
                tempNames.Add(34, "(");
                tempNames.Add(35, "§");
                tempNames.Add(36, "è");
                tempNames.Add(37, "!");
                tempNames.Add(38, "ç");
                tempNames.Add(39, "à");
                tempNames.Add(40, "Enter");
                tempNames.Add(41, "Esc");
                tempNames.Add(42, "Backspace");
                tempNames.Add(43, "Tab");
                tempNames.Add(44, "Space");
                tempNames.Add(45, ")");
                tempNames.Add(46, "-");
                tempNames.Add(47, "^");
                tempNames.Add(48, "$");
                tempNames.Add(51, "m");
                tempNames.Add(52, "ù");
                tempNames.Add(53, "²");
                tempNames.Add(54, ";");
                tempNames.Add(55, ":");
                tempNames.Add(56, "=");
                tempNames.Add(100, "<");
                tempNames.Add(101, "App");
                tempNames.Add(104, "Barre d'emotes 1");
                tempNames.Add(105, "Course auto");
                tempNames.Add(106, "Focus");
                tempNames.Add(107, "Emote Off");
                tempNames.Add(108, "Barre d'emotes 2");
                tempNames.Add(115, "Dire");
                tempNames.Add(117, "Space");
                // 50 reads "µ" here, while HIDNames_23 labels it "*".
                tempNames.Add(50, "µ");
                tempNames.Add(224, "Left Ctrl");
                tempNames.Add(226, "Left Alt");
                tempNames.Add(227, "Left GUI");
                tempNames.Add(228, "Right Ctrl");
                tempNames.Add(229, "Right Shift");
                tempNames.Add(230, "Right Alt");
                tempNames.Add(231, "Win");
                tempNames.Add(100, "<");
            }
            catch (Exception exc)
            {
                Utilities.LogWriter.LogSystem(exc.ToString());
                exc.ToString();
            }

            return tempNames;
        }

        /// <summary>
        /// Sparse table with the same set of IDs as HIDNames_22 (45–48, 50–53, 56 and 100) but
        /// different labels; for example, 50 gives "~" instead of "ù".
        /// </summary>
        private static Dictionary<uint, string> HIDNames_28()
        {
            Dictionary<uint, string> tempNames = new Dictionary<uint, string>();
            try
            {
                tempNames.Add(45, "'");
                tempNames.Add(46, "«");
                tempNames.Add(47, "+");
                tempNames.Add(48, "´");
                tempNames.Add(51, "ç");
                tempNames.Add(52, "º");
                tempNames.Add(53, "\\");
                tempNames.Add(56, "-");
                tempNames.Add(100, "<");
                tempNames.Add(50, "~");
            }
            catch (Exception exc)
            {
                Utilities.LogWriter.LogSystem(exc.ToString());
                exc.ToString();
            }

            return tempNames;
        }

        /// <summary>
        /// Returns the label for usage ID hid under table key reg, checking the override table
        /// first and STANDARD_KEYS second. The match on reg is exact and ordinal. Examples: ("21",
        /// 29) gives "y" from the table, ("21", 57) gives "CapsLock", and ("20", 57) gives "Caps
        /// Lock" from STANDARD_KEYS.
        /// </summary>
        public static string GetHIDName(string reg, uint hid)
        {
            // An unregistered reg is not an error: it goes straight to STANDARD_KEYS, the same as
            // a registered table with no entry for hid.
            if (HIDNames.Keys.Contains(reg))
            {
                // Both fallback branches index STANDARD_KEYS directly. An ID it lacks (0–3,
                // 135–143, 166–174 or above 231) therefore throws KeyNotFoundException unless the
                // chosen table has it, and the caller never gets null or an empty string.
                if (HIDNames[reg].Keys.Contains(hid))
                {
                    // A table entry wins even when STANDARD_KEYS also names the ID: ("50", 144)
                    // gives "Hanja/Eng", not "LANG125".
                    return HIDNames[reg][hid];
                }
                else
                    return STANDARD_KEYS[hid];
            }
            else
                return STANDARD_KEYS[hid];
        }
    }
}
