/*
 * Models an action made of a command string, a start key sequence, an end key sequence, a delay in
 * milliseconds and an id. It supports data-contract serialization, a binary reader/writer format,
 * cloning, value comparison and a display string. The binary constructor and Serialize must mirror
 * each other: after the base fields come the command, then each ActionList as a length-prefixed
 * byte block, then the delay. The id is compared in IsEqual but is not part of the binary form.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using Localization;

namespace IxreRia.Actions
{
    [Serializable]
    [DataContract(Name = "ClipboardAction")]
    public class ClipboardAction : ActionAbstract
    {
        [DataMember]
        private ActionList startKey = new ActionList();

        [DataMember]
        private ActionList endKey = new ActionList();

        [DataMember]
        private string command;

        [DataMember]
        private int delay = 100;

        [DataMember]
        private uint id;

        /// <summary>
        /// Sets MyType so that IsEqual can tell this kind apart from other action kinds before it
        /// casts.
        /// </summary>
        public ClipboardAction(ActionList startKey, ActionList endKey, string command, int delay, bool executeWithNext) :
            base(executeWithNext)
        {
            this.command = command;
            this.startKey = startKey;
            this.endKey = endKey;
            this.delay = delay;
            MyType = ActionType.ActionClipboard;
        }

        public ClipboardAction()
        {
            MyType = ActionType.ActionClipboard;
        }

        /// <summary>
        /// Reads in the same order Serialize writes: the base fields (read by the base
        /// constructor), the command, the start-key length and bytes, the end-key length and bytes,
        /// then the delay. Both byte blocks are read before either is turned back into an
        /// ActionList.
        /// </summary>
        public ClipboardAction(BinaryReader reader) : base(reader, ActionType.ActionClipboard)
        {
            command = reader.ReadString();
            int startKeyLength = reader.ReadInt32();
            var startKeyBytes = reader.ReadBytes(startKeyLength);
            int endKeyLength = reader.ReadInt32();
            var endKeyBytes = reader.ReadBytes(endKeyLength);
            startKey = ActionList.Deserialize(startKeyBytes);
            endKey = ActionList.Deserialize(endKeyBytes);
            delay = reader.ReadInt32();
        }

        public string Command
        {
            get { return command; }
            set { command = value; }
        }

        public ActionList StartKey
        {
            get { return startKey; }
            set { startKey = value; }
        }

        public ActionList EndKey
        {
            get { return endKey; }
            set { endKey = value; }
        }

        public int Delay
        {
            get { return delay; }
            set { delay = value; }
        }

        public uint Id
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// Each ActionList is written as an Int32 byte count followed by its bytes, so the reader
        /// knows how many bytes to take with ReadBytes.
        /// </summary>
        public override void Serialize(BinaryWriter write)
        {
            SerializeRest(write);
            write.Write(command);
            var startKeyBytes = ActionList.Serialize(startKey);
            var endKeyBytes = ActionList.Serialize(endKey);
            write.Write(startKeyBytes.Length);
            write.Write(ActionList.Serialize(startKey));
            write.Write(endKeyBytes.Length);
            write.Write(ActionList.Serialize(endKey));
            write.Write(delay);
        }

        /// <summary>
        /// Builds the copy from the current fields and ExecuteWithNext. Id is not passed, so the
        /// copy's Id starts at its default of 0.
        /// </summary>
        public override ActionAbstract Clone()
        {
            return new ClipboardAction(startKey, endKey, command, delay, ExecuteWithNext);
        }

        public override bool Equals(ActionAbstract other)
        {
            return IsEqual(other);
        }

        /// <summary>
        /// Checks MyType first so the cast is only reached for the same kind. It then compares id,
        /// command, both key lists, delay and ExecuteWithNext, and returns false at the first
        /// difference.
        /// </summary>
        public override bool IsEqual(ActionAbstract action)
        {
            if (MyType != action.MyType)
            {
                return false;
            }
            var ca = (ClipboardAction)action;

            if (Id != ca.Id)
            {
                return false;
            }

            if (Command != ca.Command)
            {
                return false;
            }
            if (StartKey != ca.StartKey)
            {
                return false;
            }
            if (EndKey != ca.EndKey)
            {
                return false;
            }
            if (Delay != ca.Delay)
            {
                return false;
            }
            if (ExecuteWithNext != ca.ExecuteWithNext)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// When genericName is set it wins and is shown with the quoted command, e.g. name Copy and
        /// command abc give Copy-"abc". With no name, an empty command shows a translated
        /// placeholder; otherwise only the quoted command is shown.
        /// </summary>
        public override string ToReadableString()
        {
            string val;
            if (!string.IsNullOrEmpty(genericName))
            {
                val = genericName + "-" + "\"" + command + "\"";
            }
            else if (string.IsNullOrEmpty(command))
            {
                val = new LString("{1aa79445-746a-463b-b610-f256bf76eb94}", "None defined").Translated;
            }
            else
            {
                val = "\"" + command + "\"";
            }
            return val;
        }

        /// <summary>
        /// Every clipboard action is reported valid; no field is checked.
        /// </summary>
        public override bool IsActionValid()
        {
            return true;
        }
    }
}
