/*
 * Immutable key identity made of a usage page and a usage ID, ordered by ID and then by page;
 * equality follows that ordering, and (0, 0) counts as empty.
 */
using System;

namespace IxreRia.MivoVex
{
    public class KeyIdentified : IComparable<KeyIdentified>, IEquatable<KeyIdentified>
    {
        private readonly uint usagePage;
        private readonly uint usageID;

        public uint UsagePage => usagePage;

        public static KeyIdentified Empty => new KeyIdentified(0, 0);

        public bool IsEmpty => Equals(Empty);
        
        public uint UsageID => usageID;

        public KeyIdentified(uint usagePage, uint usageID)
        {
            this.usagePage = usagePage;
            this.usageID = usageID;
        }

        /// <summary>
        /// Example: (page 7, ID 4) sorts before (page 1, ID 5). A null other throws
        /// NullReferenceException.
        /// </summary>
        public int CompareTo(KeyIdentified other)
        {
            int compareResult = UsageID.CompareTo(other.UsageID);
            if (compareResult == 0)
                return UsagePage.CompareTo(other.UsagePage);
            return compareResult;
        }

        public bool Equals(KeyIdentified other)
        {
            return CompareTo(other) == 0;
        }

        public override int GetHashCode()
        {
            // Hashing only the ID agrees with Equals, since equal keys always share an ID.
            return UsageID.GetHashCode();
        }
    }
}
