/*
 * Maps HID usage codes to display names for three usage pages, named for standard keys, multimedia
 * keys and mouse buttons. The static constructor merges the per-page code-to-LString tables into
 * one dictionary keyed by KeyIdentified(page, code), and builds a page-to-label table; GetName
 * reads from that merged dictionary. GetDictByPage works differently: it rebuilds a fresh
 * code-to-string table on each call and translates it through Convert. For the standard page, it
 * switches to a fixed literal layout when the current device's PhysicalID ends in "23". Every
 * public member depends on the static constructor having filled both tables, and the runtime
 * guarantees this before first access.
 */
using Localization;
using Microsoft.Win32;
using IxreRia.BLManager;
using System;
using System.Collections.Generic;
using Utilities;

namespace IxreRia.MivoVex {
    /// <summary>
    /// All shared state lives in two static readonly dictionaries assigned by the static
    /// constructor. If that constructor throws, the runtime reports a TypeInitializationException
    /// on every later use of the class rather than retrying.
    /// </summary>
    public static class HardcodedHIDNames {
        /// <summary>
        /// Each page constant plays three roles: it is the page half of every KeyIdentified key in
        /// hidsToNames, a key of PageToName, and a selector in GetDictByPage. Changing one value
        /// shifts all three lookups together.
        /// </summary>
        public const uint StandardKeysHID = 0x7;
        public const uint MultimediaKeysHID = 0xc;
        public const uint MouseKeysHID = 0x9;

        /// <summary>
        /// Holds LString values rather than strings, so GetName can choose the Original text.
        /// Entries exist only for codes listed in the three Get*Keys tables.
        /// </summary>
        private static readonly Dictionary<KeyIdentified, LString> hidsToNames;
        /// <summary>
        /// The order of steps matters here. hidsToNames must be created before any StoreKeyMap
        /// call, because StoreKeyMap adds into this field and would hit a null reference otherwise.
        /// </summary>
        static HardcodedHIDNames() {
            hidsToNames = new Dictionary<KeyIdentified, LString>();
            // Example: the standard table entry {4, "a"} is stored under KeyIdentified(0x7, 4).
            // Code 226 appears both here as LeftAlt and in the multimedia table as Mute. The two
            // entries are kept apart only by their page halves, 0x7 and 0xc.
            StoreKeyMap(GetNormalKeys(), StandardKeysHID);
            StoreKeyMap(GetMMKeys(), MultimediaKeysHID);
            StoreKeyMap(GetMouseKeys(), MouseKeysHID);
            // Translated is read once, at type initialization, and stored as plain strings. These
            // page labels therefore keep whatever text Translated gave at that moment, whereas
            // GetDictByPage reads Translated again on every request.
            pageToName = new Dictionary<uint, string>() {
                { StandardKeysHID, new LString("{b6aa0b6a-70c6-4f7d-9e2a-a2d33af63af1}", "Standard").Translated },
                { MultimediaKeysHID, new LString("{ac445d4c-403a-42ca-8e35-c451e15aa0d4}", "Multimedia").Translated },
                { MouseKeysHID, new LString("18dc05e4-4088-416c-9673-8c45cd754570", "Mouse").Translated }
            };
        }
        /// <summary>
        /// Returns the live dictionary, not a copy. Any entry a caller adds or removes through this
        /// property changes what GetName returns afterwards.
        /// </summary>
        public static Dictionary<KeyIdentified, LString> HidsToNames {
            get {
                return hidsToNames;
            }
        }
        /// <summary>
        /// Looks up a (page, code) pair in the merged table. Any pair not stored yields the
        /// translated "Reserved" label. A stored pair yields the entry's Original text, not its
        /// Translated text. Examples: (0xc, 233) gives "Volume Up"; (0x9, 8) and (0x7, 170) both
        /// fall back to Reserved, because mouse codes stop at 7 and standard codes 166–174 are
        /// absent.
        /// </summary>
        public static string GetName(KeyIdentified hid) {
            // The miss path covers both unknown codes and unknown pages. Any page other than the
            // three constants has no entries at all.
            if (!hidsToNames.ContainsKey(hid)) {
                return new LString("{72b6c4ee-fe5b-4912-b019-3db95b31a3a8}", "Reserved").Translated;
            }
            // The stored value is read with the indexer. This only succeeds because the
            // ContainsKey check above has already ruled out a missing key.
            var toReturn = hidsToNames[hid].Original;
            return toReturn;
        }
        /// <summary>
        /// Copies every entry of keyMap into hidsToNames under KeyIdentified(page, code).
        /// Dictionary.Add throws ArgumentException if an equal key is already present. Because this
        /// runs inside the static constructor, such a clash would make the whole class unusable.
        /// </summary>
        private static void StoreKeyMap(Dictionary<uint, LString> keyMap, uint page) {
            foreach(var key in keyMap.Keys) {
                // Reading keyMap[key] while enumerating keyMap.Keys is allowed, because keyMap
                // itself is never modified during the loop; only hidsToNames grows.
                hidsToNames.Add(new KeyIdentified(page, key), keyMap[key]);
            }
        }

        /// <summary>
        /// Declared without an initializer and assigned only in the static constructor, which is
        /// the one place C# lets a static readonly field be set. Until that constructor runs, the
        /// field is null.
        /// </summary>
        private static readonly Dictionary<uint, string> pageToName;
        /// <summary>
        /// Like HidsToNames, this hands out the shared dictionary itself. Each value is the
        /// translated page label fixed at type initialization.
        /// </summary>
        public static Dictionary<uint, string> PageToName {
            get { return pageToName; }
        }

