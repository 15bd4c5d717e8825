/*
 * Holds a programme's cast and crew as ten typed lists, one per XMLTV credit role, and converts
 * them to and from a credits element. Reading goes through the constructor into Import, which
 * turns each direct child element into the matching wrapper object. Writing goes through Export,
 * which first deduplicates every list with MakeDistinct and then appends each item's exported
 * element under the credits node, skipping items whose Export returns null.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace FENRIREL.common.xmltv
{
    public class Credits : BaseXmltv_Super
    {
        /// <summary>
        /// Passes no element to the base so that the lists exist before Import fills them; with no
        /// element the object stays empty and Count is zero.
        /// </summary>
        public Credits(XmlElement el = null) : base("credits", null, null, null)
        {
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

            if (el == null) return;

            Import(el);
        }

        public List<Director> Directors { get; set; }
        public List<Actor> Actors { get; set; }
        public List<Writer> Writers { get; set; }
        public List<Adapter> Adapters { get; set; }
        public List<Producer> Producers { get; set; }
        public List<Composer> Composers { get; set; }
        public List<Editor> Editors { get; set; }
        public List<Presenter> Presenters { get; set; }
        public List<Commentator> Commentators { get; set; }
        public List<Guest> Guests { get; set; }
        /// <summary>
        /// Total across all ten lists, for example two directors, three actors and one guest give
        /// 6; it can drop after Export, since deduplication may shrink lists.
        /// </summary>
        public int Count => Directors.Count + Actors.Count + Writers.Count + Adapters.Count
                            + Producers.Count + Composers.Count + Editors.Count + Presenters.Count + Commentators.Count + Guests.Count;


        /// <summary>
        /// Appends to the current lists rather than replacing them, so importing a second element,
        /// or the same one twice, adds more entries.
        /// </summary>
        public void Import(XmlElement el)
        {
            base.Import(el);
            if (el == null) return;

            // A bare name in SelectNodes matches only direct children, so same-named elements
            // nested deeper are not read.
            foreach (XmlElement d in el.SelectNodes("director"))
                Directors.Add(new Director(d));

            foreach (XmlElement a in el.SelectNodes("actor"))
                Actors.Add(new Actor(a));

            foreach (XmlElement w in el.SelectNodes("writer"))
                Writers.Add(new Writer(w));

            foreach (XmlElement ad in el.SelectNodes("adapter"))
                Adapters.Add(new Adapter(ad));

            foreach (XmlElement p in el.SelectNodes("producer"))
                Producers.Add(new Producer(p));

            foreach (XmlElement co in el.SelectNodes("composer"))
                Composers.Add(new Composer(co));

            foreach (XmlElement e in el.SelectNodes("editor"))
                Editors.Add(new Editor(e));

            foreach (XmlElement pr in el.SelectNodes("presenter"))
                Presenters.Add(new Presenter(pr));

            foreach (XmlElement c in el.SelectNodes("commentator"))
                Commentators.Add(new Commentator(c));

            foreach (XmlElement g in el.SelectNodes("guest"))
                Guests.Add(new Guest(g));
        }

        /// <summary>
        /// The base builds the credits node, and child nodes are created through its OwnerDocument
        /// so they can be appended to it.
        /// </summary>
        public XmlElement Export(XmlDocument iDoc)
        {
            var xn = base.Export(iDoc);
            // Deduplicates before writing, which replaces this object's lists as a side effect of
            // exporting.
            MakeDistinct();

            // Groups are written in a fixed order (directors, actors, writers, adapters,
            // producers, composers, editors, presenters, commentators, guests), the child order
            // the XMLTV credits element declares.
            foreach (var xd in Directors)
            {
                var xdN = xd.Export(xn.OwnerDocument);
                if (xdN != null)
                    xn.AppendChild(xdN);
            }

            foreach (var xd in Actors)
            {
                var xdN = xd.Export(xn.OwnerDocument);
                if (xdN != null)
                    xn.AppendChild(xdN);
            }

            foreach (var xd in Writers)
            {
                var xdN = xd.Export(xn.OwnerDocument);
                if (xdN != null)
                    xn.AppendChild(xdN);
            }

            foreach (var xd in Adapters)
            {
                var xdN = xd.Export(xn.OwnerDocument);
                if (xdN != null)
                    xn.AppendChild(xdN);
            }

            foreach (var xd in Producers)
            {
                var xdN = xd.Export(xn.OwnerDocument);
                if (xdN != null)
                    xn.AppendChild(xdN);
            }

            foreach (var xd in Composers)
            {
                var xdN = xd.Export(xn.OwnerDocument);
                if (xdN != null)
                    xn.AppendChild(xdN);
            }

            foreach (var xd in Editors)
            {
                var xdN = xd.Export(xn.OwnerDocument);
                if (xdN != null)
                    xn.AppendChild(xdN);
            }

            foreach (var xd in Presenters)
            {
                var xdN = xd.Export(xn.OwnerDocument);
                if (xdN != null)
                    xn.AppendChild(xdN);
            }

            foreach (var xd in Commentators)
            {
                var xdN = xd.Export(xn.OwnerDocument);
                if (xdN != null)
                    xn.AppendChild(xdN);
            }

            foreach (var xd in Guests)
            {
                var xdN = xd.Export(xn.OwnerDocument);
                if (xdN != null)
                    xn.AppendChild(xdN);
            }
            return xn;
        }
        /// <summary>
        /// Distinct compares with each type's Equals and GetHashCode, so those decide what counts
        /// as a duplicate. Each list is replaced by a new one, so references taken earlier no
        /// longer follow this object.
        /// </summary>
        public void MakeDistinct()
        {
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
}
