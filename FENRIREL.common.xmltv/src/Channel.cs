/*
 * Models a channel element: an id attribute plus lists of display-name, icon and url children.
 * Import resets the lists and fills them from the direct children of the given element. Export
 * writes the id, then the children in that fixed order, dropping any child whose own Export gives
 * null. Each Add method appends an entry only when it is not already present, using its own test.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace FENRIREL.common.xmltv
{
     public class Channel : BaseXmltv_Super
     {

          private List<displayname> _displaynames;
          private List<Icon> _icons;
          private List<Url> _urls;

          #region Properties
          public string Id
          {
               get
               {
                    return GetAttribute("id");
               }
               set
               {
                    SetAttribute("id", value);
               }
          }

          public List<displayname> Displaynames
          {
               get
               {
                    return _displaynames;
               }
          }

          public List<Icon> Icons
          {
               get
               {
                    return _icons;
               }
          }

          public List<Url> Urls
          {
               get
               {
                    return _urls;
               }
          }
          #endregion Properties

          #region Methods

          /// <summary>
          /// The id arrives through the attribute dictionary. The display name, if not null,
          /// becomes the first list entry.
          /// </summary>
          public Channel(string id, displayname displayname) : base("channel", new List<string>() { "id" }, null, new Dictionary<string, string>() { { "id", id } })
          {
               Setup(displayname);
          }

          /// <summary>
          /// The base constructor already reads the id, but Import must still run to create the
          /// lists, which stay null until Setup.
          /// </summary>
          public Channel(XmlElement el) : base("channel", new List<string>() { "id" }, el)
          {
               Import(el);
          }

          /// <summary>
          /// Setup replaces the lists, so importing into an existing channel discards its earlier
          /// children. Unlike the base, this part does not check the element name. The element must
          /// carry an id attribute: Attributes["id"] returns null otherwise, and reading Value then
          /// throws.
          /// </summary>
          new public void Import(XmlElement el)
          {
               base.Import(el);
               Setup();
               if (el == null)
               {
                    return;
               }
               SetAttribute("id", el.Attributes["id"].Value);

               // SelectNodes with a bare name matches direct children only.
               foreach (XmlElement e in el.SelectNodes("display-name"))
               {
                    _displaynames.Add(new displayname(e));
               }

               foreach (XmlElement e in el.SelectNodes("icon"))
               {
                    _icons.Add(new Icon(e));
               }
               foreach (XmlElement e in el.SelectNodes("url"))
               {
                    _urls.Add(new Url(e));
               }
          }

          public new XmlElement Export(XmlDocument iDoc = null)
          {
               XmlElement tmp = base.Export(iDoc);
               if (tmp != null)
               {
                    // The static types decide which Export runs. A display name with empty text
                    // and an icon with no src are skipped, while a url with empty text still
                    // exports as an empty element.
                    foreach (displayname el in _displaynames)
                    {
                         XmlElement el2 = el.Export(tmp.OwnerDocument);
                         if (el2 != null)
                         {
                              tmp.AppendChild(el2);
                         }
                    }
                    foreach (Icon el in _icons)
                    {
                         XmlElement el2 = el.Export(tmp.OwnerDocument);
                         if (el2 != null)
                         {
                              tmp.AppendChild(el2);
                         }
                    }
                    foreach (Url el in _urls)
                    {
                         XmlElement el2 = el.Export(tmp.OwnerDocument);
                         if (el2 != null)
                         {
                              tmp.AppendChild(el2);
                         }
                    }
               }

               return tmp;
          }

          /// <summary>
          /// Builds the XML in a new document and returns it indented. Unlike the base, it does not
          /// return Value.
          /// </summary>
          public override string ToString()
          {
               return BaseXmltv_Super.ToString(Export());
          }

          public void AddDisplayName(displayname displayname)
          {
               // Duplicates are judged by text only, ignoring lang: a second "News" in another
               // language is not added.
               if (displayname != null && !_displaynames.Any(dn => dn.Value == displayname.Value))
               {
                    _displaynames.Add(displayname);
               }
          }

          /// <summary>
          /// Icons have a null Value, so they are compared on their exported XML, and an icon that
          /// exports the same as one already present is not added.
          /// </summary>
          public void AddIcon(Icon icon)
          {
               string xml = IconXml(icon);
               if (!_icons.Any(ic => IconXml(ic) == xml))
               {
                    _icons.Add(icon);
               }
          }

          /// <summary>
          /// Exports into a new document. OuterXml lists attributes in allowed-list order, so icons
          /// whose attributes were set in different orders compare equal. Icons without a src all
          /// give null and count as the same.
          /// </summary>
          private static string IconXml(Icon icon)
          {
               XmlElement e = icon.Export(null);
               return e == null ? null : e.OuterXml;
          }

          public void AddUrl(Url url)
          {
               // url must be non-null. Duplicates are judged by text alone.
               if (!_urls.Any(ur => ur.Value == url.Value))
               {
                    _urls.Add(url);
               }
          }

          private void Setup(displayname displayname = null)
          {
               this._displaynames = new List<displayname>();
               this._icons= new List<Icon>();
               this._urls = new List<Url>();
               if (displayname != null)
               {
                    AddDisplayName(displayname);
               }
          }
          #endregion Methods

     }
}
