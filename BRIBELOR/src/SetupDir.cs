/*
 * Pushes the directory settings gathered on earlier pages to every management processor in
 * setupRIBList. Settings and KerberosSettings store those values in fields. The Configure button
 * saves the three user contexts to the registry, disables the wizard's buttons and starts
 * Configure on a new thread. Configure first checks every row for an address and a distinguished
 * name. It then builds a RemoteXML per row, writes the settings, puts text for the returned code
 * in the row's result column and steps the progress bar. The constructor reloads the contexts
 * saved by an earlier run.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Microsoft.Win32;
using System.Threading;
using System.Windows.Forms;

namespace BRIBELOR
{
	/// <summary>
	/// Writes the directory settings to each management processor in the list. Rows carry the
	/// address at 0, object name at 1, product at 2, object DN ("N/A" without a schema) at 3,
	/// result at 4, login at 5, password at 6 and firmware version at 7.
	/// </summary>
	public class SetupDir : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.Label statusBar;
		private System.Windows.Forms.ProgressBar progressBar;
		private System.Windows.Forms.Button configureButton;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private Button backButton;
		private Button nextButton;
		public ListView setupRIBList;
		private ColumnHeader addressColumn;
		private ColumnHeader nameColumn;
		private ColumnHeader mpColumn;
		private ColumnHeader dnColumn;
		private ColumnHeader resultsColumn;
		private System.Windows.Forms.HelpProvider helpProviderDir;
		private TextBox context1;
		private TextBox context2;
		private TextBox context3;
		private Label label1;
		private Label label2;
		private Label label3;
		/// <summary>
		/// Set by Settings and KerberosSettings before Configure runs; every row is written with
		/// these same values, and only the per-row columns differ.
		/// </summary>
		string dirAddress;
		string dirPort;
		string dirLoginName;
		string dirPassword;
		string ribPassword;
		bool lclAcct;
		bool dirAcct;
		bool schemaless;
		bool genericLDAP;
		GroupSetting[] gs;
		string kdcAddressValue;
		string kdcPortValue;
		string kerberosRealmValue;
		Dictionary<string, string> KerberosDictionary;
		string[] SidArray;
		bool KerberosPath;

		/// <summary>
		/// backButton and nextButton are the wizard's own buttons, kept so Configure can re-enable
		/// them when a run ends.
		/// </summary>
		public SetupDir(ref Button backButton, ref Button nextButton)
		{
			this.backButton = backButton;
			this.nextButton = nextButton;
			InitializeComponent();

			// The contexts are shared with SetupDirKerberos under the same key.
			try
			{
				// A missing key leaves the boxes empty. A missing value makes GetValue return
				// null, and ToString on it throws; the empty catch swallows that, so the later
				// contexts stay blank.
				RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\MivoVik\MPScanner");
				if (key != null)
				{
					context1.Text = key.GetValue("context1").ToString();
					context2.Text = key.GetValue("context2").ToString();
					context3.Text = key.GetValue("context3").ToString();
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
			this.configureButton = new System.Windows.Forms.Button();
			this.statusBar = new System.Windows.Forms.Label();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.setupRIBList = new System.Windows.Forms.ListView();
			this.addressColumn = new System.Windows.Forms.ColumnHeader();
			this.nameColumn = new System.Windows.Forms.ColumnHeader();
			this.mpColumn = new System.Windows.Forms.ColumnHeader();
			this.dnColumn = new System.Windows.Forms.ColumnHeader();
			this.resultsColumn = new System.Windows.Forms.ColumnHeader();
			this.helpProviderDir = new System.Windows.Forms.HelpProvider();
			this.context1 = new System.Windows.Forms.TextBox();
			this.context2 = new System.Windows.Forms.TextBox();
			this.context3 = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// configureButton
			// 
			this.configureButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.helpProviderDir.SetHelpString(this.configureButton, "When this Configure button is pressed, this utility will attempt to configure al" +
				"l of the management processors in the above list box with the settings on this " +
				"page.");
			this.configureButton.Location = new System.Drawing.Point(463, 353);
			this.configureButton.Name = "configureButton";
			this.helpProviderDir.SetShowHelp(this.configureButton, true);
			this.configureButton.Size = new System.Drawing.Size(112, 23);
			this.configureButton.TabIndex = 7;
			this.configureButton.Text = "Configure";
			this.configureButton.Click += new System.EventHandler(this.configureButton_Click);
			// 
			// statusBar
			// 
			this.statusBar.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.statusBar.Location = new System.Drawing.Point(8, 408);
			this.statusBar.Name = "statusBar";
			this.statusBar.Size = new System.Drawing.Size(568, 32);
			this.statusBar.TabIndex = 9;
			// 
			// progressBar
			// 
			this.progressBar.Location = new System.Drawing.Point(8, 392);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(568, 16);
			this.progressBar.TabIndex = 8;
			// 
			// setupRIBList
			// 
			this.setupRIBList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
				this.addressColumn,
				this.nameColumn,
				this.mpColumn,
				this.dnColumn,
				this.resultsColumn});
			this.setupRIBList.FullRowSelect = true;
			this.setupRIBList.GridLines = true;
			this.setupRIBList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.setupRIBList.Location = new System.Drawing.Point(8, 8);
			this.setupRIBList.MultiSelect = false;
			this.setupRIBList.Name = "setupRIBList";
			this.setupRIBList.Size = new System.Drawing.Size(568, 256);
			this.setupRIBList.TabIndex = 0;
			this.setupRIBList.UseCompatibleStateImageBehavior = false;
			this.setupRIBList.View = System.Windows.Forms.View.Details;
			// 
			// addressColumn
			// 
			this.addressColumn.Text = "Network Address";
			this.addressColumn.Width = 100;
			// 
			// nameColumn
			// 
			this.nameColumn.Text = "Object Name";
			this.nameColumn.Width = 90;
			// 
			// mpColumn
			// 
			this.mpColumn.Text = "Product";
			this.mpColumn.Width = 50;
			// 
			// dnColumn
			// 
			this.dnColumn.Text = "Distinguished Name";
			this.dnColumn.Width = 156;
			// 
			// resultsColumn
			// 
			this.resultsColumn.Text = "Results";
			this.resultsColumn.Width = 168;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 275);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(88, 23);
			this.label1.TabIndex = 1;
			this.label1.Text = "User Context 1";
			// 
			// context1
			// 
			this.helpProviderDir.SetHelpString(this.context1, "The management processor will append this to whatever the user types in as a login" +
				" name to create a full distinguished name.");
			this.context1.Location = new System.Drawing.Point(104, 272);
			this.context1.Name = "context1";
			this.helpProviderDir.SetShowHelp(this.context1, true);
			this.context1.Size = new System.Drawing.Size(472, 20);
			this.context1.TabIndex = 2;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 301);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(88, 23);
			this.label2.TabIndex = 3;
			this.label2.Text = "User Context 2";
			// 
			// context2
			// 
			this.helpProviderDir.SetHelpString(this.context2, "The management processor will append this to whatever the user types in as a login" +
				" name to create a full distinguished name.");
			this.context2.Location = new System.Drawing.Point(104, 298);
			this.context2.Name = "context2";
			this.helpProviderDir.SetShowHelp(this.context2, true);
			this.context2.Size = new System.Drawing.Size(472, 20);
			this.context2.TabIndex = 4;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 327);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(88, 23);
			this.label3.TabIndex = 5;
			this.label3.Text = "User Context 3";
			// 
			// context3
			// 
			this.helpProviderDir.SetHelpString(this.context3, "The management processor will append this to whatever the user types in as a login" +
				" name to create a full distinguished name.");
			this.context3.Location = new System.Drawing.Point(104, 324);
			this.context3.Name = "context3";
			this.helpProviderDir.SetShowHelp(this.context3, true);
			this.context3.Size = new System.Drawing.Size(472, 20);
			this.context3.TabIndex = 6;
			// 
			// SetupDir
			// 
			this.Controls.Add(this.context3);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.context2);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.context1);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.setupRIBList);
			this.Controls.Add(this.progressBar);
			this.Controls.Add(this.statusBar);
			this.Controls.Add(this.configureButton);
			this.Name = "SetupDir";
			this.Size = new System.Drawing.Size(584, 448);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Writes the three contexts under HKLM\Software\MivoVik\MPScanner, where the
		/// constructor reads them back.
		/// </summary>
		private void LatchSettings()
		{
			// Only a denied write is ignored, as when the process may not write under HKLM; the
			// contexts are then not kept for the next run. Any other exception reaches
			// configureButton_Click.
			try
			{
				RegistryKey subKey = Registry.LocalMachine.CreateSubKey(@"Software\MivoVik\MPScanner");
				subKey.SetValue("context1", context1.Text);
				subKey.SetValue("context2", context2.Text);
				subKey.SetValue("context3", context3.Text);
				subKey.Close();
			}
			catch (UnauthorizedAccessException)
			{
				// be silent
			}
		}

		private void Configure()
		{
			// Declared outside the loop, but each row assigns it before the switch, since a throw
			// skips the switch.
			int result = 0;

			// The outer finally runs even on the early return below, so after a failed check the
			// status still reads Done and the buttons come back.
			try
			{
				// The whole list is checked before any processor is touched, so one bad row stops
				// the run with nothing written.
				foreach (ListViewItem item in setupRIBList.Items)
				{
					// A row without a DN, or with Create Objects' error in its place, has no directory object.
					if (item.SubItems[0].Text.Length == 0 || item.SubItems[3].Text.Length == 0 || item.SubItems[3].Text.StartsWith("ERROR"))
					{
						MessageBox.Show(this, "Distinguished names cannot be blank. Please re-run the \"Create Objects\" step.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
						return;
					}
				}

				progressBar.Value = 0;
				progressBar.Step = 1;
				// One step per row, and each row steps in its finally; with four rows of which two
				// fail, the bar still ends at 4 of 4.
				progressBar.Maximum = setupRIBList.Items.Count;
				progressBar.ForeColor = Color.DarkBlue;
				foreach (ListViewItem i in setupRIBList.Items)
				{
					try
					{
						string address = i.SubItems[0].Text;
						string mpType = i.SubItems[2].Text;
						string dn = i.SubItems[3].Text;
						string login = i.SubItems[5].Text;
						string password = i.SubItems[6].Text;

						statusBar.Text = "Configuring " + address + ".";

						// iLO 3 takes three contexts; later processors take fifteen and the
						// generic LDAP flag.
						RemoteXML remoteXML;
						// The product string decides which RemoteXML constructor applies; only the
						// first form also passes the object name from column 1.
						if (mpType == "iLO 3")
						{
							remoteXML = new RemoteXML(address, login, password, lclAcct, dirAcct, schemaless, dirAddress, dirPort, dirLoginName, dirPassword,
								dn, i.SubItems[1].Text, "", ribPassword, context1.Text, context2.Text, context3.Text, ref statusBar, ref progressBar, gs, "");
						}
						else
						{
							remoteXML = new RemoteXML(address, login, password, lclAcct, dirAcct, schemaless, dirAddress, dirPort, dirLoginName, dirPassword,
								dn, ribPassword, context1.Text, context2.Text, context3.Text, "", "", "", "", "", "", "", "", "", "", "", "",
								ref statusBar, ref progressBar, gs, genericLDAP);
						}
						try
						{
							// Kerberos values are handed over only when KerberosSettings set
							// KerberosPath; otherwise the write uses the directory settings alone.
							if (KerberosPath)
							{
								remoteXML.Settings(kdcAddressValue, kdcPortValue, kerberosRealmValue, KerberosDictionary, SidArray);
							}
							result = remoteXML.WriteiLODirectorySettings(mpType, i.SubItems[7].Text);
						}
						finally
						{
							// Disposed even when the write throws, before the catch below records
							// the error.
							remoteXML.Dispose();
						}

						// Codes not listed leave the result column as it was; for example, 2 marks
						// the row as having an invalid group name.
						switch (result)
						{
							case 0:
								i.SubItems[4].Text = "Configured.";
								break;
							case 1:
								i.SubItems[4].Text = "Insufficient Privilege.";
								break;
							case 2:
								i.SubItems[4].Text = "Configuration Incomplete. Invalid Group name.";
								break;
							case 3:
								i.SubItems[4].Text = "Configuration Incomplete. Duplicate Group name exist.";
								break;
							case 4:
								i.SubItems[4].Text = "Login failed.";
								break;
							case 5:
								i.SubItems[4].Text = "Cannot disable both LDAP and Local User Accounts.";
								break;
						}
					}
					catch (Exception e)
					{
						// A failure on one row is shown and traced, and the loop then moves on to
						// the next processor.
						statusBar.Text = i.SubItems[0].Text + ": " + e.Message;
						System.Diagnostics.Trace.WriteLine(statusBar.Text);
						i.SubItems[4].Text = "ERROR: " + e.Message;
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
				configureButton.Enabled = true;
				nextButton.Enabled = true;
				backButton.Enabled = true;
				progressBar.ForeColor = Color.LightGray;
			}
		}

		private void configureButton_Click(object sender, System.EventArgs e)
		{
			// The contexts are saved before the run starts, so they persist even if every row
			// fails.
			LatchSettings();
			configureButton.Enabled = false;
			nextButton.Enabled = false;
			backButton.Enabled = false;
			// The run happens off the UI thread; the buttons stay disabled until Configure's
			// finally re-enables them.
			Thread t = new Thread(new ThreadStart(Configure));
			t.Start();
		}

		public void Settings(string dirAddress, string dirPort, string dirLoginName, string dirPassword, string ribPassword, bool lclAcct, bool dirAcct, bool schemaless, GroupSetting[] gs, bool genericLDAP)
		{
			this.dirAddress = dirAddress;
			this.dirPort = dirPort;
			this.dirLoginName = dirLoginName;
			this.dirPassword = dirPassword;
			this.ribPassword = ribPassword;
			this.lclAcct = lclAcct;
			this.dirAcct = dirAcct;
			this.schemaless = schemaless;
			this.genericLDAP = genericLDAP;
			// The extended schema route has no groups; RemoteXML still reads six of them.
			if (gs == null)
			{
				gs = new GroupSetting[6];
				for (int n = 0; n < gs.Length; n++)
				{
					gs[n] = new GroupSetting();
				}
			}
			this.gs = gs;
			progressBar.Value = 0;
		}

		/// <summary>
		/// kerbPath decides whether Configure passes the other values on; when it is false they are
		/// stored but not used.
		/// </summary>
		public void KerberosSettings(string kerbAddress, string kerbPort, string kerbRealm, Dictionary<string, string> kerbDic, string[] sidArr, bool kerbPath)
		{
			this.kdcAddressValue = kerbAddress;
			this.kdcPortValue = kerbPort;
			this.kerberosRealmValue = kerbRealm;
			this.KerberosDictionary = kerbDic;
			this.SidArray = sidArr;
			this.KerberosPath = kerbPath;
		}

		/// <summary>
		/// Returns the title of the page, with appropriate sizing and punctuation.
		/// </summary>
		public string title
		{
			get
			{
				return "Configure Management Processors";
			}
		}

		/// <summary>
		/// Returns a description of the page, with appropriate sizing.
		/// </summary>
		public string description
		{
			get
			{
				return "The selected management processors will be configured with the directory settings entered on the previous pages.";
			}
		}
	}
}
