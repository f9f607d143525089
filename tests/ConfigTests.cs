/*
 * Opens Set_up as its configuration window and checks the entity list it fills, the toolbar
 * buttons OK writes into isv.config, and the error shown for a missing isv.config. Also covers the
 * fields dialog that checking an entity opens and crm_access's attribute and saved-view queries.
 * Each test works on copies in its own temp folder, which the HKLM key written by SetSettings
 * points to. Every modal dialog is answered by a timer inside WithDialogs, since a dialog nobody
 * closes would block the test. The list is read and driven through the DataWindow control's
 * 1-based rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using OutBoundCallConfig;
using Sybase.DataWindow;
using Xunit;

/// <summary>
/// OutBoundCallConfig through Set_up and crm_access on the CRM and DataWindow stand-ins, each
/// test with its own isv.config, data files and registry values.
/// </summary>
public class ConfigTests
{
    /// <summary>
    /// Folder of the test assembly, which holds the isv.config, data files and DataWindow library
    /// copied for each test.
    /// </summary>
    private static readonly string bin = AppDomain.CurrentDomain.BaseDirectory;
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own folder.
    /// </summary>
    private readonly string dir = Path.Combine(Path.GetTempPath(), "config-tests-" + Guid.NewGuid().ToString("N"));
    private readonly string isvConfig;
    private readonly string fieldsXml;

    public ConfigTests()
    {
        Directory.CreateDirectory(Path.Combine(dir, "path"));
        isvConfig = Path.Combine(dir, "isv.config.xml");
        fieldsXml = Path.Combine(dir, "path", "fields.xml");
        File.Copy(Path.Combine(bin, "isv.config.xml"), isvConfig);
        File.Copy(Path.Combine(bin, "data", "urllist.xml"), Path.Combine(dir, "path", "urllist.xml"));
        File.Copy(Path.Combine(bin, "data", "fields.xml"), fieldsXml);
        // The library goes into dir itself, the folder Open gives Set_up as installdir, while the
        // data files go under path.
        File.Copy(Path.Combine(bin, "Outboundcall.pbl"), Path.Combine(dir, "Outboundcall.pbl"));
        CrmStandInForTests.Ensure();
        // Tests start with firstinstall false; a test that needs true calls SetSettings again
        // before Open.
        SetSettings(isvConfig, "false");
    }

    private void SetSettings(string isvconfig, string firstinstall)
    {
        // Set_up takes the isv.config location, the data path and the first-install flag from this
        // key, so a change between Opens changes what the next window loads.
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(CrmStandInForTests.Key))
        {
            key.SetValue("isvconfig", isvconfig);
            key.SetValue("path", Path.Combine(dir, "path"));
            key.SetValue("firstinstall", firstinstall);
        }
    }

    /// <summary>Runs action while a timer hands every modal dialog that opens to handle.</summary>
    private static void WithDialogs(Action action, Action<Form> handle)
    {
        // A WinForms Timer ticks through the message loop, which keeps running while a modal
        // dialog is up, so handle reaches dialogs that action is blocked on.
        Timer timer = new Timer();
        timer.Interval = 100;
        timer.Tick += delegate
        {
            // Copied with ToArray because handle usually closes forms, which would change
            // OpenForms during the loop.
            foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToArray())
                handle(form);
        };
        timer.Start();
        try
        {
            action();
        }
        finally
        {
            timer.Stop();
        }
    }

    /// <summary>Set_up as Main makes it, shown; its install folder holds the DataWindow library.</summary>
    private Set_up Open(List<string> dialogs)
    {
        // installdir is set before Show so the list can be filled from the library copied into
        // dir.
        Set_up setUp = new Set_up(new string[0]);
        setUp.installdir = dir;
        // Any dialog that opens while the window is shown is recorded by type name and closed, so
        // tests can assert that none appeared.
        WithDialogs(delegate { setUp.Show(); Application.DoEvents(); }, delegate(Form f) { dialogs.Add(f.GetType().Name); f.Close(); });
        return setUp;
    }

    private static DataWindowControl List(Set_up setUp)
    {
        // Searches child controls recursively; [0] throws if the window has no dw_entitylist.
        return (DataWindowControl)setUp.Controls.Find("dw_entitylist", true)[0];
    }

    private static int Row(DataWindowControl list, string entity)
    {
        // Rows are 1-based as in the DataWindow; an unknown entity throws with its name.
        for (int row = 1; row <= list.RowCount; row++)
            if (list.GetItemString(row, "entityname") == entity)
                return row;
        throw new ArgumentException(entity);
    }

    private static string[] Checked(DataWindowControl list)
    {
        // A show value of 0 is the checked state, since the tests check with 0 and uncheck with 1;
        // a null show counts as unchecked.
        return Enumerable.Range(1, list.RowCount).Where(r => !list.IsItemNull(r, "show") && list.GetItemDouble(r, "show") == 0)
            .Select(r => list.GetItemString(r, "entityname")).ToArray();
    }

    private void PressOk(Set_up setUp, List<string> dialogs)
    {
        // OK may close the window or show an error; either way any dialog is recorded and closed.
        WithDialogs(delegate { ((Button)setUp.Controls.Find("btnOk", true)[0]).PerformClick(); Application.DoEvents(); },
            delegate(Form f) { dialogs.Add(f.GetType().Name); f.Close(); });
    }

    /// <summary>The Client and Url of this tool's buttons per entity in isv.config, and whether it has a ToolBar.</summary>
    private Dictionary<string, string> Buttons()
    {
        XmlDocument doc = new XmlDocument();
        doc.Load(isvConfig);
        Dictionary<string, string> buttons = new Dictionary<string, string>();
        // An entity with no ToolBar maps to an empty string. A button without a Client attribute
        // shows as =Url, because GetAttribute gives empty for a missing attribute.
        foreach (XmlElement entity in doc.GetElementsByTagName("Entity"))
            buttons[entity.GetAttribute("name")] = String.Join(" ", entity.GetElementsByTagName("ToolBar").Cast<XmlElement>()
                .Select(t => "ToolBar[" + String.Join(",", t.ChildNodes.Cast<XmlElement>().Select(b => b.GetAttribute("Client") + "=" + b.GetAttribute("Url"))) + "]"));
        return buttons;
    }

    [Fact]
    public void StartListsCustomizableEntitiesSortedAndChecksFirstInstallAndIsvConfigEntities()
    {
        // With firstinstall true, every listed entity is expected to be checked.
        SetSettings(isvConfig, "true");
        List<string> dialogs = new List<string>();
        Set_up setUp = Open(dialogs);
        DataWindowControl list = List(setUp);
        Assert.Empty(dialogs);
        Assert.Equal(new[] { "Account", "Contact", "Lead", "Phone Call", "Project" },
            Enumerable.Range(1, list.RowCount).Select(r => list.GetItemString(r, "entitydisplayname")).ToArray());
        Assert.Equal("/sfa/leads/edit.aspx", list.GetItemString(Row(list, "lead"), "url"));
        // new_project has no url in urllist and reads as empty text rather than null.
        Assert.Equal("", list.GetItemString(Row(list, "new_project"), "url"));
        Assert.Equal(new[] { "account", "contact", "lead", "phonecall", "new_project" }, Checked(list));
        setUp.Close();

        // With firstinstall false, only entities that already carry this tool's buttons in
        // isv.config are expected checked.
        SetSettings(isvConfig, "false");
        setUp = Open(dialogs);
        Assert.Equal(new[] { "contact", "new_project" }, Checked(List(setUp)));
        setUp.Close();
    }

    [Fact]
    public void OkWritesTheButtonsOfCheckedEntitiesOnceAndRemovesTheOthers()
    {
        // isv.config in UTF-8 without a byte-order mark, with text outside ASCII.
        string original = File.ReadAllText(isvConfig).Replace("Show on a map", "Straßenkarte öffnen");
        File.WriteAllText(isvConfig, original);
        List<string> dialogs = new List<string>();
        // Pressed twice with the same choice, so the second press must neither add the buttons
        // again nor fail on the file the first press wrote.
        for (int press = 0; press < 2; press++)
        {
            Set_up setUp = Open(dialogs);
            DataWindowControl list = List(setUp);
            // SetItemDouble stores the value without raising ItemChanged, so no fields dialog
            // opens here.
            list.SetItemDouble(Row(list, "lead"), "show", 0);
            list.SetItemDouble(Row(list, "contact"), "show", 1);
            PressOk(setUp, dialogs);
            // A successful OK is expected to close and dispose the window without any dialog.
            Assert.True(setUp.IsDisposed);
        }
        Assert.Empty(dialogs);

        // The Outlook button's url carries the server name, while the Web button's url is
        // relative.
        string outlook = "Outlook=http://" + CrmStandInForTests.ServerName + "/OutBoundCall/CallOut.aspx";
        Dictionary<string, string> buttons = Buttons();
        Assert.Equal("ToolBar[Web=/OutBoundCall/CallOut.aspx," + outlook + "]", buttons["lead"]);
        Assert.Equal("ToolBar[Web=/OutBoundCall/CallOut.aspx," + outlook + "]", buttons["new_project"]);
        // Unchecking contact removes its buttons and leaves no ToolBar element; account keeps its
        // other button, and phonecall has no Entity element at all.
        Assert.Equal("", buttons["contact"]);
        Assert.Equal("ToolBar[=/isv/map.aspx]", buttons["account"]);
        Assert.Contains("Straßenkarte öffnen", File.ReadAllText(isvConfig));
        Assert.False(buttons.ContainsKey("phonecall"));
        // After two presses the backup holds what the first press wrote, buttons included, not the
        // original text.
        Assert.Contains("CallOut.aspx", File.ReadAllText(isvConfig + ".bak"));
        Assert.NotEqual(original, File.ReadAllText(isvConfig + ".bak"));
        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(CrmStandInForTests.Key))
            Assert.Equal("false", key.GetValue("firstinstall"));
    }

    [Fact]
    public void MissingIsvConfigIsReportedAndTheWindowStaysOpen()
    {
        SetSettings(Path.Combine(dir, "missing.xml"), "false");
        List<string> dialogs = new List<string>();
        Set_up setUp = Open(dialogs);
        // Dialogs from Open are dropped so that only those raised by OK count.
        dialogs.Clear();
        PressOk(setUp, dialogs);
        Assert.NotEmpty(dialogs);
        Assert.False(setUp.IsDisposed);
        Assert.True(setUp.Visible);
        // The missing file is reported but not created, and the window stays open for another try.
        Assert.False(File.Exists(Path.Combine(dir, "missing.xml")));
        setUp.Close();
    }

    [Fact]
    public void CheckingOpensFieldsWhichSavesTheCheckedFieldsAndUncheckingEmptiesThem()
    {
        List<string> dialogs = new List<string>();
        Set_up setUp = Open(dialogs);
        DataWindowControl list = List(setUp);
        int lead = Row(list, "lead");
        List<string> shown = new List<string>();
        // EditItem with 0 raises ItemChanged, which is expected to open the fields dialog modally.
        // The handler checks the subject and the owner's Full Name, then presses OK.
        WithDialogs(delegate { list.EditItem(lead, "show", "0"); }, delegate(Form f)
        {
            TreeView tree = (TreeView)f.Controls.Find("tv_fields", true)[0];
            TreeNode subject = tree.Nodes.Cast<TreeNode>().Single(n => n.Text == "Topic (subject)");
            TreeNode owner = tree.Nodes.Cast<TreeNode>().Single(n => n.Text == "Owner (ownerid)");
            shown.AddRange(owner.Nodes.Cast<TreeNode>().Select(n => n.Text));
            subject.Checked = true;
            owner.Nodes.Cast<TreeNode>().Single(n => n.Text == "User: Full Name (fullname)").Checked = true;
            ((Button)f.Controls.Find("btnOk", true)[0]).PerformClick();
        });
        // The owner lookup's children are the systemuser attributes, each prefixed User:.
        Assert.Equal(new[] { "User: User (systemuserid)", "User: Full Name (fullname)", "User: Primary E-mail (internalemailaddress)" }, shown);

        DataSet fields = new DataSet();
        fields.ReadXml(fieldsXml);
        DataTable table = fields.Tables["lead"];
        // Each checked field becomes a row of the lead table; the related field is stored under
        // systemuser together with the lead's own names, key, view, url and id.
        Assert.Equal(new[] { "lead subject Topic Lead leadid FilteredLead /sfa/leads/edit.aspx 4", "systemuser fullname Full Name Lead leadid FilteredLead /sfa/leads/edit.aspx 4" },
            table.Rows.Cast<DataRow>().Select(r => String.Join(" ", new[] { "entity", "fieldname", "fielddisplayname", "entitydisplayname", "primarykey", "viewname", "url", "entityid" }.Select(c => r[c]))).ToArray());

        // The row's button opens the same settings with the saved fields checked.
        List<string> checkedAgain = new List<string>();
        // ClickButton raises ButtonClicked for the lead row. The handler collects the checked
        // top-level nodes and their checked children, then cancels.
        WithDialogs(delegate { list.ClickButton(lead); }, delegate(Form f)
        {
            TreeView tree = (TreeView)f.Controls.Find("tv_fields", true)[0];
            foreach (TreeNode node in tree.Nodes)
                checkedAgain.AddRange(new[] { node }.Concat(node.Nodes.Cast<TreeNode>()).Where(n => n.Checked).Select(n => n.Text));
            ((Button)f.Controls.Find("btnCancel", true)[0]).PerformClick();
        });
        Assert.Equal(new[] { "Topic (subject)", "User: Full Name (fullname)" }, checkedAgain);

        // Runs outside WithDialogs, so a dialog here would block the test. Unchecking must simply
        // clear lead's saved fields and store 1.
        list.EditItem(lead, "show", "1");
        fields = new DataSet();
        fields.ReadXml(fieldsXml);
        Assert.True(!fields.Tables.Contains("lead") || fields.Tables["lead"].Rows.Count == 0);
        Assert.Equal(1, list.GetItemDouble(lead, "show"));
        setUp.Close();
    }

    [Fact]
    public void EntityAttributesGiveOptionsAndTheRelatedEntitiesAttributes()
    {
        crm_access access = new crm_access();
        // Attributes are keyed by name. A picklist attribute gives its options, and a lookup gives
        // the entities it can point to.
        Dictionary<string, entityattributes> contact = access.entityattributes("contact").Cast<entityattributes>().ToDictionary(a => a.Name);
        Assert.Equal(new[] { "1 Male", "2 Female" }, contact["gendercode"].l_picklist.Cast<picklist>().Select(p => p.OptionValue + " " + p.Description).ToArray());
        // statecode options carry a DefaultStatus and statuscode options the State they belong to:
        // Active 1 has state 0, Inactive 2 has state 1.
        Assert.Equal(new[] { "0 Active 1", "1 Inactive 2" }, contact["statecode"].l_picklist.Cast<picklist>().Select(p => p.OptionValue + " " + p.Description + " " + p.DefaultStatus).ToArray());
        Assert.Equal(new[] { "1 Active 0", "2 Inactive 1" }, contact["statuscode"].l_picklist.Cast<picklist>().Select(p => p.OptionValue + " " + p.Description + " " + p.State).ToArray());
        Assert.Equal(new[] { "account", "contact" }, contact["parentcustomerid"].l_entity.Cast<entity>().Select(e => e.Name).ToArray());
        Assert.Equal(new[] { "systemuser" }, contact["ownerid"].l_entity.Cast<entity>().Select(e => e.Name).ToArray());
        Assert.Equal("Customer", contact["parentcustomerid"].Type);

        entityattributes primaryContact = access.entityattributes("account").Cast<entityattributes>().Single(a => a.Name == "primarycontactid");
        // The related entity comes with its own attributes, down to contact's two-option gender
        // picklist.
        entity related = (entity)Assert.Single(primaryContact.l_entity);
        Assert.Equal("Contact", related.Displayname);
        Assert.Contains(related.l_entityattributes.Cast<entityattributes>(), a => a.Name == "gendercode" && a.l_picklist.Count == 2);
    }

    [Fact]
    public void SavedQueryReturnsTheDefaultContactViews()
    {
        // Contact's two associated views are expected, the first with a layout that names
        // telephone1.
        ArrayList views = new crm_access().savedquery();
        Assert.Equal(new[] { "Contact Associated View", "Contact Associated View (Second Organization)" },
            views.Cast<savedquery_list>().Select(v => v.Name).ToArray());
        Assert.Contains("telephone1", ((savedquery_list)views[0]).LayoutXML);
    }
}
