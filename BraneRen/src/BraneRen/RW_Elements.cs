using System.Collections.Generic;

namespace BraneRen
{
	/// <summary>
	/// Holds one programme's index, detail or subdetail values as plain strings for
	/// IElements&lt;string&gt;, plus the values kept from the previous show.
	/// </summary>
	class RW_Elements : IElements<string>
	{
		/// <summary>
		/// Every backing field starts as "" rather than null, so a fresh instance can be read and
		/// concatenated (and ToString() called on it through reflection) before anything is filled in.
		/// </summary>
		private string m_title = "";
		public string title { get { return m_title; } set { m_title = value; } }

		private string m_titleoriginal = "";
		public string titleoriginal { get { return m_titleoriginal; } set { m_titleoriginal = value; } }

		private string m_titlelanguage = "";
		public string titlelanguage { get { return m_titlelanguage; } set { m_titlelanguage = value; } }

		private string m_showicon = "";
		public string showicon { get { return m_showicon; } set { m_showicon = value; } }

		private string m_director = "";
		public string director { get { return m_director; } set { m_director = value; } }

		private string m_actor = "";
		public string actor { get { return m_actor; } set { m_actor = value; } }

		private string m_presenter = "";
		public string presenter { get { return m_presenter; } set { m_presenter = value; } }

		private string m_producer = "";
		public string producer { get { return m_producer; } set { m_producer = value; } }

		private string m_writer = "";
		public string writer { get { return m_writer; } set { m_writer = value; } }

		private string m_composer = "";
		public string composer { get { return m_composer; } set { m_composer = value; } }

		private string m_commentator = "";
		public string commentator { get { return m_commentator; } set { m_commentator = value; } }

		private string m_rating = "";
		public string rating { get { return m_rating; } set { m_rating = value; } }

		private string m_ratingicon = "";
		public string ratingicon { get { return m_ratingicon; } set { m_ratingicon = value; } }

		private string m_subtitle = "";
		public string subtitle { get { return m_subtitle; } set { m_subtitle = value; } }

		private string m_description = "";
		public string description { get { return m_description; } set { m_description = value; } }

		private string m_category = "";
		public string category { get { return m_category; } set { m_category = value; } }

		private string m_productiondate = "";
		public string productiondate { get { return m_productiondate; } set { m_productiondate = value; } }

		private string m_starrating = "";
		public string starrating { get { return m_starrating; } set { m_starrating = value; } }

		private string m_episode = "";
		public string episode { get { return m_episode; } set { m_episode = value; } }

		private string m_videoaspect = "";
		public string videoaspect { get { return m_videoaspect; } set { m_videoaspect = value; } }

		private string m_videoquality = "";
		public string videoquality { get { return m_videoquality; } set { m_videoquality = value; } }

		private string m_subtitles = "";
		public string subtitles { get { return m_subtitles; } set { m_subtitles = value; } }

		private string m_premiere = "";
		public string premiere { get { return m_premiere; } set { m_premiere = value; } }

		private string m_previousshown = "";
		public string previousshown { get { return m_previousshown; } set { m_previousshown = value; } }

		private string m_url = "";
		public string url { get { return m_url; } set { m_url = value; } }

		private string m_country = "";
		public string country { get { return m_country; } set { m_country = value; } }

		/// <summary>
		/// temp_1 to temp_9 are spare string slots; they are the properties marked EnablePrevious
		/// and TempElement on IElements.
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

		/// <summary>
		/// Values of the previous show, keyed "previous_&lt;part&gt;_&lt;name&gt;" (Scrub.SavePrevious).
		/// A field, not a property, so the reflection over the element properties does not see it.
		/// </summary>
		private Dictionary<string, string> m_previous = new Dictionary<string, string>();

		/// <summary>
		/// Forgets all previous values, as at the start of a channel when there is no previous show.
		/// </summary>
		public void clear_previous() {
			m_previous.Clear();
		}

		/// <summary>
		/// Stores a previous value under its name; a value stored before under that name is replaced.
		/// </summary>
		public void set_previous(string name, string value) {
			m_previous[name] = value;
		}

		/// <summary>
		/// Gives the previous value stored under name, or "" when none is stored (no previous show yet).
		/// </summary>
		public void get_previous(string name, out string value) {
			if (!m_previous.TryGetValue(name, out value)) value = "";
		}
	}
}
