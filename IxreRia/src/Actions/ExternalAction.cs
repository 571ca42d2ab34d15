/*
 * Models an action defined by a single command string plus an id, with data-contract and binary
 * serialization, cloning, comparison and a display string. The binary form is the base fields
 * followed by the command string. The id takes part in IsEqual, but Serialize does not write it
 * and the reader constructor does not read it.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using Localization;

namespace IxreRia.Actions
{
    [Serializable]
    [DataContract(Name = "ExternalAction")]
    public class ExternalAction : ActionAbstract
    {
        [DataMember]
        private string command;

        [DataMember]
        private uint id;

        public ExternalAction(string command, bool executeWithNext) : base(executeWithNext)
        {
            this.command = command;
            MyType = ActionType.ActionExternal;
        }

        public ExternalAction()
        {
            MyType = ActionType.ActionExternal;
        }

        public string Command
        {
            get { return command; }
            set { command = value; }
        }

        public uint Id
        {
            get { return id; }
            set { id = value; }
        }

        public override bool IsActionValid()
        {
            return true;
        }

        /// <summary>
        /// Labels the action like the other command-based actions. It shows genericName plus the
        /// quoted command, a translated placeholder when there is no name and no command, or else
        /// the quoted command alone; e.g. command notepad gives "notepad".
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
        /// Checks the type first so the cast is only reached for external actions. Id, command
        /// (ordinal string comparison) and ExecuteWithNext must then all match.
        /// </summary>
        public override bool IsEqual(ActionAbstract action)
        {
            if (MyType != action.MyType)
            {
                return false;
            }
            var ea = (ExternalAction)action;

            if (Id != ea.Id)
            {
                return false;
            }

            if (Command != ea.Command)
            {
                return false;
            }

            if (ExecuteWithNext != ea.ExecuteWithNext)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads only the command after the base fields, which matches Serialize; id keeps its
        /// default of 0.
        /// </summary>
        public ExternalAction(BinaryReader reader) : base(reader, ActionType.ActionExternal)
        {
            command = reader.ReadString();
        }

        public override void Serialize(BinaryWriter write)
        {
            SerializeRest(write);
            write.Write(command);
        }

        /// <summary>
        /// Keeps the command and ExecuteWithNext; the id is not carried over.
        /// </summary>
        public override ActionAbstract Clone()
        {
            return new ExternalAction(command, ExecuteWithNext);
        }

        public override bool Equals(ActionAbstract other)
        {
            return IsEqual(other);
        }
    }
}
