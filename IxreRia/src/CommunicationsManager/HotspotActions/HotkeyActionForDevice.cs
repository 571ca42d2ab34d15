using System;
using IxreRia.MivoVex;

namespace IxreRia.CommunicationsManager.HotspotActions
{
    /// <summary>
    /// Unique identifier for LayerTiedExternalActions. This is used to identify the action
    /// -External Action ID
    /// -Layer ID
    /// </summary>
    public class ExternalActionLayerID : IEquatable<ExternalActionLayerID>, IComparable<ExternalActionLayerID>
    {
        private readonly UInt32 _layerID;
        private readonly UInt32 _keyHid;
        private readonly UInt32 _externalActionID;

        public UInt32 LayerID
        {
            get { return _layerID; }
        }

        public UInt32 KeyHID
        {
            get { return _keyHid; }
        }

        public UInt32 ExternalActionID
        {
            get { return _externalActionID; }
        }

        /// <summary>
        /// Constructor for LayerTiedExternalActionID
        /// </summary>
        /// <param name="layerID">ID of the layer tied to the external action. 0 if not tied to any layer</param>
        /// <param name="externalActionID">ID of the external Action</param>
        public ExternalActionLayerID(UInt32 layerID, UInt32 externalActionID, UInt32 keyHID)
        {
            _layerID = layerID;
            _externalActionID = externalActionID;
            _keyHid = keyHID;
        }

        /// <summary>
        /// Hashes only the external action id. This is consistent with Equals because equal ids are
        /// required for equality, but ids that differ only by layer or key share a bucket.
        /// </summary>
        public override int GetHashCode()
        {
            return (int)_externalActionID;
        }


        public override bool Equals(object obj)
        {
            // Any other type, and null, is never equal.
            if (!(obj is ExternalActionLayerID))
                return false;

            return Equals(obj as ExternalActionLayerID);

        }
        #region IComparable<LayerTiedExternalActionID> Members

        /// <summary>
        /// Orders by external action id, then key code, then layer. Each step compares other
        /// against this, so the order is descending: an id of 5 sorts before an id of 3.
        /// </summary>
        public int CompareTo(ExternalActionLayerID other)
        {
            int comp;
            // A null argument throws NullReferenceException here, and so does Equals with null.
            comp = other.ExternalActionID.CompareTo(this.ExternalActionID);
            if (comp != 0)
                return comp;

            comp = other.KeyHID.CompareTo(this.KeyHID);
            if (comp != 0)
                return comp;

            return other.LayerID.CompareTo(this.LayerID);


        }

        #endregion

        #region IEquatable<LayerTiedExternalActionID> Members

        public bool Equals(ExternalActionLayerID other)
        {
            return CompareTo(other) == 0;
        }

        #endregion
    }




    /// <summary>
    /// External action configuration aggregate struct - hides construction 
    /// of HotKeyActionAbstract derivates from conteiners
    /// </summary>
    public class HotkeyActionForDevice
    {
        private readonly HotKeyActionAbstract _action;
        private readonly DeviceCoverID _id;
        private readonly UInt32 _externalActionId;

        public HotKeyActionAbstract Action
        {
            get { return _action; }
        }

        public DeviceCoverID Id
        {
            get { return _id; }
        }

        public UInt32 ExternalActionId
        {
            get { return _externalActionId; }
        }

        public HotkeyActionForDevice(HotKeyActionAbstract action, DeviceCoverID id, UInt32 externalActionId)
        {
            _action = action;
            _id = id;
            _externalActionId = externalActionId;
        }
    }

    /// <summary>
    /// Pure virtual base class for hidding all action types
    /// </summary>
    public abstract class HotKeyActionAbstract
    {
        protected HotKeyActionAbstract()
        {
        }
    }

    /// <summary>
    /// Runtime data structure for managing switch layer hotkeys
    /// </summary>
    public class HotKeySwithLayerAction : HotKeyActionAbstract
    {
        private readonly UInt32 _layer;

        public UInt32 Layer
        {
            get { return _layer; }
        }

        public HotKeySwithLayerAction(UInt32 layer)
        {
            _layer = layer;
        }

    }


    /// <summary>
    /// Runtime data structure for managing Press key hotkeys.
    /// </summary>
    public class PressHotKeyAction : HotKeyActionAbstract
    {
        private readonly Int32 _hid;

        public Int32 Hid
        {
            get { return _hid; }
        }

        public PressHotKeyAction(Int32 hid)
        {
            _hid = hid;
        }
    }

    /// <summary>
    /// Carries no data; its type alone marks a record key action.
    /// </summary>
    public class RecordKeyAction : HotKeyActionAbstract
    {
        public RecordKeyAction()
        {

        }
    }
}
