/*
 * Models a special function, identified by an id in the HID table, with two numeric parameters. It
 * supports data-contract and binary serialization, cloning, comparison and a hexadecimal display
 * string. After the base fields the binary layout is specialHidID, a and b as three UInt32 values,
 * in the same order in Serialize and the reader constructor.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;

namespace IxreRia.Actions
{
    [Serializable]
    [DataContract(Name = "SpecialAction")]
    public class SpecialAction : ActionAbstract
    {
        /// <summary>
        /// The id of the "special function" in the hidtable, required for identification
        /// </summary>
        [DataMember]
        private uint specialHidID;

        /// <summary>
        /// First parameter (id)
        /// </summary>
        [DataMember]
        private uint a = 0;

        /// <summary>
        /// Second parameter (length)
        /// </summary>
        [DataMember]
        private uint b = 0;

        /// <summary>
        /// Creates a new special action
        /// </summary>
        public SpecialAction(uint specialHidID, uint a, uint b, bool executeWithNext) : base(executeWithNext)
        {
            this.specialHidID = specialHidID;
            this.a = a;
            this.b = b;
            MyType = ActionType.ActionSpecial;
        }

        public SpecialAction()
        {
            MyType = ActionType.ActionSpecial;
        }

        public SpecialAction(XmlNode rXmlNode)
        {
        }

        /// <summary>
        /// Must read the three values in the order Serialize writes them; reordering one side only
        /// would silently swap the parameters.
        /// </summary>
        public SpecialAction(BinaryReader read) : base(read, ActionType.ActionSpecial)
        {
            specialHidID = read.ReadUInt32();
            a = read.ReadUInt32();
            b = read.ReadUInt32();
        }


        public override void Serialize(BinaryWriter write)
        {
            SerializeRest(write);
            write.Write(specialHidID);
            write.Write(a);
            write.Write(b);
        }

        /// <summary>
        /// The id of the "special function" in the hidtable, required for identification
        /// </summary>
        public uint SpecialHidID
        {
            get { return specialHidID; }
            set { specialHidID = value; }
        }

        /// <summary>
        /// First parameter (id)
        /// </summary>
        public uint A
        {
            get { return a; }
            set { a = value; }
        }

        /// <summary>
        /// Second parameter (length)
        /// </summary>
        public uint B
        {
            get { return b; }
            set { b = value; }
        }

        public override bool IsActionValid()
        {
            return true;
        }

        /// <summary>
        /// Every part is lowercase hex, and a and b are joined with no separator. For example, id
        /// 0x1a, a 2 and b 0x10 give 1a-210, or Name-210 when genericName is Name.
        /// </summary>
        public override string ToReadableString()
        {
            string ret;
            if (!string.IsNullOrEmpty(genericName))
            {
                ret = genericName + "-" + a.ToString("x") + b.ToString("x");
            }
            else
            {
                ret = specialHidID.ToString("x") + "-" + a.ToString("x") + b.ToString("x");
            }
            return ret;
        }

        /// <summary>
        /// Checks the type first so the cast is only reached for special actions. Both parameters,
        /// the function id and ExecuteWithNext must then match; genericName is ignored.
        /// </summary>
        public override bool IsEqual(ActionAbstract action)
        {
            if (MyType != action.MyType)
            {
                return false;
            }
            var sa = (SpecialAction) action;
            if (A != sa.A)
            {
                return false;
            }
            if (B != sa.B)
            {
                return false;
            }
            if (SpecialHidID != sa.SpecialHidID)
            {
                return false;
            }
            if (ExecuteWithNext != sa.ExecuteWithNext)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Copies every field except genericName.
        /// </summary>
        public override ActionAbstract Clone()
        {
            return new SpecialAction(specialHidID, a, b, ExecuteWithNext);
        }

        public override bool Equals(ActionAbstract other)
        {
            return IsEqual(other);
        }
    }
}
