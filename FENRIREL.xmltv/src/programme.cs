using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using FENRIREL.timezone;

namespace FENRIREL.xmltv
{
    /// <summary>
    /// One programme element for each programme. 
    /// If the programme has no stop time then it shall be completed when the next programme begins, 
    /// stop="20090102230000 -0500" start="20090102220000 -0500" 
    /// </summary>
    public class programme : BaseXmltv_Super
    {
        private string ?_DefaultLang;
        private XmltvDateTime? _Start;
        private XmltvDateTime? _Stop;
        private string? _pdc_start;
        private string? _vps_start;
        private string? _showview;
        private string? _videoplus;
        private string? _channel;
        private string? _clumpidx;

        /// <summary>
        /// List of titles of the programme (prefer textual titles for Electronic Program Guide usage, graphic channel logos could be provided for host 'channel' element)
        /// </summary>
        public List<Title>? Titles;

        /// <summary>
        /// (Secondary titles, for example episode name)
        /// </summary>
        public List<SubTitle>? SubTitles;

        /// <summary>
        /// Description list for to the Programme. (Summary, series description, plot, etc.  Multiple ‘desc’ elements may be provided for different languages)
        /// </summary>
        public List<Description>? Descriptions;

        /// <summary>
        /// Credits 
        /// </summary>
        public Credits? Credits;

        private date? _date;


        /// <summary>
        /// List of categories
        /// </summary>
        public List<Category>? Categories;

        public List<Keyword>? Keywords;

        private Language? _Language;
        private OrigLanguage? _OrigLanguage;
        private Length? _Length;

        /// <summary>
        /// List of icons
        /// </summary>
        public List<Icon>? Icons;

        /// <summary>
        /// List of URLs
        /// </summary>
        public List<Url>? Urls;

        /// <summary>
        /// List of countries
        /// </summary>
        public List<Country>? Countries;

        /// <summary>
        /// List of episodes numeros
        /// </summary>
        public List<EpisodeNum>? EpisodeNums;

        private Video? _Video;

        private Audio? _Audio;

        private PreviouslyShown? _PreviouslyShown;

        private Premiere? _Premiere;

        private LastChance? _LastChance;

        private New? _New;

        /// <summary>
        /// List of subtitles
        /// </summary>
        public List<Subtitles>? Subtitles;

        /// <summary>
        /// Rating list
        /// </summary>
        public List<Rating>? Ratings;

        /// <summary>
        /// StarRating list
        /// </summary>
        public List<StarRating>? StarRatings; 

        /// <summary>
        /// Review list
        /// </summary>
        public List<Review>? Reviews;

        /// <summary>
        /// Set the defaut language for Title / Description / Categories
        /// </summary>
        public string? DefaultLang { 
            set{
                _DefaultLang=value;
            }
            get
            {
                return _DefaultLang;
            } 
        }

        /// <summary>
        /// Start time (with optional timezone) (mandatory)
        /// </summary>
        public XmltvDateTime? Start { 
            set{ 
                _Start=value;
            }
            get{ 
                return _Start; 
            } 
        }

        /// <summary>
        /// Stop time (with optional timezone)
        /// </summary>
        public XmltvDateTime? Stop { 
            set{ 
                _Stop=value;
            }
            get{ 
                return _Stop; 
            } 
        }

        /// <summary>
        /// For alternative indexing. https://en.wikipedia.org/wiki/Program_Delivery_Control
        /// </summary>
        public string? PdcStart { 
            set{ 
                _pdc_start=value;
            }
            get{ 
                return _pdc_start; 
            } 
        }

        /// <summary>
        /// For alternative indexing. https://en.wikipedia.org/wiki/Video_Programming_System
        /// </summary>
        public string? VpsStart {
            set { 
                _vps_start = value; 
            }
            get {
                return _vps_start; 
            }
        }

        /// <summary>
        /// For alternative timing information. https://en.wikipedia.org/wiki/ShowView
        /// </summary>
        public string? Showview {
            set { 
                _showview = value; 
            }
            get {
                return _showview; 
            }
        }

