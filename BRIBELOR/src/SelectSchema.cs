using System;
using System.ComponentModel;
using System.Drawing;
using Microsoft.Win32;
using System.Windows.Forms;

namespace BRIBELOR
{
	/// <summary>
	/// Chooses the directory method and the Kerberos change, and the processors they apply to.
	/// The three directory methods exclude each other, as do Kerberos enable and disable;
	/// disabling Kerberos goes with no schema. Wizard routes on schemaMethod and KERBEROSTYPE.
	/// Row columns: 0 iLO name, 1 address, 2 type, 3 directory, 4 Kerberos, 5 login,
	/// 6 password, 7 firmware, 8 licence, 9 CA certificate, 10 FIPS.
	/// </summary>
	public class SelectSchema : System.Windows.Forms.UserControl
	{
		public enum METHOD {KERBEROS, EXTENDED_SCHEMA, DEFAULT_SCHEMA, DISABLED, KERBDISABLED};

		public METHOD schemaMethod = METHOD.DISABLED;
		public System.Windows.Forms.ListView iLOListName;
		private System.Windows.Forms.ColumnHeader nameColumn;
		private System.Windows.Forms.ColumnHeader addressColumn;
		private System.Windows.Forms.ColumnHeader mpColumn;
		private System.Windows.Forms.ColumnHeader dirColumn;
		private System.Windows.Forms.ColumnHeader kerbColumn;
		private System.Windows.Forms.GroupBox groupBox1;
		public System.Windows.Forms.CheckBox boxHPSchema;
		public System.Windows.Forms.CheckBox boxDefSchema;
		public System.Windows.Forms.CheckBox boxGenericLDAP;
		public System.Windows.Forms.CheckBox boxDirDisabled;
		private System.Windows.Forms.GroupBox groupBox2;
		public System.Windows.Forms.CheckBox CheckKerberosEnable;
		public System.Windows.Forms.CheckBox CheckKerberosDisable;
		private System.Windows.Forms.CheckBox boxLocalAccounts;
		private System.Windows.Forms.Label label1;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public SelectSchema()
		{
			InitializeComponent();

			// Each box keeps the value LatchSettings stored under its own name.
			try
			{
				RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\MivoVik\MPScanner");
				if (key != null)
				{
					foreach (CheckBox b in Boxes)
					{
						b.Checked = key.GetValue(b.Name, b.Checked).ToString() == "True";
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
			this.iLOListName = new System.Windows.Forms.ListView();
			this.nameColumn = new System.Windows.Forms.ColumnHeader();
			this.addressColumn = new System.Windows.Forms.ColumnHeader();
			this.mpColumn = new System.Windows.Forms.ColumnHeader();
			this.dirColumn = new System.Windows.Forms.ColumnHeader();
			this.kerbColumn = new System.Windows.Forms.ColumnHeader();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.boxHPSchema = new System.Windows.Forms.CheckBox();
			this.boxDefSchema = new System.Windows.Forms.CheckBox();
			this.boxGenericLDAP = new System.Windows.Forms.CheckBox();
			this.boxDirDisabled = new System.Windows.Forms.CheckBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.CheckKerberosEnable = new System.Windows.Forms.CheckBox();
			this.CheckKerberosDisable = new System.Windows.Forms.CheckBox();
			this.boxLocalAccounts = new System.Windows.Forms.CheckBox();
			this.label1 = new System.Windows.Forms.Label();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.SuspendLayout();
			// 
			// iLOListName
			// 
			this.iLOListName.CheckBoxes = true;
			this.iLOListName.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.nameColumn,
			this.addressColumn,
			this.mpColumn,
			this.dirColumn,
			this.kerbColumn});
			this.iLOListName.FullRowSelect = true;
			this.iLOListName.GridLines = true;
			this.iLOListName.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.iLOListName.Location = new System.Drawing.Point(8, 8);
			this.iLOListName.MultiSelect = false;
			this.iLOListName.Name = "iLOListName";
			this.iLOListName.Size = new System.Drawing.Size(568, 232);
			this.iLOListName.TabIndex = 0;
			this.iLOListName.UseCompatibleStateImageBehavior = false;
			this.iLOListName.View = System.Windows.Forms.View.Details;
			// 
			// nameColumn
			// 
			this.nameColumn.Text = "iLO Name";
			this.nameColumn.Width = 145;
			// 
			// addressColumn
			// 
			this.addressColumn.Text = "Network Address";
			this.addressColumn.Width = 105;
			// 
			// mpColumn
			// 
			this.mpColumn.Text = "Product";
			this.mpColumn.Width = 50;
			// 
			// dirColumn
			// 
			this.dirColumn.Text = "Directory";
			this.dirColumn.Width = 105;
			// 
			// kerbColumn
			// 
			this.kerbColumn.Text = "Kerberos";
			this.kerbColumn.Width = 140;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.boxHPSchema);
			this.groupBox1.Controls.Add(this.boxDefSchema);
			this.groupBox1.Controls.Add(this.boxGenericLDAP);
			this.groupBox1.Controls.Add(this.boxDirDisabled);
			this.groupBox1.Location = new System.Drawing.Point(8, 248);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(280, 120);
			this.groupBox1.TabIndex = 1;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Directory Method";
			// 
			// boxHPSchema
			// 
			this.boxHPSchema.Location = new System.Drawing.Point(16, 20);
			this.boxHPSchema.Name = "boxHPSchema";
			this.boxHPSchema.Size = new System.Drawing.Size(256, 20);
			this.boxHPSchema.TabIndex = 0;
			this.boxHPSchema.Text = "Extended schema (directory objects)";
			this.boxHPSchema.CheckedChanged += new System.EventHandler(this.boxHPSchema_CheckedChanged);
			// 
			// boxDefSchema
			// 
			this.boxDefSchema.Location = new System.Drawing.Point(16, 44);
			this.boxDefSchema.Name = "boxDefSchema";
			this.boxDefSchema.Size = new System.Drawing.Size(256, 20);
			this.boxDefSchema.TabIndex = 1;
			this.boxDefSchema.Text = "Default schema (directory groups)";
			this.boxDefSchema.CheckedChanged += new System.EventHandler(this.boxDefSchema_CheckedChanged);
			// 
			// boxGenericLDAP
			// 
			this.boxGenericLDAP.Enabled = false;
			this.boxGenericLDAP.Location = new System.Drawing.Point(36, 66);
			this.boxGenericLDAP.Name = "boxGenericLDAP";
			this.boxGenericLDAP.Size = new System.Drawing.Size(236, 20);
			this.boxGenericLDAP.TabIndex = 2;
			this.boxGenericLDAP.Text = "Generic LDAP (iLO 4 2.53+, iLO 5)";
			// 
			// boxDirDisabled
			// 
			this.boxDirDisabled.Location = new System.Drawing.Point(16, 90);
			this.boxDirDisabled.Name = "boxDirDisabled";
			this.boxDirDisabled.Size = new System.Drawing.Size(256, 20);
			this.boxDirDisabled.TabIndex = 3;
			this.boxDirDisabled.Text = "Directory disabled";
			this.boxDirDisabled.CheckedChanged += new System.EventHandler(this.boxDirDisabled_CheckedChanged);
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.CheckKerberosEnable);
			this.groupBox2.Controls.Add(this.CheckKerberosDisable);
			this.groupBox2.Location = new System.Drawing.Point(296, 248);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(280, 72);
			this.groupBox2.TabIndex = 2;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Kerberos Authentication";
			// 
			// CheckKerberosEnable
			// 
			this.CheckKerberosEnable.Location = new System.Drawing.Point(16, 20);
			this.CheckKerberosEnable.Name = "CheckKerberosEnable";
			this.CheckKerberosEnable.Size = new System.Drawing.Size(256, 20);
			this.CheckKerberosEnable.TabIndex = 0;
			this.CheckKerberosEnable.Text = "Enable Kerberos";
			this.CheckKerberosEnable.CheckedChanged += new System.EventHandler(this.CheckKerberosEnable_CheckedChanged);
			// 
			// CheckKerberosDisable
			// 
			this.CheckKerberosDisable.Location = new System.Drawing.Point(16, 44);
			this.CheckKerberosDisable.Name = "CheckKerberosDisable";
			this.CheckKerberosDisable.Size = new System.Drawing.Size(256, 20);
			this.CheckKerberosDisable.TabIndex = 1;
			this.CheckKerberosDisable.Text = "Disable Kerberos";
			this.CheckKerberosDisable.CheckedChanged += new System.EventHandler(this.CheckKerberosDisable_CheckedChanged);
			// 
			// boxLocalAccounts
			// 
			this.boxLocalAccounts.Checked = true;
			this.boxLocalAccounts.CheckState = System.Windows.Forms.CheckState.Checked;
			this.boxLocalAccounts.Location = new System.Drawing.Point(312, 328);
			this.boxLocalAccounts.Name = "boxLocalAccounts";
			this.boxLocalAccounts.Size = new System.Drawing.Size(256, 20);
			this.boxLocalAccounts.TabIndex = 3;
			this.boxLocalAccounts.Text = "Local user accounts enabled";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 376);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(568, 64);
			this.label1.TabIndex = 4;
			this.label1.Text = "Check the management processors to configure. The extended schema creates an obje" +
	"ct in the directory for each processor; the default schema uses directory groups" +
	". Kerberos can be enabled alone or with the extended or default schema. Disablin" +
	"g the directory or Kerberos is applied directly.";
			// 
			// SelectSchema
			// 
			this.Controls.Add(this.label1);
			this.Controls.Add(this.boxLocalAccounts);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.iLOListName);
			this.Name = "SelectSchema";
			this.Size = new System.Drawing.Size(584, 448);
			this.groupBox1.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private CheckBox[] Boxes
		{
			get
			{
				return new CheckBox[] {boxHPSchema, boxDefSchema, boxDirDisabled, CheckKerberosEnable, CheckKerberosDisable, boxLocalAccounts, boxGenericLDAP};
			}
		}

		/// <summary>
		/// A box that becomes checked clears the boxes it excludes. Generic LDAP belongs to the
		/// default schema only.
		/// </summary>
		private void Exclude(CheckBox box, params CheckBox[] others)
		{
			if (box.Checked)
			{
				foreach (CheckBox b in others)
				{
					b.Checked = false;
				}
			}
			boxGenericLDAP.Enabled = boxDefSchema.Checked;
		}

		private void boxHPSchema_CheckedChanged(object sender, System.EventArgs e)
		{
			Exclude(boxHPSchema, boxDefSchema, boxDirDisabled, CheckKerberosDisable);
		}

		private void boxDefSchema_CheckedChanged(object sender, System.EventArgs e)
		{
			Exclude(boxDefSchema, boxHPSchema, boxDirDisabled, CheckKerberosDisable);
		}

		private void boxDirDisabled_CheckedChanged(object sender, System.EventArgs e)
		{
			Exclude(boxDirDisabled, boxHPSchema, boxDefSchema);
		}

		private void CheckKerberosEnable_CheckedChanged(object sender, System.EventArgs e)
		{
			Exclude(CheckKerberosEnable, CheckKerberosDisable);
		}

		private void CheckKerberosDisable_CheckedChanged(object sender, System.EventArgs e)
		{
			Exclude(CheckKerberosDisable, CheckKerberosEnable, boxHPSchema, boxDefSchema);
		}

		/// <summary>
		/// A row starts checked when its type can take directory settings.
		/// </summary>
		public void SetCheck(ref ListViewItem item)
		{
			string type = item.SubItems[2].Text;
			item.Checked = type == "iLO 3" || type == "iLO 4" || type == "iLO 5";
		}

		/// <summary>
		/// This writes every box under HKLM\Software\MivoVik\MPScanner, where the constructor
		/// reads them back. Only UnauthorizedAccessException is swallowed.
		/// </summary>
		public void LatchSettings()
		{
			try
			{
				RegistryKey subKey = Registry.LocalMachine.CreateSubKey(@"Software\MivoVik\MPScanner");
				foreach (CheckBox b in Boxes)
				{
					subKey.SetValue(b.Name, b.Checked.ToString());
				}
				subKey.Close();
			}
			catch (UnauthorizedAccessException)
			{
				// be silent
			}
		}

		/// <summary>
		/// A schema wins over Kerberos enable, which then rides along (KERBEROSTYPE 2). With no
		/// box checked the method is DISABLED.
		/// </summary>
		public void PopulateSchemaMethod()
		{
			if (boxHPSchema.Checked)
			{
				schemaMethod = METHOD.EXTENDED_SCHEMA;
			}
			else if (boxDefSchema.Checked)
			{
				schemaMethod = METHOD.DEFAULT_SCHEMA;
			}
			else if (CheckKerberosEnable.Checked)
			{
				schemaMethod = METHOD.KERBEROS;
			}
			else if (CheckKerberosDisable.Checked)
			{
				schemaMethod = METHOD.KERBDISABLED;
			}
			else
			{
				schemaMethod = METHOD.DISABLED;
			}
		}

		public CheckBox BoxKerberosSupport
		{
			get { return CheckKerberosEnable; }
		}

		public CheckBox BoxKerberosDisable
		{
			get { return CheckKerberosDisable; }
		}

		/// <summary>
		/// 0 without Kerberos enable, 1 for Kerberos alone, 2 for Kerberos with a directory
		/// method box (directory disabled included, which Wizard refuses).
		/// </summary>
		public int KERBEROSTYPE
		{
			get
			{
				if (!CheckKerberosEnable.Checked)
				{
					return 0;
				}
				return boxHPSchema.Checked || boxDefSchema.Checked || boxDirDisabled.Checked ? 2 : 1;
			}
		}

		/// <summary>
		/// False only when the directory is to be disabled.
		/// </summary>
		public bool DIRENABLED
		{
			get { return !boxDirDisabled.Checked; }
		}

		public bool KERBDISABLED
		{
			get { return CheckKerberosDisable.Checked; }
		}

		public bool localAccountsEnabled
		{
			get { return boxLocalAccounts.Checked; }
		}

		/// <summary>
		/// True when directory log-in is to be enabled, i.e. with a schema.
		/// </summary>
		public bool directoriesEnabled
		{
			get { return boxHPSchema.Checked || boxDefSchema.Checked; }
		}

		public bool genericLDAPEnabled
		{
			get { return boxDefSchema.Checked && boxGenericLDAP.Checked; }
		}

		/// <summary>
		/// Returns the title of the page, with appropriate sizing and punctuation.
		/// </summary>
		public string title
		{
			get
			{
				return "Select the directory settings";
			}
		}

		/// <summary>
		/// Returns a description of the page, with appropriate sizing.
		/// </summary>
		public string description
		{
			get
			{
				return "Choose how the management processors will use the directory and Kerberos, and which processors to configure.";
			}
		}
	}
}
