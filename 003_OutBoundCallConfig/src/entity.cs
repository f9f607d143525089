/*
 * Holds one CRM entity's metadata as strings, filled by crm_access. The entities method copies
 * names, keys and flags such as "True" or "False". The entityattributes method sets only Name and
 * Displayname on related entities and fills l_entityattributes with their entityattributes
 * objects. The constructor creates that list, so it is non-null unless a caller assigns null. The
 * properties read and write their private fields without checks.
 */
using System.Collections;

namespace OutBoundCallConfig
{
	/// <summary>
	/// Zusammenfassung für entity.
	/// </summary>
	public class entity
	{
		public entity()
		{
			i_entityattributes=new ArrayList();
		}		

		private string i_DisplayName;       
		private string i_Name;
		private string i_DisplayCollectionName;		
		private string i_IsCustomEntity;
		private string i_IsCustomizable;
		private string i_ReportViewName;
		private string i_PrimaryField;
		private string i_PrimaryKey;
        private string i_ObjectTypeCode;
	    private ArrayList i_entityattributes;

        public string DisplayCollectionName { get { return i_DisplayCollectionName; }set { i_DisplayCollectionName = value; } }
        public string IsCustomEntity { get { return i_IsCustomEntity; }set { i_IsCustomEntity = value; } }
        public string IsCustomizable { get { return i_IsCustomizable; }set { i_IsCustomizable = value; } }
        public string ReportViewName { get { return i_ReportViewName; }set { i_ReportViewName = value; } }
        public string PrimaryField { get { return i_PrimaryField; }set { i_PrimaryField = value; } }
        public string PrimaryKey { get { return i_PrimaryKey; }set { i_PrimaryKey = value; } }              

        public ArrayList l_entityattributes
			{
			get{return i_entityattributes;}	
			set{i_entityattributes=value;}
			}		
             
       
		public string Displayname{get{return i_DisplayName;}set{i_DisplayName=value;}}
        public string Name{get{return i_Name;}set{i_Name=value;}}
            public string ObjectTypeCode{get{return i_ObjectTypeCode;}set{i_ObjectTypeCode=value;}}

	}
}