        /// <summary>
        /// Mouse buttons use codes 1 through 7 with no gaps. A new dictionary with new LString
        /// objects is built on every call, so callers can modify the result without affecting the
        /// static constructor's data or GetDictByPage.
        /// </summary>
        public static Dictionary<uint, LString> GetMouseKeys() {
            return new Dictionary<uint, LString>() {
                { 1, new LString("008d598a-a279-445d-87d6-0f34b4ee4012", "Button 1")},
                { 2, new LString("755e1295-7b9b-454a-9bff-3ed48bfed532", "Button 2")},
                { 3, new LString("56a4a4d5-b1a0-4da1-b4af-b185d369535c", "Button 3")},
                { 4, new LString("66a196e4-725b-4868-b7c8-95fe8cb561a1", "Button 4")},
                { 5, new LString("71630229-c41e-48d5-a818-2b82af0d04b0", "Button 5")},
                { 6, new LString("c30e2dec-d85b-4c11-b675-7b01acd593fe", "Button 6")},
                { 7, new LString("89155932-250b-404d-8327-c522765ca402", "Button 7")},
            };
        }
        /// <summary>
        /// The multimedia table has only six entries, with scattered codes: 181, 182, 205, 226, 233
        /// and 234. Several of these codes also exist in the standard table with unrelated labels
        /// (181 is Currency Sub-unit there). The page passed alongside the code is therefore what
        /// picks the right name.
        /// </summary>
        public static Dictionary<uint, LString> GetMMKeys() {
            return new Dictionary<uint, LString>() {
                { 226, new LString("{c39e81ff-0b6b-4ac6-9ace-4e0b0014bea9}", "Mute")},
				{ 233, new LString("{951b9a6f-5add-44ee-8559-7dffcfcc7c55}", "Volume Up")},
				{ 234, new LString("{63e32ee2-aa58-4af5-bf52-19c46b71d3a8}", "Volume Down")},
				{ 205, new LString("{8475f720-e42e-437c-acba-13a97ffbe064}", "Play/Pause")},
				{ 181, new LString("{1d661e41-435f-4d65-964d-e01e9f715997}", "Next Track")},
				{ 182, new LString("{b5f5d9b9-7c6b-4a0f-9144-fa4dbb3624d6}", "Previous Track")},
			};
        }
        /// <summary>
        /// The standard table covers codes 0–165 and 175–231; codes 166–174 are absent. GetName
        /// reports the missing codes through its fallback label. Codes 165, 175, 222 and 223, by
        /// contrast, carry explicit "Reserved " entries with a trailing space, so the two kinds of
        /// reserved text differ.
        /// </summary>
        public static Dictionary<uint, LString> GetNormalKeys() {
            // Like the other Get*Keys methods, this builds a fresh dictionary on each call. Both
            // the static constructor and GetDictByPage call it separately, so the two never share
            // instances.
            return new Dictionary<uint, LString>() {
                { 0, new LString("{C9F64D40-BCF8-412B-A028-5404C7978714}", "Reserved (no event indicated)") },
				{ 1, new LString("{23858569-E73F-4B7E-8434-9681250720A1}", "ErrorRollOver") },
				{ 2, new LString("{F66C90D4-B15A-4924-B36F-DEED805CF4C5}", "POSTFail") },
				{ 3, new LString("{BF1B2F03-B7CE-4A32-AFAC-53E7B032F10E}", "ErrorUndefined") },
				{ 4, new LString("{DB43AC5B-4869-4654-AF7C-BCEA47A92415}", "a") },
				{ 5, new LString("{A862D858-8D4A-4C96-8A3B-0E5AD46A64EA}", "b") },
				{ 6, new LString("{12CB0572-B722-4CF5-8A2C-E72507E2626A}", "c") },
				{ 7, new LString("{1CE579B0-DC39-4735-99B7-69E19F2228C3}", "d") },
				{ 8, new LString("{F7DEFCD7-5C90-4C98-AE13-3AE31B8A7C58}", "e") },
				{ 9, new LString("{0F69037B-EA19-4E4A-BEC9-48FFB84B51CA}", "f") },
				{ 10, new LString("{D098402E-6405-47B4-BBF2-4BD2709222DF}", "g") },
				{ 11, new LString("{1EEDBC64-B39F-40AE-857A-7ADC0DBE017C}", "h") },
				{ 12, new LString("{62CB25AD-D0B2-4669-AC99-82B932A210AD}", "i") },
				{ 13, new LString("{D3EA5B7E-416D-4DC6-AC68-A75EC4BA8399}", "j") },
				{ 14, new LString("{0780DE70-BCC7-4893-B622-9DEAEBEC1940}", "k") },
				{ 15, new LString("{AA283942-EFE4-4CE6-BB27-E4B02EA03B74}", "l") },
				{ 16, new LString("{73E651A0-D6A7-47CC-A67A-FADC04674206}", "m") },
				{ 17, new LString("{0465A0C6-3BF2-4027-A075-C407A1B6D397}", "n") },
				{ 18, new LString("{781DCEA7-F08F-4A84-A1AA-9B9D8F626FDD}", "o") },
				{ 19, new LString("{B9169F31-6572-474D-B7D7-55985BB9C90C}", "p") },
				{ 20, new LString("{07400C59-6ABC-49C1-9385-BA2199F73EE8}", "q") },
				{ 21, new LString("{EDB9949C-A882-4A19-A612-248ACD26C646}", "r") },
				{ 22, new LString("{0764D03A-2E07-47B3-AE2D-6324621206A3}", "s") },
				{ 23, new LString("{CF6ECEB7-FDA3-489D-8ECF-F0E867A081B5}", "t") },
				{ 24, new LString("{4D2C1381-8E48-4230-9D15-B81AFF5E9DD3}", "u") },
				{ 25, new LString("{8D2B4308-4C99-48E5-93D6-A0EBA645CBE8}", "v") },
				{ 26, new LString("{43FA5024-A416-4DEC-9B09-BEF21FFD685F}", "w") },
				{ 27, new LString("{737353C5-3141-4A95-947F-D76F5E4412EB}", "x") },
				{ 28, new LString("{F95E4DDF-3E50-4942-9036-21CCD485BE6B}", "y") },
				{ 29, new LString("{C8379BE9-9001-47BA-8CE8-693B77AC9BD9}", "z") },
				{ 30, new LString("{8AA65C17-F573-4B62-B75D-ADFEF116248C}", "1") },
				{ 31, new LString("{CB3A16AD-BEBF-4C69-A2FE-DD931E7170AF}", "2") },
				{ 32, new LString("{940EA643-5601-4ED9-860A-52EFB68EBEF2}", "3") },
				{ 33, new LString("{F04F595E-37B0-491A-961F-EB677A3F84BC}", "4") },
				{ 34, new LString("{CA853F17-505B-40FF-8316-2B918BDD3E89}", "5") },
				{ 35, new LString("{5B3728D6-D7ED-4D52-95A1-3A9F89C3C2F4}", "6") },
				{ 36, new LString("{5E1EDC52-899C-4B8C-9A6A-6631FDB38D5D}", "7") },
				{ 37, new LString("{370BBDF1-A63F-4B72-8CDC-9D79FA84AF48}", "8") },
				{ 38, new LString("{977DA502-4000-43A9-8A2C-90AB65B76E0A}", "9") },
				{ 39, new LString("{23082481-DF76-417A-88E5-9E407D005ACA}", "0") },
				{ 40, new LString("{94FBEBCD-B958-4D1B-85D7-DB63D1F94A29}", "Return (ENTER)") },
				{ 41, new LString("{016E1583-9D63-4004-A78D-1E742C4E9616}", "ESCAPE") },
				{ 42, new LString("{EEBF2FE4-AA04-441D-9D42-5E022222D4F7}", "DELETE (Backspace)") },
				{ 43, new LString("{E38148EA-8595-40E1-8519-5BC749108FB4}", "Tab") },
				{ 44, new LString("{A04919F0-207A-431B-9674-F4E65BC34013}", "Spacebar") },
				{ 45, new LString("{8205221D-F221-417C-BC52-B7ADC24CA926}", "-") },
				{ 46, new LString("{E974EF9F-B4FD-4901-8D5D-1D86DFB30AE1}", "=") },
				{ 47, new LString("{F289D594-A748-4107-BBE6-B3DBF868B9CE}", "[") },
				{ 48, new LString("{87E27D68-18E8-4FF4-92B3-5CAD867889CE}", "]") },
				{ 49, new LString("{7C39E63C-1B34-40E5-B02B-A84E4BFB4F09}", "\\") },
				{ 50, new LString("{69000E39-5134-497A-85B5-E7185E0C9D54}", "Non-US #") },
				{ 51, new LString("{5DC76D32-62CD-4968-8EE4-28004277C1E4}", ";") },
				{ 52, new LString("{5C648312-668F-4064-AEF3-8F0F8C16CFF8}", "‘") },
				{ 53, new LString("{E9873F67-8E14-43F8-94C4-BD2AC304622E}", "Grave Accent") },
				{ 54, new LString("{765D914D-94A0-47E5-8372-887C2BA1DA9F}", ",") },
				{ 55, new LString("{57EE0BB2-7618-43CD-A1D5-6ADA5E915F1E}", ".") },
				{ 56, new LString("{AD41B870-3BDB-4E94-810A-7CC3EF8BF62D}", "/") },
				{ 57, new LString("{2AE37B79-9F2A-4BB0-A3A6-1465C4E7577F}", "Caps Lock") },
				{ 58, new LString("{C1CC068A-8F1F-4952-8E16-2872AED7D387}", "F1") },
				{ 59, new LString("{FE062AFD-D428-4C62-8ABD-835568A0F34A}", "F2") },
				{ 60, new LString("{9FCD6957-7550-43D7-A7A3-E57587F90912}", "F3") },
				{ 61, new LString("{758AAA16-BFFA-44D1-9A92-032374A471DD}", "F4") },
				{ 62, new LString("{7E123C57-A94C-4634-A1A9-C0FD58FE58D8}", "F5") },
				{ 63, new LString("{1DFEEB39-0FE1-496A-A452-B50E57E206F0}", "F6") },
				{ 64, new LString("{8FF69FC1-9607-4593-9B55-2F33482FC719}", "F7") },
				{ 65, new LString("{B188B9BE-537F-4861-BDC2-95D3DE3CCA23}", "F8") },
				{ 66, new LString("{336565F4-67CD-4E1F-82F0-6CD40EE70885}", "F9") },
				{ 67, new LString("{EBB9D8C3-0FAC-4DF1-975A-E0ECA58C087D}", "F10") },
				{ 68, new LString("{1321C856-801F-4DFC-8A1F-E3A934591FD2}", "F11") },
				{ 69, new LString("{59801FC1-441F-4EEE-8EE3-545DDE69A693}", "F12") },
				{ 70, new LString("{EBD56E39-6295-461A-A676-37106CD292EE}", "PrintScreen") },
				{ 71, new LString("{2F1C22C1-55FE-47EB-9F5D-8DAF04FE8D44}", "Scroll Lock") },
				{ 72, new LString("{35EC3CA6-CF5B-49D7-9630-00331E92CBEE}", "Pause") },
				{ 73, new LString("{CD07D20B-8951-4E55-9095-02EB60588342}", "Insert") },
				{ 74, new LString("{CF69E8EB-0E4E-4CB3-8FB0-F01692E6A455}", "Home") },
				{ 75, new LString("{BD699BE9-C663-41B1-8AD4-42E028977B13}", "PageUp") },
				{ 76, new LString("{000D181B-5480-41E9-B640-F27A0B2317D3}", "Delete Forward") },
				{ 77, new LString("{F917E83E-6377-4761-A995-90A01163EDA1}", "End") },
				{ 78, new LString("{90BC6EF4-C7E5-475D-9201-A8EED4C8B68D}", "PageDown") },
				{ 79, new LString("{03263D4B-794B-4594-A336-6525EFC4611C}", "RightArrow") },
				{ 80, new LString("{5742DFEE-7159-4EB5-A596-058E69311635}", "LeftArrow") },
				{ 81, new LString("{4829C75E-F04C-4A0A-BA0E-0C6F02234159}", "DownArrow") },
				{ 82, new LString("{0EC0E15A-E0CA-4025-A649-9F262AE4D76B}", "UpArrow") },
				{ 83, new LString("{5B982219-2154-46BE-9D10-B8D077713338}", "Keypad Num Lock") },
				{ 84, new LString("{7661115D-A861-4C10-A4F5-DD770ECDA85F}", "Keypad /") },
				{ 85, new LString("{139013B6-2C34-44FF-9A95-4FD72CFB69AF}", "Keypad *") },
				{ 86, new LString("{EE091388-4D9E-45BE-A4C9-E366D0D03AEF}", "Keypad -") },
				{ 87, new LString("{CA6606C2-33EA-4F89-A6F2-A2022A4FA32A}", "Keypad +") },
				{ 88, new LString("{D5FC27C2-A487-4C9D-BFA8-91B188C9283F}", "Keypad ENTER") },
				{ 89, new LString("{7FBED9E3-8494-42FB-B4A1-3C861E80DD1F}", "Keypad 1") },
				{ 90, new LString("{EB1288B4-DFF2-4C02-BEC5-19534D69AE30}", "Keypad 2") },
				{ 91, new LString("{E1071C76-7200-4849-B5EC-4E36E3751C61}", "Keypad 3") },
				{ 92, new LString("{D0E810F5-75E9-445F-9262-E19502B6A03E}", "Keypad 4") },
				{ 93, new LString("{80D04D5E-BDBA-49E3-995B-108D3BCFDFB9}", "Keypad 5") },
				{ 94, new LString("{2520440E-C61B-4592-BF22-A212C0507298}", "Keypad 6") },
				{ 95, new LString("{A4328923-7DBE-46E8-9101-DDEB4FBEAC0E}", "Keypad 7") },
				{ 96, new LString("{5E79F2DC-9424-457E-B187-ABFCA83C6D42}", "Keypad 8") },
				{ 97, new LString("{5376036A-8367-4596-865B-9B815BBB487C}", "Keypad 9") },
				{ 98, new LString("{94E5ECE9-C4C7-48C0-A260-AD4D94BD0960}", "Keypad 0") },
				{ 99, new LString("{A76145CA-9791-4E34-A17B-5AC6EE0A8DBA}", "Keypad .") },
				{ 100, new LString("{BA7ADE59-A29D-40C0-BD82-7DBAC5441749}", "Non-US \\") },
				{ 101, new LString("{03868CBA-1C33-424D-A737-6D574E5BDAE7}", "Application") },
				{ 102, new LString("{C8AC34E7-F1ED-4971-9C17-F45BCDD53AE2}", "Power") },
				{ 103, new LString("{B199602A-7C52-4320-A9E1-D08DE1A63764}", "Keypad =") },
				{ 104, new LString("{FB1CC62E-04D7-414B-9DD5-F8CA63F86578}", "F13") },
				{ 105, new LString("{E86EAF02-2926-443B-A503-28999E2FFAD1}", "F14") },
				{ 106, new LString("{7DB0F5D8-1121-43E5-864F-1D111AC15551}", "F15") },
				{ 107, new LString("{838613ED-8B12-4B1D-B384-B4C7F469FF7A}", "F16") },
				{ 108, new LString("{5D9CB9CA-C218-4655-8F41-38626C225B4B}", "F17") },
				{ 109, new LString("{20D911BB-6718-49A0-8CCD-B77E9FC34277}", "F18") },
				{ 110, new LString("{8B04A4E9-E365-46A8-9E0B-F32D3AD7D698}", "F19") },
				{ 111, new LString("{05F6792E-FB07-4129-9101-6D02475A9C8C}", "F20") },
				{ 112, new LString("{C8710098-E43C-4B30-90F6-3CD0B565FE0C}", "F21") },
				{ 113, new LString("{4686906F-05A0-4323-B7D6-BDCEFBD4A186}", "F22") },
				{ 114, new LString("{721AF984-BBE3-4451-8BAC-874448E338BF}", "F23") },
				{ 115, new LString("{34181181-FE4F-4A99-884E-66E1AD2B54C6}", "F24") },
				{ 116, new LString("{9AD740B9-DDB3-4511-B1CD-FF05EED1E6F3}", "Execute") },
				{ 117, new LString("{CE4FFA15-568A-492F-832D-250190984955}", "Help") },
				{ 118, new LString("{A50C1BB3-C3BB-4350-990D-79D4311AF9D2}", "Menu") },
				{ 119, new LString("{52AC190D-CA44-4226-9540-45D920479DBB}", "Select") },
				{ 120, new LString("{517F0B62-898A-4A0B-842D-C5A4B8362F99}", "Stop") },
				{ 121, new LString("{EBACB9DE-144E-4CD2-AAE2-C7845DBC1E26}", "Again") },
				{ 122, new LString("{F5FE9485-EF9C-4C77-86E7-73A914553345}", "Undo") },
				{ 123, new LString("{B45D4E29-F031-4239-9EB9-1760A5510B46}", "Cut") },
				{ 124, new LString("{33BF640D-4511-4CFC-9620-238355F89221}", "Copy") },
				{ 125, new LString("{192CECB9-D18A-4BB0-90AC-AB6B9C94B5EF}", "Paste") },
				{ 126, new LString("{E467D4B2-2E0F-4975-855A-0C20DA8F2CFC}", "Find") },
				{ 127, new LString("{67AE9D6C-6C84-4526-A289-F47191C7D238}", "Mute") },
				{ 128, new LString("{B291805D-405F-4EED-855B-562CE94D35E0}", "Volume Up") },
				{ 129, new LString("{F8C5C8FF-5F3B-4CEE-8D5D-C7EEEE9937C7}", "Volume Down") },
				{ 130, new LString("{14C9E8AC-8C0B-470B-A1E9-398618885103}", "Locking Caps Lock") },
				{ 131, new LString("{89C09461-5250-41CC-B43F-C8AB1646C3C1}", "Locking Num Lock") },
				{ 132, new LString("{A12930A1-33CC-4517-9CC4-DA5D7FF84557}", "Locking Scroll Lock") },
				{ 133, new LString("{DF0746AF-A866-4238-8F57-F38A843D8CF4}", "Keypad Comma") },
				{ 134, new LString("{7E29701E-1692-4729-B1B0-E20CEF9659EE}", "Keypad Equal Sign") },
				{ 135, new LString("{EB25AB12-1C13-49DB-9A8B-621D08B27060}", "International115") },
				{ 136, new LString("{1964EB42-14EB-449E-8ECB-6D11C357A949}", "International216") },
				{ 137, new LString("{515AD196-9877-443D-B74C-4A4C66605ABB}", "International317") },
				{ 138, new LString("{50B7C870-2DC0-43FB-95E0-28D4660492F8}", "International418") },
				{ 139, new LString("{593C4E95-C5A6-47EC-8A98-04161C634194}", "International519") },
				{ 140, new LString("{A4A098C0-C507-45B4-BDF9-F6C3A8EA34CD}", "International620") },
				{ 141, new LString("{44236C61-FD4B-4824-BCB9-83987A9C653B}", "International721") },
				{ 142, new LString("{4EBF4FF1-9278-4442-A8DA-925C3C60BE3B}", "International822") },
				{ 143, new LString("{6FE14305-2A2B-4763-8878-6255D83ACD17}", "International922") },
				{ 144, new LString("{BFBF511D-71E3-42E0-A236-36DDCBD431EC}", "LANG125") },
				{ 145, new LString("{68C56049-6783-4F0D-BEE9-3FA035101687}", "LANG226") },
				{ 146, new LString("{A9956A9C-B833-4D7E-B2BE-1DD2D2D49A76}", "LANG330") },
				{ 147, new LString("{EE8395BC-CF04-49D2-9B36-9293FDBACBEE}", "LANG431") },
				{ 148, new LString("{6D8FD11C-EDB6-43DA-AAD9-D18A9F527852}", "LANG532") },
				{ 149, new LString("{8F97C059-8940-48CC-9C65-97B6CDE09CA1}", "LANG68") },
				{ 150, new LString("{79D5D036-FD6E-4808-A783-4ECE96E54141}", "LANG78") },
				{ 151, new LString("{091897F7-456D-4B6F-9298-FC59426654D1}", "LANG88") },
				{ 152, new LString("{58F1F083-9765-4E40-A147-F26BFAC24B1E}", "LANG98") },
				{ 153, new LString("{E358A99D-7B71-428D-913B-C5FA759CD9A2}", "Alternate Erase") },
				{ 154, new LString("{164C0EB4-A5A4-4209-99E1-C36F0137F0E5}", "SysReq/Attention") },
				{ 155, new LString("{36E29585-EC35-4053-99F4-C938EC37E6C2}", "Cancel") },
				{ 156, new LString("{C357A2C0-79EB-4670-9FB6-1618A3F63A96}", "Clear") },
				{ 157, new LString("{5E39BD20-D142-4805-9426-4806CB97142B}", "Prior") },
				{ 158, new LString("{71A423C5-76CD-453B-9A25-6C6D9022C5C6}", "Return") },
				{ 159, new LString("{C8568F15-D731-438C-8217-FB8088E450A6}", "Separator") },
				{ 160, new LString("{C42663C2-5D6A-429A-8E41-CF12A4F98462}", "Out") },
				{ 161, new LString("{731588B3-7B45-4FD5-B059-2502C5C58A90}", "Oper") },
				{ 162, new LString("{B6A6DD34-686D-48B0-B858-190C38E33096}", "Clear/Again") },
				{ 163, new LString("{642DA1D4-B3BE-4981-85D2-9100345740F4}", "CrSel/Props") },
				{ 164, new LString("{73F348FF-EBDF-44B0-9F7B-63DF30BA789F}", "ExSel") },
				{ 165, new LString("{20C5C4EC-4866-4356-80C4-C46E2C144D00}", "Reserved " )},
				{ 175, new LString("{53A12BFA-2FAB-44AB-9A01-D64560909894}", "Reserved " )},
				{ 176, new LString("{0AAC5D78-253E-4C26-9D59-9CAF4389878A}", "Keypad 0") },
				{ 177, new LString("{FEA8509E-EAFA-4D69-8A10-A6834D76F208}", "Keypad 0") },
				{ 178, new LString("{D255D075-7307-4031-AE1A-AC60F16852BF}", "Thousands Separator") },
				{ 179, new LString("{298B4456-CA1F-42BB-881E-4F29C81AF70E}", "Decimal Separator") },
				{ 180, new LString("{199D751C-8BDE-45DF-8684-697FF82AE804}", "Currency Unit") },
				{ 181, new LString("{3598595A-EEF7-4A49-82E9-8AA0B6B5A5E6}", "Currency Sub-unit") },
				{ 182, new LString("{9E6C1603-EBB9-420A-9369-A2E0B5208A33}", "Keypad (") },
				{ 183, new LString("{E7025374-73E5-4D34-A64D-161C3F6AE58C}", "Keypad )") },
				{ 184, new LString("{1A469C96-84EA-4C7F-B9C9-9124D6AC374B}", "Keypad {") },
				{ 185, new LString("{6F1DBB38-1774-413B-BAC8-B83857B4AC54}", "Keypad }") },
				{ 186, new LString("{0BEE2D70-79A6-4A06-9099-204A86D6159C}", "Keypad Tab") },
				{ 187, new LString("{502FA3FA-3CE9-4B37-BE88-6C2340D83EC8}", "Keypad Backspace") },
				{ 188, new LString("{A968AFF2-4C14-4392-8B7C-585D1EEE851A}", "Keypad A") },
				{ 189, new LString("{8305EDD8-4CBE-4BBF-902B-DA4ED079A7A0}", "Keypad B") },
				{ 190, new LString("{6A5A5D3B-3CE4-4783-A836-51E468C7819D}", "Keypad C") },
				{ 191, new LString("{057AB764-84F3-4679-A701-507651112C58}", "Keypad D") },
				{ 192, new LString("{FC7A8A6D-5D25-4E69-BD42-48905ACF8404}", "Keypad E") },
				{ 193, new LString("{B1EE6F70-3A2D-4331-9585-4C3AB5827FB6}", "Keypad F") },
				{ 194, new LString("{BBC79D6A-20AE-4C12-BC4D-219E43535FE4}", "Keypad XOR") },
				{ 195, new LString("{83EDDCBD-E17E-46EF-83CC-EDCEE3EAB697}", "Keypad ^") },
				{ 196, new LString("{2D0FED32-E082-4357-B345-0FDE16FEED98}", "Keypad %") },
				{ 197, new LString("{AE185241-065C-4356-AD3A-FB8E89F8A0D1}", "Keypad <") },
				{ 198, new LString("{3C74F8F8-975A-4E59-B33A-0679692656F3}", "Keypad >") },
				{ 199, new LString("{ABB64933-C25B-4401-9242-62AD582D4C91}", "Keypad &") },
				{ 200, new LString("{95C7BE8A-A558-4E4B-A32A-50E8681090C5}", "Keypad &&") },
				{ 201, new LString("{67522080-1B2D-4F78-B07E-8EB069FCC644}", "Keypad |") },
				{ 202, new LString("{8C939FE8-AF9F-4F94-889A-1D220D2FA6FA}", "Keypad ||") },
				{ 203, new LString("{9856F203-5F88-419D-9BD2-5C5481418132}", "Keypad :") },
				{ 204, new LString("{298F4D95-4FD4-40D1-A2C6-6BD551058F69}", "Keypad #") },
				{ 205, new LString("{5A3B6063-EF22-4F52-9804-6A1829714157}", "Keypad Space") },
				{ 206, new LString("{8B1DAFFF-4CC2-46C0-B4B5-D536C9B78496}", "Keypad @") },
				{ 207, new LString("{AC812088-FDE4-4030-AC24-7F6645837399}", "Keypad !") },
				{ 208, new LString("{A376C7FA-598C-4D1E-9E84-E82EC5977AB2}", "Keypad Memory Store") },
				{ 209, new LString("{BF409642-6A27-489D-A364-808D9156FD66}", "Keypad Memory Recall") },
				{ 210, new LString("{FE10D2DF-F0CA-4370-8618-81D8ACF30A10}", "Keypad Memory Clear") },
				{ 211, new LString("{1F8CC970-ED61-49F6-A4B0-11B077260FB3}", "Keypad Memory Add") },
				{ 212, new LString("{67BAF359-A217-4CDD-98B1-43ED38E22CD0}", "Keypad Memory Subtract") },
				{ 213, new LString("{391D750C-8A35-4999-8861-F27D996F3C34}", "Keypad Memory Multiply") },
				{ 214, new LString("{6665493A-58CE-4A93-A266-127C7E6C0984}", "Keypad Memory Divide") },
				{ 215, new LString("{7E18B0C3-4036-4DAE-8ADC-0B310B8C9B12}", "Keypad +/-") },
				{ 216, new LString("{57B41CBC-2534-46E5-A6A0-4D11F43FF3B7}", "Keypad Clear") },
				{ 217, new LString("{ADA2FDE7-9A58-43CD-8FE6-2148D5BAA287}", "Keypad Clear Entry") },
				{ 218, new LString("{C6A5159C-4411-446B-94FE-6C7818F04948}", "Keypad Binary") },
				{ 219, new LString("{EFCA7C55-04D0-4C95-ABF1-97C7EE258922}", "Keypad Octal") },
				{ 220, new LString("{1DB52E0B-D11A-4742-8B74-5B8D088EA721}", "Keypad Decimal") },
				{ 221, new LString("{15DB402B-EBED-4178-820E-9FB17E0D965E}", "Keypad Hexadecimal") },
				{ 222, new LString("{67BAD4C6-CFA8-4263-8750-AAF74BA84BBB}", "Reserved " )},
				{ 223, new LString("{C140C59B-5EA9-4B03-A23E-39D1912BA19C}", "Reserved " )},
				{ 224, new LString("{F382FDF9-3DC8-41F4-94EA-D6100E9F2B4A}", "LeftControl") },
				{ 225, new LString("{C8C04E47-2178-4C24-8B80-EC2D888138AB}", "LeftShift") },
				{ 226, new LString("{C18A9F71-4FDE-4F73-B204-F223BCD33B2C}", "LeftAlt") },
				{ 227, new LString("{77D70426-9E1D-4C9D-94F7-FF194EF3E2D0}", "Left GUI") },
				{ 228, new LString("{B0DCB320-C853-40C1-A2D2-E09147D278A9}", "RightControl") },
				{ 229, new LString("{4F957D90-BE3B-48C8-93D1-2E797506900A}", "RightShift") },
				{ 230, new LString("{209954EF-3F88-4F39-A43C-F03ACCAC0B70}", "RightAlt") },
				{ 231, new LString("{D7320A99-9F5C-4400-9E63-5244E5CA9E6F}", "Right GUI" )},
            };
        }


