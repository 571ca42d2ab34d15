/*
 * Models a single key press or release identified by a HID usage page and a usage id, with an
 * optional display name. It supports data-contract and binary serialization, cloning, comparison,
 * and readable strings in a long form with an arrow and a short form without it. After the base
 * fields the binary layout is hidId, then hidPage (both UInt32), then the press flag. Serialize
 * and the reader constructor must keep that order, which is the reverse of the constructor's
 * parameter order.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

namespace IxreRia.Actions
{
    /// <summary>
    /// Actionclass for handling actions regarding HID input
    /// </summary>
    [Serializable]
    [DataContract(Name = "KeyboardAction")]
    public class KeyboardAction : ActionAbstract
    {
        [DataMember]
        private uint hidPage;

        [DataMember]
        private uint hidId;

        [DataMember]
        private bool pressKey;

        /// <summary>
        /// The parameters come page first, but the values are stored and serialized id first.
        /// genericName is set here so that both readable strings can use it.
        /// </summary>
        public KeyboardAction(uint hidPage, uint hidId, bool pressKey, string rgenericName, bool executeWithNext) :
            base(executeWithNext)
        {
            this.hidId = hidId;
            this.hidPage = hidPage;
            this.pressKey = pressKey;
            genericName = rgenericName;
            MyType = ActionType.ActionKeyboard;
        }

        /// <summary>
        /// Only for deserialization
        /// </summary>
        public KeyboardAction()
        {
            MyType = ActionType.ActionKeyboard;
        }

        public uint HidPage
        {
            get { return hidPage; }
            set { hidPage = value; }
        }

        /// <summary>
        /// Dumps the raw values, e.g. page 7, id 4 and press true give Page:7 HID:4 Press:True.
        /// </summary>
        public string ToDataString()
        {
            return string.Format("Page:{0} HID:{1} Press:{2}", hidPage, hidId, pressKey);
        }

        public uint HidId
        {
            get { return hidId; }
            set { hidId = value; }
        }

        public bool PressKey
        {
            get { return pressKey; }
            set { pressKey = value; }
        }

        public override bool IsActionValid()
        {
            return true;
        }

        /// <summary>
        /// Shows the name, or the numeric HID id when there is no name, followed by ↓ for a press
        /// or ↑ for a release; e.g. id 4 released gives 4-↑.
        /// </summary>
        public override string ToReadableString()
        {
            string stringAct = "";
            if (!string.IsNullOrEmpty(genericName))
            {
                stringAct = genericName + "-";
            }
            else
            {
                stringAct = hidId + "-";
            }

            if (pressKey)
            {
                stringAct += "↓";
            }
            else
            {
                stringAct += "↑";
            }
            return stringAct;
        }

        /// <summary>
        /// The flag is never read. This overload only drops the dash and the arrow, e.g. 4 instead
        /// of 4-↓.
        /// </summary>
        public string ToReadableString(bool shortString)
        {
            string stringAct = "";
            if (!string.IsNullOrEmpty(genericName))
            {
                stringAct = genericName;
            }
            else
            {
                stringAct = hidId.ToString();
            }
            return stringAct;
        }

        /// <summary>
        /// Compares the type first so the cast is only reached for keyboard actions. genericName is
        /// not compared, so two actions that differ only in display name are equal.
        /// </summary>
        public override bool IsEqual(ActionAbstract action)
        {
            if (MyType != action.MyType)
            {
                return false;
            }
            var ka = (KeyboardAction) action;

            if (HidId != ka.HidId)
            {
                return false;
            }

            if (HidPage != ka.HidPage)
            {
                return false;
            }

            if (PressKey != ka.PressKey)
            {
                return false;
            }

            if (ExecuteWithNext != ka.ExecuteWithNext)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads id, page, then the press flag, the exact order Serialize writes them.
        /// </summary>
        public KeyboardAction(BinaryReader read) : base(read, ActionType.ActionKeyboard)
        {
            hidId = read.ReadUInt32();
            hidPage = read.ReadUInt32();
            pressKey = read.ReadBoolean();
        }

        public override void Serialize(BinaryWriter write)
        {
            //first serializes properties of base class acion (this ensures that deserializing methods are called in right order
            SerializeRest(write);
            write.Write(hidId);
            write.Write(hidPage);
            write.Write(pressKey);
        }

        /// <summary>
        /// Carries over every field, including genericName and ExecuteWithNext.
        /// </summary>
        public override ActionAbstract Clone()
        {
            return new KeyboardAction(hidPage, hidId, pressKey, genericName, ExecuteWithNext);
        }

        public override bool Equals(ActionAbstract other)
        {
            return IsEqual(other);
        }
    }
}
