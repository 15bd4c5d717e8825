/*
 * Keeps, for every programme element, a map from int to a string array, all in one shape so the
 * elements can be handled the same way through IElements. The backing fields have no initializers.
 * The constructor walks the public properties of the runtime type by reflection and sets each one
 * to a new dictionary through its setter, so every property needs a public setter. After
 * construction, callers can add entries to any element's dictionary directly. Each instance owns
 * its own dictionaries and shares no state with other instances.
 */
using System.Collections.Generic;
using System.Reflection;

namespace BraneRen
{
	/// <summary>
	/// Same field names as RW_Elements, but each field maps an int key to a string array (one
	/// entry per siteini scrub line of that element), for IElements&lt;Dictionary&lt;int,string[]&gt;&gt;.
	/// </summary>
	class RW_IniElements : IElements<Dictionary<int,string[]>>
	{
		/// <summary>
		/// The backing fields start out null and become non-null only when the constructor assigns
		/// their properties. A field added here without a matching public property would stay null.
		/// </summary>
		private Dictionary<int,string[]> m_title;
		public Dictionary<int,string[]> title { get { return m_title; } set { m_title = value; } }
    
		private Dictionary<int,string[]> m_titleoriginal;
		public Dictionary<int,string[]> titleoriginal { get { return m_titleoriginal; } set { m_titleoriginal = value; } }
    
		private Dictionary<int,string[]> m_titlelanguage;
		public Dictionary<int,string[]> titlelanguage { get { return m_titlelanguage; } set { m_titlelanguage = value; } }
    
		private Dictionary<int,string[]> m_showicon;
		public Dictionary<int,string[]> showicon { get { return m_showicon; } set { m_showicon = value; } }
    
		private Dictionary<int,string[]> m_director;
		public Dictionary<int,string[]> director { get { return m_director; } set { m_director = value; } }
    
		private Dictionary<int,string[]> m_actor;
		public Dictionary<int,string[]> actor { get { return m_actor; } set { m_actor = value; } }
    
		private Dictionary<int,string[]> m_presenter;
		public Dictionary<int,string[]> presenter { get { return m_presenter; } set { m_presenter = value; } }
    
		private Dictionary<int,string[]> m_producer;
		public Dictionary<int,string[]> producer { get { return m_producer; } set { m_producer = value; } }
    
		private Dictionary<int,string[]> m_writer;
		public Dictionary<int,string[]> writer { get { return m_writer; } set { m_writer = value; } }
    
		private Dictionary<int,string[]> m_composer;
		public Dictionary<int,string[]> composer { get { return m_composer; } set { m_composer = value; } }
    
		private Dictionary<int,string[]> m_commentator;
		public Dictionary<int,string[]> commentator { get { return m_commentator; } set { m_commentator = value; } }
    
		private Dictionary<int,string[]> m_rating;
		public Dictionary<int,string[]> rating { get { return m_rating; } set { m_rating = value; } }
    
		private Dictionary<int,string[]> m_ratingicon;
		public Dictionary<int,string[]> ratingicon { get { return m_ratingicon; } set { m_ratingicon = value; } }
    
		private Dictionary<int,string[]> m_subtitle;
		public Dictionary<int,string[]> subtitle { get { return m_subtitle; } set { m_subtitle = value; } }
    
		private Dictionary<int,string[]> m_description;
		public Dictionary<int,string[]> description { get { return m_description; } set { m_description = value; } }
    
		private Dictionary<int,string[]> m_category;
		public Dictionary<int,string[]> category { get { return m_category; } set { m_category = value; } }
    
		private Dictionary<int,string[]> m_productiondate;
		public Dictionary<int,string[]> productiondate { get { return m_productiondate; } set { m_productiondate = value; } }
    
		private Dictionary<int,string[]> m_starrating;
		public Dictionary<int,string[]> starrating { get { return m_starrating; } set { m_starrating = value; } }
    
		private Dictionary<int,string[]> m_episode;
		public Dictionary<int,string[]> episode { get { return m_episode; } set { m_episode = value; } }
    
		private Dictionary<int,string[]> m_videoaspect;
		public Dictionary<int,string[]> videoaspect { get { return m_videoaspect; } set { m_videoaspect = value; } }
    
		private Dictionary<int,string[]> m_videoquality;
		public Dictionary<int,string[]> videoquality { get { return m_videoquality; } set { m_videoquality = value; } }
    
		private Dictionary<int,string[]> m_subtitles;
		public Dictionary<int,string[]> subtitles { get { return m_subtitles; } set { m_subtitles = value; } }
    
		private Dictionary<int,string[]> m_premiere;
		public Dictionary<int,string[]> premiere { get { return m_premiere; } set { m_premiere = value; } }
    
		private Dictionary<int,string[]> m_previousshown;
		public Dictionary<int,string[]> previousshown { get { return m_previousshown; } set { m_previousshown = value; } }
    
		private Dictionary<int,string[]> m_url;
		public Dictionary<int,string[]> url { get { return m_url; } set { m_url = value; } }
    
		private Dictionary<int,string[]> m_country;
		public Dictionary<int,string[]> country { get { return m_country; } set { m_country = value; } }
    
		/// <summary>
		/// temp_1 to temp_9 are ordinary public properties, so the constructor loop fills them the
		/// same way as the element properties above.
		/// </summary>
		private Dictionary<int,string[]> m_temp_1;
		public Dictionary<int,string[]> temp_1 { get { return m_temp_1; } set { m_temp_1 = value; } }
    
		private Dictionary<int,string[]> m_temp_2;
		public Dictionary<int,string[]> temp_2 { get { return m_temp_2; } set { m_temp_2 = value; } }
    
		private Dictionary<int,string[]> m_temp_3;
		public Dictionary<int,string[]> temp_3 { get { return m_temp_3; } set { m_temp_3 = value; } }
    
		private Dictionary<int,string[]> m_temp_4;
		public Dictionary<int,string[]> temp_4 { get { return m_temp_4; } set { m_temp_4 = value; } }
    
		private Dictionary<int,string[]> m_temp_5;
		public Dictionary<int,string[]> temp_5 { get { return m_temp_5; } set { m_temp_5 = value; } }
    
		private Dictionary<int,string[]> m_temp_6;
		public Dictionary<int,string[]> temp_6 { get { return m_temp_6; } set { m_temp_6 = value; } }
    
		private Dictionary<int,string[]> m_temp_7;
		public Dictionary<int,string[]> temp_7 { get { return m_temp_7; } set { m_temp_7 = value; } }
    
		private Dictionary<int,string[]> m_temp_8;
		public Dictionary<int,string[]> temp_8 { get { return m_temp_8; } set { m_temp_8 = value; } }
    
		private Dictionary<int,string[]> m_temp_9;
		public Dictionary<int,string[]> temp_9 { get { return m_temp_9; } set { m_temp_9 = value; } }
    

		/// <summary>
		/// Every public property of the runtime type gets its own empty dictionary, so none is null
		/// after construction.
		/// </summary>
		public RW_IniElements() {
			// GetProperties() with no binding flags returns the public instance and static
			// properties of the runtime type, including those a subclass adds. Each of these must
			// be writable and of type Dictionary<int,string[]>, because SetValue throws on a
			// property without a setter or of another type. For example, adding a public int
			// property here or in a subclass would make the constructor throw.
			foreach (PropertyInfo pi in this.GetType().GetProperties()) {
				// Each property gets its own new dictionary, so entries added to one element never
				// show up in another. The null index argument is for non-indexed properties.
				pi.SetValue(this, new Dictionary<int,string[]>(), null);
			}
		}
	}
}