        /// <summary>
        /// For alternative timing information. https://en.wikipedia.org/wiki/Videoplus
        /// </summary>
        public string? Videoplus {
            set { 
                _videoplus = value; 
            }
            get {
                return _videoplus; 
            }
        }

        /// <summary>
        /// Channel (corresponding to id of channel element); 
        /// if the corrigendum attribute is present, it indicates what the actual channel string of the programme element was (with an invalid format) 
        /// and the channel attribute must be the correct actual channel ID (created as an alias if needed).
        /// </summary>
        public string? Channel {
            set { 
                _channel = value; 
            }
            get {
                return _channel; 
            }
        }

        /// <summary>
        /// Serial id to help distinguishing programmes with the same channel and start attributes (e.g. when a programme is started over).
        /// </summary>
        public string? Clumpidx {
            set { 
                _clumpidx = value; 
            }
            get {
                return _clumpidx; 
            }
        }

        /// <summary>
        /// Release date.
        /// </summary>
        public date ?date
        {
            set { 
                _date=value; 
            }
            get {
                return _date; 
            }
        }

        /// <summary>
        /// Spoken language
        /// </summary>
        public Language? Language
        {
            set { 
                _Language=value; 
            }
            get {
                return _Language; 
            }
        }


        /// <summary>
        /// Original spoken language
        /// </summary>
        public OrigLanguage? OrigLanguage
        {
            set { 
                _OrigLanguage=value; 
            }
            get {
                return _OrigLanguage; 
            }
        }

        /// <summary>
        /// Programme length
        /// </summary>
        public Length? Length
        {
            set { 
                _Length=value; 
            }
            get {
                return _Length; 
            }
        }

        /// <summary>
        /// Video flags
        /// </summary>
        public Video? Video
        {
            set{
                _Video=value;
            }
            get{
                return _Video;
            }
        }

        /// <summary>
        /// Audio Flags
        /// </summary>
        public Audio? Audio
        {
            set{
                _Audio=value;
            }
            get{
                return _Audio;
            }
        }
        
        /// <summary>
        /// The ‘previously-shown’ flag is optionally used to imply that the programme has been shown before and the default presumption of EPGs will be that this is a repeat. 
        /// If programme has been shown before given omit channel attribute if previous time was on the same channel as now. 
        /// If no ‘start’ it means that the show has been shown somewhere before, but it is unknown when. If this element is present, but with no attributes, it means we know it has been shown before (on an unknown channel).
        /// </summary>
        public PreviouslyShown? PreviouslyShown
        {
            set{
                _PreviouslyShown=value;
            }
            get{
                return _PreviouslyShown;
            }
        }

        /// <summary>
        /// The ‘premiere’ tag is used if this is the first time that the programme has been shown. This could be the first episode of a series, or the first screening of a movie etc.
        /// </summary>
        public Premiere? Premiere
        {
            set{
                _Premiere=value;
            }
            get{
                return _Premiere;
            }
        }

        /// <summary>
        /// The ‘last-chance’ tag indicates that this is the last chance to see this episode of a series. 
        /// This may be because after this point the series will be repeated, or be off air for the summer etc. 
        /// If this programme is part of a series, then using this tag to indicate that the service will not be available in the future may be better than omitting all episodes.
        /// </summary>
        public LastChance? LastChance
        {
            set{
                _LastChance=value;
            }
            get{
                return _LastChance;
            }
        }

        /// <summary>
        /// The ‘new’ flag is used to signify a new programme. This could be used if the programme is a new series on the programme provider. 
        /// </summary>
        public New? New
        {
            set{
                _New=value;
            }
            get{
                return _New;
            }
        }

        /// <summary>
        /// Checks if an attribute is supported by this element
        /// </summary>
        /// <returns>list of attributes supported for element programme</returns>
        public new static List<string> SupportedAttributes()
        {
            return new List<string>( [ AttributesName.start, AttributesName.stop, AttributesName.pdcstart,AttributesName.vpsstart, 
                                        AttributesName.showview, AttributesName.videoplus, AttributesName.cluimpidx ] );
        }

