using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Xml;

namespace FENRIREL.xmltv
{
    /// <summary>
    /// This tag is used to state a programme's official rating.
    /// </summary>
    public class Rating : RatingGeneric
    {
        /// <summary>
        /// Import funciton
        /// </summary>
        /// <param name="el">the XML element</param>
        public Rating(XmlElement el) : base(ElementsName.rating, el) { }

        /// <summary>
        /// Generating funciton
        /// </summary>
        /// <param name="value">value of rating</param>
        /// <param name="system">system of rating</param>
        public Rating(string value, string system) : base(ElementsName.rating, value, system) { }

        /// <summary>
        /// Generating funciton
        /// </summary>
        /// <param name="value">The Text of element</param>
        /// <param name="attrList">the list of the element</param>
        public Rating(string? value = null, Dictionary<string, string>? attrList = null) : base(ElementsName.rating, value, attrList) { }

        /// <summary>
        /// Class derived from the IEqualityComparer allowing to compare an object of type Rating
        /// </summary>
        public class RatingComparer : IEqualityComparer<Rating>
        {
            /// <summary>
            /// Implementation of the IEquality Comparer for the Rating Element
            /// </summary>
            /// <param name="a">first object comparison Type</param>
            /// <param name="b">second object comparison Type</param>
            /// <returns>A boolean True if equivalent, False if not !</returns>
            public bool Equals(Rating? a, Rating? b)
            {
                // Two nulls compare unequal here, and a null first argument with a non-null second
                // goes on to the checks below.
                if (b == null) return false;
                if (!a.Equals(b)) return false;
                if (!a.Value.Equals(b.Value)) return false;
                // When both have icons, the counts must match and every icon of the first must be
                // found in the second, so icon order does not matter.
                if (a.Icons != null && a.Icons != null)
                {
                    if (!a.Icons.Count.Equals(b.Icons.Count)) return false;
                    foreach (Icon icon in a.Icons)
                    {
                        if (!b.Icons.Contains(icon)) return false;
                    }
                    return true;
                }
                else
                {
                    if (a.Icons != null || a.Icons != null) return false;
                    return true;
                }
            }

            /// <summary>
            /// Provide an int that is likely to be different if object is different.
            /// </summary>
            /// <param name="a">element comparison object</param>
            /// <returns>integer to deterlmine the difference of element</returns>
            public int GetHashCode(Rating a) { return a.Export().OuterXml.GetHashCode(); }
        }

    }
}
