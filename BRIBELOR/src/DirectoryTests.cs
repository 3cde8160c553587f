/*
 * Run Tests saves the admin DN and test user name, disables Run, Back and Cancel, and starts
 * RunTests on a new thread. RunTests takes the checked rows in list order and opens a session per
 * row with the login and password from columns 4 and 5. It starts the tests with this page's four
 * values, polls for the result list and writes a count summary. Its outer finally re-enables the
 * three buttons and refreshes the lower list, however the rows ended.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using Microsoft.Win32;
using System.Threading;
using System.Windows.Forms;

namespace BRIBELOR
{
	/// <summary>
	/// Runs the directory tests of the checked management processors. Column 0 holds the network
	/// address, 1 the iLO name, 2 the product, 3 the result summary, 4 and 5 the login and password.
	/// Each row keeps its test list in Tag; selecting a row shows it in the lower list.
	/// </summary>
	public class DirectoryTests : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.Label statusBar;
		private System.Windows.Forms.ProgressBar progressBar;
		private System.Windows.Forms.Button runButton;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private Button backButton;
		private Button cancelButton;
		public ListView dirTestList;
		private ColumnHeader addressColumn;
		private ColumnHeader nameColumn;
		private ColumnHeader mpColumn;
		private ColumnHeader resultsColumn;
		private ListView testResultList;
		private ColumnHeader testColumn;
		private ColumnHeader testResultColumn;
		private ColumnHeader notesColumn;
		private Label label1;
		private TextBox adminDN;
		private Label label2;
		private TextBox adminPassword;
		private Label label3;
		private TextBox testUser;
		private Label label4;
		private TextBox testPassword;
		private System.Windows.Forms.HelpProvider helpProviderDir;

		public DirectoryTests(ref Button backButton, ref Button cancelButton)
		{
			this.backButton = backButton;
			this.cancelButton = cancelButton;
			InitializeComponent();

			// The values are read in order. GetValue returns null for a missing value, so ToString
			// then throws, and the empty catch leaves the remaining box at its designer default,
			// which is empty.
			try
			{
				RegistryKey local = Registry.LocalMachine;
				RegistryKey key = local.OpenSubKey(@"Software\MivoVik\MPScanner");
				if (key != null)
				{
					adminDN.Text = key.GetValue("dirTestAdminDN").ToString();
					testUser.Text = key.GetValue("dirTestUser").ToString();
				}
			}
			catch {}
		}

		/// <summary>
		/// Clean up any resources being used.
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

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.runButton = new System.Windows.Forms.Button();
			this.statusBar = new System.Windows.Forms.Label();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.dirTestList = new System.Windows.Forms.ListView();
			this.addressColumn = new System.Windows.Forms.ColumnHeader();
			this.nameColumn = new System.Windows.Forms.ColumnHeader();
			this.mpColumn = new System.Windows.Forms.ColumnHeader();
			this.resultsColumn = new System.Windows.Forms.ColumnHeader();
			this.testResultList = new System.Windows.Forms.ListView();
			this.testColumn = new System.Windows.Forms.ColumnHeader();
			this.testResultColumn = new System.Windows.Forms.ColumnHeader();
			this.notesColumn = new System.Windows.Forms.ColumnHeader();
			this.label1 = new System.Windows.Forms.Label();
			this.adminDN = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.adminPassword = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.testUser = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.testPassword = new System.Windows.Forms.TextBox();
			this.helpProviderDir = new System.Windows.Forms.HelpProvider();
			this.SuspendLayout();
			// 
			// runButton
			// 
			this.runButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.helpProviderDir.SetHelpString(this.runButton, "When this button is pressed, each checked management processor runs its directory tests with the values on this page.");
			this.runButton.Location = new System.Drawing.Point(463, 353);
			this.runButton.Name = "runButton";
			this.helpProviderDir.SetShowHelp(this.runButton, true);
			this.runButton.Size = new System.Drawing.Size(112, 23);
			this.runButton.TabIndex = 9;
			this.runButton.Text = "Run Tests";
			this.runButton.Click += new System.EventHandler(this.runButton_Click);
			// 
			// statusBar
			// 
			this.statusBar.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.statusBar.Location = new System.Drawing.Point(8, 408);
			this.statusBar.Name = "statusBar";
			this.statusBar.Size = new System.Drawing.Size(568, 32);
			this.statusBar.TabIndex = 11;
			// 
			// progressBar
			// 
			this.progressBar.Location = new System.Drawing.Point(8, 392);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(568, 16);
			this.progressBar.TabIndex = 10;
			// 
			// dirTestList
			// 
			this.dirTestList.CheckBoxes = true;
			this.dirTestList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.addressColumn,
			this.nameColumn,
			this.mpColumn,
			this.resultsColumn});
			this.dirTestList.FullRowSelect = true;
			this.dirTestList.GridLines = true;
			this.dirTestList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.dirTestList.HideSelection = false;
			this.dirTestList.Location = new System.Drawing.Point(8, 8);
			this.dirTestList.MultiSelect = false;
			this.dirTestList.Name = "dirTestList";
			this.dirTestList.Size = new System.Drawing.Size(568, 150);
			this.dirTestList.TabIndex = 0;
			this.dirTestList.UseCompatibleStateImageBehavior = false;
			this.dirTestList.View = System.Windows.Forms.View.Details;
			this.dirTestList.SelectedIndexChanged += new System.EventHandler(this.dirTestList_SelectedIndexChanged);
			// 
			// addressColumn
			// 
			this.addressColumn.Text = "Network Address";
			this.addressColumn.Width = 120;
			// 
			// nameColumn
			// 
			this.nameColumn.Text = "iLO Name";
			this.nameColumn.Width = 110;
			// 
			// mpColumn
			// 
			this.mpColumn.Text = "Product";
			this.mpColumn.Width = 60;
			// 
			// resultsColumn
			// 
			this.resultsColumn.Text = "Results";
			this.resultsColumn.Width = 256;
			// 
			// testResultList
			// 
			this.testResultList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.testColumn,
			this.testResultColumn,
			this.notesColumn});
			this.testResultList.FullRowSelect = true;
			this.testResultList.GridLines = true;
			this.testResultList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.testResultList.Location = new System.Drawing.Point(8, 164);
			this.testResultList.Name = "testResultList";
			this.testResultList.Size = new System.Drawing.Size(568, 130);
			this.testResultList.TabIndex = 1;
			this.testResultList.UseCompatibleStateImageBehavior = false;
			this.testResultList.View = System.Windows.Forms.View.Details;
			// 
			// testColumn
			// 
			this.testColumn.Text = "Test";
			this.testColumn.Width = 190;
			// 
			// testResultColumn
			// 
			this.testResultColumn.Text = "Result";
			this.testResultColumn.Width = 60;
			// 
			// notesColumn
			// 
			this.notesColumn.Text = "Notes";
			this.notesColumn.Width = 296;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 305);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(110, 20);
			this.label1.TabIndex = 12;
			this.label1.Text = "Directory Admin DN";
			// 
			// adminDN
			// 
			this.helpProviderDir.SetHelpString(this.adminDN, "Distinguished name of a directory administrator, used by the tests that read the directory.");
			this.adminDN.Location = new System.Drawing.Point(120, 302);
			this.adminDN.Name = "adminDN";
			this.helpProviderDir.SetShowHelp(this.adminDN, true);
			this.adminDN.Size = new System.Drawing.Size(456, 20);
			this.adminDN.TabIndex = 2;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 331);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(110, 20);
			this.label2.TabIndex = 13;
			this.label2.Text = "Admin Password";
			// 
			// adminPassword
			// 
			this.adminPassword.Location = new System.Drawing.Point(120, 328);
			this.adminPassword.Name = "adminPassword";
			this.adminPassword.PasswordChar = '*';
			this.adminPassword.Size = new System.Drawing.Size(160, 20);
			this.adminPassword.TabIndex = 3;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(296, 331);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(104, 20);
			this.label3.TabIndex = 14;
			this.label3.Text = "Test User Name";
			// 
			// testUser
			// 
			this.helpProviderDir.SetHelpString(this.testUser, "Optional: a directory user whose login the tests try.");
			this.testUser.Location = new System.Drawing.Point(400, 328);
			this.testUser.Name = "testUser";
			this.helpProviderDir.SetShowHelp(this.testUser, true);
			this.testUser.Size = new System.Drawing.Size(176, 20);
			this.testUser.TabIndex = 4;
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(8, 357);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(110, 20);
			this.label4.TabIndex = 15;
			this.label4.Text = "Test User Password";
			// 
			// testPassword
			// 
			this.testPassword.Location = new System.Drawing.Point(120, 354);
			this.testPassword.Name = "testPassword";
			this.testPassword.PasswordChar = '*';
			this.testPassword.Size = new System.Drawing.Size(160, 20);
			this.testPassword.TabIndex = 5;
			// 
			// DirectoryTests
			// 
			this.Controls.Add(this.testPassword);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.testUser);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.adminPassword);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.adminDN);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.testResultList);
			this.Controls.Add(this.dirTestList);
			this.Controls.Add(this.progressBar);
			this.Controls.Add(this.statusBar);
			this.Controls.Add(this.runButton);
			this.Name = "DirectoryTests";
			this.Size = new System.Drawing.Size(584, 448);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// This writes the admin DN and test user name (never the passwords) under
		/// HKLM\Software\MivoVik\MPScanner, where the constructor reads them back.
		/// </summary>
		private void LatchSettings()
		{
			// Only UnauthorizedAccessException is swallowed, so a user who cannot write under HKLM
			// still runs the tests without the values being stored. Any other exception leaves
			// runButton_Click before the buttons are disabled and before the thread starts.
			try
			{
				RegistryKey local = Registry.LocalMachine;
				RegistryKey hp = local.OpenSubKey("Software", true);
				RegistryKey hpsim = hp.CreateSubKey(@"MivoVik");
				RegistryKey subKey = hpsim.CreateSubKey(@"MPScanner");
				subKey.SetValue("dirTestAdminDN", adminDN.Text);
				subKey.SetValue("dirTestUser", testUser.Text);
				subKey.Close();
			}
			catch (UnauthorizedAccessException)
			{
				// be silent
			}
		}

		private void RunTests()
		{
			progressBar.Value = 0;
			try
			{
				progressBar.Step = 1;
				// With no checked rows the maximum is 1 and no step is ever performed. Otherwise
				// each checked row adds one step, taken in the finally below even when the row
				// fails.
				progressBar.Maximum = Math.Max(1, dirTestList.CheckedItems.Count);
				foreach (ListViewItem i in dirTestList.Items)
				{
					if (!i.Checked)
					{
						continue;
					}
					try
					{
						string address = i.SubItems[0].Text;
						statusBar.Text = "Running the directory tests on " + address + ".";
						i.SubItems[3].Text = "Running";
						// Clearing the Tag first means a row that fails shows an empty lower list
						// rather than results from an earlier run.
						i.Tag = null;
						List<string[]> tests = null;
						using (RemoteXML remoteXML = new RemoteXML(address, i.SubItems[4].Text, i.SubItems[5].Text))
						{
							// The polling below waits one second before each request and gives up
							// after 180 tries, about three minutes. The session is disposed before
							// a missing result is reported as an error.
							remoteXML.StartDirectoryTests(adminDN.Text, adminPassword.Text, testUser.Text, testPassword.Text);
							// The device answers IN_PROGRESS until every test has finished.
							for (int wait = 0; tests == null && wait < 180; wait++)
							{
								Thread.Sleep(1000);
								tests = remoteXML.GetDirectoryTestResults();
							}
						}
						if (tests == null)
						{
							throw new Exception("The tests did not finish in time.");
						}
						i.Tag = tests;
						// For example, five passed and one failed test give "Passed 5, Failed 1".
						string summary = "";
						// Only these four results are counted, each compared to element 1 of a
						// test ignoring case, and they appear in this order. Zero counts are left
						// out, and other result strings never appear.
						foreach (string result in new string[] { "Passed", "Failed", "Warning", "Not Run" })
						{
							int count = tests.FindAll(delegate(string[] t) { return result.Equals(t[1], StringComparison.OrdinalIgnoreCase); }).Count;
							if (count > 0)
							{
								summary += (summary.Length > 0 ? ", " : "") + result + " " + count;
							}
						}
						i.SubItems[3].Text = summary.Length > 0 ? summary : "No results";
					}
					catch (Exception e)
					{
						// The message goes to the status label, the trace and the row, and the
						// loop goes on with the next checked row.
						statusBar.Text = i.SubItems[0].Text + ": " + e.Message;
						System.Diagnostics.Trace.WriteLine(statusBar.Text);
						i.SubItems[3].Text = "ERROR: " + e.Message;
					}
					finally
					{
						progressBar.PerformStep();
					}
				}
			}
			finally
			{
				statusBar.Text = "Done";
				runButton.Enabled = true;
				backButton.Enabled = true;
				cancelButton.Enabled = true;
				if (dirTestList.SelectedItems.Count > 0)
				{
					ShowTests(dirTestList.SelectedItems[0]);
				}
			}
		}

		private void ShowTests(ListViewItem row)
		{
			testResultList.Items.Clear();
			// Each test array becomes one row: element 0 fills Test, 1 Result and 2 Notes. A null
			// Tag, as after a failure, leaves the list empty.
			if (row.Tag is List<string[]>)
			{
				foreach (string[] test in (List<string[]>)row.Tag)
				{
					testResultList.Items.Add(new ListViewItem(test));
				}
			}
		}

		private void dirTestList_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (dirTestList.SelectedItems.Count > 0)
			{
				ShowTests(dirTestList.SelectedItems[0]);
			}
		}

		private void runButton_Click(object sender, System.EventArgs e)
		{
			// Settings are saved before anything else, so they are kept even if the run later
			// fails.
			LatchSettings();
			runButton.Enabled = false;
			backButton.Enabled = false;
			cancelButton.Enabled = false;
			Thread t = new Thread(new ThreadStart(RunTests));
			t.Start();
		}

		/// <summary>
		/// Returns the title of the page, with appropriate sizing and punctuation.
		/// </summary>
		public string title
		{
			get
			{
				return "Run Directory Tests";
			}
		}

		/// <summary>
		/// Returns a description of the page, with appropriate sizing.
		/// </summary>
		public string description
		{
			get
			{
				return "The checked management processors will test their directory settings. Select a processor to see each test's result.";
			}
		}
	}
}
