/*
 * Holds an ordered sequence of actions and keeps key press and release actions paired while the
 * list is edited. Inserts, removals and moves look up a key's partner by matching HID page and id,
 * and the allowed move range keeps a press before its release. The list converts to and from a
 * compact binary form: a short header, a count, then for each action its type code followed by the
 * action's own fields, which a factory switch reads back. Reading falls back to BinaryFormatter,
 * plain and then gzip-compressed, restricted by a type binder. The editor index travels with the
 * list in memory but is not written by the compact form.
 */
using ICSharpCode.SharpZipLib.GZip;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Drawing;

namespace IxreRia.Actions
{
    [Serializable()]
    public class ActionList : List<ActionAbstract>
    {
        /// <summary>
        /// Marker written first by the compact form; reading throws SerializationException when it
        /// differs, which lets Deserialize try the other formats.
        /// </summary>
        private const short header = 0x7b83;
        public void SetEditorIndex(int index)
        {
            _lastEditorIndex = index;
        }

        /// <summary>
        /// -1 means no editor was recorded; Clone and DeepClone carry it over.
        /// </summary>
        private int _lastEditorIndex = -1;
        public ActionList()
            : base()
        {
        }

        public int LastEditorIndex { get { return _lastEditorIndex; } set { _lastEditorIndex = value; } }

        /// <summary>
        /// Produces a new list with the first list's actions followed by the second's; the action
        /// objects themselves are shared, not copied.
        /// </summary>
        public static ActionList Combine(ActionList actionsToEdit, ActionList actionsToHide)
        {
            ActionList merged = new ActionList();
            merged.AddRange(actionsToEdit.Clone());
            merged.AddRange(actionsToHide.Clone());

            return merged;
        }

        /// <summary>
        /// Redistributes the joined actions into a press part and a release part. Press keys go to
        /// the press part until the first key release; from then on delays follow into the release
        /// part, while other non-keyboard actions always stay in the press part. A press key after
        /// a release breaks the split, and the inputs come back unchanged as copies. Example:
        /// [press A, delay, release A, delay] gives press [press A, delay] and release [release A,
        /// delay].
        /// </summary>
        public static void Resplit(ActionList actionsToEdit, ActionList actionsToHide, out ActionList actionsPress, out ActionList actionsRelease)
        {
            ActionList whole = ActionList.Combine(actionsToEdit, actionsToHide);
            ActionList newActionsPress = new ActionList();
            ActionList newActionsRelease = new ActionList();

            bool weAreReleasingKeys = false;
            bool structureValid = true;
            foreach (ActionAbstract action in whole)
            {
                if (action is KeyboardAction)
                {
                    KeyboardAction kc = action as KeyboardAction;
                    if (kc.PressKey)
                    {
                        if (weAreReleasingKeys)
                        {
                            structureValid = false;
                            // Stops at the first out-of-order press; the partly filled lists are
                            // then discarded.
                            break; ;
                        }
                        newActionsPress.Add(kc);
                    }
                    else
                    {
                        weAreReleasingKeys = true;
                        newActionsRelease.Add(kc);
                    }
                }
                else if (action is DelayAction)
                {
                    if (weAreReleasingKeys)
                        newActionsRelease.Add(action);
                    else
                        newActionsPress.Add(action);
                }
                else
                    newActionsPress.Add(action);
            }

            if (structureValid)
            {
                actionsPress = newActionsPress.Clone();
                actionsRelease = newActionsRelease.Clone();
            }
            else
            {
                actionsPress = actionsToEdit.Clone();
                actionsRelease = actionsToHide.Clone();
            }
        }

        /// <summary>
        /// Each keyboard action contributes its own data string and every other action its type
        /// name, each followed by a tab, so a non-empty result ends with a tab.
        /// </summary>
        public string ToDataString()
        {
            string str = "";
            foreach (ActionAbstract action in this)
            {
                if (action is KeyboardAction)
                    str += (((KeyboardAction)action).ToDataString()) + "\t";
                else
                    str += (action.GetType().Name) + "\t";
            }
            return str;
        }

        /// <summary>
        /// An empty list counts as invalid, and so does any action reporting itself invalid; an
        /// exception from a check is logged and also yields false.
        /// </summary>
        public bool isActionListStructureValid()
        {
            bool isValid = false;

            try
            {
                if (Count > 0)
                {
                    bool isTempLogicValid = true;
                    foreach (ActionAbstract action in this)
                    {
                        if (!action.IsActionValid())
                        {
                            isTempLogicValid = false;
                            break;
                        }
                    }
                    isValid = isTempLogicValid;
                }
            }
            catch (Exception ex)
            {
                Utilities.LogWriter.LogSystem(ex.ToString());
            }

            return isValid;
        }

