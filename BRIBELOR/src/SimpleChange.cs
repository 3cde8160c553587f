/*
 * Turns off directory log-in, Kerberos log-in or both on every listed management processor and
 * sets whether local accounts are allowed. The wizard passes its choices through Settings and the
 * KERBDISABLED and DIRENABLED setters. The Apply button disables the wizard's buttons and runs
 * Apply on a new thread. Apply builds a RemoteXML per row with directory access off and every
 * directory value empty. It sends either the Kerberos-only change or a full settings write, then
 * puts text for the returned code in the row's result column.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace BRIBELOR
{
	/// <summary>
	/// Disables directory and/or Kerberos log-in on each management processor and sets its local
	/// accounts. Rows carry the address at 0, iLO name at 1, product at 2, result at 3, login at
	/// 4, password at 5 and firmware version at 6.
	/// </summary>
	public class SimpleChange : System.Windows.Forms.UserControl
	{
		public System.Windows.Forms.Label statusBar;
		private System.Windows.Forms.ProgressBar progressBar;
		private System.Windows.Forms.Button applyButton;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private Button nextButton;
		private Button backButton;
		public ListView setupRIBList;
		private ColumnHeader addressColumn;
		private ColumnHeader nameColumn;
		private ColumnHeader mpColumn;
		private ColumnHeader resultsColumn;
		private System.Windows.Forms.HelpProvider helpProviderSimple;
		/// <summary>
		/// lclAcct and kerbDisabled come from Settings, and dirEnabled comes only from DIRENABLED,
		/// so dirEnabled stays false unless set, which sends Apply down the directory-off path.
		/// </summary>
		bool lclAcct;
		bool kerbDisabled;
		bool dirEnabled;

		public SimpleChange(ref Button nextButton, ref Button backButton)
		{
			this.nextButton = nextButton;
			this.backButton = backButton;
			InitializeComponent();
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
			this.applyButton = new System.Windows.Forms.Button();
			this.statusBar = new System.Windows.Forms.Label();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.setupRIBList = new System.Windows.Forms.ListView();
			this.addressColumn = new System.Windows.Forms.ColumnHeader();
			this.nameColumn = new System.Windows.Forms.ColumnHeader();
			this.mpColumn = new System.Windows.Forms.ColumnHeader();
			this.resultsColumn = new System.Windows.Forms.ColumnHeader();
			this.helpProviderSimple = new System.Windows.Forms.HelpProvider();
			this.SuspendLayout();
			// 
			// applyButton
			// 
			this.applyButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.helpProviderSimple.SetHelpString(this.applyButton, "When this Apply button is pressed, this utility will attempt to apply the selecte" +
				"d settings to all of the management processors in the above list box.");
			this.applyButton.Location = new System.Drawing.Point(463, 353);
			this.applyButton.Name = "applyButton";
			this.helpProviderSimple.SetShowHelp(this.applyButton, true);
			this.applyButton.Size = new System.Drawing.Size(112, 23);
			this.applyButton.TabIndex = 1;
			this.applyButton.Text = "Apply";
			this.applyButton.Click += new System.EventHandler(this.applyButton_Click);
			// 
			// statusBar
			// 
			this.statusBar.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.statusBar.Location = new System.Drawing.Point(8, 408);
			this.statusBar.Name = "statusBar";
			this.statusBar.Size = new System.Drawing.Size(568, 32);
			this.statusBar.TabIndex = 3;
			// 
			// progressBar
			// 
			this.progressBar.Location = new System.Drawing.Point(8, 392);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(568, 16);
			this.progressBar.TabIndex = 2;
			// 
			// setupRIBList
			// 
			this.setupRIBList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
				this.addressColumn,
				this.nameColumn,
				this.mpColumn,
				this.resultsColumn});
			this.setupRIBList.FullRowSelect = true;
			this.setupRIBList.GridLines = true;
			this.setupRIBList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.setupRIBList.Location = new System.Drawing.Point(8, 8);
			this.setupRIBList.MultiSelect = false;
			this.setupRIBList.Name = "setupRIBList";
			this.setupRIBList.Size = new System.Drawing.Size(568, 336);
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
			this.nameColumn.Text = "iLO Name";
			this.nameColumn.Width = 106;
			// 
			// mpColumn
			// 
			this.mpColumn.Text = "Product";
			this.mpColumn.Width = 50;
			// 
			// resultsColumn
			// 
			this.resultsColumn.Text = "Results";
			this.resultsColumn.Width = 300;
			// 
			// SimpleChange
			// 
			this.Controls.Add(this.setupRIBList);
			this.Controls.Add(this.progressBar);
			this.Controls.Add(this.statusBar);
			this.Controls.Add(this.applyButton);
			this.Name = "SimpleChange";
			this.Size = new System.Drawing.Size(584, 448);
			this.ResumeLayout(false);

		}
		#endregion

		private void Apply()
		{
			int result = 0;

			// Unlike the Configure page, no row is checked first; a bad row fails on its own in
			// the catch below.
			try
			{
				progressBar.Value = 0;
				progressBar.Step = 1;
				// One step per row, taken in each row's finally, so the bar fills even when rows
				// fail.
				progressBar.Maximum = setupRIBList.Items.Count;
				progressBar.ForeColor = Color.DarkBlue;
				foreach (ListViewItem i in setupRIBList.Items)
				{
					try
					{
						string address = i.SubItems[0].Text;
						string mpType = i.SubItems[2].Text;
						string login = i.SubItems[4].Text;
						string password = i.SubItems[5].Text;

						statusBar.Text = "Configuring " + address + ".";

						// No directory settings are sent, so only the local account flag matters.
						RemoteXML remoteXML;
						// Both forms pass false for directory access and schema-free mode and null
						// for the groups.
						if (mpType == "iLO 3")
						{
							remoteXML = new RemoteXML(address, login, password, lclAcct, false, false, "", "", "", "", "", "", "", "",
								"", "", "", ref statusBar, ref progressBar, null, "");
						}
						else
						{
							remoteXML = new RemoteXML(address, login, password, lclAcct, false, false, "", "", "", "", "", "",
								"", "", "", "", "", "", "", "", "", "", "", "", "", "", "", ref statusBar, ref progressBar, null, false);
						}
						try
						{
							// With the directory kept on, only Kerberos is switched off; otherwise
							// the directory goes off too, and Kerberos with it when asked.
							if (kerbDisabled && dirEnabled)
							{
								result = remoteXML.WriteKerberosDisabled();
							}
							else
							{
								// With kerbDisabled true and dirEnabled false, KERBDIS is set and
								// one write covers both changes; with kerbDisabled false, the
								// write goes out with directory access off and without KERBDIS.
								if (kerbDisabled)
								{
									remoteXML.KERBDIS = true;
								}
								// Column 6 holds the firmware version, which is passed along with
								// the product.
								result = remoteXML.WriteiLODirectorySettings(mpType, i.SubItems[6].Text);
							}
						}
						finally
						{
							remoteXML.Dispose();
						}

						// Codes 2, 3 and any other unlisted value leave the result column
						// unchanged.
						switch (result)
						{
							case 0:
								i.SubItems[3].Text = "Configured.";
								break;
							case 1:
								i.SubItems[3].Text = "Insufficient Privilege.";
								break;
							case 4:
								i.SubItems[3].Text = "Login failed.";
								break;
							case 5:
								i.SubItems[3].Text = "Cannot disable both LDAP and Local User Accounts.";
								break;
						}
					}
					catch (Exception e)
					{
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
				// Runs after the last row or on any escape from the loop, giving the wizard its
				// buttons back.
				statusBar.Text = "Done";
				applyButton.Enabled = true;
				nextButton.Enabled = true;
				backButton.Enabled = true;
				progressBar.ForeColor = Color.LightGray;
			}
		}

		private void applyButton_Click(object sender, System.EventArgs e)
		{
			// Unlike the Configure page, nothing is saved first; the buttons stay off until
			// Apply's finally.
			applyButton.Enabled = false;
			nextButton.Enabled = false;
			backButton.Enabled = false;
			Thread t = new Thread(new ThreadStart(Apply));
			t.Start();
		}

		/// <summary>
		/// Only the local account choice and the Kerberos disable flag are used: the directory is
		/// never enabled from this page.
		/// </summary>
		public void Settings(string dirAddress, string dirPort, string dirLoginName, string dirPassword, string ribPassword, bool lclAcct, bool dirAcct, bool schemaless, GroupSetting[] gs, bool kerbDisable)
		{
			this.lclAcct = lclAcct;
			this.kerbDisabled = kerbDisable;
			progressBar.Value = 0;
		}

		/// <summary>
		/// KERBDISABLED and Settings both write kerbDisabled, so whichever is called last decides.
		/// </summary>
		public bool KERBDISABLED
		{
			set
			{
				this.kerbDisabled = value;
			}
		}

		public bool DIRENABLED
		{
			set
			{
				this.dirEnabled = value;
			}
		}

		/// <summary>
		/// Returns the title of the page, with appropriate sizing and punctuation.
		/// </summary>
		public string title
		{
			get
			{
				return "Apply Directory Changes";
			}
		}

		/// <summary>
		/// Returns a description of the page, with appropriate sizing.
		/// </summary>
		public string description
		{
			get
			{
				return "The selected management processors will have directory and/or Kerberos authentication disabled and their local accounts set.";
			}
		}
	}
}
