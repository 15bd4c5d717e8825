namespace BraneRen
{
	/// <summary>
	/// Holds the nine global values, temp_1 to temp_9, as plain strings for IGlobalElements&lt;string&gt;.
	/// They are read and written by reflection under the names "global_temp_N".
	/// </summary>
	class RW_GlobalElements : IGlobalElements<string>
	{
		/// <summary>
		/// Every backing field starts as "", so ToString() on a value read by reflection does not
		/// throw before anything is filled in.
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