        /// <summary>
        /// Returns a new code-to-display-string table for one page, translated on each call. Unlike
        /// GetName, this method has no fallback: codes not in the chosen table are simply absent,
        /// and a page other than the three constants yields null, which callers must check before
        /// use.
        /// </summary>
        public static Dictionary<uint, string> GetDictByPage(uint page) {
            // Multimedia and mouse pages always use the shared tables. Only the standard page
            // depends on the current device.
            if (page == MultimediaKeysHID) {
                return Convert(GetMMKeys());
            }
            if (page == StandardKeysHID) {
                // Reads the current device's PhysicalID from the user profile on every call, so
                // the result follows whichever device is current at that moment. Only the last two
                // characters are kept: an ID ending in "A23" gives "23". A PhysicalID shorter than
                // two characters makes Substring throw ArgumentOutOfRangeException.
                string PhysicalId = BLManager.BLManager.UserProfile.Profile.Device.PhysicalID.Substring(BLManager.BLManager.UserProfile.Profile.Device.PhysicalID.Length - 2);
                // The comparison is an exact, case-sensitive string match on the two-character
                // suffix.
                switch (PhysicalId) {
                    // A suffix of "23" replaces the whole standard table with the literal layout
                    // from HIDNames_23. That layout is not translated and covers fewer codes.
                    case "23":
                        return HIDNames_23();
                    // Any other suffix, including an empty or unexpected one, falls back to the
                    // translated standard table.
                    default:
                        return Convert(GetNormalKeys());
                }
                
            }
            // Mouse buttons need no device check, because the mouse table is the same for every
            // device.
            if (page == MouseKeysHID) {                
                return Convert(GetMouseKeys());
            }
            // Returning null here, rather than an empty dictionary, lets callers tell an
            // unsupported page apart from a page with no names.
            return null;
        }

