/*
 * Holds one string per element, title through category plus temp_1 to temp_9, and implements
 * IMdbElements with string as its element type. Every backing field is initialized to an empty
 * string, so a new instance returns non-null values from all properties without any constructor
 * code. The property names match RW_IniMdbElements, which stores a Dictionary<int,string[]> under
 * each of the same names.
 */
namespace BraneRen
{
	/// <summary>
	/// This type uses no reflection, unlike the two Ini classes. Its defaults come only from field
	/// initializers, so a new property needs its own initializer or it starts null.
	/// </summary>
	class RW_MdbElements : IMdbElements<string>
	{
		/// <summary>
		/// The setters store whatever is passed, including null. The empty-string default holds
		/// only until a caller assigns a value.
		/// </summary>
		private string m_title = "";
		public string title { get { return m_title; } set { m_title = value; } }

		private string m_subtitle = "";
		public string subtitle { get { return m_subtitle; } set { m_subtitle = value; } }

		private string m_episodetitlelist = "";
		public string episodetitlelist { get { return m_episodetitlelist; } set { m_episodetitlelist = value; } }

		private string m_episode_id = "";
		public string episode_id { get { return m_episode_id; } set { m_episode_id = value; } }

		private string m_episodenumlist = "";
		public string episodenumlist { get { return m_episodenumlist; } set { m_episodenumlist = value; } }

		private string m_episode = "";
		public string episode { get { return m_episode; } set { m_episode = value; } }

		private string m_productiondate = "";
		public string productiondate { get { return m_productiondate; } set { m_productiondate = value; } }

		private string m_actor = "";
		public string actor { get { return m_actor; } set { m_actor = value; } }

		private string m_director = "";
		public string director { get { return m_director; } set { m_director = value; } }

		private string m_starrating = "";
		public string starrating { get { return m_starrating; } set { m_starrating = value; } }

		private string m_starratingvotes = "";
		public string starratingvotes { get { return m_starratingvotes; } set { m_starratingvotes = value; } }

		private string m_commentsummary = "";
		public string commentsummary { get { return m_commentsummary; } set { m_commentsummary = value; } }

		private string m_review = "";
		public string review { get { return m_review; } set { m_review = value; } }

		private string m_plot = "";
		public string plot { get { return m_plot; } set { m_plot = value; } }

		private string m_description = "";
		public string description { get { return m_description; } set { m_description = value; } }

		private string m_showicon = "";
		public string showicon { get { return m_showicon; } set { m_showicon = value; } }

		private string m_category = "";
		public string category { get { return m_category; } set { m_category = value; } }

		/// <summary>
		/// temp_1 to temp_9 follow the same pattern as the named elements. They give nine extra
		/// string slots with the same empty default.
		/// </summary>
		private string m_temp_1 = "";
		public string temp_1 { get { return m_temp_1; } set { m_temp_1 = value; } }
	
		private string m_temp_2 = "";
		public string temp_2 { get { return m_temp_2; } set { m_temp_2 = value; } }
	
		private string m_temp_3 = "";
		public string temp_3 { get { return m_temp_3; } set { m_temp_3 = value; } }
	
		private string m_temp_4 = "";
		public string temp_4 { get { return m_temp_4; } set { m_temp_4 = value; } }
	
		private string m_temp_5 = "";
		public string temp_5 { get { return m_temp_5; } set { m_temp_5 = value; } }
	
		private string m_temp_6 = "";
		public string temp_6 { get { return m_temp_6; } set { m_temp_6 = value; } }
	
		private string m_temp_7 = "";
		public string temp_7 { get { return m_temp_7; } set { m_temp_7 = value; } }
	
		private string m_temp_8 = "";
		public string temp_8 { get { return m_temp_8; } set { m_temp_8 = value; } }
	
		private string m_temp_9 = "";
		public string temp_9 { get { return m_temp_9; } set { m_temp_9 = value; } }
	}
}
