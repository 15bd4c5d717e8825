/*
 * Base class for the XMLTV element wrappers. It keeps an element name, an optional text value and
 * a dictionary of attributes limited to a per-instance list of allowed names. Subclasses fix the
 * name and the allowed list through a constructor, load from an XmlElement through the import
 * path, and turn themselves back into an XmlElement through Export. Export writes only allowed,
 * non-blank attributes. Equality and hashing are built from the name, value and attributes, so the
 * same element read twice compares equal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;

namespace FENRIREL.common.xmltv
{
     public abstract class BaseXmltv_Super : IXmlElementBase, IEquatable<BaseXmltv_Super>
     {

          private readonly string _name;
          private Dictionary<string, string> _attrs;
          /// <summary>
          /// Allowed attribute names. Null allows none, so SetAttribute and import ignore every
          /// attribute and Export writes none.
          /// </summary>
          private readonly List<string> _validAttrs;
          private string _value;

          #region Properties
          public string Name
          {
               get
               {
                    return _name;
               }
          }

          public Dictionary<string, string> Attributes
          {
               get
               {
                    return _attrs;
               }
               // A dictionary assigned here is used as is. Export still writes only keys in the
               // allowed list, so any other keys are held but never written.
               set
               {
                    _attrs = value;
               }
          }

          public string Value
          {
               get
               {
                    return _value;
               }
               set
               {
                    _value = value;
               }
          }
          #endregion Properties

          #region Methods


          protected BaseXmltv_Super(string name, List<string> validAttrs, XmlElement el)
          {
               // The dictionary is created before XmlReaderSet runs because that method adds
               // imported attributes to it.
               _validAttrs = validAttrs;
               _attrs = new Dictionary<string, string>();
               _name = name;
               XmlReaderSet(el, validAttrs);
          }

          protected BaseXmltv_Super(string name, List<string> validAttrs, string value = null, Dictionary<string, string> attrList = null)
          {
               _validAttrs = validAttrs;
               _attrs = new Dictionary<string, string>();
               _name = name;
               Value = value;
               // Each pair goes through SetAttribute, so keys outside the allowed list are
               // dropped. For example, with allowed {lang}, the dictionary {lang:en, foo:x} keeps
               // only lang.
               if (attrList != null)
               {
                    foreach (KeyValuePair<string, string> pair in attrList)
                    {
                         this.SetAttribute(pair.Key, pair.Value);
                    }
               }
          }

          public XmlElement Export(XmlDocument doc = null)
          {
               return Export(doc, _validAttrs);
          }

          /// <summary>
          /// The list passed in both filters and orders the attributes: they are written in list
          /// order, not in dictionary order.
          /// </summary>
          public XmlElement Export(XmlDocument doc, List<string> validAttrs)
          {
               if (string.IsNullOrEmpty(this.Name))
               {
                    return null;
               }

               // A new document is created when none is given. The element belongs to that
               // document but is not added to it, and children must be created from its
               // OwnerDocument.
               if (doc == null)
               {
                    doc = new XmlDocument();
               }
               XmlElement tmp = doc.CreateElement(this.Name);
               if (tmp != null)
               {
                    if (!string.IsNullOrEmpty(this.Value))
                    {
                         tmp.InnerText = this.Value;
                    }
                    if (validAttrs != null)
                    {
                         foreach (string attr in validAttrs)
                         {
                              if (this.Attributes.ContainsKey(attr))
                              {
                                   string value = this.Attributes[attr];
                                   // Blank values and the literal text null are skipped, so a lang
                                   // of "null" leaves the attribute out.
                                   if (!string.IsNullOrWhiteSpace(value) && value != "null")
                                   {
                                        XmlAttribute a = doc.CreateAttribute(attr);
                                        a.InnerText = value;
                                        tmp.Attributes.Append(a);
                                   }
                              }
                         }
                    }
               }
               return tmp;
          }


          /// <summary>
          /// Nothing is cleared first: a value or attribute missing from el keeps its current
          /// setting.
          /// </summary>
          public void Import(XmlElement el)
          {
               XmlReaderSet(el, _validAttrs);
          }


          public override string ToString()
          {
               return Value;
          }
          /// <summary>
          /// el must be non-null. It is written into a string with two-space indentation.
          /// </summary>
          public static string ToString(XmlElement el)
          {
               using (StringWriter sw = new StringWriter())
               {
                    using (XmlTextWriter tx = new XmlTextWriter(sw))
                    {
                         tx.Formatting = System.Xml.Formatting.Indented;
                         tx.Indentation = 2;
                         el.WriteTo(tx);
                    }
                    return sw.ToString();
               }
          }

          private void XmlReaderSet(XmlElement el, List<string> validAttrs)
          {
               // An element with any other name is ignored entirely. The comparison is exact and
               // case-sensitive on the qualified name.
               if (el != null &&el.Name.Equals(_name))
               {
                    // Text is taken only when the inner markup has no '<', meaning plain text with
                    // no child elements, comments or CDATA. An escaped '<' appears as &lt; and
                    // still counts as text.
                    if (!el.InnerXml.Contains('<'))
                    {
                         Value = el.InnerText;
                    }
                    foreach (XmlAttribute a in el.Attributes)
                    {
                         if (validAttrs != null && validAttrs.Contains(a.Name))
                         {
                              if (Attributes.ContainsKey(a.Name))
                              {
                                   Attributes[a.Name] = a.Value;
                              }
                              else
                              {
                                   Attributes.Add(a.Name, a.Value);
                              }
                         }
                    }
               }
          }

          /// <summary>
          /// Only null or "" counts as empty; text made only of whitespace counts as a value.
          /// </summary>
          public bool IsEmpty()
          {
               return string.IsNullOrEmpty(Value);
          }

          /// <summary>
          /// Names outside the allowed list are ignored without error. Remove then Add replaces an
          /// existing entry.
          /// </summary>
          public void SetAttribute(string name, string value)
          {
               if (_validAttrs != null && _validAttrs.Contains(name))
               {
                    Attributes.Remove(name);
                    Attributes.Add(name, value);
               }
          }

          /// <summary>
          /// A missing key and an empty string both read as null; whitespace is returned as is.
          /// </summary>
          public string GetAttribute(string name)
          {
               if (!Attributes.ContainsKey(name))
               {
                    return null;
               }
               if ("" != Attributes[name])
               {
                    return Attributes[name];
               }
               return null;
          }



          public override bool Equals(Object obj)
          {
               if (obj == null)
               {
                    return false;
               }
               return Equals(obj as BaseXmltv_Super);
          }

          public override int GetHashCode()
          {
               return GetHashCode(this);
          }

          public bool Equals(BaseXmltv_Super obj)
          {
               if (obj == null)
               {
                    return false;
               }
               if (Name != obj.Name)
               {
                    return false;
               }
               if (Value != obj.Value)
               {
                    return false;
               }
               // Attributes are compared as key-sorted sequences, so insertion order does not
               // matter: {a:1,b:2} equals {b:2,a:1}.
               if (Attributes != null && obj.Attributes != null)
               {
                    return Attributes.OrderBy(a => a.Key).SequenceEqual(obj.Attributes.OrderBy(a => a.Key));
               }
               if (Attributes == null && obj.Attributes == null)
               {
                    return true;
               }
               return false;
          }

          /// <summary>
          /// Builds a string from the current name, value and attributes, in dictionary enumeration
          /// order, and hashes it. The hash therefore changes whenever any of these change.
          /// </summary>
          public int GetHashCode(BaseXmltv_Super obj)
          {
               if (obj == null) return 0;
               string hashcodestr = "";
               if (obj.Name != null)
               {
                    hashcodestr += "Name=" + obj.Name;
               }
               if (obj.Value != null)
               {
                    hashcodestr += "Value=" + obj.Value;
               }
               if (obj.Attributes != null)
               {
                    hashcodestr += "Tags=";
                    foreach (KeyValuePair<string, string> tag in obj.Attributes)
                    {
                         hashcodestr += "N:" + tag.Key + "V:" + tag.Value;
                    }
               }
               return hashcodestr.GetHashCode();
          }

          #endregion Methods

     }
}
