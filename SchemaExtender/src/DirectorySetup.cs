/*
 * A settings page that collects the directory kind, server name, port, SSL choice and login for a
 * wizard. The constructor loads saved values from a registry key, or falls back to fixed defaults,
 * and LatchSettings writes the same value names back. The SSL checkbox and the Active Directory
 * radio button have handlers that keep the port text, the port's enabled state and the note's
 * visibility consistent. The input controls are public so outside code can read them, and title
 * and description give the page's heading text.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace SchemaExtender
{
	/// <summary>
	/// Wizard page for directory type, server, port, SSL and login. Everything except the password
	/// is kept under HKLM.
	/// </summary>
	public class DirectorySetup : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.GroupBox Login;
		/// <summary>
		/// Masked with '*'; the constructor never fills it from the registry, so it starts empty
		/// each time.
		/// </summary>
		public System.Windows.Forms.TextBox password;
		public System.Windows.Forms.TextBox loginName;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label label3;
		/// <summary>
		/// adButton and edButton share groupBox1, so checking one clears the other; the code still
		/// sets both to be explicit.
		/// </summary>
		public System.Windows.Forms.RadioButton adButton;
		public System.Windows.Forms.RadioButton edButton;
		public System.Windows.Forms.TextBox serverName;
		private System.Windows.Forms.Label label5;
		public System.Windows.Forms.TextBox port;
		public System.Windows.Forms.CheckBox useSSL;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label note;
		private System.Windows.Forms.PictureBox noteBang;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public DirectorySetup()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// A missing value makes GetValue return null, so ToString throws. The catch then
			// resets every field to the defaults, overwriting any values already loaded.
			try
			{ 
				Microsoft.Win32.RegistryKey HKLM = Microsoft.Win32.Registry.LocalMachine;
				// Opened read-only; the using block disposes the key even when a read below
				// throws.
				using (Microsoft.Win32.RegistryKey k1 = HKLM.OpenSubKey(@"Software\MivoVik\SchemaExtender"))
				// If the key is absent, the designer defaults stay: Active Directory, SSL on, port
				// 636.
				if (k1 != null) 
				{
					// LatchSettings stores these booleans with SetValue(bool), which writes the
					// strings "True" or "False".
					if(k1.GetValue("aDirectoryServer").ToString().Equals("True"))
					{
						// The handlers are already wired by InitializeComponent, so a change here
						// runs adButton_CheckedChanged, which updates the note and the port's
						// enabled state.
						adButton.Checked = true;
						edButton.Checked = false;
					}
					else
					{
						adButton.Checked = false;
						edButton.Checked = true;
					}
					// Setting useSSL runs useSSL_CheckedChanged, which overwrites port.Text with
					// 636 or 389. The port is loaded only afterwards, so the stored value wins.
					// For example, a saved port of 10389 with SSL off shows 10389, not 389.
					if(k1.GetValue("useSSL").ToString().Equals("True"))
					{
						useSSL.Checked = true;
					}
					else
					{
						useSSL.Checked = false;
					}
						
					serverName.Text = k1.GetValue("serverName").ToString();
					// The value is named "portName", matching LatchSettings; renaming either side
					// stops the port from loading.
					port.Text = k1.GetValue("portName").ToString(); 
					loginName.Text = k1.GetValue("loginName").ToString();
				}
			}
			catch
			{
				adButton.Checked = true;
				edButton.Checked = false;
				useSSL.Checked = true;
				serverName.Text = "";
				port.Text = "636";
				loginName.Text = "";
			}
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(DirectorySetup));
			this.useSSL = new System.Windows.Forms.CheckBox();
			this.Login = new System.Windows.Forms.GroupBox();
			this.password = new System.Windows.Forms.TextBox();
			this.loginName = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.label6 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.adButton = new System.Windows.Forms.RadioButton();
			this.edButton = new System.Windows.Forms.RadioButton();
			this.serverName = new System.Windows.Forms.TextBox();
			this.port = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.note = new System.Windows.Forms.Label();
			this.noteBang = new System.Windows.Forms.PictureBox();
			this.Login.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// useSSL
			// 
			this.useSSL.Checked = true;
			this.useSSL.CheckState = System.Windows.Forms.CheckState.Checked;
			this.useSSL.Location = new System.Drawing.Point(16, 96);
			this.useSSL.Name = "useSSL";
			this.useSSL.Size = new System.Drawing.Size(248, 24);
			this.useSSL.TabIndex = 9;
			this.useSSL.Text = "Use SSL for this Session";
			this.useSSL.CheckedChanged += new System.EventHandler(this.useSSL_CheckedChanged);
			// 
			// Login
			// 
			this.Login.Controls.Add(this.password);
			this.Login.Controls.Add(this.loginName);
			this.Login.Controls.Add(this.label2);
			this.Login.Controls.Add(this.label1);
			this.Login.Controls.Add(this.useSSL);
			this.Login.Location = new System.Drawing.Point(296, 32);
			this.Login.Name = "Login";
			this.Login.Size = new System.Drawing.Size(280, 136);
			this.Login.TabIndex = 5;
			this.Login.TabStop = false;
			this.Login.Text = "Directory Login";
			// 
			// password
			// 
			this.password.Location = new System.Drawing.Point(96, 64);
			this.password.Name = "password";
			this.password.PasswordChar = '*';
			this.password.Size = new System.Drawing.Size(168, 20);
			this.password.TabIndex = 4;
			this.password.Text = "";
			// 
			// loginName
			// 
			this.loginName.Location = new System.Drawing.Point(96, 32);
			this.loginName.Name = "loginName";
			this.loginName.Size = new System.Drawing.Size(168, 20);
			this.loginName.TabIndex = 3;
			this.loginName.Text = "";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(16, 64);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(72, 23);
			this.label2.TabIndex = 1;
			this.label2.Text = "Password";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(16, 32);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(88, 23);
			this.label1.TabIndex = 0;
			this.label1.Text = "Login Name";
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.label6);
			this.groupBox1.Controls.Add(this.label3);
			this.groupBox1.Controls.Add(this.adButton);
			this.groupBox1.Controls.Add(this.edButton);
			this.groupBox1.Controls.Add(this.serverName);
			this.groupBox1.Controls.Add(this.port);
			this.groupBox1.Location = new System.Drawing.Point(8, 32);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(280, 136);
			this.groupBox1.TabIndex = 4;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Directory Server";
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(16, 96);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(48, 23);
			this.label6.TabIndex = 9;
			this.label6.Text = "Port";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(16, 64);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(48, 23);
			this.label3.TabIndex = 0;
			this.label3.Text = "Name";
			// 
			// adButton
			// 
			this.adButton.Checked = true;
			this.adButton.Location = new System.Drawing.Point(40, 24);
			this.adButton.Name = "adButton";
			this.adButton.TabIndex = 1;
			this.adButton.TabStop = true;
			this.adButton.Text = "Active Directory";
			this.adButton.CheckedChanged += new System.EventHandler(this.adButton_CheckedChanged);
			// 
			// edButton
			// 
			this.edButton.Location = new System.Drawing.Point(152, 24);
			this.edButton.Name = "edButton";
			this.edButton.Size = new System.Drawing.Size(88, 24);
			this.edButton.TabIndex = 8;
			this.edButton.Text = "eDirectory";
			// 
			// serverName
			// 
			this.serverName.Location = new System.Drawing.Point(64, 64);
			this.serverName.Name = "serverName";
			this.serverName.Size = new System.Drawing.Size(200, 20);
			this.serverName.TabIndex = 2;
			this.serverName.Text = "";
			// 
			// port
			// 
			this.port.CausesValidation = false;
			this.port.Location = new System.Drawing.Point(64, 96);
			this.port.MaxLength = 6;
			this.port.Name = "port";
			this.port.Size = new System.Drawing.Size(64, 20);
			this.port.TabIndex = 10;
			this.port.Text = "636";
			this.port.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.port_KeyPress);
			// 
			// label5
			// 
			this.label5.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label5.Location = new System.Drawing.Point(8, 296);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(560, 16);
			this.label5.TabIndex = 3;
			this.label5.Text = "When you press the \"Install\" button, the wizard will begin extending the schema.";
			this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// note
			// 
			this.note.Location = new System.Drawing.Point(56, 192);
			this.note.Name = "note";
			this.note.Size = new System.Drawing.Size(504, 72);
			this.note.TabIndex = 6;
			this.note.Text = "If \"Use SSL for this Session\" is not selected, Kerberos or NTLM will be used for " +
				"authentication. This might be the best choice if an SSL connection cannot be es" +
				"tablished due to the name in the Active Directory server certificate not being t" +
				"he same as its network name.";
			// 
			// noteBang
			// 
			this.noteBang.Image = ((System.Drawing.Image)(resources.GetObject("noteBang.Image")));
			this.noteBang.Location = new System.Drawing.Point(8, 184);
			this.noteBang.Name = "noteBang";
			this.noteBang.Size = new System.Drawing.Size(48, 48);
			this.noteBang.TabIndex = 7;
			this.noteBang.TabStop = false;
			// 
			// DirectorySetup
			// 
			this.Controls.Add(this.noteBang);
			this.Controls.Add(this.note);
			this.Controls.Add(this.Login);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.label5);
			this.Name = "DirectorySetup";
			this.Size = new System.Drawing.Size(584, 320);
			this.Login.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
		
		/// <summary>
		/// Opening Software for writing under HKLM needs administrator rights. Only
		/// UnauthorizedAccessException is reported; other exceptions propagate to the caller. The
		/// password is never stored.
		/// </summary>
		public void LatchSettings()
		{
			try
			{ 
				Microsoft.Win32.RegistryKey HKLM = Microsoft.Win32.Registry.LocalMachine;
				Microsoft.Win32.RegistryKey k1 = HKLM.OpenSubKey(@"Software", true);
				// CreateSubKey opens the key if it already exists, so repeated saves reuse it.
				Microsoft.Win32.RegistryKey k2 = k1.CreateSubKey(@"MivoVik");
				Microsoft.Win32.RegistryKey k3 = k2.CreateSubKey(@"SchemaExtender");
				// Closing the parents does not affect k3, which is a separate handle that stays
				// open for the writes.
				k2.Close();
				k1.Close();

				k3.SetValue("serverName",serverName.Text); 
				k3.SetValue("portName",port.Text); 
				k3.SetValue("loginName",loginName.Text);
				if(adButton.Checked)
				{
					k3.SetValue("aDirectoryServer",true);
				}
				else
				{
					k3.SetValue("aDirectoryServer",false);
				}
				if(useSSL.Checked)
				{
					k3.SetValue("useSSL",true);
				}
				else
				{
					k3.SetValue("useSSL",false);
				}               
				k3.Close(); 
			}
			catch (System.UnauthorizedAccessException ae)
			{
				MessageBox.Show(ae.Message,"Error",MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Each toggle overwrites the port with 636 (SSL) or 389 (no SSL), so a custom port is
		/// lost.
		/// </summary>
		private void useSSL_CheckedChanged(object sender, System.EventArgs e)
		{
			if(useSSL.Checked)
			{
				// 636 and 389 are the standard LDAPS and plain LDAP ports.
				port.Text = "636";
				port.Enabled = true;
			}
			else
			{
				// The Active Directory case without SSL is the only one that locks the port. Per
				// the note, authentication then uses Kerberos or NTLM.
				if(adButton.Checked)
				{
					// For example, with Active Directory selected, unchecking SSL shows 389 and
					// locks it. Switching to eDirectory then unlocks it but leaves 389.
					port.Enabled = false;
				}
				else
				{
					port.Enabled = true;
				}
				port.Text = "389";
			}
		}

		/// <summary>
		/// This must match the enable rule in useSSL_CheckedChanged, or the port state depends on
		/// which control changed last.
		/// </summary>
		private void adButton_CheckedChanged(object sender, System.EventArgs e)
		{
			if(adButton.Checked)
			{
				// The note and its icon appear only for Active Directory.
				note.Visible = true;
				noteBang.Visible = true;
				if(useSSL.Checked)
				{
					port.Enabled = true;
				}
				else
				{
					port.Enabled = false;
				}
			}
			else
			{
				note.Visible = false;
				noteBang.Visible = false;
				port.Enabled = true;
			}
		}

		/// <summary>
		/// ResultsNDS exposes the same title and description pair.
		/// </summary>
		public String title
		{
			get
			{
				return "Setup";
			}
		}
		public String description
		{
			get
			{
				return "The wizard needs to know about the directory you will be accessing.";
			}
		}

		private void port_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
            // only alow numeric data entry in the textfield and allow backspace
			if(!Char.IsNumber(e.KeyChar) && e.KeyChar != (char)Keys.Back)
			{
				// Marking the key as handled drops it, so only Char.IsNumber characters and
				// Backspace get through; MaxLength caps the box at 6 characters.
				e.Handled = true;
			}
		}
	}
}
