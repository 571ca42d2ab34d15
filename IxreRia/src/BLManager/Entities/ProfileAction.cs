using System;

namespace IxreRia.BLManager.Entities
{
    /// <summary>
    /// An action of a profile, stored in ProfileActions under its ProfileID.
    /// </summary>
    public class ProfileAction : Action
    {
        public ProfileAction()
        {
            // Selects the ProfileActions table and the ProfileID column used by Save.
            TBLNAME = "Profile";
        }
    }
}
