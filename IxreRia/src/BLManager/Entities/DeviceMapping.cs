/*
 * Specializes a mapping whose parent is a Device. The constructor sets the table prefix that Clone
 * and Save read, and both Action getters create a DeviceAction on demand.
 */
using System;
using System.Windows;

namespace IxreRia.BLManager.Entities
{
    public class DeviceMapping : Mapping
    {
        public DeviceMapping()
        {
            this.TBLNAME = "Device";
        }
        public Device Device
        {
            // Casts the shared Parent object, so a parent of another type throws
            // InvalidCastException here.
            get { return (Device)Parent; }
            set { Parent = value; }
        }

        /// <summary>
        /// Gets the Action member and automatically creates a new DeviceAction if it is null.
        /// </summary>
        public override Action Action
        {
            get
            {
                if (base.Action == null)
                {
                    base.Action = new DeviceAction();
                }
                return base.Action;
            }
        }

        /// <summary>
        /// Reads and fills the same base.Action as the Action getter, so both properties return one
        /// object.
        /// </summary>
        public override Action DefaultAction
        {
            get
            {
                if (base.Action == null)
                {
                    base.Action = new DeviceAction();
                }
                return base.Action;
            }
        }
    }
}
