/*
 * Represents an XMLTV rating element built from XML, from a value and rating system, or from an
 * attribute dictionary. A nested comparer treats ratings as equal when base equality, value and
 * icon lists all match.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FENRIREL.common.xmltv
{
    public class Rating:RatingGeneric
    {
        public Rating(System.Xml.XmlElement el)
            : base("rating", el)
        { }
        public Rating(String value, String system)
            : base("rating", value, system)
        { }
        public Rating(String value=null, Dictionary<String, String> attrList = null)
            : base("rating", value, attrList)
        { }
        public class RatingComparer : IEqualityComparer<Rating>
        {
            public bool Equals(Rating a, Rating b)
            {
                if (null == b)
                    return false;
                if (!a.Equals(b))
                    return false;
                if (!a.Value.Equals(b.Value))
                    return false;
                // Icons are compared by count and membership, so their order does not matter; when
                // exactly one side has a null list the ratings differ.
                if (null != a.Icons && null != b.Icons)
                {
                    if (!a.Icons.Count.Equals(b.Icons.Count)) return false;
                    foreach (Icon icon in a.Icons)
                        if (!b.Icons.Contains(icon)) return false;
                    return true;
                }
                else if (null != a.Icons || null != b.Icons)
                    return false;
                return true;
            }

            public int GetHashCode(Rating a)
            {
                // Hashes the exported XML text, so ratings that export identically get the same
                // hash.
                return a.Export().OuterXml.GetHashCode();
            }
        }
    }
}