        /// <summary>
        /// Default constructor implementation
        /// </summary>
        public programme() : base(ElementsName.programme, new List<string> {
                                                                        AttributesName.start,
                                                                        AttributesName.stop,
                                                                        AttributesName.pdcstart,
                                                                        AttributesName.vpsstart,
                                                                        AttributesName.showview,
                                                                        AttributesName.videoplus,
                                                                        AttributesName.channel,
                                                                        AttributesName.cluimpidx,
                                                                            }) {
            Import(null);
        }

        /// <summary>
        /// Import function from the XmlElement
        /// </summary>
        /// <param name="el">Xmlelement imported</param>
        public programme(XmlElement el) : base(ElementsName.programme,  new List<string>{ 
                                                                                        AttributesName.start,
                                                                                        AttributesName.stop,
                                                                                        AttributesName.pdcstart,
                                                                                        AttributesName.vpsstart,
                                                                                        AttributesName.showview,
                                                                                        AttributesName.videoplus,
                                                                                        AttributesName.channel,
                                                                                        AttributesName.cluimpidx,
                                                                                        }, el) {
            Import(el);
        }

        /// <summary>
        /// Every list is reset and every single element cleared first, so importing a second time
        /// never mixes old and new content. With no element, the object is left empty with Start,
        /// Stop and Channel unchanged.
        /// </summary>
        public void Import(XmlElement? el = null)
        {
            Titles = new List<Title>();
            SubTitles = new List<SubTitle>();
            Descriptions = new List<Description>();
            Credits = new Credits(null);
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
            Premiere=null;
            LastChance = null;
            New = null;
            Subtitles = new List<Subtitles>();
            Ratings = new List<Rating>(); 
            StarRatings = new List<StarRating>();
            Reviews = new List<Review>();
            if (el == null) return;
            // Start and channel are read with the indexer, so a programme element without either
            // attribute fails here instead of yielding null, while the other attributes are
            // optional.
            Start=new XmltvDateTime(Attributes[AttributesName.start]);
            // Both times get the default zone of the timezone database after parsing, whatever
            // offset the listing text carried; SetTimezone can change it later.
            Start.SetTimezone(FENRIREL.timezone.TimeZones.Database.GetZone(FENRIREL.timezone.TimeZones.Database.Default));
            Stop=new XmltvDateTime(GetAttribute(AttributesName.stop));
            Stop.SetTimezone(FENRIREL.timezone.TimeZones.Database.GetZone(FENRIREL.timezone.TimeZones.Database.Default));
            PdcStart=GetAttribute(AttributesName.pdcstart);
            VpsStart=GetAttribute(AttributesName.vpsstart);
            Showview=GetAttribute(AttributesName.showview);
            Videoplus=GetAttribute(AttributesName.videoplus);
            Channel=Attributes[AttributesName.channel];
            // Clumpidx is read from the XML element itself, not from Attributes, so it yields an
            // empty string rather than null when absent.
            Clumpidx=el.GetAttribute(AttributesName.cluimpidx);

            foreach (XmlElement e in el.SelectNodes(NodesPath.Title)) { Titles.Add(new Title(e)); }
            foreach (XmlElement e in el.SelectNodes(NodesPath.SubTitle)) { SubTitles.Add(new SubTitle(e)); }
            foreach (XmlElement e in el.SelectNodes(NodesPath.Description)) { Descriptions.Add(new Description(e)); }
            // Only the last credits element is kept if several are present, since each one
            // replaces the previous object.
            foreach (XmlElement e in el.SelectNodes(NodesPath.Credits)) { Credits = new Credits(e); }
            XmlElement? ael;
            ael = (XmlElement?)el.SelectSingleNode(NodesPath.date);
            // date, language, original language, length, video, audio, premiere and last-chance
            // objects are created even when the child element is missing, with a null element
            // passed in; previously-shown and new are only created when present.
            date = new date(ael);
            foreach (XmlElement e in el.SelectNodes(NodesPath.Category)) { Categories.Add(new Category(e)); }
            foreach (XmlElement e in el.SelectNodes(NodesPath.keyword)) { Keywords.Add(new Keyword(e)); }
            ael = (XmlElement?)el.SelectSingleNode(NodesPath.Language);
            Language = new Language(ael);
            ael = (XmlElement?)el.SelectSingleNode(NodesPath.OrigLanguage);
            OrigLanguage = new OrigLanguage(ael);
            ael = (XmlElement?)el.SelectSingleNode(NodesPath.Length);
            Length = new Length(ael);
            foreach (XmlElement e in el.SelectNodes(NodesPath.Icon)) { Icons.Add(new Icon(e)); }
            foreach (XmlElement e in el.SelectNodes(NodesPath.Url)) { Urls.Add(new Url(e)); }
            foreach (XmlElement e in el.SelectNodes(NodesPath.Country)) { Countries.Add(new Country(e)) ; }
            foreach (XmlElement e in el.SelectNodes(NodesPath.EpisodeNum)) { EpisodeNums.Add(new EpisodeNum(e)); }
            ael = (XmlElement?)el.SelectSingleNode(NodesPath.Video);
            Video = new Video(ael);
            ael = (XmlElement?)el.SelectSingleNode(NodesPath.Audio);
            Audio = new Audio(ael);
            ael = (XmlElement?)el.SelectSingleNode(NodesPath.previouslyshown);
            if (ael!=null)
                PreviouslyShown = new PreviouslyShown(ael);
            ael = (XmlElement?)el.SelectSingleNode(NodesPath.premiere);
            Premiere = new Premiere(ael);
            ael = (XmlElement?)el.SelectSingleNode(NodesPath.lastchance);
            LastChance = new LastChance(ael);
            ael = (XmlElement?)el.SelectSingleNode(NodesPath.newx);
            if(ael!=null) 
                New = new New(ael);
            foreach (XmlElement e in el.SelectNodes(NodesPath.subtitles)) { Subtitles.Add(new Subtitles(e)); }
            foreach (XmlElement e in el.SelectNodes(NodesPath.rating)) { Ratings.Add(new Rating(e)); }
            foreach (XmlElement e in el.SelectNodes(NodesPath.starrating)) { StarRatings.Add(new StarRating(e)); }
            foreach (XmlElement e in el.SelectNodes(NodesPath.review)) { Reviews.Add(new Review(e)); }
        }

