/*
 * Holds the name and layout XML of one saved CRM view, as copied by crm_access.savedquery; both
 * stay null until set.
 */
using System.Collections;

namespace OutBoundCallConfig
{
	/// <summary>
	/// Zusammenfassung für savedquery_list.
	/// </summary>
	public class savedquery_list
	{
		public savedquery_list()
		{
			
			i_savedquery_list=new ArrayList();
		}

       
        private string i_Name;
        public string LayoutXML { get { return i_LayoutXML; }set { i_LayoutXML = value; } }
        private string i_LayoutXML;
		private ArrayList i_savedquery_list;
		public string Name{get{return i_Name;}set{i_Name=value;}}
	}
}
