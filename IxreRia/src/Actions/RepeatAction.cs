/*
 * Models a repeat marker with no fields of its own, so its binary form is only the base data and
 * IsEqual compares nothing but type and ExecuteWithNext.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using Localization;

namespace IxreRia.Actions
{
    [Serializable]
    [DataContract(Name = "RepeatAction")]
    public class RepeatAction : ActionAbstract
    {
        /// <summary>
        /// Always passes false to the base, so a new instance, including any Clone result, has
        /// ExecuteWithNext false.
        /// </summary>
        public RepeatAction() : base(false)
        {
            MyType = ActionType.ActionRepeat;
        }

        public override bool IsActionValid()
        {
            return true;
        }

        /// <summary>
        /// Shows genericName when it is set, otherwise the translated word repeat.
        /// </summary>
        public override string ToReadableString()
        {
            string ret = string.IsNullOrEmpty(genericName)
                ? new LString("{75841fc8-0f5b-48b2-84f6-b6f246020002}", "repeat").Translated
                : genericName;
            return ret;
        }

        public override bool IsEqual(ActionAbstract ac)
        {
            if (MyType != ac.MyType)
            {
                return false;
            }

            if (ExecuteWithNext != ac.ExecuteWithNext)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// There is nothing to read beyond the base fields, which the base constructor consumes.
        /// </summary>
        public RepeatAction(BinaryReader read) : base(read, ActionType.ActionRepeat)
        {
        }

        public override void Serialize(BinaryWriter write)
        {
            SerializeRest(write);
        }

        public override ActionAbstract Clone()
        {
            return new RepeatAction();
        }

        public override bool Equals(ActionAbstract other)
        {
            return IsEqual(other);
        }
    }
}
