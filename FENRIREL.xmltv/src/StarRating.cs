/*
 * Gives RatingGeneric a fixed star-rating element name; parsing, export, equality and the system
 * attribute all come from the base class.
 */
using System.Collections.Generic;
using System.Xml;

namespace FENRIREL.xmltv
{
    /// <summary>
    /// This class is used for Star rating information
    /// </summary>
    public class StarRating : RatingGeneric
    {
        public StarRating(XmlElement el)
            : base(Consts.STAR_RATING, el)
        {
        }

        /// <summary>
        /// The base constructor stores the system string as the rating system attribute.
        /// </summary>
        public StarRating(string value, string system)
            : base(Consts.STAR_RATING, value, system)
        {
        }

        public StarRating(string value = null, Dictionary<string, string> attrList = null)
            : base(Consts.STAR_RATING, value, attrList)
        {
        }
    }
}