        /// <summary>
        /// Method to export an XML Entity
        /// </summary>
        /// <param name="iDoc">the document used for xml operation</param>
        /// <returns>Exporte XmlElement of current object</returns>
        public XmlElement Export(XmlDocument? iDoc = null)
        {
            // The base export writes the element before the defaults and duplicate removal below;
            // the attributes and children are added afterwards in the fixed order of the listing
            // format.
            XmlElement e = Export(iDoc, null);
            if (DefaultLang != null) {
                // Languages are filled before MakeDistinct so that two entries differing only by a
                // missing language become equal and one is removed.
                ApplyDefautlLanguage(DefaultLang);
            }
            MakeDistinct();
            // Start is written with no null check, so a programme must have Start set before
            // export.
            e.SetAttribute(AttributesName.start, Start.ToString());
            if (Stop != null && !string.IsNullOrEmpty(Stop.ToString()))
                e.SetAttribute(AttributesName.stop, Stop.ToString());
            if( !string.IsNullOrEmpty(PdcStart))
                e.SetAttribute(AttributesName.pdcstart, PdcStart);
            if (!string.IsNullOrEmpty(VpsStart))
                e.SetAttribute(AttributesName.vpsstart, VpsStart);
            if (!string.IsNullOrEmpty(Showview))
                e.SetAttribute(AttributesName.showview, Showview);
            if (!string.IsNullOrEmpty(Videoplus))
                e.SetAttribute(AttributesName.videoplus, Videoplus);
            // Channel is always written, even when null or empty.
            e.SetAttribute(AttributesName.channel, Channel);
            if (!string.IsNullOrEmpty(Clumpidx))
                e.SetAttribute(AttributesName.cluimpidx, Clumpidx);

            foreach (Title? item in Titles)
            {
                XmlElement? xe = item.Export(e.OwnerDocument);
                if (xe != null) { e.AppendChild(xe); }
            }

            foreach (SubTitle? item in SubTitles)
            {
                XmlElement? xe = item.Export(e.OwnerDocument);
                if (xe != null ) { e.AppendChild(xe); }
            }

            foreach (Description? item in Descriptions)
            {
                XmlElement? xe = item.Export(e.OwnerDocument);
                if (xe != null) { e.AppendChild(xe); }
            }

            // Credits is exported only when it holds at least one entry, so an empty credits
            // element never appears.
            if (Credits.Count>0) { 
                XmlElement? xe = Credits.Export(e.OwnerDocument);
                if (xe != null) { e.AppendChild(xe); }
            }
            
            if (date != null) {
                XmlElement? xe = date.Export(e.OwnerDocument);
                if (xe != null) { e.AppendChild(xe); }
            }

            foreach (Category? item in Categories)
            {
                XmlElement? xe = item.Export(e.OwnerDocument);
                if (xe != null) { e.AppendChild(xe); }
            }

            foreach (Keyword? item in Keywords)
            {
                XmlElement? xe = item.Export(e.OwnerDocument);
                if (xe != null) { e.AppendChild(xe); }
            }

            if (Language != null) {
                XmlElement? xe = Language.Export(e.OwnerDocument);
                if (xe != null) { e.AppendChild(xe); }
            }
            if (OrigLanguage != null) {
                XmlElement? xe = OrigLanguage.Export(e.OwnerDocument);
                if (xe != null) { e.AppendChild(xe); }
            }
            if (Length != null) {
                XmlElement? xe = Length.Export(e.OwnerDocument);
                if (xe != null) { e.AppendChild(xe); }
            }

            foreach (Icon? item in Icons)
            {
                XmlElement? xe = item.Export(e.OwnerDocument);
                if (xe != null) { e.AppendChild(xe); }
            }

            foreach (Url? item in Urls)
            {
                XmlElement? xe = item.Export(e.OwnerDocument);
                if (xe != null) { e.AppendChild(xe); }
            }

            foreach (Country? item in Countries)
            {
                XmlElement? xe = item.Export(e.OwnerDocument);
                if (xe != null) { e.AppendChild(xe); }
            }
            foreach (EpisodeNum? item in EpisodeNums)
            {
                XmlElement? xe = item.Export(e.OwnerDocument);
                if (xe != null) { e.AppendChild(xe); }
            }

            if (Video != null) {
                XmlElement? xe = Video.Export(e.OwnerDocument);
                if (xe != null) { e.AppendChild(xe); }
            }
            if (Audio != null) {
                XmlElement? xe = Audio.Export(e.OwnerDocument);
                if (xe != null) { e.AppendChild(xe); }
            }
            if (PreviouslyShown != null) {
                XmlElement? xe = PreviouslyShown.Export(e.OwnerDocument);
                if (xe != null) { e.AppendChild(xe); }
            }
            if (Premiere != null) {
                // Premiere uses ExportBool, unlike last-chance which uses Export.
                XmlElement? xe = Premiere.ExportBool(e.OwnerDocument);
                if (xe != null) { e.AppendChild(xe); }
            }
            if (LastChance != null) {
                XmlElement? xe = LastChance.Export(e.OwnerDocument);
                if (xe != null) { e.AppendChild(xe); }

            }
            // A New with no text is still passed to its own Export, since the flag is meant as an
            // empty element.
            if (New != null) {
                XmlElement? xe = New.Export(e.OwnerDocument);
                if (xe != null) { e.AppendChild(xe); }

            }
            foreach (Subtitles? item in Subtitles)
            {
                XmlElement? xe = item.Export(e.OwnerDocument);
                if (xe != null) { e.AppendChild(xe); }
            }

            foreach (Rating? item in Ratings)
            {
                XmlElement? xe = item.Export(e.OwnerDocument);
                if (xe != null) { e.AppendChild(xe); }
            }

            foreach (StarRating? item in StarRatings)
            {
                XmlElement? xe = item.Export(e.OwnerDocument);
                if (xe != null) { e.AppendChild(xe); }
            }
            foreach (Review? item in Reviews)
            {
                XmlElement? xe = item.Export(e.OwnerDocument);
                if (xe != null) { e.AppendChild(xe); }
            }
            return e;
        }
        

