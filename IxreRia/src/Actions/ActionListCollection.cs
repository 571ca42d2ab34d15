/*
 * Groups a key's action lists by role, press, release or trigger, in a dictionary that every
 * accessor reads and writes. The collection is serialized as a header, a count, then per entry a
 * 32-bit role key and a compact action list, ending with one editor index that reading copies into
 * every list. The editor index chosen for display is the saved one when positive, otherwise a
 * guess from the combined actions. Static helpers compare collections, merge two of them and check
 * that every pressed key is released.
 */
using ICSharpCode.SharpZipLib.GZip;
using Localization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace IxreRia.Actions
{
    public class ActionListCollection
    {
        public enum ActionListType
        {
            KeyPress = 1,
            KeyRelease = 2,
            KeyTrigger = 3
        }

        public enum Editors
        {
            DisableKeyEditor = 1,
            SingleProgramEditor = 2,
            KeySequenceEditor = 3,
            TextMacroEditor = 4
        }

        /// <summary>
        /// The plain header has no trailing editor index; writing always uses HeaderWithEditor,
        /// while reading accepts both.
        /// </summary>
        private const short Header = 28527;
        private const short HeaderWithEditor = 28528;

        private readonly Dictionary<ActionListType, ActionList> _collection;

        public ActionListCollection(ActionList pressOnly) : this()
        {
            _collection.Add(ActionListType.KeyPress, pressOnly);
        }
        public Dictionary<ActionListType, ActionList> Collection { get { return _collection; } }

        /// <summary>
        /// Getters return null when the role is absent; setters replace any entry and may store
        /// null.
        /// </summary>
        public ActionList press
        {
            get
            {
                if (!_collection.ContainsKey(ActionListType.KeyPress))
                    return null;
                return _collection[ActionListType.KeyPress];
            }
            set 
            {
                if (_collection.ContainsKey(ActionListType.KeyPress))
                    _collection.Remove(ActionListType.KeyPress);
                _collection[ActionListType.KeyPress] = value;
            }
        }

        public ActionList release
        {
            get
            {
                if (!_collection.ContainsKey(ActionListType.KeyRelease))
                    return null;
                return _collection[ActionListType.KeyRelease];
            }
            set 
            {
                if (_collection.ContainsKey(ActionListType.KeyRelease)) 
                    _collection.Remove(ActionListType.KeyRelease);
                _collection[ActionListType.KeyRelease] = value;  
            }
        }

        public ActionList trigger
        {
            get
            {
                if (!_collection.ContainsKey(ActionListType.KeyTrigger))
                    return null;
                return _collection[ActionListType.KeyTrigger];
            }
            set 
            {
                if (_collection.ContainsKey(ActionListType.KeyTrigger))
                    _collection.Remove(ActionListType.KeyTrigger);
                _collection[ActionListType.KeyTrigger] = value;                  
            }
        }

        public ActionListCollection() : this(new Dictionary<ActionListType, ActionList>()) { }
        /// <summary>
        /// Used for the saved index only when none of the three lists exists.
        /// </summary>
        private int _lastEditorIndex = -1;
        public ActionListCollection(Dictionary<ActionListType, ActionList> collection)
        {
            this._collection = collection;
        }

        public void SetEditorIndex(int index)
        {
            if (press != null)
                press.SetEditorIndex(index);
            if (release != null)
                release.SetEditorIndex(index);
            if (trigger != null)
                trigger.SetEditorIndex(index);
            _lastEditorIndex = index;
        }

        /// <summary>
        /// The first existing list among press, release and trigger decides, even when its index is
        /// -1; the field is only a fallback, with negatives read as 0.
        /// </summary>
        public int GetSavedEditorIndex()
        {
            if (press != null)
                return press.LastEditorIndex;
            if (release != null)
                return release.LastEditorIndex;
            if (trigger != null)
                return trigger.LastEditorIndex;
            if (_lastEditorIndex < 0)
                return 0;
            return _lastEditorIndex;
        }

        /// <summary>
        /// Used when switching between two tabs so that one shows where the other left off
        /// </summary>
        /// <returns>Editor index guessed from the actions</returns>
        public int GetGuessedEditorIndex()
        {
            // Empty gives 0, a single external action 2, a single clipboard action 4, and anything
            // else 3; 2, 3 and 4 match SingleProgramEditor, KeySequenceEditor and TextMacroEditor.
            ActionList comb = Combine();
            if (comb.Count <= 0)
                return 0;
            if (comb.Count == 1)
            {
                if (comb[0] is ExternalAction)
                    return 2;
                if (comb[0] is ClipboardAction)
                    return 4;
            }
            return 3;
        }

        /// <summary>
        /// Used when switching between two tabs so that one shows where the other left off
        /// </summary>
        /// <returns>Saved editor index, or a guessed one if none was saved</returns>
        public int GetEditorIndex()
        {
            // Zero or negative saved values fall through to the guess.
            int savedEditorIndex = GetSavedEditorIndex();
            if (savedEditorIndex > 0)
                return savedEditorIndex;
            return GetGuessedEditorIndex();
        }

        /// <summary>
        /// Equal when both hold the same roles and each role's lists compare equal element by
        /// element.
        /// </summary>
        public static bool AreEqual(ActionListCollection one, ActionListCollection two)
        {
            if (one._collection.Count != two.Collection.Count)
                return false;

            foreach (ActionListType item in one.Collection.Keys)
            {
                if (!two.Collection.ContainsKey(item))
                    return false;
                ActionList pressList1 = one.Collection[item];
                ActionList pressList2 = two.Collection[item];
                bool eq = ActionList.AreEqual(pressList1, pressList2);
                if (!eq)
                    return false;
            }

            return true;
        }

        public static ActionListCollection Deserialize(byte[] from)
        {
            MemoryStream fromMs = new MemoryStream(from);
            BinaryReader reader = new BinaryReader(fromMs);
            short fileHeader = reader.ReadInt16();
            bool hasEditorIndex = (fileHeader == HeaderWithEditor);
            // Any other header throws; a stream that ends early throws from the reader.
            if (fileHeader != Header && fileHeader != HeaderWithEditor)
                throw new Exception(new LString("{c14fcbee-04fc-4fcc-8d87-0b662ecfaa7b}", "Invalid data").Translated);
            Dictionary<ActionListType, ActionList> dict = new Dictionary<ActionListType, ActionList>();
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                int dictionaryKeyInt = reader.ReadInt32();
                // The key is cast without a check, so an unknown number becomes an ActionListType
                // value with no name.
                ActionListType dictionaryKey = (ActionListType)dictionaryKeyInt;
                ActionList aa = ActionList.DeserializeFromCompactBinaryReader(reader);
                dict.Add(dictionaryKey, aa);
            }
            // Data without the index leaves each list at its default of -1.
            if (hasEditorIndex)
            {
                int editorIndex = reader.ReadInt32();
                foreach (var item in dict.Values)
                {
                    item.LastEditorIndex = editorIndex;
                }
            }
            return new ActionListCollection(dict);
        }
        public static byte[] Serialize(ActionListCollection from)
        {
            MemoryStream outputMemoryStream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(outputMemoryStream);

            // Example: a collection with only a press list of three delays writes header 28528,
            // count 1, key 1, the list's compact bytes, then its editor index or -1.
            writer.Write(HeaderWithEditor);
            writer.Write(from._collection.Count);
            int mainEditorIndex = -1;
            foreach (var item in from._collection)
            {
                ActionList al = item.Value;
                // A null list is written as an empty one, so reading back yields an empty list
                // instead of null.
                if (item.Value == null)
                    al = new ActionList();
                writer.Write((int)item.Key);
                // The last list with a positive index in dictionary order wins; -1 is written when
                // none has one.
                if (al.LastEditorIndex > 0)
                    mainEditorIndex = al.LastEditorIndex;
                ActionList.SerializeBinaryWriterCompact(al, writer);
            }
            writer.Write(mainEditorIndex);
            writer.Flush();
            return outputMemoryStream.ToArray();
        }

        /// <summary>
        /// Null becomes an empty list, and an existing entry for the role is replaced.
        /// </summary>
        public void Add(ActionListType actionListType , ActionList actionList)
        {
            if (actionList == null)
                actionList = new ActionList();
            if (_collection.ContainsKey(actionListType))
                _collection.Remove(actionListType);
            _collection.Add(actionListType , actionList);
        }

        public IEnumerable<ActionList> EnumerateAllActionLists()
        {
            return _collection.Values;
        }

        /// <summary>
        /// Lists are deep-cloned and null entries kept as null; the collection-level editor field
        /// is not copied.
        /// </summary>
        public ActionListCollection DeepClone()
        {
            Dictionary<ActionListType, ActionList> newDict = new Dictionary<ActionListType, ActionList>();
            foreach (var item in _collection)
            {
                newDict.Add(item.Key, item.Value == null ? null : item.Value.DeepClone());
            }
            return new ActionListCollection(newDict);
        }

        /// <summary>
        /// Used for async macros that activate on key trigger
        /// </summary>
        /// <returns></returns>
        public bool IsSingleAction()
        {
            // Only the presence of the trigger key counts, even if it maps to null.
            if (_collection.ContainsKey(ActionListType.KeyTrigger))
                return true;
            return false;
        }

        /// <summary>
        /// Gets all our actions in press, release or trigger list (multiple if we have sync actions)
        /// </summary>
        /// <returns></returns>
        public ActionList Combine()
        {
            // With a trigger, the trigger list itself is returned, not a copy; otherwise press
            // then release actions are joined into a new list whose editor index comes from
            // release when present.
            if (IsSingleAction())
                return trigger;
            ActionList comb = new ActionList();
            if (press != null)
            {
                comb.AddRange(press);
                comb.LastEditorIndex = press.LastEditorIndex;
            }
            if (release != null)
            {
                comb.AddRange(release);
                comb.LastEditorIndex = release.LastEditorIndex;
            }
            return comb;
        }

        /// <summary>
        /// Check if all presses in press and release actions are keyboard press and then release
        /// </summary>
        /// <param name="actionsPress"></param>
        /// <param name="actionsRelease"></param>
        /// <returns></returns>
        public static bool CheckAllKeysReleased(ActionList actionsPress, ActionList actionsRelease)
        {
            // Pending presses are tracked as HID page and id pairs across both lists in order, and
            // a release clears every pending press of its key. Example: press A, press B, release
            // A leaves B pending, so the result is false. A release before its press does not
            // cancel it.
            List<KeyValuePair<uint, uint>> presses = new List<KeyValuePair<uint, uint>>();
            CheckAll(presses, actionsPress);
            CheckAll(presses, actionsRelease);
            bool valid = presses.Count <= 0;
            return valid;
        }

        private static void CheckAll(List<KeyValuePair<uint, uint>> presses, ActionList actionsPress)
        {
            foreach (var aa in actionsPress)
            {
                if (!(aa is KeyboardAction))
                    continue;
                KeyboardAction kc = aa as KeyboardAction;
                if (kc.PressKey)
                {
                    presses.Add(new KeyValuePair<uint,uint>(kc.HidPage, kc.HidId));
                    continue;
                }
                RemoveAllPresses(presses, kc.HidPage, kc.HidId);
            }
        }

        private static void RemoveAllPresses(List<KeyValuePair<uint, uint>> presses, uint page, uint hid)
        {
            int i = 0;
            // The index advances only when nothing is removed, since RemoveAt shifts the next item
            // into position i.
            while (i < presses.Count)
            {
                if (presses[i].Key == page)
                {
                    if (presses[i].Value == hid)
                    {
                        presses.RemoveAt(i);
                        continue;
                    }
                }
                i++;
            }
        }

        public static ActionListCollection Merge(ActionListCollection collection1, ActionListCollection collection2)
        {
            ActionListCollection ret = new ActionListCollection();
            // Presses run first then second, releases second then first, so keys from the second
            // collection are released before those of the first.
            ret.press = ActionList.Combine(collection1.press, collection2.press);
            ret.release = ActionList.Combine(collection2.release, collection1.release);
            return ret;
        }
    }
}
