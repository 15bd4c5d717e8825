/*
 * Models a programme's credits as ten typed lists of people, one per credit kind, and moves them
 * between objects and XML. Credits.Import runs one node selection per kind and wraps each match in
 * the matching class. Each of those classes passes the same call that supplies that selection
 * string to its base constructor, so reading and writing use one value per kind. Credits.Export
 * first deduplicates every list through MakeDistinct, then appends each child's element in a fixed
 * kind order and skips null results. Actor also carries a Role, date writes nothing when its value
 * is empty, and Description turns a language argument into a one-entry attribute dictionary.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace FENRIREL.xmltv
{
    /// <summary>
    /// Holds one list per credit kind; the constructor creates all ten before any import, so Import
    /// and Export can add to and walk them without null checks of their own.
    /// </summary>
    public class Credits : BaseXmltv_Super
    {
        /// <summary>
        /// The list fields are swapped for new instances by MakeDistinct, so a caller that kept a
        /// reference to an earlier list no longer holds the one stored here.
        /// </summary>
        private List<Director> directors;

        private List<Actor> actors;

        private List<Writer> writers;

        private List<Adapter> adapters;

        private List<Producer> producers;

        private List<Composer> composers;

        private List<Editor> editors;

        private List<Presenter> presenters;

        private List<Commentator> commentators;

        private List<Guest> guests;

        public List<Director> Directors
        {
            get
            {
                return directors;
            }
            set
            {
                directors = value;
            }
        }

        public List<Actor> Actors
        {
            get
            {
                return actors;
            }
            set
            {
                actors = value;
            }
        }

        public List<Writer> Writers
        {
            get
            {
                return writers;
            }
            set
            {
                writers = value;
            }
        }

        public List<Adapter> Adapters
        {
            get
            {
                return adapters;
            }
            set
            {
                adapters = value;
            }
        }

        public List<Producer> Producers
        {
            get
            {
                return producers;
            }
            set
            {
                producers = value;
            }
        }

        public List<Composer> Composers
        {
            get
            {
                return composers;
            }
            set
            {
                composers = value;
            }
        }

        public List<Editor> Editors
        {
            get
            {
                return editors;
            }
            set
            {
                editors = value;
            }
        }

        public List<Presenter> Presenters
        {
            get
            {
                return presenters;
            }
            set
            {
                presenters = value;
            }
        }

        public List<Commentator> Commentators
        {
            get
            {
                return commentators;
            }
            set
            {
                commentators = value;
            }
        }

        public List<Guest> Guests
        {
            get
            {
                return guests;
            }
            set
            {
                guests = value;
            }
        }

        /// <summary>
        /// Sums the ten list sizes as they stand, duplicates included until MakeDistinct runs; for
        /// example, 2 directors and 3 actors with the rest empty gives 5.
        /// </summary>
        public int Count
        {
            get { return Directors.Count + Actors.Count + Writers.Count + Adapters.Count + Producers.Count + Composers.Count + Editors.Count + Presenters.Count + Commentators.Count + Guests.Count; }
        }

        /// <summary>
        /// With no element the object is left with ten empty lists and Count is 0; otherwise it
        /// fills them through Import.
        /// </summary>
        public Credits(XmlElement el = null)
            : base(c.q.gw(), null, null, null)
        {
            // The lists must exist before Import runs, because Import only appends to them.
            Directors = new List<Director>();
            Actors = new List<Actor>();
            Writers = new List<Writer>();
            Adapters = new List<Adapter>();
            Producers = new List<Producer>();
            Composers = new List<Composer>();
            Editors = new List<Editor>();
            Presenters = new List<Presenter>();
            Commentators = new List<Commentator>();
            Guests = new List<Guest>();
            if (el == null)
            {
                return;
            }

            Import(el);
        }

        /// <summary>
        /// Appends to the existing lists rather than replacing them, so importing a second element,
        /// or the same one twice, adds its entries alongside what is already there.
        /// </summary>
        public void Import(XmlElement el)
        {
            // The base import runs before the null check, so the base receives the element even
            // when it is null.
            base.Import(el);
            if (el == null)
            {
                return;
            }

            // Each kind is read by its own selection on this element, and every match becomes one
            // new object built from that node.
            foreach (XmlElement sel in el.SelectNodes(c.q.gx()))
            {
                Directors.Add(new Director(sel));
            }

            foreach (XmlElement sel2 in el.SelectNodes(c.q.gy()))
            {
                Actors.Add(new Actor(sel2));
            }

            foreach (XmlElement sel3 in el.SelectNodes(c.q.gz()))
            {
                Writers.Add(new Writer(sel3));
            }

            foreach (XmlElement sel4 in el.SelectNodes(c.q.ha()))
            {
                Adapters.Add(new Adapter(sel4));
            }

            foreach (XmlElement sel5 in el.SelectNodes(c.q.hb()))
            {
                Producers.Add(new Producer(sel5));
            }

            foreach (XmlElement sel6 in el.SelectNodes(c.q.hc()))
            {
                Composers.Add(new Composer(sel6));
            }

            foreach (XmlElement sel7 in el.SelectNodes(c.q.hd()))
            {
                Editors.Add(new Editor(sel7));
            }

            foreach (XmlElement sel8 in el.SelectNodes(c.q.he()))
            {
                Presenters.Add(new Presenter(sel8));
            }

            foreach (XmlElement sel9 in el.SelectNodes(c.q.hf()))
            {
                Commentators.Add(new Commentator(sel9));
            }

            foreach (XmlElement sel10 in el.SelectNodes(c.q.hg()))
            {
                Guests.Add(new Guest(sel10));
            }
        }

        /// <summary>
        /// Has a side effect on this object: the lists are deduplicated before writing, so after
        /// Export the stored lists may be shorter than before.
        /// </summary>
        public XmlElement Export(XmlDocument iDoc)
        {
            var xmlElement = base.Export(iDoc);
            // Deduplication has to come before the loops, or repeated people would be written as
            // repeated child elements.
            MakeDistinct();
            // Output order is fixed by kind (directors, actors, writers, adapters, producers,
            // composers, editors, presenters, commentators, guests), whatever order the entries
            // were added in.
            foreach (var director in Directors)
            {
                // Children are created in the parent element's own document, because AppendChild
                // rejects a node that belongs to a different XmlDocument.
                var xmlElement2 = director.Export(xmlElement.OwnerDocument);
                // A child whose Export returns null is left out, so it adds no empty element.
                if (xmlElement2 != null)
                {
                    xmlElement.AppendChild(xmlElement2);
                }
            }

            foreach (var actor in Actors)
            {
                var xmlElement3 = actor.Export(xmlElement.OwnerDocument);
                if (xmlElement3 != null)
                {
                    xmlElement.AppendChild(xmlElement3);
                }
            }

            foreach (var writer in Writers)
            {
                var xmlElement4 = writer.Export(xmlElement.OwnerDocument);
                if (xmlElement4 != null)
                {
                    xmlElement.AppendChild(xmlElement4);
                }
            }

            foreach (var adapter in Adapters)
            {
                var xmlElement5 = adapter.Export(xmlElement.OwnerDocument);
                if (xmlElement5 != null)
                {
                    xmlElement.AppendChild(xmlElement5);
                }
            }

            foreach (var producer in Producers)
            {
                var xmlElement6 = producer.Export(xmlElement.OwnerDocument);
                if (xmlElement6 != null)
                {
                    xmlElement.AppendChild(xmlElement6);
                }
            }

            foreach (var composer in Composers)
            {
                var xmlElement7 = composer.Export(xmlElement.OwnerDocument);
                if (xmlElement7 != null)
                {
                    xmlElement.AppendChild(xmlElement7);
                }
            }

            foreach (var editor in Editors)
            {
                var xmlElement8 = editor.Export(xmlElement.OwnerDocument);
                if (xmlElement8 != null)
                {
                    xmlElement.AppendChild(xmlElement8);
                }
            }

            foreach (var presenter in Presenters)
            {
                var xmlElement9 = presenter.Export(xmlElement.OwnerDocument);
                if (xmlElement9 != null)
                {
                    xmlElement.AppendChild(xmlElement9);
                }
            }

            foreach (var commentator in Commentators)
            {
                var xmlElement10 = commentator.Export(xmlElement.OwnerDocument);
                if (xmlElement10 != null)
                {
                    xmlElement.AppendChild(xmlElement10);
                }
            }

            foreach (var guest in Guests)
            {
                var xmlElement11 = guest.Export(xmlElement.OwnerDocument);
                if (xmlElement11 != null)
                {
                    xmlElement.AppendChild(xmlElement11);
                }
            }

            return xmlElement;
        }

        /// <summary>
        /// Rebuilds each list keeping the first of any repeated entries in their original order.
        /// </summary>
        public void MakeDistinct()
        {
            // Distinct uses the default equality comparer of the element type, so what counts as a
            // duplicate depends on how that type defines equality.
            Directors = Directors.Distinct().ToList();
            Actors = Actors.Distinct().ToList();
            Writers = Writers.Distinct().ToList();
            Adapters = Adapters.Distinct().ToList();
            Producers = Producers.Distinct().ToList();
            Composers = Composers.Distinct().ToList();
            Editors = Editors.Distinct().ToList();
            Presenters = Presenters.Distinct().ToList();
            Commentators = Commentators.Distinct().ToList();
            Guests = Guests.Distinct().ToList();
        }
    }

    /// <summary>
    /// A credit kind that also carries a Role, held on this class and also passed to the base
    /// inside its attribute list.
    /// </summary>
    public class Actor : BaseXmltv_Super, IXmlElementBase
    {
        private string role;

        public string Role
        {
            get
            {
                return role;
            }
            set
            {
                role = value;
            }
        }

        /// <summary>
        /// Builds from XML through the base constructor with one supported attribute key.
        /// </summary>
        public Actor(XmlElement el = null)
            : base(c.q.gy(), new List<string> { c.q.hh() }, el)
        {
        }

        /// <summary>
        /// Role is set only when the dictionary holds that same attribute key; a null or keyless
        /// dictionary leaves Role null.
        /// </summary>
        public Actor(string value = null, Dictionary<string, string> attrList = null)
            : base(c.q.gy(), new List<string> { c.q.hh() }, value, attrList)
        {
            // The key check comes first because the dictionary indexer throws KeyNotFoundException
            // for a missing key.
            if (attrList != null && attrList.ContainsKey(c.q.hh()))
            {
                Role = attrList[c.q.hh()];
            }
        }

        /// <summary>
        /// This overload hands the role to the base class inside the attribute dictionary and sets
        /// the Role property too.
        /// </summary>
        public Actor(string value, string role)
            : base(c.q.gy(), new List<string> { c.q.hh() }, value, new Dictionary<string, string> { { c.q.hh(), role } })
        {
            Role = role;
        }

        /// <summary>
        /// Declared with new, so this method runs only when the object is referenced as Actor; it
        /// passes straight through to the base either way.
        /// </summary>
        public new void Import(XmlElement el)
        {
            base.Import(el);
        }

        /// <summary>
        /// Likewise hidden with new and passing straight to the base export.
        /// </summary>
        public new XmlElement Export(XmlDocument iDoc)
        {
            return base.Export(iDoc);
        }

        /// <summary>
        /// Returns a fresh list holding the one attribute key that the constructors pass, so
        /// changing the result does not change any instance.
        /// </summary>
        public new static List<string> SupportedAttributes()
        {
            return new List<string> { c.q.hh() };
        }
    }

    /// <summary>
    /// The credit kinds from here on differ only by the value passed to the base; the string
    /// constructors pass no attribute list.
    /// </summary>
    public class Adapter : BaseXmltv_Super
    {
        public Adapter(XmlElement el = null)
            : base(c.q.ha(), null, el)
        {
            Import(el);
        }

        /// <summary>
        /// Wraps a plain value with no attributes.
        /// </summary>
        public Adapter(string value)
            : base(c.q.ha(), null, value, null)
        {
        }
    }

    public class Commentator : BaseXmltv_Super
    {
        public Commentator(XmlElement el = null)
            : base(c.q.hf(), null, el)
        {
        }

        /// <summary>
        /// Same pattern: a plain value with no attributes.
        /// </summary>
        public Commentator(string value)
            : base(c.q.hf(), null, value, null)
        {
        }
    }

    public class Composer : BaseXmltv_Super
    {
        public Composer(XmlElement el = null)
            : base(c.q.hc(), null, el)
        {
            Import(el);
        }

        /// <summary>
        /// A plain value with no attributes, as for the other kinds.
        /// </summary>
        public Composer(string value)
            : base(c.q.hc(), null, value, null)
        {
        }
    }

    public class Director : BaseXmltv_Super
    {
        public Director(XmlElement el = null)
            : base(c.q.gx(), null, el)
        {
            Import(el);
        }

        /// <summary>
        /// A plain value with no attributes.
        /// </summary>
        public Director(string value)
            : base(c.q.gx(), null, value, null)
        {
        }
    }

    public class Editor : BaseXmltv_Super
    {
        public Editor(XmlElement el = null)
            : base(c.q.hd(), null, el)
        {
            Import(el);
        }

        /// <summary>
        /// A plain value with no attributes.
        /// </summary>
        public Editor(string value)
            : base(c.q.hd(), null, value, null)
        {
        }
    }

    public class Guest : BaseXmltv_Super
    {
        public Guest(XmlElement el = null)
            : base(c.q.hg(), null, el)
        {
            Import(el);
        }

        /// <summary>
        /// A plain value with no attributes.
        /// </summary>
        public Guest(string value)
            : base(c.q.hg(), null, value, null)
        {
        }
    }

    public class Presenter : BaseXmltv_Super
    {
        public Presenter(XmlElement el = null)
            : base(c.q.he(), null, el)
        {
        }

        /// <summary>
        /// A plain value with no attributes.
        /// </summary>
        public Presenter(string value)
            : base(c.q.he(), null, value, null)
        {
        }
    }

    public class Producer : BaseXmltv_Super
    {
        public Producer(XmlElement el = null)
            : base(c.q.hb(), null, el)
        {
            Import(el);
        }

        /// <summary>
        /// A plain value with no attributes.
        /// </summary>
        public Producer(string value)
            : base(c.q.hb(), null, value, null)
        {
        }
    }

    public class Writer : BaseXmltv_Super
    {
        public Writer(XmlElement el = null)
            : base(c.q.gz(), null, el)
        {
            Import(el);
        }

        /// <summary>
        /// A plain value with no attributes.
        /// </summary>
        public Writer(string value)
            : base(c.q.gz(), null, value, null)
        {
        }
    }

    /// <summary>
    /// A single-value element whose export is skipped when it has no value.
    /// </summary>
    public class date : BaseXmltv_Super
    {
        public date(XmlElement el)
            : base(c.q.fp(), null, el)
        {
        }

        /// <summary>
        /// With no argument the value is null, so Export on such an instance returns null until a
        /// value is set.
        /// </summary>
        public date(string value = null)
            : base(c.q.fp(), null, value, null)
        {
        }

        /// <summary>
        /// Hidden with new, so the empty check applies only through a date-typed reference; through
        /// a base reference the base export runs unchecked.
        /// </summary>
        public new XmlElement Export(XmlDocument iDoc)
        {
            // Both null and "" give null rather than an empty element, so callers must be ready
            // for a null result.
            if (string.IsNullOrEmpty(Value))
            {
                return null;
            }

            return base.Export(iDoc);
        }
    }

    /// <summary>
    /// Text element built on the base class for elements with a language attribute.
    /// </summary>
    public class Description : BaseXmltv_ElementWithLang
    {
        public Description(XmlElement el)
            : base(c.q.kx(), el)
        {
        }

        /// <summary>
        /// Puts the language into a one-entry attribute dictionary under a single key, so a null
        /// language still produces that key with a null value.
        /// </summary>
        public Description(string value, string language)
            : base(c.q.kx(), value, new Dictionary<string, string> { { c.q.ln(), language } })
        {
        }

        /// <summary>
        /// With both arguments omitted, the base receives a null value and a null attribute
        /// dictionary.
        /// </summary>
        public Description(string value = null, Dictionary<string, string> attrList = null)
            : base(c.q.kx(), value, attrList)
        {
        }
    }
}
