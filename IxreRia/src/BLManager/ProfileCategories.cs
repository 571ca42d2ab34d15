using System;
using System.Collections.Generic;
using System.Data.Common;

namespace IxreRia.BLManager
{
    /// <summary>
    /// The ids of the profile categories stored in the database. Profiles whose CategoryID is not
    /// among them are shown as "Others".
    /// </summary>
    public class ProfileCategories : List<Guid>
    {
        public ProfileCategories()
        {
            DbDataReader rdr = BLManager.DBM.ExecuteReader(@"
                select 
                    id 
                from 
                    ProfileCategories") as DbDataReader;

            while (rdr.Read())
            {
                Add((Guid)rdr["id"]);
            }

            rdr.Close();
        }
    }
}
