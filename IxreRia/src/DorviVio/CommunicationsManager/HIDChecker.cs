/*
 * Holds fixed lookup tables from key codes to display names, grouped by page: a Standard table and
 * a Multimedia table, both built once by the static constructor, plus localized names for three
 * page numbers. Callers check a code against a page with IsValid or CheckHID, find a code's page
 * with GetPage, or fetch a page's table with GetDictByPage. The Mouse page has no table: IsValid
 * accepts codes 1 to 5 for it, and the other methods treat it as unknown.
 */
using System;

namespace DorviVio.CommunicationsManager
{
    /// <summary>
    /// All HID lists
    /// </summary>
    public static class HIDChecker
    {
        /// <summary>
        /// Runs once before first use, and the LString names are translated at that moment. Every
        /// table is filled with Dictionary.Add, so a repeated key in any builder throws here and
        /// the class cannot be initialized.
        /// </summary>
        static HIDChecker()
        {
            standard = ConstructStandard();
            multimedia = ConstructMM();

            pageToName = new System.Collections.Generic.Dictionary<int, string>();
            pageToName.Add(STANDARD_PAGE, new Localization.LString("{b6aa0b6a-70c6-4f7d-9e2a-a2d33af63af1}", "Standard").Translated);
            pageToName.Add(MM_PAGE, new Localization.LString("{ac445d4c-403a-42ca-8e35-c451e15aa0d4}", "Multimedia").Translated);
            pageToName.Add(MOUSE_PAGE, new Localization.LString("18dc05e4-4088-416c-9673-8c45cd754570", "Mouse").Translated);

        }

        /// <summary>
        /// These three page numbers are the only ones any method here recognizes, and each is also
        /// a key of pageToName.
        /// </summary>
        private const int MM_PAGE = 12;
        private const int STANDARD_PAGE = 7;
        private const int MOUSE_PAGE = 9;

        static System.Collections.Generic.Dictionary<int, string> standard;
        static System.Collections.Generic.Dictionary<int, string> multimedia;

        static System.Collections.Generic.Dictionary<int, string> pageToName;

        public static System.Collections.Generic.Dictionary<int, string> Standard
        {
            get
            {
                return standard;
            }
        }

        public static System.Collections.Generic.Dictionary<int, string> Multimedia
        {
            get 
            {
                return multimedia;
            }
        }

        public static System.Collections.Generic.Dictionary<int, string> PageToName
        {
            get { return pageToName; }
        }

        /// <summary>
        /// Returns the shared table itself, so a caller that changes it changes what IsValid,
        /// GetPage and CheckHID see. MOUSE_PAGE and any other page give null.
        /// </summary>
        public static System.Collections.Generic.Dictionary<int, string> GetDictByPage(int page)
        {
            if (page == MM_PAGE)
                return multimedia;
            if (page == STANDARD_PAGE)
                return standard;
            return null;
        }

        /// <summary>
        /// A failed lookup falls through to the remaining page tests and ends in false. Example:
        /// IsValid(0xE9, 12) is true, while IsValid(0xE9, 7) is false.
        /// </summary>
        public static bool IsValid(int hid, int page)
        {
            if (page == MM_PAGE)
                if (multimedia.ContainsKey(hid))
                    return true;
            if (page == STANDARD_PAGE)
                if (standard.ContainsKey(hid))
                    return true;
            if (page == MOUSE_PAGE)
                if (hid >= 1 && hid <= 5)
                    return true;
            return false;
        }

        /// <summary>
        /// Checks the standard table first, so a code in both tables is reported as standard: 0xE2
        /// is both KEY_LEFTALT and Mute, and GetPage(0xE2) returns 7. A code in neither table
        /// throws a plain Exception with a localized message, and no code maps to MOUSE_PAGE here.
        /// </summary>
        public static uint GetPage(int hid)
        {
            if (standard.ContainsKey(hid))
                return STANDARD_PAGE;
            if (multimedia.ContainsKey(hid))
                return MM_PAGE;
            throw new Exception(new Localization.LString("{4467e93c-6d95-4d41-b8c3-dc23b68c67ee}", "Invalid hid").Translated);
        }

