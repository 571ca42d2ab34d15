/*
 * Describes an action that switches to another layer and can also set LED bits through two masks.
 * It reads and writes itself in a fixed binary layout after the fields the base class handles,
 * compares by value on all three fields, and clones into a new instance with the same values.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

namespace IxreRia.Actions
{
    [Serializable]
    [DataContract(Name = "ActionChangeLayer")]
    public class ActionChangeLayer : ActionAbstract
    {
        [DataMember]
        private uint layerTo;
        public uint LayerTo { get { return layerTo; } set { layerTo = value; } }

        [DataMember]
        private uint ledsOn;
        public uint LedsOn { get { return ledsOn; } set { ledsOn = value; } }

        [DataMember]
        private uint ledsOff;
        public uint LedsOff { get { return ledsOff; } set { ledsOff = value; } }

        /// <summary>
        /// True when either mask is non-zero; with both at zero the action only changes layer.
        /// </summary>
        public bool ChangeLeds
        {
            get {
                if (ledsOff != 0)
                    return true;
                if (ledsOn != 0)
                    return true;
                return false;
            }
        }

        public ActionChangeLayer() : this(0) { }

        public ActionChangeLayer(uint layerTo) : this(layerTo, 0, 0) { }

        public ActionChangeLayer(uint layerTo, uint ledsOn, uint ledsOff)
        {
            this.layerTo = layerTo;
            this.ledsOn = ledsOn;
            this.ledsOff = ledsOff;
            // Sets the kind so that ActionList writes the matching type code and its factory
            // rebuilds this class when reading.
            MyType = ActionType.ActionLayerChange;
            
        }
        public override bool IsActionValid()
        {
            return true;
        }
        public override void Serialize(System.IO.BinaryWriter write)
        {
            // Fields from the base go first; the reading constructor expects the base part, then
            // layerTo, ledsOn and ledsOff as three 32-bit values in this order.
            this.SerializeRest(write);
            write.Write(this.layerTo);
            write.Write(ledsOn);
            write.Write(ledsOff);
        }

        public ActionChangeLayer(System.IO.BinaryReader read)
            : base(read, ActionType.ActionLayerChange)
        {
            
            this.layerTo = read.ReadUInt32();
            ledsOn = read.ReadUInt32();
            ledsOff = read.ReadUInt32();
        }

        /// <summary>
        /// Returns false for any other action type, including null; otherwise equal only when all
        /// three fields match.
        /// </summary>
        public override bool IsEqual(ActionAbstract acc)
        {
            if (!(acc is ActionChangeLayer))
                return false;
            ActionChangeLayer temp = acc as ActionChangeLayer;
            if (temp.LedsOff != this.ledsOff)
                return false;
            if (temp.LedsOn != this.ledsOn)
                return false;

            return temp.layerTo == this.layerTo;
        }

        public override string ToReadableString()
        {
            return string.Format(new Localization.LString("{823dbf8f-e51d-4ffa-b821-bf2a3fd3af39}", "Layer:{0}").Translated, layerTo);
        }
        public override ActionAbstract Clone()
        {
            return new ActionChangeLayer(layerTo, ledsOn, ledsOff);
        }

        public override bool Equals(ActionAbstract other)
        {
            return IsEqual(other);
        }
    }

}
