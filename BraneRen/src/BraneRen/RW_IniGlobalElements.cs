/*
 * Holds nine string lists, exposed as the properties temp_1 to temp_9, and implements
 * IGlobalElements with List<string> as its element type. The constructor fills every public
 * property through reflection, so each list starts empty rather than null.
 */
using System.Collections.Generic;
using System.Reflection;

namespace BraneRen
{
	class RW_IniGlobalElements : IGlobalElements<List<string>>
	{
		private List<string> m_temp_1;
		public List<string> temp_1 { get { return m_temp_1; } set { m_temp_1 = value; } }
    
		private List<string> m_temp_2;
		public List<string> temp_2 { get { return m_temp_2; } set { m_temp_2 = value; } }
    
		private List<string> m_temp_3;
		public List<string> temp_3 { get { return m_temp_3; } set { m_temp_3 = value; } }
    
		private List<string> m_temp_4;
		public List<string> temp_4 { get { return m_temp_4; } set { m_temp_4 = value; } }
    
		private List<string> m_temp_5;
		public List<string> temp_5 { get { return m_temp_5; } set { m_temp_5 = value; } }
    
		private List<string> m_temp_6;
		public List<string> temp_6 { get { return m_temp_6; } set { m_temp_6 = value; } }
    
		private List<string> m_temp_7;
		public List<string> temp_7 { get { return m_temp_7; } set { m_temp_7 = value; } }
    
		private List<string> m_temp_8;
		public List<string> temp_8 { get { return m_temp_8; } set { m_temp_8 = value; } }
    
		private List<string> m_temp_9;
		public List<string> temp_9 { get { return m_temp_9; } set { m_temp_9 = value; } }
    

		/// <summary>
		/// GetProperties returns every public property of the runtime type, subclasses included,
		/// and each one gets its own new list, so no two properties share an instance. Any public
		/// property added here must have a setter and accept a List&lt;string&gt;, or SetValue
		/// throws during construction.
		/// </summary>
		public RW_IniGlobalElements() {
			foreach (PropertyInfo pi in this.GetType().GetProperties()) {
				pi.SetValue(this, new List<string>(), null);
			}
		}
	}
}