        /// <summary>
        /// Unlike IsValid, this returns false for MOUSE_PAGE whatever the code.
        /// </summary>
        public static bool CheckHID(int page, int hid)
        {
            if (page == STANDARD_PAGE)
                return CheckHID(standard, hid);
            if (page == MM_PAGE)
                return CheckHID(multimedia, hid);
            return false;
        }

        /// <summary>
        /// The parameter named standard hides the static field of that name; the method checks
        /// whichever table is passed in.
        /// </summary>
        private static bool CheckHID(System.Collections.Generic.Dictionary<int, string> standard, int hid)
        {
            if (standard.ContainsKey(hid))
                return true;
            return false;
        }

        /// <summary>
        /// Builds a fresh dictionary on each call; the static field keeps the one built at
        /// start-up. Mute is stored as plain text, while the other five names are translated.
        /// </summary>
        public static System.Collections.Generic.Dictionary<int, string> ConstructMM()
        {
            System.Collections.Generic.Dictionary<int, string> multimedia = new System.Collections.Generic.Dictionary<int, string>();
            multimedia.Add(0xE2, "Mute");
            multimedia.Add(0xE9, new Localization.LString("{951b9a6f-5add-44ee-8559-7dffcfcc7c55}", "Volume Up").Translated);
            multimedia.Add(0xEA, new Localization.LString("{63e32ee2-aa58-4af5-bf52-19c46b71d3a8}", "Volume Down").Translated);
            multimedia.Add(0xcd, new Localization.LString("{8475f720-e42e-437c-acba-13a97ffbe064}", "Play/Pause").Translated);
            multimedia.Add(0xb5, new Localization.LString("{1d661e41-435f-4d65-964d-e01e9f715997}", "Next Track").Translated);
            multimedia.Add(0xb6, new Localization.LString("{b5f5d9b9-7c6b-4a0f-9144-fa4dbb3624d6}", "Previous Track").Translated);
            return multimedia;
        }

