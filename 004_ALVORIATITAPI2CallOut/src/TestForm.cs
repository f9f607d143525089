/*
 * Picks the TAPI2 or DorroNo test by radio button, hands it the typed line name and number and the
 * caller box, and runs its five steps in a fixed order. The test made by the last run stays in
 * currentTest, so Update call info reaches that same object. The Interrupt outbound box writes
 * straight to the shared UIController singleton on every toggle, not at run time.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ALVORIA.TI.TAPI2CallOut.Controller;

namespace ALVORIA.TI.TAPI2CallOut
{
	/// <summary>
	/// The tool-test window that Test.cs is written for: runs the chosen test's steps in order,
	/// logging each step's result through UIController.DebugMsg and stopping at the first that fails.
	/// </summary>
	public class TestForm : Form
	{
		internal TextBox tbLog;
		internal TextBox tbLineName;
		internal TextBox tbCallNumber;
		internal TextBox tbIncomingReport;
		internal RadioButton rbTapi2;
		internal RadioButton rbDorroNo;
		internal CheckBox cbInterruptOutBound;
		internal Button btnRun;
		internal Button btnUpdateCallInfo;

		/// <summary>The test that the last run created; UpdateCallInfo goes to it.</summary>
		internal TestBase currentTest = null;

		public TestForm()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.tbLineName = new TextBox();
			this.tbCallNumber = new TextBox();
			this.tbIncomingReport = new TextBox();
			this.rbTapi2 = new RadioButton();
			this.rbDorroNo = new RadioButton();
			this.cbInterruptOutBound = new CheckBox();
			this.btnRun = new Button();
			this.btnUpdateCallInfo = new Button();
			this.tbLog = new TextBox();
			Label lblLineName = new Label();
			Label lblCallNumber = new Label();
			Label lblIncoming = new Label();

			lblLineName.Text = "Line name";
			lblLineName.Location = new Point(8, 11);
			lblLineName.Size = new Size(100, 20);
			this.tbLineName.Location = new Point(112, 8);
			this.tbLineName.Size = new Size(200, 20);
			lblCallNumber.Text = "Call number";
			lblCallNumber.Location = new Point(8, 37);
			lblCallNumber.Size = new Size(100, 20);
			this.tbCallNumber.Location = new Point(112, 34);
			this.tbCallNumber.Size = new Size(200, 20);
			lblIncoming.Text = "Incoming caller";
			lblIncoming.Location = new Point(8, 63);
			lblIncoming.Size = new Size(100, 20);
			this.tbIncomingReport.Location = new Point(112, 60);
			this.tbIncomingReport.Size = new Size(200, 20);
			this.tbIncomingReport.ReadOnly = true;
			this.rbTapi2.Text = "TAPI2 test";
			this.rbTapi2.Location = new Point(330, 8);
			this.rbTapi2.Size = new Size(150, 20);
			this.rbTapi2.Checked = true;
			this.rbDorroNo.Text = "DorroNo tool test";
			this.rbDorroNo.Location = new Point(330, 34);
			this.rbDorroNo.Size = new Size(150, 20);
			this.cbInterruptOutBound.Text = "Interrupt outbound";
			this.cbInterruptOutBound.Location = new Point(330, 60);
			this.cbInterruptOutBound.Size = new Size(150, 20);
			this.cbInterruptOutBound.CheckedChanged += new EventHandler(this.cbInterruptOutBound_CheckedChanged);
			this.btnRun.Text = "Run test";
			this.btnRun.Location = new Point(8, 90);
			this.btnRun.Size = new Size(120, 26);
			this.btnRun.Click += new EventHandler(this.btnRun_Click);
			this.btnUpdateCallInfo.Text = "Update call info";
			this.btnUpdateCallInfo.Location = new Point(136, 90);
			this.btnUpdateCallInfo.Size = new Size(120, 26);
			this.btnUpdateCallInfo.Click += new EventHandler(this.btnUpdateCallInfo_Click);
			this.tbLog.Multiline = true;
			this.tbLog.ScrollBars = ScrollBars.Vertical;
			this.tbLog.ReadOnly = true;
			this.tbLog.Location = new Point(8, 124);
			this.tbLog.Size = new Size(472, 300);

			this.Controls.AddRange(new Control[] { lblLineName, this.tbLineName, lblCallNumber, this.tbCallNumber,
				lblIncoming, this.tbIncomingReport, this.rbTapi2, this.rbDorroNo, this.cbInterruptOutBound,
				this.btnRun, this.btnUpdateCallInfo, this.tbLog });
			this.ClientSize = new Size(490, 432);
			this.Text = "TAPI2 CallOut tool test";
		}

		private void cbInterruptOutBound_CheckedChanged(object sender, EventArgs e)
		{
			UIController.Instance.InterruptOutBound = this.cbInterruptOutBound.Checked;
		}

		private void btnRun_Click(object sender, EventArgs e)
		{
			RunTest();
		}

		private void btnUpdateCallInfo_Click(object sender, EventArgs e)
		{
			// Null until the first run, so the button does nothing before then.
			if (this.currentTest != null)
				this.currentTest.UpdateCallInfo();
		}

		/// <summary>Runs the chosen test's steps in order; false at the first step that fails.</summary>
		internal bool RunTest()
		{
			// names[i] labels steps[i] in the log, so both arrays must keep the same order and
			// length.
			string[] names = { "CreateTapi2Wrapper", "CheckTAPI2LinesFound", "CreateTapi2Line", "CheckTelephonieSettings", "RunCallOut" };
			Func<bool>[] steps;
			if (this.rbTapi2.Checked)
			{
				TAPI2Test test = new TAPI2Test(this.tbLog);
				steps = new Func<bool>[] { test.CreateTapi2Wrapper, test.CheckTAPI2LinesFound, test.CreateTapi2Line, test.CheckTelephonieSettings, test.RunCallOut };
				this.currentTest = test;
			}
			else
			{
				DorroNoToolTest test = new DorroNoToolTest(this.tbLog);
				steps = new Func<bool>[] { test.CreateTapi2Wrapper, test.CheckTAPI2LinesFound, test.CreateTapi2Line, test.CheckTelephonieSettings, test.RunCallOut };
				this.currentTest = test;
			}
			this.currentTest.LineName = this.tbLineName.Text;
			this.currentTest.CallNumber = this.tbCallNumber.Text;
			// The box itself, read-only for the user, is passed rather than its text.
			this.currentTest.IncomingReport = this.tbIncomingReport;

			for (int i = 0; i < steps.Length; i++)
			{
				bool passed;
				string detail = String.Empty;
				try
				{
					passed = steps[i]();
				}
				catch (Exception ex)
				{
					passed = false;
					// A step that throws counts as a failure and its message is appended, e.g.
					// "[TEST] CreateTapi2Line FAILED: " plus the message, and no later step runs.
					detail = ": " + ex.Message;
				}
				UIController.Instance.DebugMsg("[TEST] " + names[i] + (passed ? " passed" : " FAILED" + detail));
				if (!passed)
					return false;
			}
			return true;
		}
	}
}