        /// <summary>
        /// Returns true for every list, so the outcome of AddAction rests only on the action's own
        /// check.
        /// </summary>
        public bool isActionListLogicValid()
        {
            bool isValid = true;
            return isValid;
        }

        public bool AddAction(ActionAbstract actionToAdd)
        {
            bool added = false;

            try
            {
                if (actionToAdd.IsActionValid())
                {
                    // Checks a copy that already contains the new action before touching this
                    // list, so a rejected action leaves the list unchanged.
                    ActionList tempActionList = new ActionList(); ;
                    tempActionList.AddRange(this);
                    tempActionList.Add(actionToAdd);
                    if (tempActionList.isActionListLogicValid())
                    {
                        Add(actionToAdd);
                        added = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Utilities.LogWriter.LogSystem(ex.ToString());
            }

            return added;
        }

        /// <summary>
        /// Positions at or past the end append. With autoAddPair, inserting a press adds the
        /// matching release right after it, and inserting a release adds the matching press just
        /// before it, so the press takes the original position. The partner copies HID page, id,
        /// name and ExecuteWithNext.
        /// </summary>
        public void InsertAction(ActionAbstract actionToInsert, int positionToInsert, bool autoAddPair)
        {
            if (Count <= positionToInsert)
                Add(actionToInsert);
            else
                Insert(positionToInsert, actionToInsert);

            if (actionToInsert.MyType == ActionType.ActionKeyboard)
            {
                if (autoAddPair)
                {
                    KeyboardAction kc = (actionToInsert as KeyboardAction);
                    if (kc.PressKey)
                    {
                        KeyboardAction kc2 = new KeyboardAction(kc.HidPage, kc.HidId, false, kc.GenericName, kc.ExecuteWithNext);
                        if (Count <= positionToInsert + 1)
                            Add(kc2);
                        else
                            Insert(positionToInsert + 1, kc2);
                    }
                    else
                    {
                        KeyboardAction kc2 = new KeyboardAction(kc.HidPage, kc.HidId, true, kc.GenericName, kc.ExecuteWithNext);
                        // When the release was appended because the position was past the end, it
                        // sits at Count - 1, so inserting there places the press in front of it.
                        if (Count - 1 < positionToInsert)
                            Insert(Count - 1, kc2);
                        else
                            Insert(positionToInsert, kc2);
                    }
                }
            }
        }

        /// <summary>
        /// Out-of-range positions return false and change nothing. Removing a keyboard action also
        /// removes its partner when one is found.
        /// </summary>
        public bool RemoveAction(int positionToRemove)
        {
            bool removed = false;
            if (Count - 1 >= positionToRemove && positionToRemove >= 0)
            {
                ActionAbstract actionAbstract = this[positionToRemove];
                if (actionAbstract.MyType == ActionType.ActionKeyboard)
                {
                    KeyboardAction kc = (actionAbstract as KeyboardAction);
                    if (kc.PressKey)
                    {
                        // The release lies after the press, so removing it first keeps
                        // positionToRemove pointing at the press.
                        int releaseAction = ReleaseKeyPosition(positionToRemove);
                        if (releaseAction >= 0 && releaseAction < Count)
                            RemoveAt(releaseAction);
                        RemoveAt(positionToRemove);
                        removed = true;
                    }
                    else
                    {
                        int pressAction = PressKeyPosition(positionToRemove);
                        // The press lies before the release, so its index is unaffected by
                        // removing the release first.
                        RemoveAt(positionToRemove);
                        if (pressAction >= 0 && pressAction < Count)
                            RemoveAt(pressAction);
                        removed = true;
                    }
                }
                else
                {
                    RemoveAt(positionToRemove);
                    removed = true;
                }
            }

            return removed;
        }

        /// <summary>
        /// Scans forward from the press for the first release with the same HID page and id,
        /// returning -1 when none follows. The action at pressKeyPosition is expected to be a
        /// KeyboardAction.
        /// </summary>
        public int ReleaseKeyPosition(int pressKeyPosition)
        {
            int releaseActionPosition = -1;
            KeyboardAction pressAction = this[pressKeyPosition] as KeyboardAction;
            for (int i = pressKeyPosition + 1; i < Count; i++)
            {
                if (this[i] is KeyboardAction)
                {
                    KeyboardAction releaseKeyAction = this[i] as KeyboardAction;
                    if (releaseKeyAction.HidId == pressAction.HidId && releaseKeyAction.HidPage == pressAction.HidPage && !releaseKeyAction.PressKey)
                    {
                        releaseActionPosition = i;
                        break;
                    }
                }
            }
            return releaseActionPosition;
        }

        /// <summary>
        /// Mirror of ReleaseKeyPosition: scans backward for the nearest press of the same key, or
        /// -1.
        /// </summary>
        public int PressKeyPosition(int releaseKeyPosition)
        {
            int pressActionPosition = -1;
            KeyboardAction releaseAction = this[releaseKeyPosition] as KeyboardAction;
            for (int i = releaseKeyPosition - 1; i >= 0; i--)
            {
                if (this[i] is KeyboardAction)
                {
                    KeyboardAction pressKeyAction = this[i] as KeyboardAction;
                    if (pressKeyAction.HidId == releaseAction.HidId && pressKeyAction.HidPage == releaseAction.HidPage && pressKeyAction.PressKey)
                    {
                        pressActionPosition = i;
                        break;
                    }
                }
            }
            return pressActionPosition;
        }

        /// <summary>
        /// From a press, looks backward for the nearest earlier release of the same key; -1 if
        /// there is none or the start is not a keyboard action. Serves as the left bound when
        /// moving a press.
        /// </summary>
        public int NextReleaseKeyPositionToBegining(int pressKeyPosition)
        {
            int releaseActionPosition = -1;
            if (this[pressKeyPosition].MyType == ActionType.ActionKeyboard)
            {
                KeyboardAction pressAction = this[pressKeyPosition] as KeyboardAction;
                for (int i = pressKeyPosition - 1; i >= 0; i--)
                {
                    KeyboardAction releaseKeyAction = this[i] as KeyboardAction;
                    if (releaseKeyAction != null && releaseKeyAction.HidId == pressAction.HidId && releaseKeyAction.HidPage == pressAction.HidPage && !releaseKeyAction.PressKey)
                    {
                        releaseActionPosition = i;
                        break;
                    }
                }
            }
            return releaseActionPosition;
        }
        /// <summary>
        /// From a release, looks forward for the next press of the same key; -1 if there is none or
        /// the start is not a keyboard action. Serves as the right bound when moving a release.
        /// </summary>
        public int NextPressKeyPositionToEnd(int releaseKeyPosition)
        {
            int pressActionPosition = -1;
            if (this[releaseKeyPosition].MyType == ActionType.ActionKeyboard)
            {
                KeyboardAction releaseAction = this[releaseKeyPosition] as KeyboardAction;
                for (int i = releaseKeyPosition + 1; i < Count; i++)
                {
                    KeyboardAction pressKeyAction = this[i] as KeyboardAction;
                    if (pressKeyAction != null && pressKeyAction.HidId == releaseAction.HidId && pressKeyAction.HidPage == releaseAction.HidPage && pressKeyAction.PressKey)
                    {
                        pressActionPosition = i;
                        break;
                    }
                }
            }
            return pressActionPosition;
        }

        /// <summary>
        /// Returns valid X and Y position for this action to be moved to
        /// </summary>
        public Point AllowedActionPositions(int actionIndex)
        {
            // X is the lowest and Y the highest index the action may move to; non-keyboard actions
            // may go anywhere in the list.
            Point allowedPosism = new Point(0, Count - 1);
            if (this[actionIndex].MyType == ActionType.ActionKeyboard)
            {
                KeyboardAction ca = this[actionIndex] as KeyboardAction;
                if (ca.PressKey)
                {
                    // A press must stay after the previous release of the same key and before its
                    // own release. Example: [press A, release A, delay, press A, X, release A] for
                    // index 3 gives X = 2 and Y = 4.
                    int findReleaseKeyAction = ReleaseKeyPosition(actionIndex);
                    allowedPosism.Y = findReleaseKeyAction - 1;
                    int otherRelPosism = NextReleaseKeyPositionToBegining(actionIndex);
                    if (otherRelPosism == -1)
                        allowedPosism.X = 0;
                    else
                        allowedPosism.X = otherRelPosism + 1;
                }
                else
                {
                    // A release must stay after its own press and before the next press of the
                    // same key, or anywhere up to the end if none follows.
                    int findPressKeyAction = PressKeyPosition(actionIndex);
                    allowedPosism.X = findPressKeyAction + 1;
                    int otherPressPosism = NextPressKeyPositionToEnd(actionIndex);
                    if (otherPressPosism == -1)
                        allowedPosism.Y = Count - 1;
                    else
                        allowedPosism.Y = otherPressPosism - 1;
                }
            }
            return allowedPosism;
        }

        public bool MoveActionToPosition(int startPosition, int endPosition)
        {
            // The range is checked on the current list; the action is then removed and reinserted,
            // and an end position at or past the new end appends it.
            Point allowedPosism = AllowedActionPositions(startPosition);
            if (endPosition < allowedPosism.X || endPosition > allowedPosism.Y)
                return false;

            ActionAbstract aa = this[startPosition];
            RemoveAt(startPosition);
            if (Count <= endPosition)
                Add(aa);
            else
                Insert(endPosition, aa);
            return true;
        }

        /// <summary>
        /// Shallow clone
        /// </summary>
        public ActionList(ActionList cloneWhat) : base(cloneWhat)
        {
            // Carries the editor index over along with the shared action references.
            this._lastEditorIndex = cloneWhat._lastEditorIndex;
        }

        /// <summary>
        /// Shallow: the new list holds the same action instances, so use DeepClone when the actions
        /// will be edited separately.
        /// </summary>
        public ActionList Clone()
        {
            return new ActionList(this);
        }

        /// <summary>
        /// Writes the compact form to memory; the flush pushes buffered bytes into the stream
        /// before ToArray copies them.
        /// </summary>
        public static byte[] Serialize(ActionList actions)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter write = new BinaryWriter(ms);
            SerializeBinaryWriterCompact(actions, write);
            write.Flush();
            return ms.ToArray();
        }

        /// <summary>
        /// Layout: 16-bit header, 32-bit count, then per action a 16-bit type code followed by
        /// whatever that action's Serialize writes. ActionListCollection uses this to place several
        /// lists in one stream.
        /// </summary>
        public static void SerializeBinaryWriterCompact(ActionList actions, BinaryWriter writer)
        {
            writer.Write(header);
            int count = actions.Count;
            writer.Write(count);
            for (int i = 0; i < count; i++)
            {
                ActionAbstract actionAbstract = actions[i];
                short actionType = (short)actionAbstract.MyType;
                writer.Write(actionType);
                actionAbstract.Serialize(writer);
            }
        }

        /// <summary>
        /// Tries the compact form, then a BinaryFormatter graph, then a gzip-compressed
        /// BinaryFormatter graph, rewinding the stream between tries. Input of zero or one byte
        /// yields an empty list, as does failure of the last try. Only a SerializationException
        /// from the compact reader moves on to the fallbacks; other exceptions from it reach the
        /// caller.
        /// </summary>
        public static ActionList Deserialize(byte[] bytes)
        {
            if (bytes.Length <= 1)
                return new ActionList();
            MemoryStream stream = new MemoryStream(bytes);

            try
            {
                ActionList deserialize = DeserializeFromCompactStream(stream);
                return deserialize;
            }
            catch (SerializationException ex)
            {
                Utilities.LogWriter.LogSystem(ex.ToString());
            }

            stream.Seek(0, System.IO.SeekOrigin.Begin);

            try
            {
                return DeserializeFromStream(stream);
            }
            catch (Exception ex)
            {
                Utilities.LogWriter.LogSystem(ex.ToString());
            }

            stream.Seek(0, System.IO.SeekOrigin.Begin);
            using (GZipInputStream gzipStream = new GZipInputStream(stream))
            {
                try
                {
                    return DeserializeFromStream(gzipStream);
                }
                catch (Exception ex)
                {
                    Utilities.LogWriter.LogSystem(ex.ToString());
                    return new ActionList();
                }
            }
        }

        private static ActionList DeserializeFromCompactStream(Stream ms)
        {
            BinaryReader reader = new BinaryReader(ms);
            return DeserializeFromCompactBinaryReader(reader);
        }

        public static ActionList DeserializeFromCompactBinaryReader(BinaryReader reader)
        {
            // The header check makes data in another format fail at once with
            // SerializationException.
            var fileHeader = reader.ReadInt16();
            if (fileHeader != header)
                throw new SerializationException(new Localization.LString("{7d9714ae-380c-46b6-9f6b-72c28751d719}", "Invalid header").Translated);
            int actionCount = reader.ReadInt32();
            ActionList toReturn = new ActionList();
            for (int i = 0; i < actionCount; i++)
            {
                int actionTypeInt = reader.ReadInt16();
                // An unknown type code stops reading, since the length of its fields cannot be
                // known.
                if (!Enum.IsDefined(typeof(ActionType), actionTypeInt))
                    throw new SerializationException(new Localization.LString("{1e69b5d1-f98b-4281-9ca3-6d9f939870f3}", "Invalid action header").Translated);
                ActionType actionType = (ActionType)actionTypeInt;
                var action = Factory(reader, actionType);
                toReturn.Add(action);
            }

            return toReturn;
        }

        /// <summary>
        /// Maps each type code to the reading constructor of its class, which continues reading
        /// right where the type code ended. A defined code without a case here throws.
        /// </summary>
        private static ActionAbstract Factory(BinaryReader reader, ActionType actionType)
        {
            switch (actionType)
            {
                case ActionType.ActionDelay:
                    return new DelayAction(reader);
                case ActionType.ActionExternal:
                    return new ExternalAction(reader);
                case ActionType.ActionKeyboard:
                    return new KeyboardAction(reader);
                case ActionType.ActionLayerChange:
                    return new ActionChangeLayer(reader);
                case ActionType.ActionMouseMove:
                    return new MouseMoveAction(reader);
                case ActionType.ActionSpecial:
                    return new SpecialAction(reader);
                case ActionType.ActionRepeat:
                    return new RepeatAction(reader);
                case ActionType.ActionLed:
                    return new SetLedAction(reader);
                case ActionType.ActionClipboard:
                    return new ClipboardAction(reader);
                default:
                    throw new Exception(new Localization.LString("{a3381c50-bfb9-46e2-ab6f-0c8e00a3baa2}", "No constructor for action type").Translated);
            }
        }

        /// <summary>
        /// Reads a BinaryFormatter graph, with the binder deciding which types may be created.
        /// </summary>
        private static ActionList DeserializeFromStream(Stream ms)
        {
            BinaryFormatter formatter = new BinaryFormatter();
            formatter.Binder = new ActionListBinder();
            return (ActionList)formatter.Deserialize(ms);
        }

        private sealed class ActionListBinder : SerializationBinder
        {
            /// <summary>
            /// Resolves the type without throwing, then rejects unknown or disallowed types with
            /// SerializationException, which ends that deserialization attempt.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type == null || !IsAllowed(type))
                    throw new SerializationException("Type not allowed: " + typeName);
                return type;
            }

            /// <summary>
            /// Arrays are judged by their element type and generics by every argument plus their
            /// definition. Types from the actions' assembly pass; from the core library only the
            /// System and System.Collections.Generic namespaces pass, minus
            /// DelegateSerializationHolder; delegates and everything else are refused.
            /// </summary>
            private static bool IsAllowed(Type type)
            {
                if (type.IsArray)
                    return IsAllowed(type.GetElementType());
                if (typeof(Delegate).IsAssignableFrom(type))
                    return false;
                if (type.IsGenericType)
                {
                    foreach (Type argument in type.GetGenericArguments())
                    {
                        if (!IsAllowed(argument))
                            return false;
                    }
                    type = type.GetGenericTypeDefinition();
                }
                if (type.Assembly == typeof(ActionAbstract).Assembly)
                    return true;
                if (type.Assembly == typeof(object).Assembly)
                {
                    if (type.FullName == "System.DelegateSerializationHolder")
                        return false;
                    return type.Namespace == "System" || type.Namespace == "System.Collections.Generic";
                }
                return false;
            }
        }