        /// <summary>
        /// timezone default settter,  propagates to Times XmltvDateTime or current programme
        /// </summary>
        /// <param name="zone">timezone zone struture</param>
        public void SetTimezone(TimeZones.Zone zone) { 
            // Both Start and Stop must be set before calling this.
            Start.SetTimezone(zone);
            Stop.SetTimezone(zone);
        }
        /// <summary>
        /// a new syntax to clean up XMLTV is introduced by the distinct option, allow the persistence of multi-language data
        /// </summary>
        public void MakeDistinct()
        {
            // Each list is rebuilt through Distinct with the element type's default equality, so
            // duplicates are removed only as far as those types define equality; order of first
            // appearance is kept.
            Titles=Titles.Distinct().ToList();
            SubTitles=SubTitles.Distinct().ToList();
            Descriptions=Descriptions.Distinct().ToList();
            Credits.MakeDistinct();
            Categories= Categories.Distinct().ToList();
            Keywords = Keywords.Distinct().ToList();
            Icons=Icons.Distinct().ToList();
            Urls=Urls.Distinct().ToList();
            Countries=Countries.Distinct().ToList();
            EpisodeNums=EpisodeNums.Distinct().ToList();
            Subtitles=Subtitles.Distinct().ToList();
            Ratings=Ratings.Distinct().ToList();
            StarRatings=StarRatings.Distinct().ToList();
            Reviews=Reviews.Distinct().ToList();
        }

