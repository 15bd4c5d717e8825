using System;
using System.Collections.Generic;
using System.Reflection;

namespace FENRIREL.Common.Extentions
{
    public static class TypeExtensions
    {
        /// <summary>
        /// Returns the custom attributes of the property together with those declared on the
        /// property of the same name in every interface its declaring type implements. Attributes
        /// placed on an interface member are not inherited by the implementing class, so reading
        /// only the class property would miss them.
        /// </summary>
        public static object[] GetPublicCustomAttributes(this PropertyInfo property, bool inherit)
        {
            List<object> attributes = new List<object>(property.GetCustomAttributes(inherit));
            foreach (Type iface in property.DeclaringType.GetInterfaces())
            {
                PropertyInfo ip = iface.GetProperty(property.Name);
                if (ip != null)
                {
                    attributes.AddRange(ip.GetCustomAttributes(inherit));
                }
            }
            return attributes.ToArray();
        }
    }

    public static class StringExtensions
    {
        /// <summary>
        /// Centers the text in a field of the given width by padding spaces on both sides (one
        /// more on the right when the spare width is odd). Text as wide as the field or wider is
        /// returned unchanged.
        /// </summary>
        public static string CenterString(this string text, int width)
        {
            if (text.Length >= width) return text;
            int left = (width - text.Length) / 2;
            return text.PadLeft(text.Length + left).PadRight(width);
        }
    }
}
