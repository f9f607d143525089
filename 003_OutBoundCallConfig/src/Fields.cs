/*
 * Provides a dialog that chooses which CRM attributes of one entity are kept in fields.xml. The
 * caller sets the public is_ fields before showing it. Load reads fields.xml into a set of
 * "entity.fieldname" keys and builds a checkbox tree from crm_access.entityattributes, checking
 * the attributes found in that set. OK then rebuilds the entity's table from every checked node
 * and stamps each row with the is_ values.
 */
using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace OutBoundCallConfig
{
	/// <summary>
	/// The field settings of one entity: lists its attributes from crm_access.entityattributes,
	/// with a lookup's related entities' attributes beneath it, checks those already in the
	/// entity's table in fields.xml, and OK replaces that table with the checked fields.
	/// </summary>
	public class Fields : System.Windows.Forms.Form
	{
		/// <summary>
		/// This names the entity to list and is also the name of its table in fields.xml.
		/// </summary>
		public string is_Entity = "";
		public string is_entitydisplayname = "";
		public string is_pf = "";
		public string is_pk = "";
		/// <summary>
		/// The directory of fields.xml, which ReadFields reads on both Load and OK.
		/// </summary>
		public string is_path = "";
		public string is_viewname = "";
		public string is_url = "";
		public string is_entityid = "";

		private System.Windows.Forms.Label lbl_entity;
		private System.Windows.Forms.TreeView tv_fields;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Button btnCancel;

		/// <summary>The attribute shown in each tree node, by entityattributes.node.</summary>
		private ArrayList nodes = new ArrayList();

		public Fields()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.lbl_entity = new System.Windows.Forms.Label();
			this.tv_fields = new System.Windows.Forms.TreeView();
			this.btnOk = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.lbl_entity.Location = new Point(8, 8);
			this.lbl_entity.Size = new Size(376, 20);
			this.lbl_entity.Name = "lbl_entity";
			this.tv_fields.CheckBoxes = true;
			this.tv_fields.Location = new Point(8, 32);
			this.tv_fields.Size = new Size(376, 320);
			this.tv_fields.Name = "tv_fields";
			this.btnOk.Location = new Point(228, 360);
			this.btnOk.Name = "btnOk";
			this.btnOk.Text = "OK";
			this.btnOk.Click += new EventHandler(this.btnOk_Click);
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.Location = new Point(310, 360);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Text = "Cancel";
			this.AcceptButton = this.btnOk;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new Size(392, 392);
			this.Controls.AddRange(new Control[] { this.lbl_entity, this.tv_fields, this.btnOk, this.btnCancel });
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Name = "Fields";
			this.Text = "Fields";
			this.Load += new EventHandler(this.Fields_Load);
		}

		/// <summary>
		/// The label is prefix, then display name (or name), then the name in brackets, e.g.
		/// "Account: Account Name (name)". ArrayList.Add returns the new node's index, and that
		/// index is stored in attribute.node.
		/// </summary>
		private TreeNode NewNode(entityattributes attribute, string prefix, Hashtable saved)
		{
			TreeNode node = new TreeNode(prefix + (attribute.DisplayName != null ? attribute.DisplayName : attribute.Name) + " (" + attribute.Name + ")");
			node.Tag = attribute;
			// The key includes the attribute's own entity, so same-named attributes of related
			// entities stay apart.
			node.Checked = saved.ContainsKey(attribute.EntityName + "." + attribute.Name);
			attribute.node = nodes.Add(node);
			return node;
		}

		private void Fields_Load(object sender, EventArgs e)
		{
			this.lbl_entity.Text = "Fields of " + is_entitydisplayname;

			Hashtable saved = new Hashtable();
			DataSet lds_fields = ReadFields();
			// A table without a fieldname column contributes no checks.
			if (lds_fields.Tables.Contains(is_Entity) && lds_fields.Tables[is_Entity].Columns.Contains("fieldname"))
			{
				foreach (DataRow row in lds_fields.Tables[is_Entity].Rows)
					saved[row["entity"] + "." + row["fieldname"]] = true;
			}

			crm_access lcrmaccess = new crm_access();
			foreach (entityattributes attribute in lcrmaccess.entityattributes(is_Entity))
			{
				TreeNode node = NewNode(attribute, "", saved);
				// Related attributes go only one level deep. Their nodes are also added to nodes,
				// so OK saves checked children as well as parents.
				foreach (entity related in attribute.l_entity)
				{
					foreach (entityattributes relatedAttribute in related.l_entityattributes)
						node.Nodes.Add(NewNode(relatedAttribute, related.Displayname + ": ", saved));
				}
				this.tv_fields.Nodes.Add(node);
			}
		}

		private DataSet ReadFields()
		{
			DataSet lds_fields = new DataSet();
			lds_fields.ReadXml(is_path + "\\fields.xml");
			return lds_fields;
		}

		private void btnOk_Click(object sender, EventArgs e)
		{
			DataSet lds_fields = ReadFields();
			// Dropping and rebuilding the table removes unchecked fields and any columns not
			// listed below.
			if (lds_fields.Tables.Contains(is_Entity))
				lds_fields.Tables.Remove(is_Entity);

			DataTable table = lds_fields.Tables.Add(is_Entity);
			foreach (string column in new string[] { "entity", "fieldname", "fielddisplayname", "entitydisplayname",
				"primaryfield", "primarykey", "viewname", "url", "entityid" })
				table.Columns.Add(column);
			// Rows follow the order of nodes: each attribute, then its related attributes.
			foreach (TreeNode node in nodes)
			{
				if (!node.Checked) continue;
				entityattributes attribute = (entityattributes)node.Tag;
				table.Rows.Add(new object[] { attribute.EntityName, attribute.Name, attribute.DisplayName, is_entitydisplayname,
					is_pf, is_pk, is_viewname, is_url, is_entityid });
			}
			// Tables of other entities are written back as they were read.
			lds_fields.WriteXml(is_path + "\\fields.xml");
			this.DialogResult = DialogResult.OK;
			this.Close();
		}
	}
}
