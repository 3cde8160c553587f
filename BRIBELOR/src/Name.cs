/*
 * A wizard step control that sets object names on the checked rows of a check-box list; this code
 * edits those rows but never adds any. Create Names picks one of three schemes from the radio
 * buttons: network address, iLO name with an address fallback, or a running number starting at the
 * index box, each wrapped in the prefix and suffix. The prefix, suffix, index and scheme are read
 * from a key under HKLM\Software when the control is built, and written back on each Create Names
 * click. The host's Next button is passed in and relabelled once names have been created.
 */
namespace BRIBELOR {
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using Microsoft.Win32;


	/// <summary>
	/// Wizard step that names the discovered management processors. Column 0 holds the object name,
	/// column 1 the network address and column 3 the iLO name. The naming routines rename only
	/// checked rows.
	/// </summary>
	public class Name : System.Windows.Forms.UserControl {

		private System.Windows.Forms.Label label13;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.ColumnHeader columnHeader4;
		private System.Windows.Forms.Label label1;
		/// <summary>
		/// Public so code outside this control can reach the rows. CopyDNSNames reads SubItems[3]
		/// of each checked row, so a checked row with fewer than four subitems throws there.
		/// </summary>
		public System.Windows.Forms.ListView iLOListName;
		private System.Windows.Forms.Button genNamesButton;
		private System.Windows.Forms.TextBox indexBox;
		private System.Windows.Forms.RadioButton useNetworkButton;
		private System.Windows.Forms.TextBox prefixBox;
		private System.Windows.Forms.RadioButton createNamesButton;
		private System.Windows.Forms.Button clearButton;
		private System.Windows.Forms.TextBox sufixBox;
		private System.Windows.Forms.Label label3;
		/// <summary>
		/// InitializeComponent neither creates this button nor adds it to Controls, so it stays
		/// wherever the host placed it.
		/// </summary>
		private System.Windows.Forms.Button nextButton;
		private System.Windows.Forms.Button selectButton;
		private System.Windows.Forms.Button unselectButton;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.HelpProvider helpProvider1;
		private System.Windows.Forms.ColumnHeader columnHeader3;
		private System.Windows.Forms.RadioButton useDNSButton;
		private System.Windows.Forms.Button firstNameButton;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.GroupBox groupBox6;
		private System.Windows.Forms.GroupBox groupBox7;
		private System.Windows.Forms.GroupBox groupBox4;
		private System.Windows.Forms.GroupBox groupBox5;
		private System.Windows.Forms.GroupBox groupBox2;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// The Next button belongs to the host wizard, and this step only relabels it. Saved
		/// settings are restored after InitializeComponent so they overwrite the designer defaults.
		/// </summary>
		public Name(ref Button nextButton) {
			this.nextButton = nextButton;
			InitializeComponent();
			// A missing value makes ToString throw, which stops the restore at that point and
			// leaves the later fields at their defaults.
			try { 
				Microsoft.Win32.RegistryKey HPRegKey    = Microsoft.Win32.Registry.LocalMachine;
				// The key is opened read-only and is null when it has never been saved, which
				// keeps every designer default.
				using ( Microsoft.Win32.RegistryKey HPKey = HPRegKey.OpenSubKey("Software\\MivoVik\\MPScanner") )
				if ( HPKey != null ) {
					// The values are read in this order, so a missing "prefix" also leaves the
					// suffix and the scheme unrestored even though the index was set.
					indexBox.Text  = HPKey.GetValue("index").ToString();
					prefixBox.Text = HPKey.GetValue("prefix").ToString();
					sufixBox.Text  = HPKey.GetValue("suffix").ToString();
					string	nameScheme = HPKey.GetValue("nameScheme").ToString();
					// An unknown scheme checks no radio button, so Create Names falls through to
					// index numbering.
					if ( nameScheme == "NETWORK" ) {
						useNetworkButton.Checked = true;
					}else if ( nameScheme == "DNS" ) {
						useDNSButton.Checked = true;
					}else if ( nameScheme == "CREATE" ) {
						createNamesButton.Checked = true;
					}
				}
			}catch {
			}
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ){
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
		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Name));
			this.sufixBox = new System.Windows.Forms.TextBox();
			this.genNamesButton = new System.Windows.Forms.Button();
			this.indexBox = new System.Windows.Forms.TextBox();
			this.useNetworkButton = new System.Windows.Forms.RadioButton();
			this.prefixBox = new System.Windows.Forms.TextBox();
			this.label13 = new System.Windows.Forms.Label();
			this.iLOListName = new System.Windows.Forms.ListView();
			this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.groupBox6 = new System.Windows.Forms.GroupBox();
			this.groupBox7 = new System.Windows.Forms.GroupBox();
			this.useDNSButton = new System.Windows.Forms.RadioButton();
			this.groupBox4 = new System.Windows.Forms.GroupBox();
			this.groupBox5 = new System.Windows.Forms.GroupBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.createNamesButton = new System.Windows.Forms.RadioButton();
			this.label3 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.clearButton = new System.Windows.Forms.Button();
			this.selectButton = new System.Windows.Forms.Button();
			this.unselectButton = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.helpProvider1 = new System.Windows.Forms.HelpProvider();
			this.firstNameButton = new System.Windows.Forms.Button();
			this.groupBox1.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.groupBox6.SuspendLayout();
			this.groupBox4.SuspendLayout();
			this.groupBox5.SuspendLayout();
			this.SuspendLayout();
			// 
			// sufixBox
			// 
			this.helpProvider1.SetHelpString(this.sufixBox, "When generating the names automatically, this is the suffix part. For example, if" +
        " creating names like \"MP1_NORTH\", \"MP2_NORTH\", etc., this is the \"_NORTH\" part.");
			this.sufixBox.Location = new System.Drawing.Point(56, 120);
			this.sufixBox.Name = "sufixBox";
			this.helpProvider1.SetShowHelp(this.sufixBox, true);
			this.sufixBox.Size = new System.Drawing.Size(100, 20);
			this.sufixBox.TabIndex = 39;
			// 
			// genNamesButton
			// 
			this.genNamesButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.helpProvider1.SetHelpString(this.genNamesButton, resources.GetString("genNamesButton.HelpString"));
			this.genNamesButton.Location = new System.Drawing.Point(8, 416);
			this.genNamesButton.Name = "genNamesButton";
			this.helpProvider1.SetShowHelp(this.genNamesButton, true);
			this.genNamesButton.Size = new System.Drawing.Size(96, 23);
			this.genNamesButton.TabIndex = 34;
			this.genNamesButton.Text = "Create Names";
			this.genNamesButton.Click += new System.EventHandler(this.genNamesButton_Click);
			// 
			// indexBox
			// 
			this.helpProvider1.SetHelpString(this.indexBox, resources.GetString("indexBox.HelpString"));
			this.indexBox.Location = new System.Drawing.Point(209, 71);
			this.indexBox.Name = "indexBox";
			this.helpProvider1.SetShowHelp(this.indexBox, true);
			this.indexBox.Size = new System.Drawing.Size(48, 20);
			this.indexBox.TabIndex = 33;
			this.indexBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.indexBox_KeyPress);
			// 
			// useNetworkButton
			// 
			this.helpProvider1.SetHelpString(this.useNetworkButton, resources.GetString("useNetworkButton.HelpString"));
			this.useNetworkButton.Location = new System.Drawing.Point(56, 90);
			this.useNetworkButton.Name = "useNetworkButton";
			this.helpProvider1.SetShowHelp(this.useNetworkButton, true);
			this.useNetworkButton.Size = new System.Drawing.Size(144, 24);
			this.useNetworkButton.TabIndex = 28;
			this.useNetworkButton.Text = "Use Network Address";
			// 
			// prefixBox
			// 
			this.helpProvider1.SetHelpString(this.prefixBox, "When generating the names automatically, this is the prefix part. For example, if" +
        " creating names like \"MP1_NORTH\", \"MP2_NORTH\", etc., this is the \"MP\" part.");
			this.prefixBox.Location = new System.Drawing.Point(56, 16);
			this.prefixBox.Name = "prefixBox";
			this.helpProvider1.SetShowHelp(this.prefixBox, true);
			this.prefixBox.Size = new System.Drawing.Size(104, 20);
			this.prefixBox.TabIndex = 29;
			// 
			// label13
			// 
			this.label13.Location = new System.Drawing.Point(16, 16);
			this.label13.Name = "label13";
			this.label13.Size = new System.Drawing.Size(48, 23);
			this.label13.TabIndex = 27;
			this.label13.Text = "Prefix";
			this.label13.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// iLOListName
			// 
			this.iLOListName.AllowColumnReorder = true;
			this.iLOListName.CheckBoxes = true;
			this.iLOListName.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader4,
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3});
			this.iLOListName.FullRowSelect = true;
			this.iLOListName.GridLines = true;
			this.iLOListName.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.helpProvider1.SetHelpString(this.iLOListName, resources.GetString("iLOListName.HelpString"));
			this.iLOListName.LabelEdit = true;
			this.iLOListName.Location = new System.Drawing.Point(8, 8);
			this.iLOListName.MultiSelect = false;
			this.iLOListName.Name = "iLOListName";
			this.helpProvider1.SetShowHelp(this.iLOListName, true);
			this.iLOListName.Size = new System.Drawing.Size(568, 208);
			this.iLOListName.TabIndex = 37;
			this.iLOListName.UseCompatibleStateImageBehavior = false;
			this.iLOListName.View = System.Windows.Forms.View.Details;
			// 
			// columnHeader4
			// 
			this.columnHeader4.Text = "Object Name";
			this.columnHeader4.Width = 175;
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Network Address";
			this.columnHeader1.Width = 107;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Product";
			this.columnHeader2.Width = 66;
			// 
			// columnHeader3
			// 
			this.columnHeader3.Text = "iLO Name";
			this.columnHeader3.Width = 219;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.groupBox3);
			this.groupBox1.Controls.Add(this.useDNSButton);
			this.groupBox1.Controls.Add(this.groupBox4);
			this.groupBox1.Controls.Add(this.createNamesButton);
			this.groupBox1.Controls.Add(this.prefixBox);
			this.groupBox1.Controls.Add(this.sufixBox);
			this.groupBox1.Controls.Add(this.indexBox);
			this.groupBox1.Controls.Add(this.label13);
			this.groupBox1.Controls.Add(this.useNetworkButton);
			this.groupBox1.Controls.Add(this.label3);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Location = new System.Drawing.Point(8, 256);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(336, 152);
			this.groupBox1.TabIndex = 38;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Create Device Names";
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this.groupBox6);
			this.groupBox3.Location = new System.Drawing.Point(28, 41);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(280, 3);
			this.groupBox3.TabIndex = 44;
			this.groupBox3.TabStop = false;
			// 
			// groupBox6
			// 
			this.groupBox6.Controls.Add(this.groupBox7);
			this.groupBox6.Location = new System.Drawing.Point(0, -69);
			this.groupBox6.Name = "groupBox6";
			this.groupBox6.Size = new System.Drawing.Size(296, 3);
			this.groupBox6.TabIndex = 41;
			this.groupBox6.TabStop = false;
			// 
			// groupBox7
			// 
			this.groupBox7.Location = new System.Drawing.Point(0, -67);
			this.groupBox7.Name = "groupBox7";
			this.groupBox7.Size = new System.Drawing.Size(296, 19);
			this.groupBox7.TabIndex = 42;
			this.groupBox7.TabStop = false;
			// 
			// useDNSButton
			// 
			this.helpProvider1.SetHelpString(this.useDNSButton, "When generating the names automatically, this is the base part and consists of th" +
        "e name of the device.");
			this.useDNSButton.Location = new System.Drawing.Point(56, 46);
			this.useDNSButton.Name = "useDNSButton";
			this.helpProvider1.SetShowHelp(this.useDNSButton, true);
			this.useDNSButton.Size = new System.Drawing.Size(144, 23);
			this.useDNSButton.TabIndex = 43;
			this.useDNSButton.Text = "Use iLO Names";
			// 
			// groupBox4
			// 
			this.groupBox4.Controls.Add(this.groupBox5);
			this.groupBox4.Location = new System.Drawing.Point(32, 112);
			this.groupBox4.Name = "groupBox4";
			this.groupBox4.Size = new System.Drawing.Size(280, 3);
			this.groupBox4.TabIndex = 41;
			this.groupBox4.TabStop = false;
			// 
			// groupBox5
			// 
			this.groupBox5.Controls.Add(this.groupBox2);
			this.groupBox5.Location = new System.Drawing.Point(0, -69);
			this.groupBox5.Name = "groupBox5";
			this.groupBox5.Size = new System.Drawing.Size(296, 3);
			this.groupBox5.TabIndex = 41;
			this.groupBox5.TabStop = false;
			// 
			// groupBox2
			// 
			this.groupBox2.Location = new System.Drawing.Point(0, -67);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(296, 19);
			this.groupBox2.TabIndex = 42;
			this.groupBox2.TabStop = false;
			// 
			// createNamesButton
			// 
			this.helpProvider1.SetHelpString(this.createNamesButton, resources.GetString("createNamesButton.HelpString"));
			this.createNamesButton.Location = new System.Drawing.Point(56, 67);
			this.createNamesButton.Name = "createNamesButton";
			this.helpProvider1.SetShowHelp(this.createNamesButton, true);
			this.createNamesButton.Size = new System.Drawing.Size(153, 24);
			this.createNamesButton.TabIndex = 38;
			this.createNamesButton.Text = "Create Name Using Index";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(16, 71);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(34, 23);
			this.label3.TabIndex = 42;
			this.label3.Text = "Base";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(16, 120);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(56, 23);
			this.label1.TabIndex = 37;
			this.label1.Text = "Suffix";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// clearButton
			// 
			this.helpProvider1.SetHelpString(this.clearButton, "Erase the names above.");
			this.clearButton.Location = new System.Drawing.Point(248, 224);
			this.clearButton.Name = "clearButton";
			this.helpProvider1.SetShowHelp(this.clearButton, true);
			this.clearButton.Size = new System.Drawing.Size(96, 23);
			this.clearButton.TabIndex = 39;
			this.clearButton.Text = "Clear Names";
			this.clearButton.Click += new System.EventHandler(this.clearButton_Click);
			// 
			// selectButton
			// 
			this.helpProvider1.SetHelpString(this.selectButton, "Place check marks next to all names.");
			this.selectButton.Location = new System.Drawing.Point(8, 224);
			this.selectButton.Name = "selectButton";
			this.helpProvider1.SetShowHelp(this.selectButton, true);
			this.selectButton.Size = new System.Drawing.Size(72, 23);
			this.selectButton.TabIndex = 43;
			this.selectButton.Text = "Check All";
			this.selectButton.Click += new System.EventHandler(this.selectButton_Click);
			// 
			// unselectButton
			// 
			this.helpProvider1.SetHelpString(this.unselectButton, "Remove check marks from all names.");
			this.unselectButton.Location = new System.Drawing.Point(88, 224);
			this.unselectButton.Name = "unselectButton";
			this.helpProvider1.SetShowHelp(this.unselectButton, true);
			this.unselectButton.Size = new System.Drawing.Size(72, 23);
			this.unselectButton.TabIndex = 44;
			this.unselectButton.Text = "Uncheck All";
			this.unselectButton.Click += new System.EventHandler(this.unselectButton_Click);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(352, 256);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(224, 72);
			this.label2.TabIndex = 45;
			this.label2.Text = "Each management processor device that can be configured for directories is listed" +
    " here. Please select those which are to be put into the directory by placing a c" +
    "heckmark next to it.";
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(352, 336);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(224, 72);
			this.label4.TabIndex = 46;
			this.label4.Text = "Nothing is done to the directory in this step. You can create and clear names as " +
    "many times as you like until you are satisfied with the results. When you are sa" +
    "tisfied click \"Next\".";
			// 
			// firstNameButton
			// 
			this.helpProvider1.SetHelpString(this.firstNameButton, resources.GetString("firstNameButton.HelpString"));
			this.firstNameButton.Location = new System.Drawing.Point(352, 224);
			this.firstNameButton.Name = "firstNameButton";
			this.helpProvider1.SetShowHelp(this.firstNameButton, true);
			this.firstNameButton.Size = new System.Drawing.Size(224, 23);
			this.firstNameButton.TabIndex = 47;
			this.firstNameButton.Text = "First Name Used By All";
			this.firstNameButton.Click += new System.EventHandler(this.firstNameButton_Click);
			// 
			// Name
			// 
			this.Controls.Add(this.firstNameButton);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.unselectButton);
			this.Controls.Add(this.selectButton);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.iLOListName);
			this.Controls.Add(this.clearButton);
			this.Controls.Add(this.genNamesButton);
			this.Name = "Name";
			this.Size = new System.Drawing.Size(584, 448);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.groupBox3.ResumeLayout(false);
			this.groupBox6.ResumeLayout(false);
			this.groupBox4.ResumeLayout(false);
			this.groupBox5.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void CopyNetworkNames() {
			foreach ( ListViewItem lvi in iLOListName.Items ) {
				if ( lvi.Checked ) {
					lvi.Text = prefixBox.Text + lvi.SubItems[1].Text + sufixBox.Text;
				}
			}
		}
		private void CopyDNSNames() {
			foreach ( ListViewItem lvi in iLOListName.Items ) {
				if ( lvi.Checked ) {
					// A row without an iLO name falls back to its network address, so no name is
					// left as just prefix plus suffix.
					if ( lvi.SubItems[3].Text.Length == 0 ){
						lvi.Text = prefixBox.Text + lvi.SubItems[1].Text + sufixBox.Text;
					}else{
						lvi.Text = prefixBox.Text + lvi.SubItems[3].Text + sufixBox.Text;
					}
				}
			}
		}
		/// <summary>
		/// Empty or unparsable index text starts numbering at 0. With prefix "MP", index 1 and
		/// suffix "_NORTH", three checked rows become MP1_NORTH, MP2_NORTH and MP3_NORTH. Unchecked
		/// rows use no number.
		/// </summary>
		private void GenerateNames() {
			int index = 0;
			try {
				// Text that is too large for an int throws OverflowException, is caught, and
				// leaves numbering at 0.
				index = Convert.ToInt32(indexBox.Text, 10);
			} catch {
			}

			foreach ( ListViewItem lvi in iLOListName.Items ) {
				if ( lvi.Checked ) {
					lvi.Text = prefixBox.Text + index.ToString() + sufixBox.Text;
					index++;
				}
			}
		}
		private void genNamesButton_Click(object sender, System.EventArgs e) {
			// Settings are saved on every Create Names click, not when the user moves on.
			LatchSettings();
			// The three radio buttons share one group box, so at most one is checked, and Network
			// is tested first.
			if ( useNetworkButton.Checked ) {
				CopyNetworkNames();
			} else if ( useDNSButton.Checked ) {
				CopyDNSNames();
			} else {
				GenerateNames();
			}
			// Once names exist, "Skip >" becomes "Next >". Any other label is left alone.
			if ( nextButton.Text == "Skip >" ) {
				nextButton.Text = "Next >";
			}
		}

		private void clearButton_Click(object sender, System.EventArgs e) {
			foreach ( ListViewItem lvi in iLOListName.Items ) {
				// This clears every row, checked or not.
				lvi.Text = "";
			}
		}

		/// <summary>
		/// Only a lack of write access is ignored (UnauthorizedAccessException, or SecurityException
		/// when the Software key cannot be opened for writing). Other registry errors reach the caller.
		/// </summary>
		private void LatchSettings() {
			try {
				Microsoft.Win32.RegistryKey HPRegKey    = Microsoft.Win32.Registry.LocalMachine;
				// Writing to HKLM\Software needs write access to that key, which the catch clauses
				// below cover. CreateSubKey opens each subkey if it already exists, so repeated
				// clicks overwrite the same four values.
				using ( Microsoft.Win32.RegistryKey SoftwareKey = HPRegKey.OpenSubKey("Software", true) )
				using ( Microsoft.Win32.RegistryKey HPKey       = SoftwareKey.CreateSubKey("MivoVik") )
				using ( Microsoft.Win32.RegistryKey HPevalKey   = HPKey.CreateSubKey("MPScanner") ) {
					HPevalKey.SetValue("prefix",  prefixBox.Text);
					HPevalKey.SetValue("suffix",  sufixBox.Text);
					// The index is stored as raw text, so whatever the box holds, even text that
					// does not parse, is restored next time.
					HPevalKey.SetValue("index",   indexBox.Text);
					if ( useNetworkButton.Checked ) {
						HPevalKey.SetValue("nameScheme", "NETWORK");
					} else if ( useDNSButton.Checked ) {
						HPevalKey.SetValue("nameScheme", "DNS");
					} else {
						HPevalKey.SetValue("nameScheme", "CREATE");
					}
					HPevalKey.Close( );
				}
			}catch (System.UnauthorizedAccessException){
			}catch (System.Security.SecurityException){
			}

		}

		/// <summary>
		/// Checking every row makes the next Create Names rename all of them.
		/// </summary>
		private void selectButton_Click(object sender, System.EventArgs e) {
			foreach ( ListViewItem lvi in iLOListName.Items ) {
				lvi.Checked = true;
			}
		}

		/// <summary>
		/// With nothing checked, the naming routines change no rows, although the settings are
		/// still saved.
		/// </summary>
		private void unselectButton_Click(object sender, System.EventArgs e) {
			foreach ( ListViewItem lvi in iLOListName.Items ) {
				lvi.Checked = false;
			}
		}

		private void firstNameButton_Click(object sender, System.EventArgs e) {
			// With an empty list the click does nothing.
			if ( iLOListName.Items.Count > 0 ) {
				if (iLOListName.Items[0].SubItems.Count > 0) {
					// Copies row 0's object name onto every row, including unchecked ones.
					string firstName = iLOListName.Items[0].SubItems[0].Text;
					foreach ( ListViewItem lvi in iLOListName.Items ) {
						lvi.SubItems[0].Text = firstName;
					}
				}
			}
		}

		/// <summary>
		/// A fixed string; this control never reads it itself.
		/// </summary>
		public string title {
			get {
				return "Name the management processors";
			}
		}

		/// <summary>
		/// Also a fixed string that no code in this control reads.
		/// </summary>
		public string description {
			get {
				return "Objects will be created in the directory using the names you specify for these discovered management processors.";
			}
		}

		/// <summary>
		/// Char.IsNumber also admits numeric characters other than 0 to 9, which Convert.ToInt32
		/// rejects, so GenerateNames would start at 0. Text pasted into the box is not filtered
		/// here.
		/// </summary>
		private void indexBox_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e) {
			// only allow numbers to be typed into the box
			if ( !Char.IsNumber(e.KeyChar) ) {
				// Backspace must pass through, or digits could not be deleted.
				if ( e.KeyChar != '\b' ) {
					e.Handled = true;
				}
			}
		}

	}
}
