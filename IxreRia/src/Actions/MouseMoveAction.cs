/*
 * Models a relative pointer movement as two doubles, with data-contract and binary serialization,
 * cloning, comparison and a signed display string. The binary form is the base fields followed by
 * deltaX and deltaY as doubles.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

namespace IxreRia.Actions
{
    [Serializable]
    [DataContract(Name = "MouseMoveAction")]
    public class MouseMoveAction : ActionAbstract
    {
        [DataMember]
        private double deltaX;

        [DataMember]
        private double deltaY;

        /// <summary>
        /// Chains to the delta constructor with zeros so MyType is set in one place.
        /// </summary>
        public MouseMoveAction() : this(0, 0)
        {
        }

        public MouseMoveAction(double deltaX, double deltaY)
        {
            this.deltaX = deltaX;
            this.deltaY = deltaY;
            MyType = ActionType.ActionMouseMove;
        }

        public double DeltaX
        {
            get { return deltaX; }
            set { deltaX = value; }
        }

        public double DeltaY
        {
            get { return deltaY; }
            set { deltaY = value; }
        }

        public override bool IsActionValid()
        {
            return true;
        }

        public override string ToReadableString()
        {
            return string.Format("{0} {1}", Format(deltaX), Format(deltaY));
        }

        /// <summary>
        /// Chooses the sign from the unrounded value and rounds the magnitude with format 0. So 3.6
        /// gives +4, -2.4 gives -2, 0 gives 0 with no sign, and -0.4 gives -0.
        /// </summary>
        private string Format(double deltaX)
        {
            string ch = "";
            if (deltaX > 0)
            {
                ch = "+";
            }
            else if (deltaX < 0)
            {
                ch = "-";
            }
            return string.Format("{0}{1}", ch, Math.Abs(deltaX).ToString("0"));
        }

        /// <summary>
        /// Checks the type before the cast. The deltas use exact double equality, so values that
        /// differ only by rounding error are unequal.
        /// </summary>
        public override bool IsEqual(ActionAbstract action)
        {
            if (MyType != action.MyType)
            {
                return false;
            }
            var ma = (MouseMoveAction)action;
            if (DeltaX != ma.DeltaX)
            {
                return false;
            }

            if (DeltaY != ma.DeltaY)
            {
                return false;
            }

            if (ExecuteWithNext != ma.ExecuteWithNext)
            {
                return false;
            }
            return true;
        }

        public MouseMoveAction(BinaryReader read) : base(read, ActionType.ActionMouseMove)
        {
            deltaX = read.ReadDouble();
            deltaY = read.ReadDouble();
        }

        public override void Serialize(BinaryWriter write)
        {
            SerializeRest(write);
            write.Write(deltaX);
            write.Write(deltaY);
        }

        public override ActionAbstract Clone()
        {
            // Copies only the two deltas; ExecuteWithNext is not passed on.
            return new MouseMoveAction(deltaX, deltaY);
        }

        public override bool Equals(ActionAbstract other)
        {
            return IsEqual(other);
        }
    }
}
