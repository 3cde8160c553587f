/*
 * A wizard page that gathers a directory server address, a login and password for it, and six rows
 * of group DN with checked privileges. The constructor fills the boxes from a registry key under
 * HKLM. Hiding the page writes them back through LatchSettings, which reuses grs so the saved
 * privilege lists keep the comma form the constructor parses. Each Browse button finds its row
 * through the parallel arrays and opens BrowseDir with the typed credentials.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using Microsoft.Win32;
using System.Windows.Forms;

namespace BRIBELOR
{
	/// <summary>
	/// Default schema page: the directory server, a login for it and up to six groups, each with
	/// the privileges its members get on the management processors.
	/// </summary>
	public class ConfigGroups : System.Windows.Forms.UserControl
	{
		private Label label1;
		private Label label2;
		private Label label3;
		private TextBox dirAddressTxt;
		private TextBox dirLoginTxt;
		private TextBox dirPasswdTxt;
		private GroupBox groupBox1;
		private Label label4;
		private Label label5;
		private TextBox groupDn1;
		private TextBox groupDn2;
		private TextBox groupDn3;
		private TextBox groupDn4;
		private TextBox groupDn5;
		private TextBox groupDn6;
		private Button browse1;
		private Button browse2;
		private Button browse3;
		private Button browse4;
		private Button browse5;
		private Button browse6;
		private CheckedListBox priv1;
		private CheckedListBox priv2;
		private CheckedListBox priv3;
		private CheckedListBox priv4;
		private CheckedListBox priv5;
		private CheckedListBox priv6;
		private Label label6;
		private Label statusBar;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Parallel arrays: index i holds row i+1 in all three, which lets one handler and one loop
		/// serve every row.
		/// </summary>
		private TextBox[] groupDns;
		private Button[] browseButtons;
		private CheckedListBox[] privs;

		public ConfigGroups(ref Button nextButton, ref SelectSchema selectSchema)
		{
			InitializeComponent();
			// These arrays are built after InitializeComponent, since the row fields are still
			// null before it runs.
			groupDns = new TextBox[] { groupDn1, groupDn2, groupDn3, groupDn4, groupDn5, groupDn6 };
			browseButtons = new Button[] { browse1, browse2, browse3, browse4, browse5, browse6 };
			privs = new CheckedListBox[] { priv1, priv2, priv3, priv4, priv5, priv6 };

			// A missing value keeps its default; the password is never stored.
			try
			{
				// OpenSubKey gives null when the key does not exist yet, and then every box keeps
				// its designer default. Any exception ends loading silently, keeping the rows
				// already filled.
				RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\MivoVik\MPScanner");
				if (key != null)
				{
					dirAddressTxt.Text = key.GetValue("groupDirAddress", "").ToString();
					dirLoginTxt.Text = key.GetValue("groupDirLogin", "").ToString();
					for (int i = 0; i < 6; i++)
					{
						groupDns[i].Text = key.GetValue("groupDn" + (i + 1), "").ToString();
						// Privileges are kept as DIR_GRPACCTn_PRIV takes them, e.g. "1,3".
						foreach (string p in key.GetValue("groupPriv" + (i + 1), "").ToString().Split(','))
						{
							int n;
							// Bad entries are skipped: a missing value splits to one empty string
							// that TryParse rejects, and with five items 0 or 6 is out of range.
							// For "1,3", indices 0 and 2 get checked, which are Login and Media.
							if (int.TryParse(p, out n) && n >= 1 && n <= privs[i].Items.Count)
							{
								privs[i].SetItemChecked(n - 1, true);
							}
						}
					}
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
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.dirAddressTxt = new System.Windows.Forms.TextBox();
			this.dirLoginTxt = new System.Windows.Forms.TextBox();
			this.dirPasswdTxt = new System.Windows.Forms.TextBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.label4 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.groupDn1 = new System.Windows.Forms.TextBox();
			this.groupDn2 = new System.Windows.Forms.TextBox();
			this.groupDn3 = new System.Windows.Forms.TextBox();
			this.groupDn4 = new System.Windows.Forms.TextBox();
			this.groupDn5 = new System.Windows.Forms.TextBox();
			this.groupDn6 = new System.Windows.Forms.TextBox();
			this.browse1 = new System.Windows.Forms.Button();
			this.browse2 = new System.Windows.Forms.Button();
			this.browse3 = new System.Windows.Forms.Button();
			this.browse4 = new System.Windows.Forms.Button();
			this.browse5 = new System.Windows.Forms.Button();
			this.browse6 = new System.Windows.Forms.Button();
			this.priv1 = new System.Windows.Forms.CheckedListBox();
			this.priv2 = new System.Windows.Forms.CheckedListBox();
			this.priv3 = new System.Windows.Forms.CheckedListBox();
			this.priv4 = new System.Windows.Forms.CheckedListBox();
			this.priv5 = new System.Windows.Forms.CheckedListBox();
			this.priv6 = new System.Windows.Forms.CheckedListBox();
			this.label6 = new System.Windows.Forms.Label();
			this.statusBar = new System.Windows.Forms.Label();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 11);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(160, 23);
			this.label1.TabIndex = 0;
			this.label1.Text = "Directory Server Address";
			// 
			// dirAddressTxt
			// 
			this.dirAddressTxt.Location = new System.Drawing.Point(168, 8);
			this.dirAddressTxt.Name = "dirAddressTxt";
			this.dirAddressTxt.Size = new System.Drawing.Size(224, 20);
			this.dirAddressTxt.TabIndex = 1;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 37);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(160, 23);
			this.label2.TabIndex = 2;
			this.label2.Text = "Login Name";
			// 
			// dirLoginTxt
			// 
			this.dirLoginTxt.Location = new System.Drawing.Point(168, 34);
			this.dirLoginTxt.Name = "dirLoginTxt";
			this.dirLoginTxt.Size = new System.Drawing.Size(224, 20);
			this.dirLoginTxt.TabIndex = 3;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 63);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(160, 23);
			this.label3.TabIndex = 4;
			this.label3.Text = "Password";
			// 
			// dirPasswdTxt
			// 
			this.dirPasswdTxt.Location = new System.Drawing.Point(168, 60);
			this.dirPasswdTxt.Name = "dirPasswdTxt";
			this.dirPasswdTxt.PasswordChar = '*';
			this.dirPasswdTxt.Size = new System.Drawing.Size(224, 20);
			this.dirPasswdTxt.TabIndex = 5;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.label4);
			this.groupBox1.Controls.Add(this.label5);
			this.groupBox1.Controls.Add(this.groupDn1);
			this.groupBox1.Controls.Add(this.browse1);
			this.groupBox1.Controls.Add(this.priv1);
			this.groupBox1.Controls.Add(this.groupDn2);
			this.groupBox1.Controls.Add(this.browse2);
			this.groupBox1.Controls.Add(this.priv2);
			this.groupBox1.Controls.Add(this.groupDn3);
			this.groupBox1.Controls.Add(this.browse3);
			this.groupBox1.Controls.Add(this.priv3);
			this.groupBox1.Controls.Add(this.groupDn4);
			this.groupBox1.Controls.Add(this.browse4);
			this.groupBox1.Controls.Add(this.priv4);
			this.groupBox1.Controls.Add(this.groupDn5);
			this.groupBox1.Controls.Add(this.browse5);
			this.groupBox1.Controls.Add(this.priv5);
			this.groupBox1.Controls.Add(this.groupDn6);
			this.groupBox1.Controls.Add(this.browse6);
			this.groupBox1.Controls.Add(this.priv6);
			this.groupBox1.Location = new System.Drawing.Point(8, 96);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(568, 216);
			this.groupBox1.TabIndex = 6;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Groups";
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(8, 18);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(200, 16);
			this.label4.TabIndex = 0;
			this.label4.Text = "Group Distinguished Name";
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(258, 18);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(200, 16);
			this.label5.TabIndex = 1;
			this.label5.Text = "Privileges";
			// 
			// groupDn1
			// 
			this.groupDn1.Location = new System.Drawing.Point(8, 38);
			this.groupDn1.Name = "groupDn1";
			this.groupDn1.Size = new System.Drawing.Size(188, 20);
			this.groupDn1.TabIndex = 2;
			// 
			// browse1
			// 
			this.browse1.Location = new System.Drawing.Point(200, 37);
			this.browse1.Name = "browse1";
			this.browse1.Size = new System.Drawing.Size(56, 23);
			this.browse1.TabIndex = 3;
			this.browse1.Text = "Browse";
			this.browse1.Click += new System.EventHandler(this.browse_Click);
			// 
			// priv1
			// 
			this.priv1.CheckOnClick = true;
			this.priv1.ColumnWidth = 60;
			this.priv1.Items.AddRange(new object[] {"Login", "Console", "Media", "Reset", "Config"});
			this.priv1.Location = new System.Drawing.Point(258, 38);
			this.priv1.MultiColumn = true;
			this.priv1.Name = "priv1";
			this.priv1.Size = new System.Drawing.Size(304, 20);
			this.priv1.TabIndex = 4;
			// 
			// groupDn2
			// 
			this.groupDn2.Location = new System.Drawing.Point(8, 66);
			this.groupDn2.Name = "groupDn2";
			this.groupDn2.Size = new System.Drawing.Size(188, 20);
			this.groupDn2.TabIndex = 5;
			// 
			// browse2
			// 
			this.browse2.Location = new System.Drawing.Point(200, 65);
			this.browse2.Name = "browse2";
			this.browse2.Size = new System.Drawing.Size(56, 23);
			this.browse2.TabIndex = 6;
			this.browse2.Text = "Browse";
			this.browse2.Click += new System.EventHandler(this.browse_Click);
			// 
			// priv2
			// 
			this.priv2.CheckOnClick = true;
			this.priv2.ColumnWidth = 60;
			this.priv2.Items.AddRange(new object[] {"Login", "Console", "Media", "Reset", "Config"});
			this.priv2.Location = new System.Drawing.Point(258, 66);
			this.priv2.MultiColumn = true;
			this.priv2.Name = "priv2";
			this.priv2.Size = new System.Drawing.Size(304, 20);
			this.priv2.TabIndex = 7;
			// 
			// groupDn3
			// 
			this.groupDn3.Location = new System.Drawing.Point(8, 94);
			this.groupDn3.Name = "groupDn3";
			this.groupDn3.Size = new System.Drawing.Size(188, 20);
			this.groupDn3.TabIndex = 8;
			// 
			// browse3
			// 
			this.browse3.Location = new System.Drawing.Point(200, 93);
			this.browse3.Name = "browse3";
			this.browse3.Size = new System.Drawing.Size(56, 23);
			this.browse3.TabIndex = 9;
			this.browse3.Text = "Browse";
			this.browse3.Click += new System.EventHandler(this.browse_Click);
			// 
			// priv3
			// 
			this.priv3.CheckOnClick = true;
			this.priv3.ColumnWidth = 60;
			this.priv3.Items.AddRange(new object[] {"Login", "Console", "Media", "Reset", "Config"});
			this.priv3.Location = new System.Drawing.Point(258, 94);
			this.priv3.MultiColumn = true;
			this.priv3.Name = "priv3";
			this.priv3.Size = new System.Drawing.Size(304, 20);
			this.priv3.TabIndex = 10;
			// 
			// groupDn4
			// 
			this.groupDn4.Location = new System.Drawing.Point(8, 122);
			this.groupDn4.Name = "groupDn4";
			this.groupDn4.Size = new System.Drawing.Size(188, 20);
			this.groupDn4.TabIndex = 11;
			// 
			// browse4
			// 
			this.browse4.Location = new System.Drawing.Point(200, 121);
			this.browse4.Name = "browse4";
			this.browse4.Size = new System.Drawing.Size(56, 23);
			this.browse4.TabIndex = 12;
			this.browse4.Text = "Browse";
			this.browse4.Click += new System.EventHandler(this.browse_Click);
			// 
			// priv4
			// 
			this.priv4.CheckOnClick = true;
			this.priv4.ColumnWidth = 60;
			this.priv4.Items.AddRange(new object[] {"Login", "Console", "Media", "Reset", "Config"});
			this.priv4.Location = new System.Drawing.Point(258, 122);
			this.priv4.MultiColumn = true;
			this.priv4.Name = "priv4";
			this.priv4.Size = new System.Drawing.Size(304, 20);
			this.priv4.TabIndex = 13;
			// 
			// groupDn5
			// 
			this.groupDn5.Location = new System.Drawing.Point(8, 150);
			this.groupDn5.Name = "groupDn5";
			this.groupDn5.Size = new System.Drawing.Size(188, 20);
			this.groupDn5.TabIndex = 14;
			// 
			// browse5
			// 
			this.browse5.Location = new System.Drawing.Point(200, 149);
			this.browse5.Name = "browse5";
			this.browse5.Size = new System.Drawing.Size(56, 23);
			this.browse5.TabIndex = 15;
			this.browse5.Text = "Browse";
			this.browse5.Click += new System.EventHandler(this.browse_Click);
			// 
			// priv5
			// 
			this.priv5.CheckOnClick = true;
			this.priv5.ColumnWidth = 60;
			this.priv5.Items.AddRange(new object[] {"Login", "Console", "Media", "Reset", "Config"});
			this.priv5.Location = new System.Drawing.Point(258, 150);
			this.priv5.MultiColumn = true;
			this.priv5.Name = "priv5";
			this.priv5.Size = new System.Drawing.Size(304, 20);
			this.priv5.TabIndex = 16;
			// 
			// groupDn6
			// 
			this.groupDn6.Location = new System.Drawing.Point(8, 178);
			this.groupDn6.Name = "groupDn6";
			this.groupDn6.Size = new System.Drawing.Size(188, 20);
			this.groupDn6.TabIndex = 17;
			// 
			// browse6
			// 
			this.browse6.Location = new System.Drawing.Point(200, 177);
			this.browse6.Name = "browse6";
			this.browse6.Size = new System.Drawing.Size(56, 23);
			this.browse6.TabIndex = 18;
			this.browse6.Text = "Browse";
			this.browse6.Click += new System.EventHandler(this.browse_Click);
			// 
			// priv6
			// 
			this.priv6.CheckOnClick = true;
			this.priv6.ColumnWidth = 60;
			this.priv6.Items.AddRange(new object[] {"Login", "Console", "Media", "Reset", "Config"});
			this.priv6.Location = new System.Drawing.Point(258, 178);
			this.priv6.MultiColumn = true;
			this.priv6.Name = "priv6";
			this.priv6.Size = new System.Drawing.Size(304, 20);
			this.priv6.TabIndex = 19;
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(8, 320);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(568, 80);
			this.label6.TabIndex = 8;
			this.label6.Text = "Members of a group get the checked privileges: Login to the management processor, remote " +
				"Console, virtual Media, server Reset and power, and Config of the processor's settings. " +
				"Each group's SID is read from the directory with this login when the processors are configured.";
			// 
			// statusBar
			// 
			this.statusBar.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.statusBar.Location = new System.Drawing.Point(8, 408);
			this.statusBar.Name = "statusBar";
			this.statusBar.Size = new System.Drawing.Size(568, 32);
			this.statusBar.TabIndex = 7;
			// 
			// ConfigGroups
			// 
			this.Controls.Add(this.label1);
			this.Controls.Add(this.dirAddressTxt);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.dirLoginTxt);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.dirPasswdTxt);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.statusBar);
			this.Name = "ConfigGroups";
			this.Size = new System.Drawing.Size(584, 448);
			this.VisibleChanged += new System.EventHandler(this.ConfigGroups_VisibleChanged);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Tells which account kinds the processors will use; groups matter only with directory log-in.
		/// </summary>
		public void Settings(bool localAccounts, bool directories)
		{
			// Disabling the group box disables all six rows inside it; the server, login and
			// password boxes lie outside it and stay usable.
			groupBox1.Enabled = directories;
			statusBar.Text = "Directory log-in will be " + (directories ? "enabled" : "disabled") + " and local user accounts " + (localAccounts ? "enabled" : "disabled") + " on the selected management processors.";
		}

		public string directoryAddress
		{
			// Trimmed, unlike dirLogin and dirPasswd, which return the text as typed.
			get { return dirAddressTxt.Text.Trim(); }
		}

		public string dirLogin
		{
			get { return dirLoginTxt.Text; }
		}

		public string dirPasswd
		{
			get { return dirPasswdTxt.Text; }
		}

		/// <summary>
		/// The six groups; a checked privilege n (Login 1, Console 2, Media 3, Reset 4, Config 5)
		/// goes into the list, e.g. "1,2,4".
		/// </summary>
		public GroupSetting[] grs
		{
			get
			{
				// Each call builds new objects, and rows with an empty DN are still included, so
				// the array always has six entries.
				GroupSetting[] gs = new GroupSetting[6];
				for (int i = 0; i < 6; i++)
				{
					GroupSetting g = new GroupSetting();
					g.dn = groupDns[i].Text.Trim();
					string priv = "";
					foreach (int n in privs[i].CheckedIndices)
					{
						// CheckedIndices are zero-based, hence n + 1. With Login and Reset
						// checked, indices 0 and 3 give "1,4", and no checks give an empty string.
						priv += (priv.Length > 0 ? "," : "") + (n + 1);
					}
					g.lgnpriv = priv;
					gs[i] = g;
				}
				return gs;
			}
		}

		/// <summary>
		/// Saves everything but the password under HKLM\Software\MivoVik\MPScanner. Only
		/// UnauthorizedAccessException is swallowed.
		/// </summary>
		private void LatchSettings()
		{
			try
			{
				RegistryKey subKey = Registry.LocalMachine.CreateSubKey(@"Software\MivoVik\MPScanner");
				subKey.SetValue("groupDirAddress", dirAddressTxt.Text);
				subKey.SetValue("groupDirLogin", dirLoginTxt.Text);
				// Reading grs here stores the trimmed DN and the same "n,n" privilege text the
				// constructor parses, while the address and login are saved untrimmed.
				GroupSetting[] gs = grs;
				for (int i = 0; i < 6; i++)
				{
					subKey.SetValue("groupDn" + (i + 1), gs[i].dn);
					subKey.SetValue("groupPriv" + (i + 1), gs[i].lgnpriv);
				}
				subKey.Close();
			}
			catch (UnauthorizedAccessException)
			{
				// be silent
			}
		}

		private void ConfigGroups_VisibleChanged(object sender, System.EventArgs e)
		{
			// Next and Back both hide the page, so leaving it keeps the settings.
			if (!Visible)
			{
				// Only hiding saves; becoming visible again reloads nothing, so the boxes keep
				// what is on screen.
				LatchSettings();
			}
		}

		private void browse_Click(object sender, System.EventArgs e)
		{
			// All six Browse buttons share this handler, so the clicked button's position in
			// browseButtons picks the DN box of the same row.
			TextBox dn = groupDns[Array.IndexOf(browseButtons, sender)];
			try
			{
				statusBar.Text = "Accessing directory. Please wait.";
				// Update draws the message at once rather than after this handler returns.
				statusBar.Update();
				BrowseDir browseDlg = new BrowseDir(directoryAddress, dirLoginTxt.Text, dirPasswdTxt.Text, dn.Text, BrowseDir.TypeFilter.GROUP);
				// Any result other than Cancel takes the chosen Dn. On an exception the DN box
				// stays unchanged and the message replaces the status text.
				if (browseDlg.ShowDialog(this) != DialogResult.Cancel)
				{
					dn.Text = browseDlg.Dn;
				}
				statusBar.Text = "";
			}
			catch (Exception ex)
			{
				statusBar.Text = ex.Message;
			}
		}

		/// <summary>
		/// Returns the title of the page, with appropriate sizing and punctuation.
		/// </summary>
		public string title
		{
			get
			{
				return "Configure directory groups";
			}
		}

		/// <summary>
		/// Returns a description of the page, with appropriate sizing.
		/// </summary>
		public string description
		{
			get
			{
				return "Enter the directory server and up to six groups whose members may log in to the management processors, with their privileges.";
			}
		}
	}
}
