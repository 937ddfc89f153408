/*
 * Compares XML elements by their text value only, so elements with different names or attributes
 * but equal text count as equal, and hashing matches.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace Valdafen
{
    public class XmlComparer : IEqualityComparer<XElement>
    {
        public bool Equals(XElement x, XElement y)
        {
            return x.Value == y.Value;
        }

        public int GetHashCode(XElement x)
        {
            return x.Value.GetHashCode();
        }
    }
}
