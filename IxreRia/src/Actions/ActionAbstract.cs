/*
 * Defines the shared base for actions that can be persisted through XML, data-contract and binary
 * serialization. It holds an action's type, a generic name and an execute-with-next flag, while
 * subclasses supply validation, binary writing, equality, display text and cloning. The
 * binary-reading constructor and SerializeRest form a matched read/write pair for the common
 * fields.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;
using Utilities;

namespace IxreRia.Actions
{
    /// <summary>
    /// Each XmlInclude names a derived type so XmlSerializer can write and read those subclasses
    /// when they appear through an ActionAbstract-typed member.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(MouseMoveAction))]
    [XmlInclude(typeof(ExternalAction))]
    [XmlInclude(typeof(SetLedAction))]
    [XmlInclude(typeof(ClipboardAction))]
    [XmlInclude(typeof(RepeatAction))]
    [XmlInclude(typeof(SpecialAction))]
    [XmlInclude(typeof(DelayAction))]
    [XmlInclude(typeof(ActionChangeLayer))]
    [XmlInclude(typeof(KeyboardAction))]
    [DataContractAttribute]
    public abstract class ActionAbstract : IEquatable<ActionAbstract>
    {
        [DataMember]
        private ActionType myType;
        [DataMember]
        private bool executeWithNext;

        public ActionType MyType
        {
            get { return myType; }
            set { myType = value; }
        }

        [DataMember]
        protected string genericName = string.Empty;
        public string GenericName
        {
            get { return genericName; }
            set { genericName = value; }
        }
        public bool ExecuteWithNext
        {
            get { return executeWithNext; }
            set { executeWithNext = value; }
        }

        public abstract bool IsActionValid();
        public abstract void Serialize(System.IO.BinaryWriter write);
        public abstract bool IsEqual(ActionAbstract acc);
        public abstract string ToReadableString();
        public abstract ActionAbstract Clone();
        public ActionAbstract(bool executeWithNext)
        {
            this.executeWithNext = executeWithNext;
        }
        public ActionAbstract(System.Xml.XmlNode rXmlNode)
        {
        }
        public ActionAbstract()
        {
        }

        /// <summary>
        /// Reads the flag, then the name, in the same order SerializeRest writes them; myType comes
        /// from the caller, not from the stream.
        /// </summary>
        public ActionAbstract(System.IO.BinaryReader read, ActionType myType)
        {
            this.executeWithNext = read.ReadBoolean();
            this.genericName = read.ReadString();
            this.myType = myType;
        }

        protected void SerializeRest(System.IO.BinaryWriter write)
        {
            write.Write(executeWithNext);
            write.Write(genericName);
        }

        public abstract bool Equals(ActionAbstract other);

        protected bool CheckType(ActionAbstract other)
        {
            return other.MyType == this.MyType;
        }

        /// <summary>
        /// Delegates to item1's Equals, so item1 must be non-null; a null item2 is passed through
        /// to the subclass.
        /// </summary>
        internal static bool AreEqual(ActionAbstract item1, ActionAbstract item2)
        {
            if (!item1.Equals(item2))
                return false;
            return true;
        }
    }
}
