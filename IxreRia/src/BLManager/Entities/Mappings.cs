/*
 * A list of mappings with lookups by hotspot id, optionally narrowed by alternator. The getters
 * return the first match or null, and the setters replace the first match in place.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace IxreRia.BLManager.Entities
{
    public class Mappings : List<Mapping>
    {
        public Mapping this[Guid hotspotId, int alternator]
        {
            get
            {
                foreach (Mapping a in this)
                {
                    if (a.HotspotID.Equals(hotspotId) && a.Alternator == alternator)
                        return a;
                }
                return null;
            }
            set
            {
                Mapping found = null;
                foreach (Mapping a in this)
                {
                    if (a.HotspotID.Equals(hotspotId) && a.Alternator == alternator)
                    {
                        found = a;
                        break;
                    }
                }
                // The setter only replaces. With no match, found is null, IndexOf gives -1, and
                // the assignment throws ArgumentOutOfRangeException.
                int i = IndexOf(found);
                this[i] = value;
            }
        }

        public Mapping this[Guid hotspotId]
        {
            get
            {
                foreach (Mapping a in this)
                {
                    // The alternator is ignored, so when one hotspot has several alternators the
                    // earliest in list order wins.
                    if (a.HotspotID.Equals(hotspotId))
                        return a;
                }
                return null;
            }
            set
            {
                Mapping found = null;
                foreach (Mapping a in this)
                {
                    if (a.HotspotID.Equals(hotspotId))
                    {
                        found = a;
                        break;
                    }
                }
                // The same replace-only rule as the two-key setter applies here.
                int i = IndexOf(found);
                this[i] = value;
            }
        }
    }
}