        /// <summary>
        /// Apply default language for elements that don't have it
        /// </summary>
        /// <param name="lang">string as default language</param>
        public void ApplyDefautlLanguage(string lang) {
            // Only entries with a null language are changed; an entry with any language, even an
            // empty one, keeps it.
            foreach (Title title in Titles)
            {
                if (title.Lang == null)
                { title.Lang = DefaultLang; }
            }
            foreach (SubTitle subTitle in SubTitles)
            {
                if (subTitle.Lang == null)
                { subTitle.Lang = DefaultLang; }
            }
            foreach (Description description in Descriptions)
            {
                if (description.Lang == null)
                { description.Lang = DefaultLang; }
            }
            foreach (Category category in Categories)
            {
                if (category.Lang == null)
                { category.Lang = DefaultLang; }
            }
            foreach (Keyword keyword in Keywords)
            {
                if (keyword.Lang == null)
                { keyword.Lang = DefaultLang; }
            }
            if (Language != null)
                if (Language.Lang == null)
                { Language.Lang = _DefaultLang; }
            if (OrigLanguage != null)
                if (OrigLanguage.Lang == null)
                { OrigLanguage.Lang = _DefaultLang; }
            foreach (Country country in Countries)
            {
                if (country.Lang == null)
                    { country.Lang = DefaultLang; } 
            }
            if (Premiere != null)
                if (Premiere.Lang == null)
                { Premiere.Lang = _DefaultLang; }
            if (LastChance != null)
                if (LastChance.Lang == null)
                { LastChance.Lang = _DefaultLang; }
            foreach (Review review in Reviews)
            {
                if (review.Lang == null)
                { review.Lang = DefaultLang; }
            }
        }

    }
}
