/*
 * Lets a user choose which CRM entities get a toolbar button for the outbound-call page, then adds
 * those buttons to the CRM isv.config XML file or removes them. The constructor reads paths and
 * the first-install flag from the registry. Set_up_Load then fetches the entity list through
 * crm_access and fills the DataWindow. It pre-ticks rows, first from first-install defaults and
 * then, in f_readisvsettings, from buttons already in isv.config. OK runs f_changeisvconfig, which
 * backs the file up, edits each entity's ToolBar and saves. Both XML routines find "our" buttons
 * by a Url ending in is_url, and treat a "show" value of 0 as ticked. Every step logs to
 * install.log through f_debug.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using Sybase.DataWindow;
using System.Data;
using System.Xml;
using System.IO;
using Microsoft.Win32;
using System.Text;
using ALVORIA.TI.TAPI2CallOut.Controller;

namespace OutBoundCallConfig
{
	/// <summary>
	/// The setup form. It only works after the string[] constructor has run, because that
	/// constructor calls InitializeComponent. Set_up_Load fills the list, and btnOk_Click applies
	/// the choices to isv.config.
	/// </summary>
	public class Set_up : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Button button1;
		public System.Windows.Forms.TextBox tb_name;
		public System.Windows.Forms.CheckBox cbx_change;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label label8;
		private Sybase.DataWindow.DataWindowControl dw_entitylist;
        private TabControl tabControl1;
        private TabPage tabPage1;
        private System.Data.DataSet dataSet1;
        private System.Data.DataTable dataTable1;
        private System.Data.DataColumn dataColumn1;
        private System.Data.DataColumn dataColumn2;
        private System.Data.DataColumn dataColumn3;
        private System.Data.DataColumn dataColumn4;
	
		/// <summary>
		/// The suffix that marks a toolbar button as one of ours. Buttons are matched by a Url that
		/// ends with it, compared without regard to case, so the relative Web URL and the absolute
		/// Outlook URL both match.
		/// </summary>
		string is_url   = "/OutBoundCall/CallOut.aspx";
		string is_picture = "/OutBoundCall/PHONE01.GIF";
		/// <summary>
		/// Full path of isv.config. It starts as the default passed by the chained constructor and
		/// is replaced by the registry value "isvconfig" when the key exists.
		/// </summary>
		public string  isvconfig_path = "";
		/// <summary>
		/// The folder where install.log is written. The string[] constructor sets it to the
		/// executable's folder, and Set_up_Load takes the .pbl library from it.
		/// </summary>
		public string  installdir = "";
		public string  is_isvconfig = "";

		DataSet myDS    = new DataSet();
		/// <summary>
		/// Registry value "path": the folder holding urllist.xml and fields.xml. It stays "" when
		/// the registry key is missing, so those files are then looked up relative to the current
		/// directory.
		/// </summary>
		string is_path = "";
		/// <summary>
		/// Compared with "true" in Set_up_Load, ignoring case, to pre-tick four standard entities.
		/// OK writes "false" back to the registry.
		/// </summary>
		string is_firstinstall = "";
		int    OldIndex = -1;
		/// <summary>
		/// Created in Set_up_Load. Only its entities(false) result is used here.
		/// </summary>
		crm_access lcrmaccess = null;
		/// <summary>
		/// Only stores the two paths; it does not build the controls. The string[] constructor
		/// chains here and then calls InitializeComponent.
		/// </summary>
		public Set_up(string a_installdir,string a_isvconfig_path)
		{
			isvconfig_path = a_isvconfig_path;
			installdir     = a_installdir;

		}
		/// <summary>
		/// Starts from the hard-coded defaults and overrides them from
		/// HKLM\Software\&lt;registryroot&gt;\OutBoundCall if that key exists. A missing
		/// "isvconfig" or "path" value makes ToString throw. The catch then shows the message and
		/// closes the form before InitializeComponent has run.
		/// </summary>
		public Set_up(string[] arg) : this("C:\\", @"C:\CRMWeb\_Resources\isv.config.xml")
		{
			try
			{
				
				//detect path:
				RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"Software\" + RessourceController.GetRessourceString("registryroot") + @"\OutBoundCall",false);
				// Without the key, the constructor defaults stay, is_path and is_firstinstall stay
				// "", and no row is pre-ticked on load.
				if (rk!=null)
				{
					// Opened read-only (false above), which is enough here. btnOk_Click reopens
					// the key writable to store firstinstall.
					isvconfig_path = rk.GetValue("isvconfig").ToString();
					// The executable's folder: "C:\Tools\OutBoundCallConfig.exe" gives "C:\Tools".
					installdir = Path.GetDirectoryName(Application.ExecutablePath);
					is_path    = rk.GetValue("path").ToString();
					// A missing firstinstall value counts as "true", so the standard entities are
					// pre-ticked on a first run.
					is_firstinstall  = rk.GetValue("firstinstall","true").ToString();


				}

				// Called inside the try, so a registry failure above skips it, and the form is
				// closed without controls.
				InitializeComponent();
			}
			catch (System.Exception e)
			{
			
				// The InnerException is appended as its ToString text, so any nested error shows
				// as well.
				MessageBox.Show("Error :" + e.Message + "\r\n" + e.InnerException,"Telephone Integration Config Error");
				this.Close();
			
			}
			
		}
		/// <summary>
		/// Standard form disposal. components stays null in this form, so only base.Dispose does
		/// any work.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		// Required designer variable.
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Builds the controls. cbx_change starts checked but is hidden, so OK always takes the
		/// isv.config-changing path unless code elsewhere changes the box. The LibraryList and
		/// DataWindowObject set here are replaced in Set_up_Load.
		/// </summary>
		private void InitializeComponent()
		{
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Set_up));
            this.btnOk = new System.Windows.Forms.Button();
            this.button1 = new System.Windows.Forms.Button();
            this.tb_name = new System.Windows.Forms.TextBox();
            this.cbx_change = new System.Windows.Forms.CheckBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.dw_entitylist = new Sybase.DataWindow.DataWindowControl();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.dataSet1 = new System.Data.DataSet();
            this.dataTable1 = new System.Data.DataTable();
            this.dataColumn1 = new System.Data.DataColumn();
            this.dataColumn2 = new System.Data.DataColumn();
            this.dataColumn3 = new System.Data.DataColumn();
            this.dataColumn4 = new System.Data.DataColumn();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataSet1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataTable1)).BeginInit();
            this.SuspendLayout();
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(240, 396);
            this.btnOk.Name = "btnOk";
            this.btnOk.TabIndex = 25;
            this.btnOk.Text = "OK";
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // button1
            // 
            this.button1.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button1.Location = new System.Drawing.Point(324, 396);
            this.button1.Name = "button1";
            this.button1.TabIndex = 24;
            this.button1.Text = "Cancel";
            this.button1.Click += new System.EventHandler(this.button1_Click_1);
            // 
            // tb_name
            // 
            this.tb_name.Location = new System.Drawing.Point(132, 128);
            this.tb_name.Name = "tb_name";
            this.tb_name.Size = new System.Drawing.Size(128, 20);
            this.tb_name.TabIndex = 17;
            this.tb_name.Text = "Call Number";
            // 
            // cbx_change
            // 
            this.cbx_change.Checked = true;
            this.cbx_change.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbx_change.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            this.cbx_change.Location = new System.Drawing.Point(4, 104);
            this.cbx_change.Name = "cbx_change";
            this.cbx_change.Size = new System.Drawing.Size(260, 24);
            this.cbx_change.TabIndex = 21;
            this.cbx_change.Text = "Yes, please change the isv.config for me";
            this.cbx_change.CheckedChanged += new System.EventHandler(this.cbx_change_CheckedChanged);
            this.cbx_change.Visible = false;
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(4, 68);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(380, 36);
            this.label4.TabIndex = 28;
            this.label4.Text = "But if you do so you do it of your own risk. Make sure that you have done a copy " +
                "of your current isv.config! For more Information see Documentation.";
            // 
            // label6
            // 
            this.label6.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.label6.Location = new System.Drawing.Point(4, 48);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(376, 20);
            this.label6.TabIndex = 27;
            this.label6.Text = "This program can change the isv.config for you to add the new Button.";
            // 
            // label7
            // 
            this.label7.BackColor = System.Drawing.Color.White;
            this.label7.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            this.label7.Location = new System.Drawing.Point(0, 0);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(420, 44);
            this.label7.TabIndex = 26;
            this.label7.Text = "   Changing the isv.config?";
            this.label7.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label8
            // 
            this.label8.Location = new System.Drawing.Point(8, 132);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(112, 16);
            this.label8.TabIndex = 29;
            this.label8.Text = "Name of the Button:";
            // 
            // dw_entitylist
            // 
            this.dw_entitylist.DataWindowObject = "d_entitylist";
            this.dw_entitylist.Icon = ((System.Drawing.Icon)(resources.GetObject("dw_entitylist.Icon")));
            this.dw_entitylist.LibraryList = @"C:\Inetpub\wwwroot\OutBoundCall\SetupISVConfig\bin\Release\OutBoundCall.pbl";
            this.dw_entitylist.Location = new System.Drawing.Point(4, 156);
            this.dw_entitylist.Name = "dw_entitylist";
            this.dw_entitylist.ScrollBars = Sybase.DataWindow.DataWindowScrollBars.Both;
            this.dw_entitylist.Size = new System.Drawing.Size(384, 196);
            this.dw_entitylist.TabIndex = 30;
            this.dw_entitylist.Text = "dataWindowControl1";
            this.dw_entitylist.ItemChanged += new Sybase.DataWindow.ItemChangedEventHandler(this.dw_entitylist_ItemChanged);
            this.dw_entitylist.ButtonClicked += new Sybase.DataWindow.ButtonClickedEventHandler(this.dw_entitylist_ButtonClicked);
            this.dw_entitylist.Click += new System.EventHandler(this.dw_entitylist_Click);
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Location = new System.Drawing.Point(4, 4);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(400, 384);
            this.tabControl1.TabIndex = 31;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.label6);
            this.tabPage1.Controls.Add(this.label4);
            this.tabPage1.Controls.Add(this.label7);
            this.tabPage1.Controls.Add(this.cbx_change);
            this.tabPage1.Controls.Add(this.label8);
            this.tabPage1.Controls.Add(this.tb_name);
            this.tabPage1.Controls.Add(this.dw_entitylist);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Size = new System.Drawing.Size(392, 358);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "isv.config";
            // 
            // dataSet1
            // 
            this.dataSet1.DataSetName = "NewDataSet";
            this.dataSet1.Locale = new System.Globalization.CultureInfo("de-AT");
            this.dataSet1.Tables.AddRange(new System.Data.DataTable[] {
            this.dataTable1});
            // 
            // dataTable1
            // 
            this.dataTable1.Columns.AddRange(new System.Data.DataColumn[] {
            this.dataColumn1,
            this.dataColumn2,
            this.dataColumn3,
            this.dataColumn4});
            this.dataTable1.TableName = "entities";
            // 
            // dataColumn1
            // 
            this.dataColumn1.ColumnName = "Name";
            // 
            // dataColumn2
            // 
            this.dataColumn2.ColumnName = "Displayname";
            // 
            // dataColumn3
            // 
            this.dataColumn3.ColumnName = "primarykey";
            // 
            // dataColumn4
            // 
            this.dataColumn4.ColumnName = "primaryfield";
            // 
            // Set_up
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.button1;
            this.ClientSize = new System.Drawing.Size(418, 424);
            this.ControlBox = false;
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.btnOk);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "Set_up";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Telephone Integration Server Config";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.Set_up_Load);
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataSet1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataTable1)).EndInit();
            this.ResumeLayout(false);

			

		}
	 #region enable/disable toolbar-Button for ALL objecttypes
    
		/// <summary>
		/// Handles OK. With the box checked, the dialog closes only when f_changeisvconfig returns
		/// true. On false it stays open, so the user can retry or cancel.
		/// </summary>
		private void btnOk_Click(object sender, System.EventArgs e)
		{
			
			// Opened writable (true) because firstinstall is written next.
			RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"Software\" + RessourceController.GetRessourceString("registryroot") + @"\OutBoundCall",true);
			if (cbx_change.Checked)
			{
				// Written before f_changeisvconfig runs, so the flag is "false" even if the change
				// then fails. The next start will then not pre-tick the four standard entities.
				rk.SetValue("firstinstall","false");
				if (f_changeisvconfig())
				{
				this.DialogResult = DialogResult.OK;
				this.Close();
			    }

			}
			else
			{
				this.DialogResult = DialogResult.OK;
				this.Close();

			}
		}
		

		/// <summary>
		/// Enables the button name box and the entity list only while the change box is checked.
		/// </summary>
		private void cbx_change_CheckedChanged(object sender, System.EventArgs e)
		{
			if (cbx_change.Checked)
			{
				tb_name.Enabled = true;
				dw_entitylist.Enabled = true;
			}
			else
			{
				tb_name.Enabled = false;
				dw_entitylist.Enabled = false;
			}
		}
		
	   /// <summary>
	   /// Rewrites isv.config from the DataWindow rows and returns true after a successful save.
	   /// The steps are: check the file exists, copy it to isv.config.bak (overwriting any old
	   /// copy), load it, then for each row add or remove our buttons under that entity's ToolBar,
	   /// and finally save. A missing file, a failed copy or a missing Entities element returns
	   /// false before the save. Any other exception outside the per-row remove branch is reported
	   /// and also returns false.
	   /// </summary>
	   private bool f_changeisvconfig()
       {
	         try 
				{

					RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"Software\" + RessourceController.GetRessourceString("registryroot") + @"\OutBoundCall");
					string ls_server = rk.GetValue("CrmServerName","NOTFOUND_CrmServerName").ToString();
					// The same Title and ToolTip are used for every entity's buttons.
					string DisplayName = tb_name.Text;

					f_debug("**** changeing isv.config ********************************************** ",false);
	                f_debug("************************************************************************ ",false);

                    f_debug("path to isv.config:" + isvconfig_path, false);
                    // A relative isvconfig_path is resolved against the current working directory.
                    if (!File.Exists(isvconfig_path))
                    {
                        f_debug("InstallError: Could not find isv.config of CRM\r\n" + isvconfig_path, false);
                        MessageBox.Show("InstallError: Could not find isv.config of CRM\r\n" + isvconfig_path + "\r\n Please contact support@dialer-tools.example !\r\n");
                        return false;

                    }

                    f_debug("try to copy...." + isvconfig_path + ".bak",false);
                    try
                    {
                        // overwrite is true, so each run replaces the previous backup with the
                        // file as it is now.
                        File.Copy(isvconfig_path,isvconfig_path + ".bak",true);
                    }
                    catch
                    {
						f_debug("Copy of isv.config to isv.config.bak where not successful",false);
						MessageBox.Show("Copy of isv.config to isv.config.bak where not successful - cannot change isv.config !!!");

                        return false;
                    }

					string ls_nodename  = "";
                    // The reader is given bytes, so it decodes them as a byte-order mark or the
                    // XML declaration says, and as UTF-8 without either, the encoding Save writes.
                    XmlTextReader reader = new XmlTextReader(File.OpenRead(isvconfig_path));
                    reader.XmlResolver = null;
                    XmlDocument doc = new XmlDocument();		//isv.config
                    // Closed once loaded, so isv.config is not held open on any later path and
                    // Save can write to it.
                    try { doc.Load(reader); } finally { reader.Close(); }
					string ls_entity   =  "";
					string ls_nodename_suffix = "ALVORIA8051CALL";
					bool lb_entity_ist_vorhanden = false;
					bool lb_toolbartag_erzeugen;
					XmlNodeList nodeList ;
                    XmlNode lEntityNode = null;
                    XmlNode lToolBarNode = null;
                    XmlNode newtoolnode;
                    XmlNode newelement;
                    XmlNodeList nodes2;

                    // Commits a value still being edited in the DataWindow. Otherwise the last
                    // checkbox the user clicked could be missing from the GetItem calls below.
                    dw_entitylist.AcceptText();

                    // DataWindow rows are numbered from 1, hence i + 1 in every item call.
                    for (int i = 0; i < dw_entitylist.RowCount; i++)
                    {
                        ls_entity = dw_entitylist.GetItemString(i + 1, "entityname");

                        f_debug("******************************************** Entity: " + ls_entity, false);

						ls_nodename = ls_entity + ls_nodename_suffix;

                        // A stored 1 or a null "show" means remove. Any other value (0 is the
                        // ticked value set on load) means add.
                        if(dw_entitylist.IsItemNull(i+1, "show"))
                           lb_entity_ist_vorhanden = false;
						else
						{
							if(dw_entitylist.GetItemDouble(i+1, "show") == 1)
								lb_entity_ist_vorhanden = false;
							else
							{
							lb_entity_ist_vorhanden = true;
							f_debug("This Entity is checked! " + ls_entity,false);
							}							
						}
						
						//#################################################################
						//am Anfang aller Entitäten den Toolbar-Eintrag suchen:

                        nodeList = doc.GetElementsByTagName("Entity");
                        // Reset for every row, so a ToolBar found for an earlier entity is never
                        // reused.
                        lEntityNode = null;
                        lToolBarNode = null;
                        lb_toolbartag_erzeugen = true;
                    
						//1.durchlauf :


						f_debug("now searching for entity in XML: " + ls_entity, false);

                            // The first Entity whose name attribute matches exactly, case
                            // included, is used. An Entity without a name attribute makes the
                            // indexer return null. The exception is caught, logged and that
                            // element is skipped.
                            foreach(XmlNode node1 in nodeList)
                            {
                                try 
                                {
                                    if(node1.Attributes.Count > 0)
                                        if(node1.Attributes["name"].InnerText == ls_entity) 
                                        {
                                            f_debug("getting Attribut[NAME] - node Found!");
                                            lEntityNode = node1;
                                            break ;
                                        }
						

						
                                }
                                catch (Exception fe)
                                {
                                    f_debug("error during getting Attribut[NAME] - " + fe.Message);
						
                                }
                            }

                        //#################################################################
						// "2. durchlauf", wirklich arbeiten und die Toolbar Button tags erstellen oder löschen;
						
						
						if (lb_entity_ist_vorhanden)
						{
							f_debug("lb_do = TRUE (= Button zu Entity hinzufügen) ******* ", false);
                            // The Entity is looked for under the first Entities element only when
                            // no matching Entity exists. Otherwise its first child named toolbar
                            // (in any case) is used.
                            newtoolnode = null;


                            //treat exsting and new entities! 

                            if(lEntityNode != null)
                            {

                                f_debug("lEntityNode is not null - searching for 'toolbar'", false);
                                // Stops at the first toolbar child. lb_toolbartag_erzeugen stays
                                // true when there is none, so a new ToolBar is added below.
                                foreach(XmlNode node in lEntityNode.ChildNodes)
                                {
                                    if(node.Name.ToLower() == "toolbar") 
                                    {
                                        f_debug("now searching for 'toolbar' - FOUND IT", false);
                                        lb_toolbartag_erzeugen = false;
                                        lToolBarNode = node ;
                                        break ;
                                    }


                                }

                            }

							else
							{
							// hmm...eigentlich sollte die Entitity schon da sein, aber falls nicht :
                                f_debug("lEntityNode is null - now creating the entry...", false);

                                // Only the first Entities element is used to hold a new Entity.
                                nodes2 = doc.GetElementsByTagName("Entities"); 

                                if(nodes2.Count == 0) 
                                {
                                    MessageBox.Show("No Entities-Tag found in isv.config.xml\r\nFor help contact support@dialer-tools.example","Install Error");
									return false;
                                }




                                //create new node: 
                                f_debug("lEntityNode is null - now creating Node Entity", false);
                                // The new Entity gets only a name attribute. Its ToolBar is
                                // created in the next step because lb_toolbartag_erzeugen is true.
                                newtoolnode = doc.CreateNode(XmlNodeType.Element, "Entity", ""); 
                                newelement = nodes2[0];
                                newelement.AppendChild(newtoolnode);


                                f_debug("lEntityNode is null - now creating Node name - value = " + ls_entity, false);
                                newelement = doc.CreateNode(XmlNodeType.Attribute, "name", ""); 
                                newelement.Value = ls_entity ;
                                newtoolnode.Attributes.SetNamedItem(newelement);
                                

                                f_debug("lEntityNode is null - appending the new Node to Parent", false);
                                // The node was already appended above. Appending a node that has a
                                // parent moves it, so it stays a single last child, and the return
                                // value becomes lEntityNode.
                                lEntityNode = nodes2[0].AppendChild(newtoolnode);

                                f_debug("lEntityNode is null - setting lb_toolbartag_erzeugen to TRUE", false);
                                lb_toolbartag_erzeugen = true;



							}

							

								

							// Creates the ToolBar when the entity had none. ValidForCreate is set
							// to 0 and ValidForUpdate to 1.
							if(lb_toolbartag_erzeugen == true)
							{
								f_debug("element '" + ls_entity + "' has no ToolBar Tag. Create a new one...", false);

								//create new node: 
								newtoolnode = doc.CreateNode(XmlNodeType.Element, "ToolBar", ""); 

								newelement  = lEntityNode.AppendChild(newtoolnode);
								newelement  = doc.CreateNode(XmlNodeType.Attribute, "ValidForCreate", ""); 
								newelement.Value = "0"; 
								newtoolnode.Attributes.SetNamedItem(newelement);
								
								newelement  = doc.CreateNode(XmlNodeType.Attribute, "ValidForUpdate", ""); 
								newelement.Value = "1"; 
								newtoolnode.Attributes.SetNamedItem(newelement);

								lToolBarNode = newtoolnode ;
							}


							// delete all CRMDialer - Entries from this entity first.

									
							bool lb_loeschen ;

							// Removes one matching child per pass and restarts, because removing a
							// child inside the foreach would break the enumeration. The loop ends
							// after a pass that finds none. Clearing all old buttons first means
							// rerunning OK never leaves duplicates.
							do
							{
								lb_loeschen = false;

								f_debug(" Deleting - start... is_url: " + is_url, false);

								foreach(XmlNode node in lToolBarNode.ChildNodes)
								{
									try 
									{
										// Comment or text children have null Attributes, and the
										// foreach throws on them. The catch logs the error and the
										// child is left in place.
										foreach(XmlAttribute nodeattributes in node.Attributes)
										{
									 
											if(nodeattributes.Name.Trim().ToLower() == "url"  &&
												nodeattributes.InnerText.ToLower().EndsWith(is_url.ToLower()))
											{
												f_debug(" Deleting - found it - now deleteing this element.", false);
												lb_loeschen = true;
												break;
											}
									
									
										}
							
									}
									catch (Exception fehlerattribute)
									{
										f_debug("Deleting Error during getting Attribute.Innertext.endwith! - " + fehlerattribute.Message);
									}
						
									if (lb_loeschen == true)
									{
										f_debug("Deleting - lb_loeschen = TRUE, remove this Child ", false);
										lToolBarNode.RemoveChild(node);
										break;
						
									}
					
								}

							}
							while(lb_loeschen);

							//##################################################
							//eigen Entity String erzeugen:
							

							//insert button for WEB
							f_debug("creating element for WEB - " + ls_entity, false);
							newtoolnode = doc.CreateNode(XmlNodeType.Element, "Button", ""); 
							newelement  = lToolBarNode.AppendChild(newtoolnode);


							newelement  = doc.CreateNode(XmlNodeType.Attribute, "Title", ""); 
							newelement.Value = DisplayName;  
							newtoolnode.Attributes.SetNamedItem(newelement);
							
							newelement  = doc.CreateNode(XmlNodeType.Attribute, "ToolTip", ""); 
							newelement.Value = DisplayName;  
							newtoolnode.Attributes.SetNamedItem(newelement);
							
							newelement  = doc.CreateNode(XmlNodeType.Attribute, "Icon", ""); 
							newelement.Value = is_picture;  
							newtoolnode.Attributes.SetNamedItem(newelement);

							newelement  = doc.CreateNode(XmlNodeType.Attribute, "Url", ""); 
							newelement.Value = is_url;  
							newtoolnode.Attributes.SetNamedItem(newelement);

							newelement  = doc.CreateNode(XmlNodeType.Attribute, "PassParams", ""); 
							newelement.Value = "1";  
							newtoolnode.Attributes.SetNamedItem(newelement);

							newelement  = doc.CreateNode(XmlNodeType.Attribute, "WinParams", ""); 
							newelement.Value = "dialogwidth=600px;dialogheight=580px";  
							newtoolnode.Attributes.SetNamedItem(newelement);
							
							newelement  = doc.CreateNode(XmlNodeType.Attribute, "WinMode", ""); 
							newelement.Value = "1";  
							newtoolnode.Attributes.SetNamedItem(newelement);
							
							newelement  = doc.CreateNode(XmlNodeType.Attribute, "Client", ""); 
							newelement.Value = "Web";  
							newtoolnode.Attributes.SetNamedItem(newelement);
							
							newelement  = doc.CreateNode(XmlNodeType.Attribute, "AvailableOffline", ""); 
							newelement.Value = "false";  
							newtoolnode.Attributes.SetNamedItem(newelement);
							
							//insert button for Oudlook
							f_debug("creating element for Outlook - " + ls_entity, false);
							newtoolnode = doc.CreateNode(XmlNodeType.Element, "Button", ""); 
							newelement  = lToolBarNode.AppendChild(newtoolnode);


							newelement  = doc.CreateNode(XmlNodeType.Attribute, "Title", ""); 
							newelement.Value = DisplayName;  
							newtoolnode.Attributes.SetNamedItem(newelement);
							
							newelement  = doc.CreateNode(XmlNodeType.Attribute, "ToolTip", ""); 
							newelement.Value = DisplayName;  
							newtoolnode.Attributes.SetNamedItem(newelement);
							
							newelement  = doc.CreateNode(XmlNodeType.Attribute, "Icon", ""); 
							// ls_server comes from the registry value CrmServerName, or its
							// fallback text when that value is missing.
							newelement.Value =  "http://" + ls_server + is_picture;  
							newtoolnode.Attributes.SetNamedItem(newelement);

							newelement  = doc.CreateNode(XmlNodeType.Attribute, "Url", ""); 
							newelement.Value = "http://" + ls_server + is_url;  
							newtoolnode.Attributes.SetNamedItem(newelement);

							newelement  = doc.CreateNode(XmlNodeType.Attribute, "PassParams", ""); 
							newelement.Value = "1";  
							newtoolnode.Attributes.SetNamedItem(newelement);

							newelement  = doc.CreateNode(XmlNodeType.Attribute, "WinParams", ""); 
							newelement.Value = "dialogwidth=600px;dialogheight=580px";  
							newtoolnode.Attributes.SetNamedItem(newelement);
							
							newelement  = doc.CreateNode(XmlNodeType.Attribute, "WinMode", ""); 
							newelement.Value = "1";  
							newtoolnode.Attributes.SetNamedItem(newelement);
							
							newelement  = doc.CreateNode(XmlNodeType.Attribute, "Client", ""); 
							newelement.Value = "Outlook";  
							newtoolnode.Attributes.SetNamedItem(newelement);
							
							newelement  = doc.CreateNode(XmlNodeType.Attribute, "AvailableOffline", ""); 
							newelement.Value = "false";  
							newtoolnode.Attributes.SetNamedItem(newelement);
							

						}
						
							else
						{	// delete the CRMDialer Entries for this entity
            
							try 
							{
								f_debug("lb_do = FALSE (= ist vielleicht zu löschen????) ******* ", false);

								// Remove branch. Nothing is deleted unless the entity already has
								// a toolbar child. Exceptions here are only logged, and the loop
								// moves on to the next row.
								bool lb_loeschen = false;

								if(lEntityNode != null)
								{

									f_debug("lb_do = FALSE - lEntityNode is not null - searching for toolbar ", false);
									// No break here, so with several toolbar children the last one
									// is used. The add branch and f_readisvsettings take the
									// first.
									foreach(XmlNode node1 in lEntityNode.ChildNodes)
									{
										if(node1.Name.ToLower() == "toolbar") 
										{
											f_debug("lb_do = FALSE - toolbar found ", false);
											lb_toolbartag_erzeugen = false;
											lToolBarNode = node1;

										}
									}
							
								
								}

							
								// lb_toolbartag_erzeugen was reset to true for this row, so it is
								// false only when the search above found a toolbar.
								if (lb_toolbartag_erzeugen == false)
								{
									// Wenn das ToolBarTag schon da ist, dann muss man löschen, ansosnten nix löschen!
									// deleten: delete all CRMDialer-Entries from this entity.
									f_debug("lb_do = FALSE - lb_toolbartag_erzeugen = false", false);
									do
									{
										lb_loeschen = false;
										
										// Same one-per-pass removal as in the add branch. A child
										// without attributes, such as a comment, is passed over.
										foreach(XmlNode node in lToolBarNode.ChildNodes)
										{
											if (node.Attributes == null) continue;
										
											foreach(XmlAttribute nodeattributes in node.Attributes)
											{
									 
												if(nodeattributes.Name.Trim().ToLower() == "url"  &&
													nodeattributes.InnerText.ToLower().EndsWith(is_url.ToLower()))
												{
													f_debug(" found it - now deleteing this element", false);
													lb_loeschen = true;
													break;
												}
										
											}
											if (lb_loeschen == true)
											{
												lToolBarNode.RemoveChild(node);
												// After the last child goes, the empty ToolBar is
												// removed as well. The next pass then walks the
												// detached node's empty child list and ends the
												// loop.
												if (lToolBarNode.ChildNodes.Count == 0)
													{
														// wenn es keine Child-Elements mehr gibt, dann brauche ich auch
														// das <toolbar> Element nicht mehr, also löschen.
														lEntityNode.RemoveChild(lToolBarNode);
													}
												break;
											}
						
										}

									}
									while(lb_loeschen);
								}
							}
							catch (Exception eb)
							{

								f_debug("lb_do = FALSE - Exception Error! Error: " + eb.Message, false);

							}
						}
				}

			// Any earlier return false leaves isv.config on disk unchanged; only the .bak has been
			// written.
            doc.Save(isvconfig_path);
			// Save writes the whole document back over isvconfig_path, including entities that
			// needed no change.
			f_debug("saved isv.config!!!!!", false);
                
			}
			catch (Exception e)
			{
			
				// Reached for failures outside the per-row remove branch, such as the registry key
				// missing or the XML failing to load or save.
				MessageBox.Show("Error while changing the isv.config of MS CRM!\r\n" + e.Message + "\r\nYou have to make the changes by hand as descriped in the HowToInstall.pdf!" + "\r\n" +
                    "For help contact support@dialer-tools.example",@"Install Error");
				f_debug("EXCEPTION!" + "Error while changing the isv.config of MS CRM!\r\n" + e.Message + "\r\nYou have to make the changes by hand as descriped in the HowToInstall.pdf!"+ "\r\n" +
                    "For help contact support@dialer-tools.example",false);
				return false;
			
			}

            return true;
		}

		
		/// <summary>
		/// Sets "show" to 0 for every row whose entity's first ToolBar already has a button with a
		/// Url ending in is_url. It never sets a row back to 1, so the first-install pre-ticks from
		/// Set_up_Load remain. It returns false only when the file is missing or an exception
		/// escapes.
		/// </summary>
		private bool f_readisvsettings()
		{
			// reads the isv.config ......vor allem: welche Entitäten sind "ankreuzbar".
		    

			try 
			{
				string DisplayName = tb_name.Text;
				f_debug("changeing isv.config",false);

                XmlTextReader reader;
                XmlNodeList nodeList;
                XmlNode lEntityNode;
				
				string path;
                path = isvconfig_path;
                f_debug("path to isv.config:" + path, false);


				if(!File.Exists(path)) 
				{
                    f_debug("InstallError: Could not find isv.config of CRM\r\n" + path, false);
                    MessageBox.Show("InstallError: Could not find isv.config of CRM\r\n" + path + "\r\n Please contact support@dialer-tools.example !\r\n");
					return false;

				}

                // Loaded the same way as in f_changeisvconfig, and the document is only read,
                // never saved.
                reader = new XmlTextReader(File.OpenRead(path));
                reader.XmlResolver = null;
                XmlDocument doc = new XmlDocument();        //isv.config
                try { doc.Load(reader); } finally { reader.Close(); }

				string ls_entity   =  "";
				string ls_nodename_suffix = "ALVORIA8051CALL";
				string ls_nodename  ;
				ls_nodename  = "" ;
				

				bool lb_entity_ist_vorhanden;
				bool lb_toolbartag_vorhanden;

                for (int i = 0; i < dw_entitylist.RowCount; i++)
				{
					// Reset for each row, so a button found for one entity does not tick the next
					// one.
					lb_entity_ist_vorhanden = false;
					ls_entity = dw_entitylist.GetItemString(i + 1, "entityname");

					ls_nodename = ls_entity + ls_nodename_suffix;

                        f_debug("search for entity " + ls_entity, false);

						nodeList = doc.GetElementsByTagName("Entity");
						lEntityNode = null;
						XmlNode lToolBarNode = null;
						// True once a ToolBar child is found.
						lb_toolbartag_vorhanden = false;  

						//zuerst feststellen, ob überhaupt ein Toolbar Button Tag vorhanden ist für das aktuelle Entity!

						foreach(XmlNode node3 in nodeList)
						{
							// Entity elements without attributes are skipped here. One that has
							// attributes but no name makes the indexer return null, which is
							// caught in the try below.
							if(node3.Attributes.Count > 0)
							{
								try 
								{
									if(node3.Attributes["name"].InnerText == ls_entity) 
									{
										lEntityNode = node3;
										break ;
									}
						

						
								}
								catch (Exception)
								{
									f_debug("error bei Name attribute");
						
								}

							}

						}

						// Toolbar Button Tag ist nicht vorhanden => Entity wird nicht angezeigt

						if (lEntityNode != null)
						{

							foreach(XmlNode n2 in lEntityNode.ChildNodes)
							{
								if(n2.Name.ToLower() == "toolbar") 
								{
									lb_toolbartag_vorhanden = true;
									lToolBarNode = n2 ;
									break ;
								}


							}

							// Toolbar Button Tag ist vorhanden => nun ann das Entity an
							if (lb_toolbartag_vorhanden)
							{

								// lToolBarNode is the first ToolBar child only. The url suffix rule is
								// the same one the change routine uses.
								foreach(XmlNode ToolbarTag in lToolBarNode.ChildNodes)
								{
									try 
									{
										// Children with null Attributes, such as comments, throw
										// here. The catch only logs, and the next child is
										// checked.
										foreach(XmlAttribute nodeattributes in ToolbarTag.Attributes)
										{
									 
											if(nodeattributes.Name.Trim().ToLower() == "url"  &&
												nodeattributes.InnerText.ToLower().EndsWith(is_url.ToLower()))
											{
												lb_entity_ist_vorhanden = true;
											}
									
									
										}
							
									}
									catch (Exception)
									{
										f_debug("error bei Name attribute2");
									}
						

								}
							}
						}
						if(lb_entity_ist_vorhanden)
						{
							// Marks the row as ticked, using the same 0 that f_changeisvconfig
							// reads as "add".
							dw_entitylist.SetItemDecimal(i+1, "show", 0);
						}
                }

			}
			catch (Exception e)
			{
			
				MessageBox.Show("Error reading  isv.config of MS CRM!\r\n" + e.Message + "\r\nYou have to make the changes by hand as descriped in the HowToInstall.pdf!" +
                    "\r\nFor help contact support@dialer-tools.example","Install Error");
				return false;
			
			}

			return true;
		}
		
		#endregion

		#region Debug	
	
		/// <summary>
		/// Shorthand that always appends.
		/// </summary>
		public void f_debug(string as_text)
		{
			f_debug(as_text,false);
		}
	
		/// <summary>
		/// Opens install.log under installdir, writes one line and closes it again, so every call
		/// is a separate open and close. ab_create truncates the log and otherwise appends. A
		/// failure to open the file throws to the caller.
		/// </summary>
		public void f_debug(string as_text,bool ab_create)
		{
			FileStream  fs = null;
			if (ab_create)
			{
                // File.Delete takes this path relative to the current working directory, while the
                // stream below uses installdir.
                File.Delete("install.log");
				fs = new FileStream(installdir + @"\install.log", FileMode.Create);
			}
			else
			{
				fs = new FileStream(installdir + @"\install.log", FileMode.Append);
			}
			// Convert the string to an array of bytes using the UTF-8 encoding.

			byte[] buffer;
			DateTime dt = System.DateTime.Now ;
			// GetBytes never emits the byte-order mark even with UTF8Encoding(true), so appended
			// lines carry no mark. Each entry starts with CRLF, then the local time, a tab and the
			// text.
			buffer = (new UTF8Encoding(true)).GetBytes("\r\n" + dt.ToString() + "\t" + as_text);
			
			fs.Write(buffer,0,buffer.Length);
			
			// You must close the file or dispose of the stream object.
			fs.Close();

		}
		#endregion

        /// <summary>
        /// Windows Forms and the DataWindow control need a single-threaded apartment on the UI
        /// thread.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {

                        

            // The string[] constructor reads the registry, so the form's paths are set before Load
            // fires.
            Application.Run(new Set_up(args));


        }

        /// <summary>
        /// Same effect as the form's CancelButton: closes with Cancel and leaves isv.config
        /// untouched.
        /// </summary>
        private void button1_Click_1(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// Fills the entity list. The order is: splash shown, entities fetched, rows inserted with
        /// URLs from urllist.xml, first-install pre-ticks set, sort, then f_readisvsettings adds
        /// ticks for buttons already present. A failure to reach the server ends the whole process.
        /// Other errors show a message and close the form.
        /// </summary>
        private void Set_up_Load(object sender, EventArgs e)
        {


            try
            {

                f_debug("set_up_Load start...");

                // Shown without a modal loop, so Refresh paints it before the slow calls below. It
                // is hidden only on the success path.
                StartInfo myStartInfo = new StartInfo();
                myStartInfo.Show();
                myStartInfo.Refresh();


                ArrayList al_entities = new ArrayList();

                try
                {
                    f_debug("Start 1");
                    lcrmaccess = new crm_access();
                    f_debug("Start 2");

                    f_debug("set_up before read all entities");

                    al_entities = lcrmaccess.entities(false);
                    
                    f_debug("set_up read all entities - ok");

                }
                catch (Exception ce)
                {

                    f_debug("Exception Error - " + ce.Message);
                    MessageBox.Show("Can't reach MS CRM 3.0 Server!\r\nYou probably entered a wrong Servername while installation!" +
                    "\r\nPlease re-install Telephone Integration Server and enter the correct Servername!" +
                    "\r\n \r\n If you need help please contact support@dialer-tools.example! \r\n " +
                    "\r\n" + ce.Message, "Telephone Integration Config Error");
                    // Ends the process at once with exit code 0 rather than only closing the form.
                    Environment.Exit(0);
                    return;
                }



                f_debug("set_up for assign dw" + installdir + @"\pbl\outboundcall3.pbl");
                // The DataWindow library is expected next to the executable, because installdir is
                // the executable's folder when the registry key exists.
                string lsLibraryList = installdir + @"\Outboundcall.pbl";

                dw_entitylist.LibraryList = lsLibraryList;
                dw_entitylist.DataWindowObject = "d_entitylist";
                f_debug("set_up FirstInstall: " + is_firstinstall);

                f_debug("set_up before insert entities into dw");
                foreach (entity i in al_entities)
                {
                    // Entities without a display name get no row, so they can never be ticked or
                    // changed in isv.config.
                    if (i.Displayname != null)
                    {
                        // InsertRow(0) appends after the last row and returns the new row number,
                        // which the SetItem calls use.
                        int ll_row = dw_entitylist.InsertRow(0);
                        dw_entitylist.SetItemString(ll_row, "entitydisplayname", i.Displayname);
                        dw_entitylist.SetItemString(ll_row, "entityname", i.Name);
                        dw_entitylist.SetItemString(ll_row, "primaryfield", i.PrimaryField);
                        dw_entitylist.SetItemString(ll_row, "primarykey", i.PrimaryKey);
                        dw_entitylist.SetItemString(ll_row, "viewname", i.ReportViewName);
                        // GetUrlforEntity reads urllist.xml again for each entity. An error there
                        // reaches the outer catch and closes the form.
                        dw_entitylist.SetItemString(ll_row, "url", GetUrlforEntity(i.Name));
                        dw_entitylist.SetItemString(ll_row, "entityID", i.ObjectTypeCode);

                        //Markiert Account, Kontakte
                        if (is_firstinstall.ToLower() == "true")
                        {
                            // Matched case-insensitively: account, contact, phonecall and lead are
                            // pre-ticked on a first run.
                            if (i.Name.ToLower() == "account" || i.Name.ToLower() == "contact" ||
                                i.Name.ToLower() == "phonecall" || i.Name.ToLower() == "lead")
                            {
                                f_debug("Firstinstall = true - Entity: " + i.Name.ToLower());
                                dw_entitylist.SetItemDouble(ll_row, "show", 0);
                            }
                        }

                    }
                }

                f_debug("set_up before dw sort");

                // Sorts by the sort criteria stored in the d_entitylist object, so row numbers
                // after this point differ from insertion order.
                dw_entitylist.Sort();

                f_debug("set_up read isv settins");

                // Runs after the sort and after the first-install ticks, so it only adds ticks on
                // top of them.
                f_readisvsettings();
                myStartInfo.Hide();


            }
            catch (Exception er1)
            {

                MessageBox.Show("Error :" + er1.Message + "\r\n" + er1.InnerException, "Telephone Integration Config Error");
                this.Close();

            }

        }

        /// <summary>
        /// Returns the value from the first row of the urllist.xml column whose name equals the
        /// entity name exactly, or "" when no table has such a column. The break only leaves the
        /// column loop, so a later table with the same column overwrites the result.
        /// </summary>
        private string GetUrlforEntity(string entity)
        {

            string ls_url = "";
            bool lb_found = false;

            f_debug("GetUrlforEntity - entity: " + entity);

            DataSet lds_base = new DataSet();

            f_debug("GetUrlforEntity - before readxml");
            lds_base.ReadXml(is_path + "\\urllist.xml");

            f_debug("GetUrlforEntity - count: " + lds_base.Tables.Count.ToString());

            for (int i = 0; i < lds_base.Tables.Count; i++)
            {

                f_debug("GetUrlforEntity - table: " + (lds_base.Tables[i].TableName.ToLower()));

                for (int j = 0; j < lds_base.Tables[i].Columns.Count; j++)
                {

                    if (lds_base.Tables[i].Columns[j].ToString() == entity)
                    {
                        // Only row 0 is read. A matching table with no rows throws here.
                        ls_url = lds_base.Tables[i].Rows[0][j].ToString();
                        lb_found = true;
                        break;
                    }

                }

            }

            if (lb_found == false)
            {
                f_debug("not found, must be an User-Entity");
            }

            f_debug("GetUrlforEntity - ls_url: " + ls_url);

            return ls_url;

        }

        /// <summary>
        /// Reads the row's columns, using "" for null and "0" for a null entityID, and passes them
        /// to the Fields dialog along with is_path. The dialog is modal, so this returns only after
        /// it closes.
        /// </summary>
        private void OpenWFields(int row)
        {
            f_debug("OpenWFields - start");
            string ls_entity = "";
            if (!dw_entitylist.IsItemNull(row, "entityname"))
            {
                ls_entity = dw_entitylist.GetItemString(row, "entityname");
            }

            f_debug("OpenWFields - " + ls_entity);

            string ls_primarykey = "";
            if (!dw_entitylist.IsItemNull(row, "primarykey"))
            {
                ls_primarykey = dw_entitylist.GetItemString(row, "primarykey");
            }

            f_debug("OpenWFields - " + ls_primarykey);

            string ls_primaryfield = "";
            if (!dw_entitylist.IsItemNull(row, "primaryfield"))
            {
                ls_primaryfield = dw_entitylist.GetItemString(row, "primaryfield");
            }

            f_debug("OpenWFields - " + ls_primaryfield);
            string ls_displayname = "";

            if (!dw_entitylist.IsItemNull(row, "entitydisplayname"))
            {
                ls_displayname = dw_entitylist.GetItemString(row, "entitydisplayname");
            }

            f_debug("OpenWFields - " + ls_displayname);

            string ls_viewname = "";

            if (!dw_entitylist.IsItemNull(row, "viewname"))
            {
                ls_viewname = dw_entitylist.GetItemString(row, "viewname");
            }

            f_debug("OpenWFields - " + ls_viewname);

            string ls_url = "";

            if (!dw_entitylist.IsItemNull(row, "url"))
            {
                ls_url = dw_entitylist.GetItemString(row, "url");
            }

            f_debug("OpenWFields - " + ls_url);

            string ls_entityid = "0";

            if (!dw_entitylist.IsItemNull(row, "entityID"))
            {
                ls_entityid = dw_entitylist.GetItemString(row, "entityID");
            }

            f_debug("OpenWFields - " + ls_entityid);


            Fields fieldsDialog = new Fields();
            fieldsDialog.is_Entity = ls_entity;
            fieldsDialog.is_entitydisplayname = ls_displayname;
            fieldsDialog.is_pf = ls_primaryfield;
            fieldsDialog.is_pk = ls_primarykey;
            fieldsDialog.is_path = is_path;
            fieldsDialog.is_viewname = ls_viewname;
            fieldsDialog.is_url = ls_url;
            fieldsDialog.is_entityid = ls_entityid;

            f_debug("OpenWFields - open window now...");

            fieldsDialog.ShowDialog();

        }

        private void dw_entitylist_ButtonClicked(object sender, Sybase.DataWindow.ButtonClickedEventArgs e)
        {
            // The row comes from the object under the mouse, not from the event arguments.
            int ll_row = this.dw_entitylist.ObjectUnderMouse.RowNumber;
            OpenWFields(ll_row);

        }

        /// <summary>
        /// Reacts only to the "show" column. The value read is the one stored in the row. The
        /// DataWindow raises ItemChanged before it accepts the new value, so a stored 0 means a
        /// ticked row is being unticked, and that entity's table in fields.xml is cleared. Any
        /// other stored value (1 or null) opens the Fields dialog for the row.
        /// </summary>
        private void dw_entitylist_ItemChanged(object sender, Sybase.DataWindow.ItemChangedEventArgs e)
        {
            bool lb_doit = false;

            f_debug("dw_entitylist_ItemChanged - colname: " + e.ColumnName);
            f_debug("dw_entitylist_ItemChanged - row: " + e.RowNumber.ToString());

            if (e.ColumnName == "show")
            {
                string ls_entity = dw_entitylist.GetItemString(e.RowNumber, "entityname");

                f_debug("dw_entitylist_ItemChanged - ls_entity: " + ls_entity);

                // A null counts as unticked, so changing it opens the Fields dialog.
                if (dw_entitylist.IsItemNull(e.RowNumber, e.ColumnName))
                {
                    lb_doit = false;
                }
                else
                {
                    f_debug("dw_entitylist_ItemChanged - VALUE: " + dw_entitylist.GetItemDouble(e.RowNumber, e.ColumnName).ToString());

                    if (dw_entitylist.GetItemDouble(e.RowNumber, e.ColumnName) == 0)
                    {
                        lb_doit = true;
                    }

                }

                if (lb_doit)
                {
                    f_debug("dw_entitylist_ItemChanged - entität wurde entwählt");

                    try
                    {
                        DataSet lds_local = new DataSet();
                        f_debug("dw_entitylist_ItemChanged - before readxml");
                        // A missing or unreadable fields.xml lands in the catch below, and nothing
                        // is written back.
                        lds_local.ReadXml(is_path + "\\fields.xml");

                        for (int i = 0; i < lds_local.Tables.Count; i++)
                        {

                            if (lds_local.Tables[i].TableName == ls_entity)
                            {
                                // Reset removes the table's rows and columns, so the rewritten
                                // file has no field entries for this entity.
                                lds_local.Tables[i].Reset();
                                break;
                            }
                        }
                        f_debug("dw_entitylist_ItemChanged - before writexml");
                        // The whole DataSet is written back, replacing fields.xml, even when no
                        // table matched the entity.
                        lds_local.WriteXml(is_path + "\\fields.xml");
                    }
                    catch (Exception e7)
                    {
                        f_debug("Remove Entity: Could not load FIELDS.XML! " + e7.Message);
                        System.Windows.Forms.MessageBox.Show("Remove Entity: Could not load FIELDS.XML! " + e7.Message);
                    }
                }
                else
                {
                    f_debug("dw_entitylist_ItemChanged - now calling Buttonclicked");
                    
                    // Opens the dialog for the row that is being ticked.
                    OpenWFields(e.RowNumber);
                }
            }
        }

        /// <summary>
        /// Wired to the DataWindow's Click event in InitializeComponent and does nothing.
        /// </summary>
        private void dw_entitylist_Click(object sender, EventArgs e)
        {

        }

    }
}
