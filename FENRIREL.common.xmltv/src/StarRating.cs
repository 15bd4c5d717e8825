/*
 * Star-rating element whose behaviour comes entirely from RatingGeneric. The constructors only fix
 * the element name "star-rating" and pass the value, system or attributes through.
 */
using System.Collections.Generic;
using System.Xml;

namespace FENRIREL.common.xmltv
{
    /// <summary>
    /// StarRating element, base allowed by the element type
    /// </summary>
	public class StarRating : RatingGeneric
    {
        ///
        /// constructors
        /// 
		public StarRating(XmlElement el) :
            base("star-rating", el)
        {}

		public StarRating(string value, string system) :
            base("star-rating", value, system)
        {}

		public StarRating(string value = null, Dictionary<string, string> attrList = null) :
            base("star-rating", value, attrList)
        {}
    }
}
