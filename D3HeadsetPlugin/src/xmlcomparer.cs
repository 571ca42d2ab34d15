/*
 * IComparer that orders XmlElements by their inner text, using string.Compare's default
 * culture-sensitive comparison.
 */
using System.Collections;
using System.Xml;

namespace D3HeadsetPlugin.D3
{
    public class XmlComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            XmlElement xEle = x as System.Xml.XmlElement;
            XmlElement yEle = y as System.Xml.XmlElement;
            if (xEle != null && yEle != null)
            {
                return string.Compare(xEle.InnerText, yEle.InnerText);
            }
            // If either argument is not an XmlElement, including null, x sorts first.
            return -1;
        }
    }
}
