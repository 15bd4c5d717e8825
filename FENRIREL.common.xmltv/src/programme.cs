/*
 * Maps one XMLTV programme element to an object and back again. Import resets every child list and
 * optional child, reads the timing and identification attributes, then builds one child object per
 * matching child element in document order. Export writes the attributes and children back in a
 * fixed sequence. Before writing, Export fills missing language codes from DefaultLang and removes
 * duplicates from each list, so exporting changes the object itself. SetTimezone needs Start and
 * Stop from an earlier Import or assignment, because the default constructor leaves them null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENRIREL.Common;

namespace FENRIREL.common.xmltv
{
    /// <summary>
    /// One XMLTV programme entry. Child lists are never null after construction, while
    /// single-valued children may be null and are then left out of the export.
    /// </summary>
    public class programme : BaseXmltv_Super
    {
        /// <summary>
        /// Only Export reads this, and it passes the value to ApplyDefautlLanguage when it is not
        /// null. Import never sets it, so a caller must assign it before exporting for it to have
        /// any effect.
        /// </summary>
        private String _DefaultLang;
        public String DefaultLang
        {
            get { return _DefaultLang; }
            set { _DefaultLang = value; }
        }
        /// <summary>
        /// Start and Stop are set only when Import receives an element. The default constructor and
        /// Import(null) leave them untouched, so on a new instance they are null.
        /// </summary>
        private XmltvDateTime _Start;
        public XmltvDateTime Start
        {
            get { return _Start; }
            set { _Start = value; }
        }
        private XmltvDateTime _Stop;
        public XmltvDateTime Stop
        {
            get { return _Stop; }
            set { _Stop = value; }
        }
        /// <summary>
        /// These four attributes are stored as raw strings with no parsing. Export writes each one
        /// only when it is neither null nor empty.
        /// </summary>
        private String _PdcStart;
        public String PdcStart
        {
            get { return _PdcStart; }
            set { _PdcStart = value; }
        }
        private String _VpsStart;
        public String VpsStart
        {
            get { return _VpsStart; }
            set { _VpsStart = value; }
        }
        private String _Showview;
        public String Showview
        {
            get { return _Showview; }
            set { _Showview = value; }
        }
        private String _Videoplus;
        public String Videoplus
        {
            get { return _Videoplus; }
            set { _Videoplus = value; }
        }
        /// <summary>
        /// Export writes channel without the emptiness check that the other string attributes get.
        /// </summary>
        private String _Channel;
        public String Channel
        {
            get { return _Channel; }
            set { _Channel = value; }
        }
        /// <summary>
        /// Import reads this through XmlElement.GetAttribute, which returns an empty string when
        /// the attribute is missing. Export then skips the empty value, so an absent clumpidx is
        /// still absent after export.
        /// </summary>
        private String _Clumpidx;
        public String Clumpidx
        {
            get { return _Clumpidx; }
            set { _Clumpidx = value; }
        }
        /// <summary>
        /// The lists are public fields, not properties. MakeDistinct assigns new list instances, so
        /// a list reference taken before Export no longer points at the list the programme uses
        /// afterwards.
        /// </summary>
        public List<Title> Titles;
        public List<SubTitle> SubTitles;
        public List<Description> Descriptions;
        /// <summary>
        /// Every Import replaces Credits with a new empty Credits. Export and MakeDistinct
        /// dereference it without a null check, so assigning null here makes both throw.
        /// </summary>
        public Credits Credits;
        public date date { get; set; }
        public List<Category> Categories;
        public List<Keyword> Keywords;
        public Language Language { get; set; }
        public OrigLanguage OrigLanguage { get; set; }
        public Length Length { get; set; }
        public List<Icon> Icons;
        public List<Url> Urls;
        public List<Country> Countries;
        public List<EpisodeNum> EpisodeNums;
        public Video Video { get; set; }
        public Audio Audio { get; set; }
        /// <summary>
        /// After Import, a null in PreviouslyShown, Premiere or New means the source had no such
        /// element. Export writes these only when they are non-null.
        /// </summary>
        public PreviouslyShown PreviouslyShown { get; set; }
        public Premiere Premiere { get; set; }
        public LastChance LastChance { get; set; }
        public New New { get; set; }
        public List<Subtitles> Subtitles;
        public List<Rating> Ratings;
        public List<StarRating> StarRatings;
        public List<Review> Reviews;
        /// <summary>
        /// Import(null) builds the empty lists and nulls the single children, so Export can loop
        /// over every list without null checks.
        /// </summary>
        public programme()
            : base("programme", new List<String>() { "start", "stop", "pdc-start", "vps-start", "showview", "videoplus", "channel", "clumpidx" }, (String)null, (Dictionary<String, String>)null)
        {
            Import(null);
        }
        /// <summary>
        /// The base constructor receives the same element and runs before the Import call. Import
        /// then reads attributes through the base members Attributes and GetAttribute.
        /// </summary>
        public programme(System.Xml.XmlElement el)
            : base("programme", new List<String>() { "start", "stop", "pdc-start", "vps-start", "showview", "videoplus", "channel", "clumpidx" }, el)
        {
            Import(el);
        }
        /// <summary>
        /// Every child is reset first, so calling Import again on a reused instance discards the
        /// old content. With a null element the programme stays empty.
        /// </summary>
        public void Import(System.Xml.XmlElement el = null)
        {
            // New list instances are created instead of clearing the old ones, so a list obtained
            // from this programme before the call keeps its entries.
            Titles = new List<Title>();
            SubTitles = new List<SubTitle>();
            Descriptions = new List<Description>();
            Credits = new Credits();
            date = null;
            Categories = new List<Category>();
            Keywords = new List<Keyword>();
            Language = null;
            OrigLanguage = null;
            Length = null;
            Icons = new List<Icon>();
            Urls = new List<Url>();
            Countries = new List<Country>();
            EpisodeNums = new List<EpisodeNum>();
            Video = null;
            Audio = null;
            PreviouslyShown = null;
            Premiere = null;
            LastChance = null;
            New = null;
            Subtitles = new List<Subtitles>();
            Ratings = new List<Rating>();
            StarRatings = new List<StarRating>();
            Reviews = new List<Review>();
            // Import(null) returns here with empty lists and null single children. It does not
            // touch Start, Stop, Channel or the other attribute properties, which keep any earlier
            // values.
            if (null == el)
                return;
            // Both times are tagged as UTC once parsed. SetTimezone can move them to another zone
            // later.
            Start = new XmltvDateTime(Attributes["start"]);
            Start.SetTimezone(TimeZones.Database.GetZone("UTC"));
            Stop = new XmltvDateTime(GetAttribute("stop"));
            Stop.SetTimezone(TimeZones.Database.GetZone("UTC"));
            PdcStart = GetAttribute("pdc-start");
            VpsStart = GetAttribute("vps-start");
            Showview = GetAttribute("showview");
            Videoplus = GetAttribute("videoplus");
            Channel = Attributes["channel"];
            Clumpidx = el.GetAttribute("clumpidx");
            // SelectNodes with a bare name matches only direct children of that name in no
            // namespace, in document order. Nested elements are ignored, and list order follows
            // the source.
            foreach (System.Xml.XmlElement lel in el.SelectNodes("title"))
                Titles.Add(new Title(lel));
            foreach (System.Xml.XmlElement lel in el.SelectNodes("sub-title"))
                SubTitles.Add(new SubTitle(lel));
            foreach (System.Xml.XmlElement lel in el.SelectNodes("desc"))
                Descriptions.Add(new Description(lel));
            // Each credits element replaces the previous one, so only the last credits element in
            // the source is kept.
            foreach (System.Xml.XmlElement lel in el.SelectNodes("credits"))
                Credits = new Credits(lel);
            // SelectSingleNode returns the first match or null. date, Language, OrigLanguage,
            // Length, Video, Audio and LastChance are built even from null, so an
            // imported programme always has these objects, unlike the default constructor.
            System.Xml.XmlElement el3 = (System.Xml.XmlElement)el.SelectSingleNode("date");
            date = new date(el3);
            foreach (System.Xml.XmlElement lel in el.SelectNodes("category"))
                Categories.Add(new Category(lel));
            foreach (System.Xml.XmlElement lel in el.SelectNodes("keyword"))
                Keywords.Add(new Keyword(lel));
            el3 = (System.Xml.XmlElement)el.SelectSingleNode("language");
            Language = new Language(el3);
            el3 = (System.Xml.XmlElement)el.SelectSingleNode("orig-language");
            OrigLanguage = new OrigLanguage(el3);
            el3 = (System.Xml.XmlElement)el.SelectSingleNode("length");
            Length = new Length(el3);
            // Each repeated element becomes its own list entry. Duplicates are kept at this point
            // and removed only later, when Export calls MakeDistinct.
            foreach (System.Xml.XmlElement lel in el.SelectNodes("icon"))
                Icons.Add(new Icon(lel));
            foreach (System.Xml.XmlElement lel in el.SelectNodes("url"))
                Urls.Add(new Url(lel));
            foreach (System.Xml.XmlElement lel in el.SelectNodes("country"))
                Countries.Add(new Country(lel));
            foreach (System.Xml.XmlElement lel in el.SelectNodes("episode-num"))
                EpisodeNums.Add(new EpisodeNum(lel));
            el3 = (System.Xml.XmlElement)el.SelectSingleNode("video");
            Video = new Video(el3);
            el3 = (System.Xml.XmlElement)el.SelectSingleNode("audio");
            Audio = new Audio(el3);
            // previously-shown, premiere and new are built only when present, because the element's
            // presence is itself the information.
            el3 = (System.Xml.XmlElement)el.SelectSingleNode("previously-shown");
            if (null != el3)
                PreviouslyShown = new PreviouslyShown(el3);
            el3 = (System.Xml.XmlElement)el.SelectSingleNode("premiere");
            if (null != el3)
                Premiere = new Premiere(el3);
            el3 = (System.Xml.XmlElement)el.SelectSingleNode("last-chance");
            LastChance = new LastChance(el3);
            el3 = (System.Xml.XmlElement)el.SelectSingleNode("new");
            if (null != el3)
                New = new New(el3);
            foreach (System.Xml.XmlElement lel in el.SelectNodes("subtitles"))
                Subtitles.Add(new Subtitles(lel));
            foreach (System.Xml.XmlElement lel in el.SelectNodes("rating"))
                Ratings.Add(new Rating(lel));
            foreach (System.Xml.XmlElement lel in el.SelectNodes("star-rating"))
                StarRatings.Add(new StarRating(lel));
            foreach (System.Xml.XmlElement lel in el.SelectNodes("review"))
                Reviews.Add(new Review(lel));
        }
        /// <summary>
        /// The new modifier hides the base member of the same name, so which list a caller gets
        /// depends on the type named in the call. A new list is built on every call, so callers may
        /// change it freely.
        /// </summary>
        public static new List<String> SupportedAttributes()
        {
            return new List<string>() { "start", "stop", "pdc-start", "vps-start", "showview", "videoplus", "clumpidx" };
        }
        /// <summary>
        /// Every child is created through el.OwnerDocument, because XmlNode.AppendChild rejects a
        /// node that was created by a different document.
        /// </summary>
        public System.Xml.XmlElement Export(System.Xml.XmlDocument iDoc = null)
        {
            // Default language and de-duplication run after the base element exists but before any
            // child is written. Export therefore changes this object's lists and Lang values as a
            // side effect.
            System.Xml.XmlElement el = Export(iDoc, null);
            // ApplyDefautlLanguage runs before MakeDistinct. Entries that differed only by a null
            // Lang versus the default can therefore become equal and collapse into one, provided
            // the element type's Equals compares Lang.
            if (null != DefaultLang)
                ApplyDefautlLanguage(DefaultLang);
            MakeDistinct();
            // Start has no null check here. Exporting a programme whose Start was never set, such
            // as a default-constructed one that was not filled in, fails at this line.
            el.SetAttribute("start", Start.ToString(null, null));
            // Stop is optional. It is left out when null or when it formats to an empty string.
            if (((XmltvDateTime)null != Stop) && (!String.IsNullOrEmpty(Stop.ToString(null, null))))
                el.SetAttribute("stop", Stop.ToString(null, null));
            if (!String.IsNullOrEmpty(PdcStart))
                el.SetAttribute("pdc-start", PdcStart);
            if (!String.IsNullOrEmpty(VpsStart))
                el.SetAttribute("vps-start", VpsStart);
            if (!String.IsNullOrEmpty(Showview))
                el.SetAttribute("showview", Showview);
            if (!String.IsNullOrEmpty(Videoplus))
                el.SetAttribute("videoplus", Videoplus);
            el.SetAttribute("channel", Channel);
            if (!String.IsNullOrEmpty(Clumpidx))
                el.SetAttribute("clumpidx", Clumpidx);
            // Children are appended in the fixed order of this method, not in the order they had
            // in the source. When a child's Export returns null, that child is skipped and nothing
            // is appended.
            foreach (Title l in Titles)
            {
                System.Xml.XmlElement lEl = l.Export(el.OwnerDocument);
                if (null != lEl)
                    el.AppendChild(lEl);
            }
            foreach (SubTitle l in SubTitles)
            {
                System.Xml.XmlElement lEl = l.Export(el.OwnerDocument);
                if (null != lEl)
                    el.AppendChild(lEl);
            }
            foreach (Description l in Descriptions)
            {
                System.Xml.XmlElement lEl = l.Export(el.OwnerDocument);
                if (null != lEl)
                    el.AppendChild(lEl);
            }
            // An empty credits block is not written.
            if (0 < Credits.Count)
            {
                System.Xml.XmlElement lEl = Credits.Export(el.OwnerDocument);
                if (null != lEl)
                    el.AppendChild(lEl);
            }
            // After Import, date, Language, OrigLanguage, Length, Video, Audio and LastChance are
            // always non-null, because each is assigned from a constructor call. Whether they
            // appear in the output therefore depends on what their own Export returns.
            if (null != date)
            {
                System.Xml.XmlElement lEl = date.Export(el.OwnerDocument);
                if (null != lEl)
                    el.AppendChild(lEl);
            }
            foreach (Category l in Categories)
            {
                System.Xml.XmlElement lEl = l.Export(el.OwnerDocument);
                if (null != lEl)
                    el.AppendChild(lEl);
            }
            foreach (Keyword l in Keywords)
            {
                System.Xml.XmlElement lEl = l.Export(el.OwnerDocument);
                if (null != lEl)
                    el.AppendChild(lEl);
            }
            if (null != Language)
            {
                System.Xml.XmlElement lEl = Language.Export(el.OwnerDocument);
                if (null != lEl)
                    el.AppendChild(lEl);
            }
            if (null != OrigLanguage)
            {
                System.Xml.XmlElement lEl = OrigLanguage.Export(el.OwnerDocument);
                if (null != lEl)
                    el.AppendChild(lEl);
            }
            if (null != Length)
            {
                System.Xml.XmlElement lEl = Length.Export(el.OwnerDocument);
                if (null != lEl)
                    el.AppendChild(lEl);
            }
            foreach (Icon l in Icons)
            {
                System.Xml.XmlElement lEl = l.Export(el.OwnerDocument);
                if (null != lEl)
                    el.AppendChild(lEl);
            }
            foreach (Url l in Urls)
            {
                System.Xml.XmlElement lEl = l.Export(el.OwnerDocument);
                if (null != lEl)
                    el.AppendChild(lEl);
            }
            foreach (Country l in Countries)
            {
                System.Xml.XmlElement lEl = l.Export(el.OwnerDocument);
                if (null != lEl)
                    el.AppendChild(lEl);
            }
            foreach (EpisodeNum l in EpisodeNums)
            {
                System.Xml.XmlElement lEl = l.Export(el.OwnerDocument);
                if (null != lEl)
                    el.AppendChild(lEl);
            }
            if (null != Video)
            {
                System.Xml.XmlElement lEl = Video.Export(el.OwnerDocument);
                if (null != lEl)
                    el.AppendChild(lEl);
            }
            if (null != Audio)
            {
                System.Xml.XmlElement lEl = Audio.Export(el.OwnerDocument);
                if (null != lEl)
                    el.AppendChild(lEl);
            }
            if (null != PreviouslyShown)
            {
                System.Xml.XmlElement lEl = PreviouslyShown.Export(el.OwnerDocument);
                if (null != lEl)
                    el.AppendChild(lEl);
            }
            if (null != Premiere)
            {
                // Premiere goes through ExportBool rather than Export, unlike the other language
                // elements.
                System.Xml.XmlElement lEl = Premiere.ExportBool(el.OwnerDocument);
                if (null != lEl)
                    el.AppendChild(lEl);
            }
            if (null != LastChance)
            {
                System.Xml.XmlElement lEl = LastChance.Export(el.OwnerDocument);
                if (null != lEl)
                    el.AppendChild(lEl);
            }
            if (null != New)
            {
                System.Xml.XmlElement lEl = New.Export(el.OwnerDocument);
                if (null != lEl)
                    el.AppendChild(lEl);
            }
            // These last four lists are written after the flag-like single children, which keeps
            // the fixed sequence regardless of when entries were added to the lists.
            foreach (Subtitles l in Subtitles)
            {
                System.Xml.XmlElement lEl = l.Export(el.OwnerDocument);
                if (null != lEl)
                    el.AppendChild(lEl);
            }
            foreach (Rating l in Ratings)
            {
                System.Xml.XmlElement lEl = l.Export(el.OwnerDocument);
                if (null != lEl)
                    el.AppendChild(lEl);
            }
            foreach (StarRating l in StarRatings)
            {
                System.Xml.XmlElement lEl = l.Export(el.OwnerDocument);
                if (null != lEl)
                    el.AppendChild(lEl);
            }
            foreach (Review l in Reviews)
            {
                System.Xml.XmlElement lEl = l.Export(el.OwnerDocument);
                if (null != lEl)
                    el.AppendChild(lEl);
            }
            return el;
        }
        /// <summary>
        /// Start and Stop must be set. After the default constructor both are null.
        /// </summary>
        public void SetTimezone(TimeZones.Zone zone)
        {
            // Start is handled before Stop. If Stop is null, the call throws only after Start has
            // already been given the new zone.
            Start.SetTimezone(zone);
            Stop.SetTimezone(zone);
        }
        /// <summary>
        /// Distinct uses each element type's own Equals and GetHashCode, keeps the first occurrence
        /// in its original order, and replaces each list with a new instance.
        /// </summary>
        public void MakeDistinct()
        {
            // Distinct keeps the first of equal entries. For example, Titles [A, B, C] where C
            // equals A becomes [A, B]. A type that does not override Equals compares by reference,
            // so only the same object added twice is removed.
            Titles = Titles.Distinct().ToList();
            SubTitles = SubTitles.Distinct().ToList();
            Descriptions = Descriptions.Distinct().ToList();
            // Credits is deduplicated by its own MakeDistinct instead of being replaced here. The
            // single-valued children hold at most one object, so they need no deduplication.
            Credits.MakeDistinct();
            Categories = Categories.Distinct().ToList();
            Keywords = Keywords.Distinct().ToList();
            Icons = Icons.Distinct().ToList();
            Urls = Urls.Distinct().ToList();
            Countries = Countries.Distinct().ToList();
            EpisodeNums = EpisodeNums.Distinct().ToList();
            Subtitles = Subtitles.Distinct().ToList();
            Ratings = Ratings.Distinct().ToList();
            StarRatings = StarRatings.Distinct().ToList();
            Reviews = Reviews.Distinct().ToList();
        }
        /// <summary>
        /// Only a Lang that is null is filled in. An empty-string Lang counts as set and is left
        /// alone. The value used is DefaultLang.
        /// </summary>
        public void ApplyDefautlLanguage(String lang)
        {
            // This covers titles, sub-titles, descriptions, categories, keywords, countries and
            // reviews, plus Language, OrigLanguage, Premiere and LastChance. Icons, urls, episode
            // numbers, subtitles, ratings, star ratings and credits are not touched. Example: with
            // DefaultLang "de", titles whose Lang is null and "en" end as "de" and "en".
            foreach (Title l in Titles)
            {
                if (l.Lang == null)
                    l.Lang = DefaultLang;
            }
            foreach (SubTitle l in SubTitles)
            {
                if (l.Lang == null)
                    l.Lang = DefaultLang;
            }
            foreach (Description l in Descriptions)
            {
                if (l.Lang == null)
                    l.Lang = DefaultLang;
            }
            foreach (Category l in Categories)
            {
                if (l.Lang == null)
                    l.Lang = DefaultLang;
            }
            foreach (Keyword l in Keywords)
            {
                if (l.Lang == null)
                    l.Lang = DefaultLang;
            }
            // _DefaultLang and DefaultLang give the same value because the property only wraps the
            // field. The single children are null-checked because the default constructor and
            // Import(null) leave them null.
            if ((null != Language) && (Language.Lang == null))
                Language.Lang = _DefaultLang;
            if ((null != OrigLanguage) && (OrigLanguage.Lang == null))
                OrigLanguage.Lang = _DefaultLang;
            foreach (Country l in Countries)
            {
                if (l.Lang == null)
                    l.Lang = DefaultLang;
            }
            if ((null != Premiere) && (Premiere.Lang == null))
                Premiere.Lang = _DefaultLang;
            if ((null != LastChance) && (LastChance.Lang == null))
                LastChance.Lang = _DefaultLang;
            // Reviews are processed last. Export calls this method only when DefaultLang is
            // non-null, so through Export no Lang is ever set to null here.
            foreach (Review l in Reviews)
            {
                if (l.Lang == null)
                    l.Lang = DefaultLang;
            }
        }
    }
}
