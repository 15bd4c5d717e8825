/*
 * Holds one Dictionary<int,string[]> per element name and implements IMdbElements with that
 * dictionary type, so each element maps integer keys to arrays of strings. The element names match
 * RW_MdbElements, which implements the same interface with one plain string per element. This
 * class holds many string-array entries per element where that class holds a single value. The
 * constructor assigns an empty dictionary to every public property through reflection, so no
 * element is null after construction.
 */
using System.Collections.Generic;
using System.Reflection;

namespace BraneRen
{
	class RW_IniMdbElements : IMdbElements<Dictionary<int,string[]>>
	{
		/// <summary>
		/// The backing fields have no initializers and stay null until the constructor's reflection
		/// loop runs, unlike the string fields of RW_MdbElements, which are set at declaration.
		/// </summary>
		private Dictionary<int,string[]> m_title;
		public Dictionary<int,string[]> title { get { return m_title; } set { m_title = value; } }
    
		private Dictionary<int,string[]> m_subtitle;
		public Dictionary<int,string[]> subtitle { get { return m_subtitle; } set { m_subtitle = value; } }
    
		private Dictionary<int,string[]> m_episodetitlelist;
		public Dictionary<int,string[]> episodetitlelist { get { return m_episodetitlelist; } set { m_episodetitlelist = value; } }
    
		private Dictionary<int,string[]> m_episode_id;
		public Dictionary<int,string[]> episode_id { get { return m_episode_id; } set { m_episode_id = value; } }
    
		private Dictionary<int,string[]> m_episodenumlist;
		public Dictionary<int,string[]> episodenumlist { get { return m_episodenumlist; } set { m_episodenumlist = value; } }
    
		private Dictionary<int,string[]> m_episode;
		public Dictionary<int,string[]> episode { get { return m_episode; } set { m_episode = value; } }
    
		private Dictionary<int,string[]> m_productiondate;
		public Dictionary<int,string[]> productiondate { get { return m_productiondate; } set { m_productiondate = value; } }
    
		private Dictionary<int,string[]> m_actor;
		public Dictionary<int,string[]> actor { get { return m_actor; } set { m_actor = value; } }
    
		private Dictionary<int,string[]> m_director;
		public Dictionary<int,string[]> director { get { return m_director; } set { m_director = value; } }
    
		private Dictionary<int,string[]> m_starrating;
		public Dictionary<int,string[]> starrating { get { return m_starrating; } set { m_starrating = value; } }
    
		private Dictionary<int,string[]> m_starratingvotes;
		public Dictionary<int,string[]> starratingvotes { get { return m_starratingvotes; } set { m_starratingvotes = value; } }
    
		private Dictionary<int,string[]> m_commentsummary;
		public Dictionary<int,string[]> commentsummary { get { return m_commentsummary; } set { m_commentsummary = value; } }
    
		private Dictionary<int,string[]> m_review;
		public Dictionary<int,string[]> review { get { return m_review; } set { m_review = value; } }
    
		private Dictionary<int,string[]> m_plot;
		public Dictionary<int,string[]> plot { get { return m_plot; } set { m_plot = value; } }
    
		private Dictionary<int,string[]> m_description;
		public Dictionary<int,string[]> description { get { return m_description; } set { m_description = value; } }
    
		private Dictionary<int,string[]> m_showicon;
		public Dictionary<int,string[]> showicon { get { return m_showicon; } set { m_showicon = value; } }
    
		private Dictionary<int,string[]> m_category;
		public Dictionary<int,string[]> category { get { return m_category; } set { m_category = value; } }
    

		/// <summary>
		/// temp_1 to temp_9 are typed and filled the same way as the named elements. The
		/// constructor reaches them because it walks all public properties rather than naming each
		/// one.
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
		/// Gives every public property of the runtime type a separate new empty dictionary, so
		/// callers can add keys to any element without a null check. A public property added later
		/// must have a setter and accept Dictionary&lt;int,string[]&gt;, or SetValue throws when an
		/// instance is created.
		/// </summary>
		public RW_IniMdbElements() {
			foreach (PropertyInfo pi in this.GetType().GetProperties()) {
				// The null third argument passes no index values, which holds only while none of
				// the public properties is an indexer.
				pi.SetValue(this, new Dictionary<int,string[]>(), null);
			}
		}
	}
}
