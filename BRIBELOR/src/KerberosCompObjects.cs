/*
 * Fills column 0 of the checked rows with computer object names: either prefix, running number and
 * suffix, or prefix, the row's name or address and suffix. Names can also be typed in place, since
 * LabelEdit is on. Create Names saves the four settings to the registry before renaming, and the
 * constructor restores them, so the last choices reappear when the page is built again. Clear
 * Names empties the name of every row.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using Microsoft.Win32;
using System.Windows.Forms;

namespace BRIBELOR
{
	/// <summary>
	/// Names the computer objects of the management processors for Kerberos. Column 0 holds the
	/// object name, column 1 the network address and column 3 the iLO name; the naming routines
	/// rename only checked rows.
	/// </summary>
	public class KerberosCompObjects : System.Windows.Forms.UserControl
	{
		public ListView iLOListName;
		private ColumnHeader columnHeader1;
		private ColumnHeader columnHeader2;
		private ColumnHeader columnHeader3;
		private ColumnHeader columnHeader4;
		private GroupBox groupBox1;
		private Label label1;
		private Label label2;
		private Label label3;
		private Label label4;
		private TextBox prefixBox;
		private TextBox sufixBox;
		private TextBox indexBox;
		private RadioButton useDNSButton;
		private RadioButton createNamesButton;
		private Button clearButton;
		private Button genNamesButton;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public KerberosCompObjects(ref Button nextButton)
		{
			InitializeComponent();
			// A missing value keeps its default.
			try
			{
				// The GetValue defaults keep the designer values when a value is missing: empty
				// prefix and suffix, start "1", and the name-based choice unless the stored scheme
				// is exactly "CREATE".
				RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\MivoVik\MPScanner");
				if (key != null)
				{
					prefixBox.Text = key.GetValue("kerbPrefix", "").ToString();
					sufixBox.Text = key.GetValue("kerbSuffix", "").ToString();
					indexBox.Text = key.GetValue("kerbIndex", indexBox.Text).ToString();
					createNamesButton.Checked = key.GetValue("kerbNameScheme", "").ToString() == "CREATE";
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
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.prefixBox = new System.Windows.Forms.TextBox();
			this.sufixBox = new System.Windows.Forms.TextBox();
			this.indexBox = new System.Windows.Forms.TextBox();
			this.useDNSButton = new System.Windows.Forms.RadioButton();
			this.createNamesButton = new System.Windows.Forms.RadioButton();
			this.clearButton = new System.Windows.Forms.Button();
			this.genNamesButton = new System.Windows.Forms.Button();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// iLOListName
			// 
			this.iLOListName.CheckBoxes = true;
			this.iLOListName.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.columnHeader1,
			this.columnHeader2,
			this.columnHeader3,
			this.columnHeader4});
			this.iLOListName.FullRowSelect = true;
			this.iLOListName.GridLines = true;
			this.iLOListName.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.iLOListName.LabelEdit = true;
			this.iLOListName.Location = new System.Drawing.Point(8, 8);
			this.iLOListName.MultiSelect = false;
			this.iLOListName.Name = "iLOListName";
			this.iLOListName.Size = new System.Drawing.Size(568, 256);
			this.iLOListName.TabIndex = 0;
			this.iLOListName.UseCompatibleStateImageBehavior = false;
			this.iLOListName.View = System.Windows.Forms.View.Details;
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Object Name";
			this.columnHeader1.Width = 175;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Network Address";
			this.columnHeader2.Width = 107;
			// 
			// columnHeader3
			// 
			this.columnHeader3.Text = "Product";
			this.columnHeader3.Width = 66;
			// 
			// columnHeader4
			// 
			this.columnHeader4.Text = "iLO Name";
			this.columnHeader4.Width = 196;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Controls.Add(this.prefixBox);
			this.groupBox1.Controls.Add(this.label2);
			this.groupBox1.Controls.Add(this.sufixBox);
			this.groupBox1.Controls.Add(this.useDNSButton);
			this.groupBox1.Controls.Add(this.createNamesButton);
			this.groupBox1.Controls.Add(this.label3);
			this.groupBox1.Controls.Add(this.indexBox);
			this.groupBox1.Location = new System.Drawing.Point(8, 272);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(336, 128);
			this.groupBox1.TabIndex = 1;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Create Computer Object Names";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(16, 20);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(40, 23);
			this.label1.TabIndex = 0;
			this.label1.Text = "Prefix";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// prefixBox
			// 
			this.prefixBox.Location = new System.Drawing.Point(56, 21);
			this.prefixBox.Name = "prefixBox";
			this.prefixBox.Size = new System.Drawing.Size(100, 20);
			this.prefixBox.TabIndex = 1;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(176, 20);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(40, 23);
			this.label2.TabIndex = 2;
			this.label2.Text = "Suffix";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// sufixBox
			// 
			this.sufixBox.Location = new System.Drawing.Point(216, 21);
			this.sufixBox.Name = "sufixBox";
			this.sufixBox.Size = new System.Drawing.Size(100, 20);
			this.sufixBox.TabIndex = 3;
			// 
			// useDNSButton
			// 
			this.useDNSButton.Checked = true;
			this.useDNSButton.Location = new System.Drawing.Point(16, 52);
			this.useDNSButton.Name = "useDNSButton";
			this.useDNSButton.Size = new System.Drawing.Size(184, 24);
			this.useDNSButton.TabIndex = 4;
			this.useDNSButton.TabStop = true;
			this.useDNSButton.Text = "Use iLO Names";
			// 
			// createNamesButton
			// 
			this.createNamesButton.Location = new System.Drawing.Point(16, 80);
			this.createNamesButton.Name = "createNamesButton";
			this.createNamesButton.Size = new System.Drawing.Size(184, 24);
			this.createNamesButton.TabIndex = 5;
			this.createNamesButton.Text = "Create Name Using Index";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(208, 80);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(40, 24);
			this.label3.TabIndex = 6;
			this.label3.Text = "Start";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// indexBox
			// 
			this.indexBox.Location = new System.Drawing.Point(256, 82);
			this.indexBox.Name = "indexBox";
			this.indexBox.Size = new System.Drawing.Size(48, 20);
			this.indexBox.TabIndex = 7;
			this.indexBox.Text = "1";
			this.indexBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.indexBox_KeyPress);
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(352, 272);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(224, 72);
			this.label4.TabIndex = 4;
			this.label4.Text = "Each checked management processor gets a computer object with this name in the next step. " +
				"Nothing is done to the directory here; names can be created, edited and cleared until you click \"Next\".";
			// 
			// clearButton
			// 
			this.clearButton.Location = new System.Drawing.Point(352, 353);
			this.clearButton.Name = "clearButton";
			this.clearButton.Size = new System.Drawing.Size(96, 23);
			this.clearButton.TabIndex = 2;
			this.clearButton.Text = "Clear Names";
			this.clearButton.Click += new System.EventHandler(this.clearButton_Click);
			// 
			// genNamesButton
			// 
			this.genNamesButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.genNamesButton.Location = new System.Drawing.Point(463, 353);
			this.genNamesButton.Name = "genNamesButton";
			this.genNamesButton.Size = new System.Drawing.Size(112, 23);
			this.genNamesButton.TabIndex = 3;
			this.genNamesButton.Text = "Create Names";
			this.genNamesButton.Click += new System.EventHandler(this.genNamesButton_Click);
			// 
			// KerberosCompObjects
			// 
			this.Controls.Add(this.iLOListName);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.clearButton);
			this.Controls.Add(this.genNamesButton);
			this.Name = "KerberosCompObjects";
			this.Size = new System.Drawing.Size(584, 448);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		private void genNamesButton_Click(object sender, System.EventArgs e)
		{
			LatchSettings();
			int index = 0;
			try
			{
				// Text that is empty or too large for an int throws and is caught, so numbering
				// then starts at 0.
				index = Convert.ToInt32(indexBox.Text, 10);
			}
			catch
			{
			}

			foreach (ListViewItem lvi in iLOListName.Items)
			{
				if (lvi.Checked)
				{
					// Only checked rows use up a number. With prefix "mp", suffix "-k", start 7
					// and the first and third of three rows checked, those rows become "mp7-k" and
					// "mp8-k".
					if (createNamesButton.Checked)
					{
						lvi.Text = prefixBox.Text + index.ToString() + sufixBox.Text;
						index++;
					}
					else
					{
						// A row without an iLO name falls back to its network address.
						lvi.Text = prefixBox.Text + (lvi.SubItems[3].Text.Length == 0 ? lvi.SubItems[1].Text : lvi.SubItems[3].Text) + sufixBox.Text;
					}
				}
			}
		}

		private void clearButton_Click(object sender, System.EventArgs e)
		{
			// Unlike the naming routine, this clears unchecked rows too.
			foreach (ListViewItem lvi in iLOListName.Items)
			{
				lvi.Text = "";
			}
		}

		private void LatchSettings()
		{
			try
			{
				// CreateSubKey opens the key or creates the whole path. Only
				// UnauthorizedAccessException is swallowed, so any other failure stops the click
				// before any names are created.
				RegistryKey subKey = Registry.LocalMachine.CreateSubKey(@"Software\MivoVik\MPScanner");
				subKey.SetValue("kerbPrefix", prefixBox.Text);
				subKey.SetValue("kerbSuffix", sufixBox.Text);
				subKey.SetValue("kerbIndex", indexBox.Text);
				subKey.SetValue("kerbNameScheme", createNamesButton.Checked ? "CREATE" : "DNS");
				subKey.Close();
			}
			catch (UnauthorizedAccessException)
			{
				// be silent
			}
		}

		private void indexBox_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// only allow numbers to be typed into the box
			if (!Char.IsNumber(e.KeyChar) && e.KeyChar != '\b')
			{
				// Backspace is let through so the box can still be edited, and setting Handled
				// drops every other non-digit keystroke.
				e.Handled = true;
			}
		}

		/// <summary>
		/// Returns the title of the page, with appropriate sizing and punctuation.
		/// </summary>
		public string title
		{
			get
			{
				return "Name the computer objects";
			}
		}

		/// <summary>
		/// Returns a description of the page, with appropriate sizing.
		/// </summary>
		public string description
		{
			get
			{
				return "Computer objects will be created in the directory using the names you specify for these management processors.";
			}
		}
	}
}
