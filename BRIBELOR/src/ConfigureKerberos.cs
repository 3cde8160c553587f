/*
 * A wizard page for Kerberos log-in that gathers the realm and KDC, a directory server with its
 * login, and six rows of group DN and SID. The constructor fills the boxes from a registry key
 * under HKLM, and LatchSettings writes them back, except the password. Browse fills a row's DN
 * through BrowseDir, and Get SIDs asks the directory for the SID of each row that has a DN. GetSID
 * turns blank rows into null, and DirectorySettings copies credentials in only when
 * PopulateDirAddress is set.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using Microsoft.Win32;
using System.Windows.Forms;

namespace BRIBELOR
{
	/// <summary>
	/// Kerberos page: the realm and KDC, the directory that holds the computer objects, and up to
	/// six groups with their SIDs.
	/// </summary>
	public class ConfigureKerberos : System.Windows.Forms.UserControl
	{
		private GroupBox groupBox1;
		private GroupBox groupBox2;
		private GroupBox groupBox3;
		private Label label1;
		private Label label2;
		private Label label3;
		private Label label4;
		private Label label5;
		private Label label6;
		private Label label7;
		private Label label8;
		private Label label9;
		/// <summary>
		/// These boxes are public, so other code can read or change them directly as well as
		/// through the properties below.
		/// </summary>
		public TextBox kerbRealmTxt;
		public TextBox kerbAddressTxt;
		public TextBox kerbPortTxt;
		public TextBox dirAddress;
		public TextBox dirServerPort;
		public TextBox dirLoginName;
		public TextBox dirPassword;
		public TextBox contextDn1;
		public TextBox contextDn2;
		public TextBox contextDn3;
		public TextBox contextDn4;
		public TextBox contextDn5;
		public TextBox contextDn6;
		public TextBox groupSid1;
		public TextBox groupSid2;
		public TextBox groupSid3;
		public TextBox groupSid4;
		public TextBox groupSid5;
		public TextBox groupSid6;
		private Button browse1;
		private Button browse2;
		private Button browse3;
		private Button browse4;
		private Button browse5;
		private Button browse6;
		private Button getSidButton;
		private TextBox statusBar;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Parallel arrays: index i holds row i+1 in each, so the browse handler and the load, save
		/// and lookup loops share one index.
		/// </summary>
		private TextBox[] contextDns;
		private TextBox[] groupSids;
		private Button[] browseButtons;
		/// <summary>
		/// False until the PopulateDirAddress setter changes it, so DirectorySettings ignores its
		/// arguments by default.
		/// </summary>
		private bool populateDirAddress;

		public ConfigureKerberos()
		{
			InitializeComponent();
			contextDns = new TextBox[] { contextDn1, contextDn2, contextDn3, contextDn4, contextDn5, contextDn6 };
			groupSids = new TextBox[] { groupSid1, groupSid2, groupSid3, groupSid4, groupSid5, groupSid6 };
			browseButtons = new Button[] { browse1, browse2, browse3, browse4, browse5, browse6 };

			// A missing value keeps its default; the password is never stored.
			try
			{
				RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\MivoVik\MPScanner");
				if (key != null)
				{
					kerbRealmTxt.Text = key.GetValue("kerbRealm", "").ToString();
					kerbAddressTxt.Text = key.GetValue("kerbAddress", "").ToString();
					// The two port values fall back to the box's current text instead of an empty
					// string. A missing kerbPort therefore keeps the designer's "88", and a
					// missing kerbDirPort keeps "636".
					kerbPortTxt.Text = key.GetValue("kerbPort", kerbPortTxt.Text).ToString();
					dirAddress.Text = key.GetValue("kerbDirAddress", "").ToString();
					dirServerPort.Text = key.GetValue("kerbDirPort", dirServerPort.Text).ToString();
					dirLoginName.Text = key.GetValue("kerbDirLogin", "").ToString();
					for (int i = 0; i < 6; i++)
					{
						contextDns[i].Text = key.GetValue("kerbGroupDn" + (i + 1), "").ToString();
						groupSids[i].Text = key.GetValue("kerbGroupSid" + (i + 1), "").ToString();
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
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.label9 = new System.Windows.Forms.Label();
			this.kerbRealmTxt = new System.Windows.Forms.TextBox();
			this.kerbAddressTxt = new System.Windows.Forms.TextBox();
			this.kerbPortTxt = new System.Windows.Forms.TextBox();
			this.dirAddress = new System.Windows.Forms.TextBox();
			this.dirServerPort = new System.Windows.Forms.TextBox();
			this.dirLoginName = new System.Windows.Forms.TextBox();
			this.dirPassword = new System.Windows.Forms.TextBox();
			this.contextDn1 = new System.Windows.Forms.TextBox();
			this.contextDn2 = new System.Windows.Forms.TextBox();
			this.contextDn3 = new System.Windows.Forms.TextBox();
			this.contextDn4 = new System.Windows.Forms.TextBox();
			this.contextDn5 = new System.Windows.Forms.TextBox();
			this.contextDn6 = new System.Windows.Forms.TextBox();
			this.groupSid1 = new System.Windows.Forms.TextBox();
			this.groupSid2 = new System.Windows.Forms.TextBox();
			this.groupSid3 = new System.Windows.Forms.TextBox();
			this.groupSid4 = new System.Windows.Forms.TextBox();
			this.groupSid5 = new System.Windows.Forms.TextBox();
			this.groupSid6 = new System.Windows.Forms.TextBox();
			this.browse1 = new System.Windows.Forms.Button();
			this.browse2 = new System.Windows.Forms.Button();
			this.browse3 = new System.Windows.Forms.Button();
			this.browse4 = new System.Windows.Forms.Button();
			this.browse5 = new System.Windows.Forms.Button();
			this.browse6 = new System.Windows.Forms.Button();
			this.getSidButton = new System.Windows.Forms.Button();
			this.statusBar = new System.Windows.Forms.TextBox();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Controls.Add(this.kerbRealmTxt);
			this.groupBox1.Controls.Add(this.label2);
			this.groupBox1.Controls.Add(this.kerbAddressTxt);
			this.groupBox1.Controls.Add(this.label3);
			this.groupBox1.Controls.Add(this.kerbPortTxt);
			this.groupBox1.Location = new System.Drawing.Point(8, 0);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(568, 72);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Kerberos";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 21);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(88, 20);
			this.label1.TabIndex = 0;
			this.label1.Text = "Realm";
			// 
			// kerbRealmTxt
			// 
			this.kerbRealmTxt.Location = new System.Drawing.Point(96, 18);
			this.kerbRealmTxt.Name = "kerbRealmTxt";
			this.kerbRealmTxt.Size = new System.Drawing.Size(176, 20);
			this.kerbRealmTxt.TabIndex = 1;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(288, 21);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(88, 20);
			this.label2.TabIndex = 2;
			this.label2.Text = "KDC Address";
			// 
			// kerbAddressTxt
			// 
			this.kerbAddressTxt.Location = new System.Drawing.Point(376, 18);
			this.kerbAddressTxt.Name = "kerbAddressTxt";
			this.kerbAddressTxt.Size = new System.Drawing.Size(184, 20);
			this.kerbAddressTxt.TabIndex = 3;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 47);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(88, 20);
			this.label3.TabIndex = 4;
			this.label3.Text = "KDC Port";
			// 
			// kerbPortTxt
			// 
			this.kerbPortTxt.Location = new System.Drawing.Point(96, 44);
			this.kerbPortTxt.Name = "kerbPortTxt";
			this.kerbPortTxt.Size = new System.Drawing.Size(56, 20);
			this.kerbPortTxt.TabIndex = 5;
			this.kerbPortTxt.Text = "88";
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.label4);
			this.groupBox2.Controls.Add(this.dirAddress);
			this.groupBox2.Controls.Add(this.label5);
			this.groupBox2.Controls.Add(this.dirServerPort);
			this.groupBox2.Controls.Add(this.label6);
			this.groupBox2.Controls.Add(this.dirLoginName);
			this.groupBox2.Controls.Add(this.label7);
			this.groupBox2.Controls.Add(this.dirPassword);
			this.groupBox2.Location = new System.Drawing.Point(8, 76);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(568, 72);
			this.groupBox2.TabIndex = 1;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Directory";
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(8, 21);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(88, 20);
			this.label4.TabIndex = 0;
			this.label4.Text = "Server Address";
			// 
			// dirAddress
			// 
			this.dirAddress.Location = new System.Drawing.Point(96, 18);
			this.dirAddress.Name = "dirAddress";
			this.dirAddress.Size = new System.Drawing.Size(176, 20);
			this.dirAddress.TabIndex = 1;
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(288, 21);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(88, 20);
			this.label5.TabIndex = 2;
			this.label5.Text = "Server Port";
			// 
			// dirServerPort
			// 
			this.dirServerPort.Location = new System.Drawing.Point(376, 18);
			this.dirServerPort.Name = "dirServerPort";
			this.dirServerPort.Size = new System.Drawing.Size(56, 20);
			this.dirServerPort.TabIndex = 3;
			this.dirServerPort.Text = "636";
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(8, 47);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(88, 20);
			this.label6.TabIndex = 4;
			this.label6.Text = "Login Name";
			// 
			// dirLoginName
			// 
			this.dirLoginName.Location = new System.Drawing.Point(96, 44);
			this.dirLoginName.Name = "dirLoginName";
			this.dirLoginName.Size = new System.Drawing.Size(176, 20);
			this.dirLoginName.TabIndex = 5;
			// 
			// label7
			// 
			this.label7.Location = new System.Drawing.Point(288, 47);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(88, 20);
			this.label7.TabIndex = 6;
			this.label7.Text = "Password";
			// 
			// dirPassword
			// 
			this.dirPassword.Location = new System.Drawing.Point(376, 44);
			this.dirPassword.Name = "dirPassword";
			this.dirPassword.PasswordChar = '*';
			this.dirPassword.Size = new System.Drawing.Size(184, 20);
			this.dirPassword.TabIndex = 7;
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this.label8);
			this.groupBox3.Controls.Add(this.label9);
			this.groupBox3.Controls.Add(this.contextDn1);
			this.groupBox3.Controls.Add(this.browse1);
			this.groupBox3.Controls.Add(this.groupSid1);
			this.groupBox3.Controls.Add(this.contextDn2);
			this.groupBox3.Controls.Add(this.browse2);
			this.groupBox3.Controls.Add(this.groupSid2);
			this.groupBox3.Controls.Add(this.contextDn3);
			this.groupBox3.Controls.Add(this.browse3);
			this.groupBox3.Controls.Add(this.groupSid3);
			this.groupBox3.Controls.Add(this.contextDn4);
			this.groupBox3.Controls.Add(this.browse4);
			this.groupBox3.Controls.Add(this.groupSid4);
			this.groupBox3.Controls.Add(this.contextDn5);
			this.groupBox3.Controls.Add(this.browse5);
			this.groupBox3.Controls.Add(this.groupSid5);
			this.groupBox3.Controls.Add(this.contextDn6);
			this.groupBox3.Controls.Add(this.browse6);
			this.groupBox3.Controls.Add(this.groupSid6);
			this.groupBox3.Controls.Add(this.getSidButton);
			this.groupBox3.Location = new System.Drawing.Point(8, 152);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(568, 248);
			this.groupBox3.TabIndex = 2;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "Groups";
			// 
			// label8
			// 
			this.label8.Location = new System.Drawing.Point(8, 18);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(200, 16);
			this.label8.TabIndex = 0;
			this.label8.Text = "Group Distinguished Name";
			// 
			// label9
			// 
			this.label9.Location = new System.Drawing.Point(356, 18);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(200, 16);
			this.label9.TabIndex = 1;
			this.label9.Text = "Group SID";
			// 
			// contextDn1
			// 
			this.contextDn1.Location = new System.Drawing.Point(8, 38);
			this.contextDn1.Name = "contextDn1";
			this.contextDn1.Size = new System.Drawing.Size(284, 20);
			this.contextDn1.TabIndex = 2;
			// 
			// browse1
			// 
			this.browse1.Location = new System.Drawing.Point(296, 37);
			this.browse1.Name = "browse1";
			this.browse1.Size = new System.Drawing.Size(56, 23);
			this.browse1.TabIndex = 3;
			this.browse1.Text = "Browse";
			this.browse1.Click += new System.EventHandler(this.browse_Click);
			// 
			// groupSid1
			// 
			this.groupSid1.Location = new System.Drawing.Point(356, 38);
			this.groupSid1.Name = "groupSid1";
			this.groupSid1.Size = new System.Drawing.Size(204, 20);
			this.groupSid1.TabIndex = 4;
			// 
			// contextDn2
			// 
			this.contextDn2.Location = new System.Drawing.Point(8, 66);
			this.contextDn2.Name = "contextDn2";
			this.contextDn2.Size = new System.Drawing.Size(284, 20);
			this.contextDn2.TabIndex = 5;
			// 
			// browse2
			// 
			this.browse2.Location = new System.Drawing.Point(296, 65);
			this.browse2.Name = "browse2";
			this.browse2.Size = new System.Drawing.Size(56, 23);
			this.browse2.TabIndex = 6;
			this.browse2.Text = "Browse";
			this.browse2.Click += new System.EventHandler(this.browse_Click);
			// 
			// groupSid2
			// 
			this.groupSid2.Location = new System.Drawing.Point(356, 66);
			this.groupSid2.Name = "groupSid2";
			this.groupSid2.Size = new System.Drawing.Size(204, 20);
			this.groupSid2.TabIndex = 7;
			// 
			// contextDn3
			// 
			this.contextDn3.Location = new System.Drawing.Point(8, 94);
			this.contextDn3.Name = "contextDn3";
			this.contextDn3.Size = new System.Drawing.Size(284, 20);
			this.contextDn3.TabIndex = 8;
			// 
			// browse3
			// 
			this.browse3.Location = new System.Drawing.Point(296, 93);
			this.browse3.Name = "browse3";
			this.browse3.Size = new System.Drawing.Size(56, 23);
			this.browse3.TabIndex = 9;
			this.browse3.Text = "Browse";
			this.browse3.Click += new System.EventHandler(this.browse_Click);
			// 
			// groupSid3
			// 
			this.groupSid3.Location = new System.Drawing.Point(356, 94);
			this.groupSid3.Name = "groupSid3";
			this.groupSid3.Size = new System.Drawing.Size(204, 20);
			this.groupSid3.TabIndex = 10;
			// 
			// contextDn4
			// 
			this.contextDn4.Location = new System.Drawing.Point(8, 122);
			this.contextDn4.Name = "contextDn4";
			this.contextDn4.Size = new System.Drawing.Size(284, 20);
			this.contextDn4.TabIndex = 11;
			// 
			// browse4
			// 
			this.browse4.Location = new System.Drawing.Point(296, 121);
			this.browse4.Name = "browse4";
			this.browse4.Size = new System.Drawing.Size(56, 23);
			this.browse4.TabIndex = 12;
			this.browse4.Text = "Browse";
			this.browse4.Click += new System.EventHandler(this.browse_Click);
			// 
			// groupSid4
			// 
			this.groupSid4.Location = new System.Drawing.Point(356, 122);
			this.groupSid4.Name = "groupSid4";
			this.groupSid4.Size = new System.Drawing.Size(204, 20);
			this.groupSid4.TabIndex = 13;
			// 
			// contextDn5
			// 
			this.contextDn5.Location = new System.Drawing.Point(8, 150);
			this.contextDn5.Name = "contextDn5";
			this.contextDn5.Size = new System.Drawing.Size(284, 20);
			this.contextDn5.TabIndex = 14;
			// 
			// browse5
			// 
			this.browse5.Location = new System.Drawing.Point(296, 149);
			this.browse5.Name = "browse5";
			this.browse5.Size = new System.Drawing.Size(56, 23);
			this.browse5.TabIndex = 15;
			this.browse5.Text = "Browse";
			this.browse5.Click += new System.EventHandler(this.browse_Click);
			// 
			// groupSid5
			// 
			this.groupSid5.Location = new System.Drawing.Point(356, 150);
			this.groupSid5.Name = "groupSid5";
			this.groupSid5.Size = new System.Drawing.Size(204, 20);
			this.groupSid5.TabIndex = 16;
			// 
			// contextDn6
			// 
			this.contextDn6.Location = new System.Drawing.Point(8, 178);
			this.contextDn6.Name = "contextDn6";
			this.contextDn6.Size = new System.Drawing.Size(284, 20);
			this.contextDn6.TabIndex = 17;
			// 
			// browse6
			// 
			this.browse6.Location = new System.Drawing.Point(296, 177);
			this.browse6.Name = "browse6";
			this.browse6.Size = new System.Drawing.Size(56, 23);
			this.browse6.TabIndex = 18;
			this.browse6.Text = "Browse";
			this.browse6.Click += new System.EventHandler(this.browse_Click);
			// 
			// groupSid6
			// 
			this.groupSid6.Location = new System.Drawing.Point(356, 178);
			this.groupSid6.Name = "groupSid6";
			this.groupSid6.Size = new System.Drawing.Size(204, 20);
			this.groupSid6.TabIndex = 19;
			// 
			// getSidButton
			// 
			this.getSidButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.getSidButton.Location = new System.Drawing.Point(448, 210);
			this.getSidButton.Name = "getSidButton";
			this.getSidButton.Size = new System.Drawing.Size(112, 23);
			this.getSidButton.TabIndex = 20;
			this.getSidButton.Text = "Get SIDs";
			this.getSidButton.Click += new System.EventHandler(this.getSidButton_Click);
			// 
			// statusBar
			// 
			this.statusBar.Location = new System.Drawing.Point(8, 408);
			this.statusBar.Multiline = true;
			this.statusBar.Name = "statusBar";
			this.statusBar.ReadOnly = true;
			this.statusBar.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.statusBar.Size = new System.Drawing.Size(568, 32);
			this.statusBar.TabIndex = 3;
			// 
			// ConfigureKerberos
			// 
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.groupBox3);
			this.Controls.Add(this.statusBar);
			this.Name = "ConfigureKerberos";
			this.Size = new System.Drawing.Size(584, 448);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.groupBox3.ResumeLayout(false);
			this.groupBox3.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Saves everything but the password under HKLM\Software\MivoVik\MPScanner, where the
		/// constructor reads it back. Only UnauthorizedAccessException is swallowed.
		/// </summary>
		public void LatchSettings()
		{
			try
			{
				RegistryKey subKey = Registry.LocalMachine.CreateSubKey(@"Software\MivoVik\MPScanner");
				subKey.SetValue("kerbRealm", kerbRealmTxt.Text);
				subKey.SetValue("kerbAddress", kerbAddressTxt.Text);
				// Ports are stored as the raw text with no number check, so whatever was typed
				// comes back unchanged on the next start.
				subKey.SetValue("kerbPort", kerbPortTxt.Text);
				subKey.SetValue("kerbDirAddress", dirAddress.Text);
				subKey.SetValue("kerbDirPort", dirServerPort.Text);
				subKey.SetValue("kerbDirLogin", dirLoginName.Text);
				for (int i = 0; i < 6; i++)
				{
					subKey.SetValue("kerbGroupDn" + (i + 1), contextDns[i].Text);
					subKey.SetValue("kerbGroupSid" + (i + 1), groupSids[i].Text);
				}
				subKey.Close();
			}
			catch (UnauthorizedAccessException)
			{
				// be silent
			}
		}

		/// <summary>
		/// Both values come back untrimmed, exactly as typed, unlike the trimmed address and port
		/// getters.
		/// </summary>
		public void GetParams(out string login, out string password)
		{
			login = dirLoginName.Text;
			password = dirPassword.Text;
		}

		public string KerberosAddress
		{
			get { return kerbAddressTxt.Text.Trim(); }
		}

		public string KerberosPort
		{
			get { return kerbPortTxt.Text.Trim(); }
		}

		public string KerberosRealm
		{
			get { return kerbRealmTxt.Text.Trim(); }
		}

		public string DirAddress
		{
			get { return dirAddress.Text.Trim(); }
		}

		public string DirPort
		{
			get { return dirServerPort.Text.Trim(); }
		}

		/// <summary>
		/// The six group DNs; the page sets no privileges, so DIR_GRPACCTn_PRIV is left out.
		/// </summary>
		public GroupSetting[] grs
		{
			get
			{
				GroupSetting[] gs = new GroupSetting[6];
				for (int i = 0; i < 6; i++)
				{
					GroupSetting g = new GroupSetting();
					g.dn = contextDns[i].Text.Trim();
					// Every row gets an empty privilege string, even when its DN is filled.
					g.lgnpriv = "";
					gs[i] = g;
				}
				return gs;
			}
		}

		/// <summary>
		/// The six group SIDs; a blank box gives null, so its DIR_GRPACCTn_SID is not sent.
		/// </summary>
		public string[] GetSID
		{
			get
			{
				string[] sids = new string[6];
				for (int i = 0; i < 6; i++)
				{
					string sid = groupSids[i].Text.Trim();
					// A box holding only spaces trims to empty and so also gives null.
					sids[i] = sid.Length > 0 ? sid : null;
				}
				return sids;
			}
		}

		/// <summary>
		/// Set when the directory settings come from an earlier page.
		/// </summary>
		public bool PopulateDirAddress
		{
			get { return populateDirAddress; }
			set { populateDirAddress = value; }
		}

		public void DirectorySettings(string address, string login, string password)
		{
			// When the flag is set, all three boxes are overwritten, even with empty strings;
			// otherwise the page keeps its own values.
			if (populateDirAddress)
			{
				dirAddress.Text = address;
				dirLoginName.Text = login;
				dirPassword.Text = password;
			}
		}

		private void browse_Click(object sender, System.EventArgs e)
		{
			// All six Browse buttons share this handler; the sender's position in browseButtons
			// picks the DN box of that row.
			TextBox dn = contextDns[Array.IndexOf(browseButtons, sender)];
			try
			{
				statusBar.Text = "Accessing directory. Please wait.";
				statusBar.Update();
				// The address is the trimmed DirAddress, while the login and password are passed
				// as typed.
				BrowseDir browseDlg = new BrowseDir(DirAddress, dirLoginName.Text, dirPassword.Text, dn.Text, BrowseDir.TypeFilter.GROUP);
				if (browseDlg.ShowDialog(this) != DialogResult.Cancel)
				{
					// Any result but Cancel takes the dialog's Dn; an exception leaves the box
					// unchanged and shows its message.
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
		/// Looks up the SID of every group that has a DN. Like Browse, the lookup holds the page
		/// (and so Next and Back) until the directory answers.
		/// </summary>
		private void getSidButton_Click(object sender, System.EventArgs e)
		{
			this.Cursor = Cursors.WaitCursor;
			statusBar.Text = "Accessing directory. Please wait.";
			statusBar.Update();
			string errors = "";
			for (int i = 0; i < 6; i++)
			{
				string dn = contextDns[i].Text.Trim();
				// A blank row is skipped, and its SID box keeps whatever it held.
				if (dn.Length == 0)
				{
					continue;
				}
				try
				{
					// A new Directories object is made for each row, with the row's DN as its
					// second argument, a one-slot string array, and the status box passed by
					// reference.
					Directories directories = new Directories(DirAddress, dn, dirLoginName.Text, dirPassword.Text, new string[1], ref statusBar);
					// The SID box changes only when the lookup succeeds; a failing row keeps its
					// old text.
					groupSids[i].Text = directories.GetSidOfGroup(dn);
				}
				catch (Exception ex)
				{
					// Each failure adds one "DN: message" line and the loop goes on, so one bad
					// group does not stop the others.
					errors += dn + ": " + ex.Message + "\r\n";
				}
			}
			// The status reads "Done" when no row failed, which includes the case where every DN
			// is blank. Otherwise it shows the collected error lines in the scrollable box.
			statusBar.Text = errors.Length > 0 ? errors : "Done";
			this.Cursor = Cursors.Default;
		}

		/// <summary>
		/// Returns the title of the page, with appropriate sizing and punctuation.
		/// </summary>
		public string title
		{
			get
			{
				return "Configure Kerberos settings";
			}
		}

		/// <summary>
		/// Returns a description of the page, with appropriate sizing.
		/// </summary>
		public string description
		{
			get
			{
				return "Enter the Kerberos realm and KDC, the directory server, and the groups whose members may log in with Kerberos.";
			}
		}
	}
}
