using System;
using System.Xml.Linq;

namespace TT
{
    public class NodeHelper
    {
        /// <summary>
        /// A null element gives 0, a missing offset attribute gives -1, and text that fails to
        /// parse gives 0 because TryParse resets the value.
        /// </summary>
        public static double OffsetFromElement(XElement element)
        {
            double offset = -1;
            if (element == null)
            {
                return 0;
            }
            var attr = element.Attribute("offset");
            if (attr != null)
            {
                // Offsets are written in the invariant culture, so they are read in it too.
                double.TryParse(attr.Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out offset);
            }
            return offset;
        }

    }
}