        /// <summary>
        /// Produces a new dictionary with the same codes, replacing each LString with its
        /// Translated text at call time. The input dictionary is left untouched, and an empty input
        /// gives an empty result.
        /// </summary>
        private static Dictionary<uint, string> Convert(Dictionary<uint, LString> dictionary) {
            Dictionary<uint, string> dico = new Dictionary<uint, string>();
            foreach(var keyValuePair in dictionary) {
                // Add cannot hit a duplicate here, because the keys come from another dictionary
                // and are therefore already unique.
                dico.Add(keyValuePair.Key, keyValuePair.Value.Translated);
            }
            return dico;
        }


        /// <summary>
        /// Builds the standard-page layout used when the device suffix is "23", as plain literal
        /// strings that never pass through LString. Some entries are single key-cap characters;
        /// others are longer labels, and all are returned exactly as written. Codes 0–3, 49, 50,
        /// 102, 103, 109–114, 116, 118–133, 137–143 and 152–223 have no entry, so lookups for them
        /// miss.
        /// </summary>
        private static Dictionary<uint, string> HIDNames_23() {
            Dictionary<uint, string> dico = new Dictionary<uint, string>();

            // Every Add call sits inside one try block. If any Add throws, the remaining Adds are
            // skipped and the partly filled dictionary is still returned. A repeated code would
            // therefore silently drop every entry listed after it.
            try {
                // Each call adds a new key; a code already present would make Add throw
                // ArgumentException. The order of insertion does not affect lookups, so codes need
                // not be listed in ascending order.
                dico.Add(4, "q");
                dico.Add(5, "b");
                dico.Add(6, "c");
                dico.Add(7, "d");
                dico.Add(8, "e");
                dico.Add(9, "f");
                dico.Add(10, "g");
                dico.Add(11, "h");
                dico.Add(12, "i");
                dico.Add(13, "j");
                dico.Add(14, "k");
                dico.Add(15, "l");
                dico.Add(16, ",");
                dico.Add(17, "n");
                dico.Add(18, "o");
                dico.Add(19, "p");
                dico.Add(20, "a");
                dico.Add(21, "r");
                dico.Add(22, "s");
                dico.Add(23, "t");
                dico.Add(24, "u");
                dico.Add(25, "v");
                dico.Add(26, "z");
                dico.Add(27, "x");
                dico.Add(28, "y");
                dico.Add(29, "w");
                dico.Add(30, "&");
                dico.Add(31, "é");
                dico.Add(32, "\"");
                dico.Add(33, "'");
                dico.Add(34, "(");
                dico.Add(35, "-");
                dico.Add(36, "è");
                dico.Add(37, "_");
                dico.Add(38, "ç");
                dico.Add(39, "à");
                dico.Add(40, "Enter");
                dico.Add(41, "Esc");
                dico.Add(42, "Backspace");
                dico.Add(43, "Tab");
                dico.Add(44, "Space");
                dico.Add(45, ")");
                dico.Add(46, "=");
                dico.Add(47, "^");
                dico.Add(48, "$");
                dico.Add(51, "m");
                dico.Add(52, "ù");
                dico.Add(53, "²");
                dico.Add(54, ";");
                dico.Add(55, ":");
                dico.Add(56, "!");
                dico.Add(57, "Caps");
                dico.Add(58, "F1");
                dico.Add(59, "F2");
                dico.Add(60, "F3");
                dico.Add(61, "F4");
                dico.Add(62, "F5");
                dico.Add(63, "F6");
                dico.Add(64, "F7");
                dico.Add(65, "F8");
                dico.Add(66, "F9");
                dico.Add(67, "F10");
                dico.Add(68, "F11");
                dico.Add(69, "F12");
                dico.Add(70, "Insert");
                dico.Add(71, "Home");
                dico.Add(72, "Page Up");
                dico.Add(73, "Delete");
                dico.Add(74, "End");
                dico.Add(75, "Page Down");
                dico.Add(76, "Marcher");
                dico.Add(77, "Suivre");
                dico.Add(78, "Jet de dés (1/100)");
                dico.Add(79, "Arrow Right");
                dico.Add(80, "Arrow Left");
                dico.Add(81, "Arrow Down");
                dico.Add(82, "Arrow Up");
                dico.Add(83, "Impr. d'écran");
                dico.Add(84, "Afficher/Masquer l'IU");
                dico.Add(85, "Duel");
                dico.Add(86, "Plier");
                dico.Add(87, "Échanger");
                dico.Add(88, "Discussion CdB");
                dico.Add(89, "Discussion gp");
                dico.Add(90, "Discussion guilde");
                dico.Add(91, "Discussion région");
                dico.Add(92, "Discussion raid");
                dico.Add(93, "Appel");
                dico.Add(94, "Avertissement raid");
                dico.Add(95, "Quitter véhicule");
                dico.Add(96, "Inspecter");
                dico.Add(97, "Inviter");
                dico.Add(98, "Chuchoter");
                dico.Add(99, "Crier");
                dico.Add(100, "<");
                dico.Add(101, "App");
                dico.Add(104, "Barre d'emotes 1");
                dico.Add(105, "Course auto");
                dico.Add(106, "Focus");
                dico.Add(107, "Emote Off");
                dico.Add(108, "Barre d'emotes 2");
                dico.Add(115, "Dire");
                dico.Add(117, "Space");
                // Code 225 is listed out of numeric order, between 117 and 134. That is harmless
                // for lookups, but anyone adding entries must check that the code does not already
                // appear elsewhere in this list.
                dico.Add(225, "Left Shift");
                dico.Add(134, "*");
                dico.Add(135, "Recherche raid");
                dico.Add(136, "Emote");
                dico.Add(144, "Hotkey 1");
                dico.Add(145, "Hotkey 2");
                dico.Add(146, "Hotkey 3");
                dico.Add(147, "Hotkey 4");
                dico.Add(148, "Hotkey 5");
                dico.Add(149, "Hotkey 6");
                dico.Add(150, "Hotkey 7");
                dico.Add(151, "Hotkey 8");
                dico.Add(224, "Left Ctrl");
                dico.Add(226, "Left Alt");
                dico.Add(227, "Voice");
                dico.Add(228, "Right Ctrl");
                dico.Add(229, "Right Shift");
                dico.Add(230, "Right Alt");
                dico.Add(231, "Win");

            } catch (Exception e) {
                // Writes the full exception text through LogWriter.LogSystem, so a failed build is
                // recorded rather than thrown. The caller still receives a dictionary.
                LogWriter.LogSystem(e.ToString());
                string message = e.ToString();
            }
            // The returned dictionary is new on every call. Callers may modify it freely without
            // affecting later calls.
            return dico;
        }
    }
}
