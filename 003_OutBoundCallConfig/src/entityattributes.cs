/*
 * Describes one attribute of a CRM entity, with every metadata value kept as the string that
 * crm_access.entityattributes copies. Three lists hang off it: l_picklist holds picklist options,
 * l_entity holds one entity per related entity of a lookup, customer or owner attribute, and
 * l_entityattributes is a further list. The constructor creates all three, so callers can Add
 * without null checks. DisplayMask stays null on attributes of related entities, which crm_access
 * copies without it.
 */
using System;
using System.Collections;

namespace OutBoundCallConfig
{

	/// <summary>
	/// </summary>
	public class entityattributes
	{
		public entityattributes()
		{
			i_picklist=new ArrayList();
			i_entityattributes=new ArrayList();
			i_entity=new ArrayList();
		}		

        private int i_node;
        public int node { get { return i_node; } set { i_node = value; } }

		private string i_Name; 
        private string i_Type; 
        private string i_DisplayName;
		private string i_DisplayMask; 
		private string i_Description;  
		private string i_IsCustomField;
		private string i_RequiredLevel;
		private string i_ValidForCreate;
		private string i_ValidForRead;
		private string i_ValidForUpdate;
		private string i_DefaultValue;
		private string i_EntityName;
		private ArrayList i_picklist;
		private ArrayList i_entityattributes;
		private ArrayList i_entity;
        public string EntityName { get { return i_EntityName; }set { i_EntityName = value; } }
        public string DisplayMask { get { return i_DisplayMask; }set { i_DisplayMask = value; } }

        public ArrayList l_entity
		{
			get{return i_entity;}	
			set{i_entity=value;}
		}		

		public ArrayList l_entityattributes
			{
			get{return i_entityattributes;}	
			set{i_entityattributes=value;}
			}	

		public ArrayList l_picklist{get{return i_picklist;}set{i_picklist=value;}}		
		public string Name{get{return i_Name;}set{i_Name=value;}}
		public string Type{get{return i_Type;}set{i_Type=value;}}
        public string DisplayName { get { return i_DisplayName; } set { i_DisplayName = value; } }
        
        public string Description { get { return i_Description; }set { i_Description = value; } }
        public string IsCustomField { get { return i_IsCustomField; }set { i_IsCustomField = value; } }
        public string RequiredLevel { get { return i_RequiredLevel; }set { i_RequiredLevel = value; } }
        public string ValidForCreate { get { return i_ValidForCreate; }set { i_ValidForCreate = value; } }
        public string ValidForRead { get { return i_ValidForRead; }set { i_ValidForRead = value; } }
        public string ValidForUpdate { get { return i_ValidForUpdate; }set { i_ValidForUpdate = value; } }
        public string DefaultValue { get { return i_DefaultValue; }set { i_DefaultValue = value; } }
        
	}
}
