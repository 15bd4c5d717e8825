/*
 * Models an XMLTV channel: an id attribute plus lists of display names, icons and URLs. Building
 * from an element first lets the base import read the id, then Import rebuilds all three lists
 * from the matching child elements. Building from an id starts with empty lists and adds the given
 * display name unless it is null. Export writes the channel element and appends each child that
 * exports non-null, in this order: display names, then icons, then URLs. The Add methods skip
 * duplicates: display names and URLs by text, icons by their exported markup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace FENRIREL.xmltv
{
    /// <summary>
    /// Channel model.
    /// </summary>
    public class Channel : BaseXmltv_Super
    {
        // Properties
        public String Id { get { return GetAttribute("id"); } set { SetAttribute("id", value); } }

        private List<displayname> _Displaynames;
        public List<displayname> Displaynames { get { return _Displaynames; } }

        private List<Icon> _Icons;
        public List<Icon> Icons { get { return _Icons; } }

        private List<Url> _Urls;
        public List<Url> Urls { get { return _Urls; } }

        // Constructors
        public Channel(String id, displayname displayname)
            : base("channel", new List<String> { "id" }, null, new Dictionary<String, String>() { { "id", id } })
        {
            _Init(displayname);
        }

        public Channel(XmlElement el)
            : base("channel", new List<String> { "id" }, el)
        {
            // The base constructor reads the element before the lists exist, so this call fills
            // them.
            Import(el);
        }

        // Importing
        new public void Import(XmlElement el)
        {
            base.Import(el);
            // _Init replaces all three lists, so importing again discards earlier children instead
            // of adding to them. It runs before the null check, so a null element still leaves
            // empty lists.
            _Init();
            if (el == null)
                return;

            // The id is read directly, so an element without an id attribute throws a
            // NullReferenceException here.
            SetAttribute("id", el.Attributes["id"].Value);
            foreach (XmlElement xEL in el.SelectNodes("display-name"))
                _Displaynames.Add(new displayname(xEL));
            foreach (XmlElement xEL in el.SelectNodes("icon"))
                _Icons.Add(new Icon(xEL));
            foreach (XmlElement xEL in el.SelectNodes("url"))
                _Urls.Add(new Url(xEL));
        }

        // Exporting
        new public XmlElement Export(XmlDocument iDoc = null)
        {
            XmlElement xEl = base.Export(iDoc);
            if (xEl != null)
            {
                // Children are created in the channel element's document so they can be appended
                // to it.
                foreach (displayname dn in _Displaynames)
                {
                    XmlElement xTmp = dn.Export(xEl.OwnerDocument);
                    if (xTmp != null)
                        xEl.AppendChild(xTmp);
                }
                foreach (Icon icon in _Icons)
                {
                    XmlElement xTmp = icon.Export(xEl.OwnerDocument);
                    if (xTmp != null)
                        xEl.AppendChild(xTmp);
                }
                foreach (Url url in _Urls)
                {
                    XmlElement xTmp = url.Export(xEl.OwnerDocument);
                    if (xTmp != null)
                        xEl.AppendChild(xTmp);
                }
            }
            return xEl;
        }

        // ToString
        public override String ToString()
        {
            // Exports into a new document and pretty-prints the result.
            return ToString(Export());
        }

        // Displaynames
        public void AddDisplayName(displayname displayname)
        {
            // A null display name, or one whose text matches an existing entry, is ignored
            // whatever its lang. For example, "News" with lang en after "News" with lang fr keeps
            // only the first.
            if (displayname != null && !_Displaynames.Any(x => x.Value == displayname.Value))
                _Displaynames.Add(displayname);
        }

        // Icons
        public void AddIcon(Icon icon)
        {
            // Icons are matched by their exported markup, so icons with different sources are
            // all kept; icon must not be null.
            XmlDocument xDoc = new XmlDocument();
            // One scratch document serves every export, so the keys compare as plain strings. An
            // icon without src gets a null key and matches any stored icon that also lacks src.
            String key = _IconKey(icon, xDoc);
            if (!_Icons.Any(x => _IconKey(x, xDoc) == key))
                _Icons.Add(icon);
        }

        // Url
        public void AddUrl(Url url)
        {
            // A URL whose text equals an existing one is skipped. A null url throws when its Value
            // is read.
            if (!_Urls.Any(x => x.Value == url.Value))
                _Urls.Add(url);
        }

        // Utility
        private static String _IconKey(Icon icon, XmlDocument xDoc)
        {
            XmlElement xTmp = icon.Export(xDoc);
            return xTmp == null ? null : xTmp.OuterXml;
        }

        private void _Init(displayname displayname = null)
        {
            _Displaynames = new List<displayname>();
            _Icons = new List<Icon>();
            _Urls = new List<Url>();
            // AddDisplayName ignores null, so calling _Init with no argument leaves the
            // display-name list empty.
            AddDisplayName(displayname);
        }
    }
}