        /// <summary>
        /// Like ConstructMM, this returns a new dictionary per call; none of its names pass through
        /// LString.
        /// </summary>
        public static System.Collections.Generic.Dictionary<int, string> ConstructStandard()
        {
            System.Collections.Generic.Dictionary<int, string> standard = new System.Collections.Generic.Dictionary<int, string>();
            // Letters run consecutively from KEY_A at 0x04 to KEY_Z at 0x1D, so a letter's code is
            // 0x04 plus its position from zero: KEY_E is 0x04 + 4 = 0x08.
            standard.Add(0x04, "KEY_A");
            standard.Add(0x05, "KEY_B");
            standard.Add(0x06, "KEY_C");
            standard.Add(0x07, "KEY_D");
            standard.Add(0x08, "KEY_E");
            standard.Add(0x09, "KEY_F");
            standard.Add(0x0A, "KEY_G");
            standard.Add(0x0B, "KEY_H");
            standard.Add(0x0C, "KEY_I");
            standard.Add(0x0D, "KEY_J");
            standard.Add(0x0E, "KEY_K");
            standard.Add(0x0F, "KEY_L");
            standard.Add(0x10, "KEY_M");
            standard.Add(0x11, "KEY_N");
            standard.Add(0x12, "KEY_O");
            standard.Add(0x13, "KEY_P");
            standard.Add(0x14, "KEY_Q");
            standard.Add(0x15, "KEY_R");
            standard.Add(0x16, "KEY_S");
            standard.Add(0x17, "KEY_T");
            standard.Add(0x18, "KEY_U");
            standard.Add(0x19, "KEY_V");
            standard.Add(0x1A, "KEY_W");
            standard.Add(0x1B, "KEY_X");
            standard.Add(0x1C, "KEY_Y");
            standard.Add(0x1D, "KEY_Z");
            // Digits start at 0x1E with KEY_1, reach KEY_9 at 0x26, and KEY_0 comes last at 0x27.
            standard.Add(0x1E, "KEY_1");
            standard.Add(0x1F, "KEY_2");
            standard.Add(0x20, "KEY_3");
            standard.Add(0x21, "KEY_4");
            standard.Add(0x22, "KEY_5");
            standard.Add(0x23, "KEY_6");
            standard.Add(0x24, "KEY_7");
            standard.Add(0x25, "KEY_8");
            standard.Add(0x26, "KEY_9");
            standard.Add(0x27, "KEY_0");
            standard.Add(0x28, "KEY_ENTER");
            // Names ending in _2 to _5 give extra codes for a base key name; each is its own key,
            // so each passes IsValid and GetPage on the standard page.
            standard.Add(0x86, "KEY_ENTER_2");
            standard.Add(0x29, "KEY_ESCAPE");
            standard.Add(0x2A, "KEY_BACKSPACE");
            standard.Add(0x6D, "KEY_BACKSPACE_2");
            standard.Add(0x2B, "KEY_TAB");
            standard.Add(0x2C, "KEY_SPACE");
            standard.Add(0x76, "KEY_SPACE_2");
            standard.Add(0x77, "KEY_SPACE_3");
            standard.Add(0x70, "KEY_SPACE_4");
            standard.Add(0x75, "KEY_SPACE_5");
            standard.Add(0x2D, "KEY_MINUS");
            standard.Add(0x2E, "KEY_EQUAL");
            standard.Add(0x2F, "KEY_LEFTBRACKET");
            standard.Add(0x30, "KEY_RIGHTBRACKET");
            standard.Add(0x31, "KEY_BKSLASH");
            standard.Add(0x32, "KEY_NONUS_TILDA");
            standard.Add(0x33, "KEY_SEMICOLON");
            standard.Add(0x34, "KEY_QUOTE");
            standard.Add(0x35, "KEY_TILDA");
            standard.Add(0x36, "KEY_LEFTANGLE");
            standard.Add(0x37, "KEY_RIGHTANGLE");
            standard.Add(0x38, "KEY_SLASH");
            standard.Add(0x39, "KEY_CAPSLOCK");
            // F1 to F12 are consecutive from 0x3A, so Fn is 0x39 + n: F12 is 0x39 + 12 = 0x45.
            standard.Add(0x3A, "KEY_F1");
            standard.Add(0x3B, "KEY_F2");
            standard.Add(0x3C, "KEY_F3");
            standard.Add(0x3D, "KEY_F4");
            standard.Add(0x3E, "KEY_F5");
            standard.Add(0x3F, "KEY_F6");
            standard.Add(0x40, "KEY_F7");
            standard.Add(0x41, "KEY_F8");
            standard.Add(0x42, "KEY_F9");
            standard.Add(0x43, "KEY_F10");
            standard.Add(0x44, "KEY_F11");
            standard.Add(0x45, "KEY_F12");
            standard.Add(0x46, "KEY_PRINTSCREEN");
            standard.Add(0x47, "KEY_SCROLL_LOCK");
            standard.Add(0x48, "KEY_PAUSE");
            standard.Add(0x49, "KEY_INSERT");
            standard.Add(0x4A, "KEY_HOME");
            standard.Add(0x4B, "KEY_PAGEUP");
            standard.Add(0x4C, "KEY_DELETE");
            standard.Add(0x4D, "KEY_END");
            standard.Add(0x4E, "KEY_PAGEDOWN");
            standard.Add(0x4F, "KEY_RIGHTARROW");
            standard.Add(0x6A, "KEY_RIGHTARROW_2");
            standard.Add(0x50, "KEY_LEFTARROW");
            standard.Add(0x69, "KEY_LEFTARROW_2");
            standard.Add(0x51, "KEY_DOWNARROW");
            standard.Add(0x52, "KEY_UPARROW");
            standard.Add(0x53, "KEY_NUMLOCK");
            standard.Add(0x54, "KEY_NUMSLASH");
            standard.Add(0x55, "KEY_NUMSTAR");
            standard.Add(0x56, "KEY_NUMMINUS");
            standard.Add(0x57, "KEY_NUMPLUS");
            standard.Add(0x87, "KEY_NUMPLUS_2");
            standard.Add(0x58, "KEY_NUMENTER");
            standard.Add(0x88, "KEY_NUMENTER_2");
            // Number-pad digits 1 to 9 run from 0x59 to 0x61, and KEY_NUMINSERT follows at 0x62.
            standard.Add(0x59, "KEY_NUM1");
            standard.Add(0x5A, "KEY_NUM2");
            standard.Add(0x5B, "KEY_NUM3");
            standard.Add(0x5C, "KEY_NUM4");
            standard.Add(0x5D, "KEY_NUM5");
            standard.Add(0x5E, "KEY_NUM6");
            standard.Add(0x5F, "KEY_NUM7");
            standard.Add(0x60, "KEY_NUM8");
            standard.Add(0x61, "KEY_NUM9");
            standard.Add(0x62, "KEY_NUMINSERT");
            standard.Add(0x73, "KEY_NUMINSERT_2");
            standard.Add(0x63, "KEY_NUMDOT");
            standard.Add(0x64, "KEY_NONUSVERT_LINE");
            standard.Add(0x65, "KEY_APPLICATION");
            standard.Add(0x68, "KEY_BARLOCK");
            standard.Add(0x6C, "KEY_TIPS");
            standard.Add(0x6B, "KEY_PADLOCK");

            // Modifiers fill 0xE0 to 0xE7, left side then right, each side in the order ctrl,
            // shift, alt, win; 0xE2 is the code that also appears in the multimedia table.
            standard.Add(0xE0, "KEY_LEFTCTRL");
            standard.Add(0xE1, "KEY_LEFTSHIFT");
            standard.Add(0x80, "KEY_LEFTSHIFT_2");
            standard.Add(0xE2, "KEY_LEFTALT");
            standard.Add(0xE3, "KEY_LEFTWIN");
            standard.Add(0xE4, "KEY_RIGHTCTRL");
            standard.Add(0xE5, "KEY_RIGHTSHIFT");
            standard.Add(0x7F, "KEY_RIGHTSHIFT_2");
            standard.Add(0xE6, "KEY_RIGHTALT");
            standard.Add(0xE7, "KEY_RIGHTWIN");


            // KEY_BASE1 to KEY_BASE8, KEY_SPECIAL1 to KEY_SPECIAL3 and KEY_RECORD fill 0x90 to
            // 0x9B without gaps.
            standard.Add(0x90, "KEY_BASE1");
            standard.Add(0x91, "KEY_BASE2");
            standard.Add(0x92, "KEY_BASE3");
            standard.Add(0x93, "KEY_BASE4");
            standard.Add(0x94, "KEY_BASE5");
            standard.Add(0x95, "KEY_BASE6");
            standard.Add(0x96, "KEY_BASE7");
            standard.Add(0x97, "KEY_BASE8");
            standard.Add(0x98, "KEY_SPECIAL1");
            standard.Add(0x99, "KEY_SPECIAL2");
            standard.Add(0x9A, "KEY_SPECIAL3");
            standard.Add(0x9B, "KEY_RECORD");
            // The last four entries use literal display text instead of KEY_ identifiers.
            standard.Add(0x89, "¥");
            standard.Add(0x8B, "Muhenkan");
            standard.Add(0x8A, "Henkan");
            standard.Add(0x8C, "Kanji");

            return standard;
        }
    }
}
