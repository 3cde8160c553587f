/*
 * Wizard page that creates one directory object per list row and adds each object to the roles
 * typed as a semicolon-separated list. The constructor fills the directory fields from the
 * registry, and LatchSettings writes them back before every run; the two passwords are never
 * stored. createButton_Click checks the container, saves the settings, disables Create and Next,
 * and starts Create on a new thread. Create's finally re-enables those buttons. The Browse buttons
 * fill the container and role fields from dialogs, and DirAddress, DirPort and GetParms hand the
 * entered values to other code.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using Microsoft.Win32;
using System.Threading;
using System.Windows.Forms;

namespace BRIBELOR
{
	/// <summary>
	/// Creates a directory object (extended schema) for each named management processor and adds
	/// it to the chosen roles. Column 0 holds the network address, 1 the object name, 2 the product
	/// and 3 the DN of the created object (or the error); columns 4 to 7 carry data on to SetupDir.
	/// </summary>
	public class CreateObject : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.Label statusBar;
		private System.Windows.Forms.ProgressBar progressBar;
		private System.Windows.Forms.Button createButton;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private Button backButton;
		private Button nextButton;
		public ListView iLOListObj;
		private ColumnHeader addressColumn;
		private ColumnHeader nameColumn;
		private ColumnHeader mpColumn;
		private ColumnHeader dnColumn;
		private Label label1;
		private TextBox dirAddress;
		private Label label2;
		private TextBox dirPort;
		private Label label3;
		private TextBox dirLogin;
		private Label label4;
		private TextBox dirPassword;
		private Label label5;
		private TextBox containerDN;
		private Button browseContainer;
		private Label label6;
		private TextBox roleDN;
		private Button browseRole;
		private Label label7;
		private TextBox objectPassword;
		private System.Windows.Forms.HelpProvider helpProviderDir;

		/// <summary>
		/// backButton and nextButton are the wizard's own buttons, passed in so this page can
		/// disable them while Create runs and enable them again afterwards.
		/// </summary>
		public CreateObject(ref Button backButton, ref Button nextButton)
		{
			this.backButton = backButton;
			this.nextButton = nextButton;
			InitializeComponent();

			try
			{
				// Any failure here is swallowed. A missing key leaves the designer defaults in
				// place, for example port "636", and a missing value falls back to the GetValue
				// default.
				RegistryKey local = Registry.LocalMachine;
				RegistryKey key = local.OpenSubKey(@"Software\MivoVik\MPScanner");
				if (key != null)
				{
					dirAddress.Text = key.GetValue("objDirAddress", "").ToString();
					dirPort.Text = key.GetValue("objDirPort", "636").ToString();
					dirLogin.Text = key.GetValue("objDirLogin", "").ToString();
					containerDN.Text = key.GetValue("objContainerDN", "").ToString();
					roleDN.Text = key.GetValue("objRoles", "").ToString();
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
			this.createButton = new System.Windows.Forms.Button();
			this.statusBar = new System.Windows.Forms.Label();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.iLOListObj = new System.Windows.Forms.ListView();
			this.addressColumn = new System.Windows.Forms.ColumnHeader();
			this.nameColumn = new System.Windows.Forms.ColumnHeader();
			this.mpColumn = new System.Windows.Forms.ColumnHeader();
			this.dnColumn = new System.Windows.Forms.ColumnHeader();
			this.label1 = new System.Windows.Forms.Label();
			this.dirAddress = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.dirPort = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.dirLogin = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.dirPassword = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.containerDN = new System.Windows.Forms.TextBox();
			this.browseContainer = new System.Windows.Forms.Button();
			this.label6 = new System.Windows.Forms.Label();
			this.roleDN = new System.Windows.Forms.TextBox();
			this.browseRole = new System.Windows.Forms.Button();
			this.label7 = new System.Windows.Forms.Label();
			this.objectPassword = new System.Windows.Forms.TextBox();
			this.helpProviderDir = new System.Windows.Forms.HelpProvider();
			this.SuspendLayout();
			// 
			// createButton
			// 
			this.createButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.helpProviderDir.SetHelpString(this.createButton, "When this Create button is pressed, an object is created in the container for eac" +
		"h management processor in the above list box, and added to the roles.");
			this.createButton.Location = new System.Drawing.Point(463, 353);
			this.createButton.Name = "createButton";
			this.helpProviderDir.SetShowHelp(this.createButton, true);
			this.createButton.Size = new System.Drawing.Size(112, 23);
			this.createButton.TabIndex = 15;
			this.createButton.Text = "Create";
			this.createButton.Click += new System.EventHandler(this.createButton_Click);
			// 
			// statusBar
			// 
			this.statusBar.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.statusBar.Location = new System.Drawing.Point(8, 408);
			this.statusBar.Name = "statusBar";
			this.statusBar.Size = new System.Drawing.Size(568, 32);
			this.statusBar.TabIndex = 17;
			// 
			// progressBar
			// 
			this.progressBar.Location = new System.Drawing.Point(8, 392);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(568, 16);
			this.progressBar.TabIndex = 16;
			// 
			// iLOListObj
			// 
			this.iLOListObj.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.addressColumn,
			this.nameColumn,
			this.mpColumn,
			this.dnColumn});
			this.iLOListObj.FullRowSelect = true;
			this.iLOListObj.GridLines = true;
			this.iLOListObj.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.iLOListObj.Location = new System.Drawing.Point(8, 8);
			this.iLOListObj.MultiSelect = false;
			this.iLOListObj.Name = "iLOListObj";
			this.iLOListObj.Size = new System.Drawing.Size(568, 184);
			this.iLOListObj.TabIndex = 0;
			this.iLOListObj.UseCompatibleStateImageBehavior = false;
			this.iLOListObj.View = System.Windows.Forms.View.Details;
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
			this.dnColumn.Width = 320;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 203);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(104, 23);
			this.label1.TabIndex = 1;
			this.label1.Text = "Directory Address";
			// 
			// dirAddress
			// 
			this.helpProviderDir.SetHelpString(this.dirAddress, "The network address or DNS name of the directory server.");
			this.dirAddress.Location = new System.Drawing.Point(120, 200);
			this.dirAddress.Name = "dirAddress";
			this.helpProviderDir.SetShowHelp(this.dirAddress, true);
			this.dirAddress.Size = new System.Drawing.Size(256, 20);
			this.dirAddress.TabIndex = 2;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(392, 203);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(32, 23);
			this.label2.TabIndex = 3;
			this.label2.Text = "Port";
			// 
			// dirPort
			// 
			this.helpProviderDir.SetHelpString(this.dirPort, "The SSL port the management processors use to reach the directory server.");
			this.dirPort.Location = new System.Drawing.Point(432, 200);
			this.dirPort.Name = "dirPort";
			this.helpProviderDir.SetShowHelp(this.dirPort, true);
			this.dirPort.Size = new System.Drawing.Size(56, 20);
			this.dirPort.TabIndex = 4;
			this.dirPort.Text = "636";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 229);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(104, 23);
			this.label3.TabIndex = 5;
			this.label3.Text = "Login Name";
			// 
			// dirLogin
			// 
			this.helpProviderDir.SetHelpString(this.dirLogin, "A directory account allowed to create objects in the container and to modify the roles.");
			this.dirLogin.Location = new System.Drawing.Point(120, 226);
			this.dirLogin.Name = "dirLogin";
			this.helpProviderDir.SetShowHelp(this.dirLogin, true);
			this.dirLogin.Size = new System.Drawing.Size(256, 20);
			this.dirLogin.TabIndex = 6;
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(8, 255);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(104, 23);
			this.label4.TabIndex = 7;
			this.label4.Text = "Password";
			// 
			// dirPassword
			// 
			this.dirPassword.Location = new System.Drawing.Point(120, 252);
			this.dirPassword.Name = "dirPassword";
			this.dirPassword.PasswordChar = '*';
			this.dirPassword.Size = new System.Drawing.Size(256, 20);
			this.dirPassword.TabIndex = 8;
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(8, 281);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(104, 23);
			this.label5.TabIndex = 9;
			this.label5.Text = "Container DN";
			// 
			// containerDN
			// 
			this.helpProviderDir.SetHelpString(this.containerDN, "This is the Distinguished Name of the container in the directory where the managem" +
		"ent processor objects will be created.");
			this.containerDN.Location = new System.Drawing.Point(120, 278);
			this.containerDN.Name = "containerDN";
			this.helpProviderDir.SetShowHelp(this.containerDN, true);
			this.containerDN.Size = new System.Drawing.Size(384, 20);
			this.containerDN.TabIndex = 10;
			// 
			// browseContainer
			// 
			this.browseContainer.Location = new System.Drawing.Point(512, 277);
			this.browseContainer.Name = "browseContainer";
			this.browseContainer.Size = new System.Drawing.Size(64, 23);
			this.browseContainer.TabIndex = 11;
			this.browseContainer.Text = "Browse";
			this.browseContainer.Click += new System.EventHandler(this.browseContainer_Click);
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(8, 307);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(104, 23);
			this.label6.TabIndex = 12;
			this.label6.Text = "Roles";
			// 
			// roleDN
			// 
			this.helpProviderDir.SetHelpString(this.roleDN, "The Distinguished Names of the roles the objects are added to, separated by \";\".");
			this.roleDN.Location = new System.Drawing.Point(120, 304);
			this.roleDN.Name = "roleDN";
			this.helpProviderDir.SetShowHelp(this.roleDN, true);
			this.roleDN.Size = new System.Drawing.Size(384, 20);
			this.roleDN.TabIndex = 13;
			// 
			// browseRole
			// 
			this.browseRole.Location = new System.Drawing.Point(512, 303);
			this.browseRole.Name = "browseRole";
			this.browseRole.Size = new System.Drawing.Size(64, 23);
			this.browseRole.TabIndex = 14;
			this.browseRole.Text = "Browse";
			this.browseRole.Click += new System.EventHandler(this.browseRole_Click);
			// 
			// label7
			// 
			this.label7.Location = new System.Drawing.Point(8, 333);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(104, 23);
			this.label7.TabIndex = 18;
			this.label7.Text = "Object Password";
			// 
			// objectPassword
			// 
			this.helpProviderDir.SetHelpString(this.objectPassword, "The password the management processors use for their directory objects.");
			this.objectPassword.Location = new System.Drawing.Point(120, 330);
			this.objectPassword.Name = "objectPassword";
			this.objectPassword.PasswordChar = '*';
			this.helpProviderDir.SetShowHelp(this.objectPassword, true);
			this.objectPassword.Size = new System.Drawing.Size(256, 20);
			this.objectPassword.TabIndex = 19;
			// 
			// CreateObject
			// 
			this.Controls.Add(this.objectPassword);
			this.Controls.Add(this.label7);
			this.Controls.Add(this.browseRole);
			this.Controls.Add(this.roleDN);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.browseContainer);
			this.Controls.Add(this.containerDN);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.dirPassword);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.dirLogin);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.dirPort);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.dirAddress);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.iLOListObj);
			this.Controls.Add(this.progressBar);
			this.Controls.Add(this.statusBar);
			this.Controls.Add(this.createButton);
			this.Name = "CreateObject";
			this.Size = new System.Drawing.Size(584, 448);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Keeps the directory fields (not the passwords) under HKLM\Software\MivoVik\MPScanner,
		/// where the constructor reads them back. Only UnauthorizedAccessException is swallowed.
		/// </summary>
		private void LatchSettings()
		{
			try
			{
				RegistryKey local = Registry.LocalMachine;
				// Software is opened writable so that CreateSubKey can add the two levels below
				// it, or open them when they already exist.
				RegistryKey hp = local.OpenSubKey("Software", true);
				RegistryKey hpsim = hp.CreateSubKey(@"MivoVik");
				RegistryKey subKey = hpsim.CreateSubKey(@"MPScanner");
				subKey.SetValue("objDirAddress", dirAddress.Text);
				subKey.SetValue("objDirPort", dirPort.Text);
				subKey.SetValue("objDirLogin", dirLogin.Text);
				subKey.SetValue("objContainerDN", containerDN.Text);
				subKey.SetValue("objRoles", roleDN.Text);
				subKey.Close();
			}
			catch (UnauthorizedAccessException)
			{
				// be silent
			}
		}

		/// <summary>
		/// Runs on the thread started by createButton_Click. Each row gets "CN=name,container";
		/// a failed row shows "ERROR: ..." in place of its DN and the run goes on.
		/// </summary>
		private void Create()
		{
			try
			{
				backButton.Enabled = false;
				progressBar.Value = 0;
				progressBar.Step = 1;
				// With Maximum equal to the row count and Step 1, the PerformStep in each row's
				// finally advances the bar once per row, whether the row failed or not. Three rows
				// therefore take three steps and reach Maximum.
				progressBar.Maximum = iLOListObj.Items.Count;
				// RemoveEmptyEntries drops the gaps left by doubled or trailing separators, so
				// "A;;B;" yields A and B. The Trim below strips the spaces around each one. An
				// empty field gives no roles, so objects are created but added to none.
				string[] roles = roleDN.Text.Split(new char[] {';'}, StringSplitOptions.RemoveEmptyEntries);
				foreach (ListViewItem i in iLOListObj.Items)
				{
					// A name of "mp01" in a container of "OU=Mgmt,DC=ex,DC=com" gives
					// "CN=mp01,OU=Mgmt,DC=ex,DC=com".
					string dn = "CN=" + i.SubItems[1].Text + "," + containerDN.Text;
					try
					{
						statusBar.Text = "Creating " + dn + ".";
						TextBox noStatus = null;
						// A fresh Directories is built for every row, with no status box.
						Directories directories = new Directories(dirAddress.Text, dn, dirLogin.Text, dirPassword.Text, null, ref noStatus);
						directories.CreateMPObject();
						foreach (string role in roles)
						{
							statusBar.Text = "Adding " + dn + " to " + role + ".";
							try
							{
								directories.AddToRole(role.Trim());
							}
							catch (Exception e)
							{
								// Wrapping prefixes the failing role to the message. The rethrow
								// reaches the row's catch, so this row's remaining roles are
								// skipped and its DN column shows "ERROR: role: message".
								throw new Exception(role + ": " + e.Message, e);
							}
						}
						// The DN is written only after the object and all of its roles succeeded.
						i.SubItems[3].Text = dn;
					}
					catch (Exception e)
					{
						System.Diagnostics.Trace.WriteLine(dn + ": " + e);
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
				// Running in finally, this re-enables the buttons even when something outside the
				// per-row handler throws.
				statusBar.Text = "Done";
				createButton.Enabled = true;
				nextButton.Enabled = true;
				backButton.Enabled = true;
			}
		}

		private void createButton_Click(object sender, System.EventArgs e)
		{
			// Only the container is required; an empty role field is allowed.
			if (containerDN.Text == "")
			{
				MessageBox.Show(this, "The Container DN field is blank. Please select a container using the Browse button.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			// Settings are saved before the thread starts, so they are kept even if every row then
			// fails.
			LatchSettings();
			createButton.Enabled = false;
			nextButton.Enabled = false;
			Thread t = new Thread(new ThreadStart(Create));
			t.Start();
		}

		private void browseContainer_Click(object sender, EventArgs e)
		{
			try
			{
				statusBar.Text = "Accessing directory. Please wait.";
				statusBar.Update();
				BrowseDir browseDlg = new BrowseDir(dirAddress.Text, dirLogin.Text, dirPassword.Text, containerDN.Text, BrowseDir.TypeFilter.CONTAINER);
				// Any result other than Cancel takes the chosen Dn. BrowseRole, by contrast,
				// requires OK.
				if (browseDlg.ShowDialog(this) != DialogResult.Cancel)
				{ containerDN.Text = browseDlg.Dn; }
				statusBar.Text = "";
			}
			catch (Exception ex)
			{
				// Errors from opening or using the dialog land in the status bar rather than a
				// message box.
				statusBar.Text = ex.Message;
			}
		}

		private void browseRole_Click(object sender, EventArgs e)
		{
			try
			{
				statusBar.Text = "Accessing directory. Please wait.";
				statusBar.Update();
				BrowseRole browseDlg = new BrowseRole(dirAddress.Text, dirLogin.Text, dirPassword.Text, roleDN.Text);
				// Done closes with OK; Cancel keeps the roles as they were.
				if (browseDlg.ShowDialog(this) == DialogResult.OK)
				{ roleDN.Text = browseDlg.Dn; }
				statusBar.Text = "";
			}
			catch (Exception ex)
			{
				statusBar.Text = ex.Message;
			}
		}

		public string DirAddress
		{
			get { return dirAddress.Text; }
		}

		public string DirPort
		{
			get { return dirPort.Text; }
		}

		/// <summary>
		/// These are the only way out for the two passwords, which LatchSettings leaves out of the
		/// registry.
		/// </summary>
		public void GetParms(out string login, out string password, out string objectPassword)
		{
			login = dirLogin.Text;
			password = dirPassword.Text;
			objectPassword = this.objectPassword.Text;
		}

		/// <summary>
		/// Returns the title of the page, with appropriate sizing and punctuation.
		/// </summary>
		public string title
		{
			get
			{
				return "Create Management Processor Objects";
			}
		}

		/// <summary>
		/// Returns a description of the page, with appropriate sizing.
		/// </summary>
		public string description
		{
			get
			{
				return "An object is created in the directory for each management processor and added to the selected roles.";
			}
		}
	}
}
