/*
 * Models switching one LED on or off, holding a boolean state and a 64-bit LED number. It supports
 * data-contract and binary serialization, cloning, comparison and a translated display string.
 * After the base fields the binary layout is the state flag, then the LED number as UInt64, and
 * the reader constructor reads them back in that order.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using Localization;

namespace IxreRia.Actions
{
    /// <summary>
    /// Serializable datacontract with parameters for accepted actions
    /// </summary>
    [Serializable]
    [DataContract(Name = "SetLedAction")]
    public class SetLedAction : ActionAbstract
    {
        [DataMember]
        private bool state;

        [DataMember]
        private ulong led;

        public SetLedAction(BinaryReader reader) : base(reader, ActionType.ActionLed)
        {
            state = reader.ReadBoolean();
            led = reader.ReadUInt64();
        }

        /// <summary>
        /// Uses the base parameterless constructor, so no ExecuteWithNext value is passed in.
        /// </summary>
        public SetLedAction(bool state, ulong led)
        {
            this.state = state;
            this.led = led;
            MyType = ActionType.ActionLed;
        }

        public SetLedAction() : this(false, 0)
        {
        }

        public bool State
        {
            get { return state; }
            set { state = value; }
        }

        public ulong Led
        {
            get { return led; }
            set { led = value; }
        }

        public override bool IsActionValid()
        {
            return true;
        }

        public override void Serialize(BinaryWriter write)
        {
            SerializeRest(write);
            write.Write(state);
            write.Write(led);
        }

        /// <summary>
        /// Uses a type test rather than MyType, so any other action type returns false without a
        /// cast. Only the state and the LED number are compared, not ExecuteWithNext or
        /// genericName.
        /// </summary>
        public override bool IsEqual(ActionAbstract action)
        {
            if (!(action is SetLedAction))
            {
                return false;
            }
            var la = (SetLedAction) action;
            if (la.State != State)
            {
                return false;
            }
            if (la.Led != Led)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Fills the translated template with ON or OFF and the number, e.g. state true and led 3
        /// give Turn ON LED Nr3 in the untranslated text.
        /// </summary>
        public override string ToReadableString()
        {
            return string.Format(new LString("{4dd34651-1521-477c-87e7-2dbb79fbd903}", "Turn {0} LED Nr{1}").Translated,
                GetStateName(state), led);
        }

        private string GetStateName(bool state)
        {
            if (state == false)
            {
                return new LString("{60dd2a08-7351-4609-8281-632f2d8762cb}", "OFF").Translated;
            }
            return new LString("{d20911a6-e86c-493b-b8b2-c36ddaef1956}", "ON").Translated;
        }

        public override ActionAbstract Clone()
        {
            return new SetLedAction(state, led);
        }

        public override bool Equals(ActionAbstract other)
        {
            return IsEqual(other);
        }
    }
}