        /// <summary>
        /// Null or a different count is unequal; otherwise elements are compared pairwise in order,
        /// first by type code, then by the action's own IsEqual.
        /// </summary>
        public bool IsEqual(List<ActionAbstract> otherActionList)
        {
            if (otherActionList == null)
                return false;
            if (otherActionList.Count != this.Count)
                return false;
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i].MyType != otherActionList[i].MyType)
                    return false;
                else if (!this[i].IsEqual(otherActionList[i]))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Unlike Clone, puts the result of each action's own Clone into the new list instead of
        /// sharing the instances.
        /// </summary>
        public ActionList DeepClone()
        {
            ActionList al = new ActionList();
            foreach (ActionAbstract action in this)
            {
                al.Add(action.Clone());
            }
            al._lastEditorIndex = this._lastEditorIndex;
            return al;
        }

        /// <summary>
        /// Matches the exact runtime type, so subclasses are skipped; runs lazily as the result is
        /// enumerated.
        /// </summary>
        internal IEnumerable<ActionAbstract> Filter(Type type)
        {
            foreach (ActionAbstract item in this)
            {
                if (item.GetType() == type)
                    yield return item;
            }
        }

        /// <summary>
        /// Delegates to list1.IsEqual, so list1 must not be null, while a null list2 gives false.
        /// </summary>
        internal static bool AreEqual(ActionList list1, ActionList list2)
        {
            return list1.IsEqual(list2);
        }

    }

}
