using System;

namespace MousePlugin
{
    /// <summary>
    /// Used to identify mouse buttons.
    /// </summary>
    public class ZMouseButton : IEquatable<ZMouseButton>
    {
        /// <summary>
        /// The Page value for extended mouse buttons. ie buttonthat are not typically present on your mouse.
        /// </summary>
        public const int PageExtended = 7;

        /// <summary>
        /// The page value for standard mouse buttons. ie. the buttons that are on your mouse by default.
        /// </summary>
        public const int PageStandard = 9;

        /// <summary>
        /// Set the default button used for recording gestures.
        /// </summary>
        public static ZMouseButton DefaultGestureButton = new ZMouseButton(1, PageStandard);

        /// <summary>
        /// Immutable after construction, so equality and hash stay stable while a button is used as
        /// a dictionary key.
        /// </summary>
        private readonly int _hid;
        private readonly int _page;

        public int Hid
        {
            get
            {
                return _hid;
            }
        }

        public int Page
        {
            get
            {
                return _page;
            }
        }

        /// <summary>
        /// Initialize with mouse button and its usage page.
        /// </summary>
        public ZMouseButton(int hid, int page)
        {
            _hid = hid;
            _page = page;
        }

        #region IEquatable<ZMouseButton> Members
        /// <summary>
        /// Hashes on the page alone; buttons that differ only by Hid share a bucket, which keeps
        /// the hash consistent with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return _page;
        }
        public override bool Equals(object obj)
        {
            // A non-ZMouseButton argument makes the cast throw rather than return false.
            return Equals((ZMouseButton)obj);
        }
        /// <summary>
        /// A null operand on either side compares equal only to another null.
        /// </summary>
        public static bool operator ==(ZMouseButton left, ZMouseButton right)
        {
            if (ReferenceEquals(left, null)) return ReferenceEquals(right, null);
            return left.Equals(right);
        }

        public static bool operator !=(ZMouseButton left, ZMouseButton right)
        {
            return !(left == right);
        }

        public bool Equals(ZMouseButton other)
        {
            // Two buttons are equal only when both the Hid and the page match.
            if (ReferenceEquals(other, null)) return false;
            if (Hid != other.Hid) return false;
            if (Page != other.Page) return false;
            return true;
        }

        #endregion
    }
}
