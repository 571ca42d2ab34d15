/*
 * Models a pause given in milliseconds, with data-contract and binary serialization, cloning,
 * comparison and a display string. The binary form is the base fields followed by one UInt32,
 * which the reader constructor reads back in the same order.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using Localization;

namespace IxreRia.Actions
{
    [Serializable]
    [DataContract(Name = "DelayAction")]
    public class DelayAction : ActionAbstract
    {
        [DataMember]
        private uint miliseconds;

        /// <summary>
        /// Passes false to the base, so a delay built this way has ExecuteWithNext false.
        /// </summary>
        public DelayAction(uint miliseconds)
            : base(false)
        {
            this.miliseconds = miliseconds;
            MyType = ActionType.ActionDelay;
        }

        public DelayAction()
        {
            MyType = ActionType.ActionDelay;
        }

        public uint Miliseconds
        {
            get { return miliseconds; }
            set { miliseconds = value; }
        }

        public override bool IsActionValid()
        {
            bool ret = true;
            return ret;
        }

        /// <summary>
        /// Uses the invariant culture so the number has no locale grouping. With the untranslated
        /// texts, 250 gives wait-250ms, or Name-250ms when genericName is Name.
        /// </summary>
        public override string ToReadableString()
        {
            string ret = "";
            if (!string.IsNullOrEmpty(genericName))
            {
                ret = genericName + "-" + miliseconds.ToString(CultureInfo.InvariantCulture.NumberFormat) + new LString("{b31579f5-e3e7-48a1-8043-2c3adc674f37}", "ms").Translated;
            }
            else
            {
                ret = new LString("{1c4c886f-e6fa-4d41-a04a-2cf3ed1eea0a}", "wait-").Translated + miliseconds.ToString(CultureInfo.InvariantCulture.NumberFormat) + new LString("{b31579f5-e3e7-48a1-8043-2c3adc674f37}", "ms").Translated;
            }
            return ret;
        }

        /// <summary>
        /// The MyType check returns false for a different kind before da, the result of the
        /// as-cast, is read.
        /// </summary>
        public override bool IsEqual(ActionAbstract ac)
        {
            bool ret = true;
            if (MyType != ac.MyType)
            {
                return false;
            }
            var da = ac as DelayAction;

            if (Miliseconds != da.Miliseconds)
            {
                return false;
            }
            if (ExecuteWithNext != da.ExecuteWithNext)
            {
                return false;
            }
            return ret;
        }

        public DelayAction(BinaryReader read) : base(read, ActionType.ActionDelay)
        {
            miliseconds = read.ReadUInt32();
        }

        public override void Serialize(BinaryWriter write)
        {
            SerializeRest(write);
            write.Write(miliseconds);
        }

        /// <summary>
        /// Copies only the milliseconds, so the new action gets ExecuteWithNext false from the
        /// constructor.
        /// </summary>
        public override ActionAbstract Clone()
        {
            return new DelayAction(miliseconds);
        }

        public override bool Equals(ActionAbstract other)
        {
            return IsEqual(other);
        }
    }
}
