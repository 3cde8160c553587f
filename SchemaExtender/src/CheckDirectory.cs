using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SchemaExtender
{
	/// <summary>
	/// Wizard page that tells what the directory and the login need before the schema is
	/// extended. It only informs; the install checks the server, port and login itself.
	/// </summary>
	public class CheckDirectory : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.Label adLabel;
		private System.Windows.Forms.Label adText;
		private System.Windows.Forms.Label edLabel;
		private System.Windows.Forms.Label edText;
		private System.Windows.Forms.Label note;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public CheckDirectory()
		{
			// This call is required by the Windows.Forms Designer.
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
			this.adLabel = new System.Windows.Forms.Label();
			this.adText = new System.Windows.Forms.Label();
			this.edLabel = new System.Windows.Forms.Label();
			this.edText = new System.Windows.Forms.Label();
			this.note = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// adLabel
			// 
			this.adLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.adLabel.Location = new System.Drawing.Point(8, 8);
			this.adLabel.Name = "adLabel";
			this.adLabel.Size = new System.Drawing.Size(560, 16);
			this.adLabel.TabIndex = 0;
			this.adLabel.Text = "Active Directory";
			// 
			// adText
			// 
			this.adText.Location = new System.Drawing.Point(16, 28);
			this.adText.Name = "adText";
			this.adText.Size = new System.Drawing.Size(552, 168);
			this.adText.TabIndex = 1;
			this.adText.Text = "- Name the domain controller that holds the schema operations master role. The " +
				"schema is changed there and replicates to the other domain controllers.\r\n\r\n" +
				"- It must allow schema updates. On Windows 2000, check \"The Schema may be modified " +
				"on this Domain Controller\" in the Operations Master dialog of the Active Directory " +
				"Schema snap-in.\r\n\r\n" +
				"- It must answer ping (run this wizard as an administrator) and its LDAP port: 636 " +
				"with SSL (its certificate must carry the name you give), 389 without.\r\n\r\n" +
				"- The login must belong to Schema Admins, to add the attributes and classes, and to " +
				"Enterprise Admins, to add the display specifiers in the configuration partition.";
			// 
			// edLabel
			// 
			this.edLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.edLabel.Location = new System.Drawing.Point(8, 200);
			this.edLabel.Name = "edLabel";
			this.edLabel.Size = new System.Drawing.Size(560, 16);
			this.edLabel.TabIndex = 2;
			this.edLabel.Text = "eDirectory";
			// 
			// edText
			// 
			this.edText.Location = new System.Drawing.Point(16, 220);
			this.edText.Name = "edText";
			this.edText.Size = new System.Drawing.Size(552, 48);
			this.edText.TabIndex = 3;
			this.edText.Text = "- A Java runtime 1.x, installed and on the PATH, runs the eDirectory schema installer.\r\n\r\n" +
				"- The login must have the right to change the tree's schema, such as the tree's admin.";
			// 
			// note
			// 
			this.note.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.note.Location = new System.Drawing.Point(8, 280);
			this.note.Name = "note";
			this.note.Size = new System.Drawing.Size(560, 32);
			this.note.TabIndex = 4;
			this.note.Text = "Attributes and classes added to a schema cannot be removed. Back up the directory " +
				"first, or try the extension on a test directory.";
			// 
			// CheckDirectory
			// 
			this.Controls.Add(this.note);
			this.Controls.Add(this.edText);
			this.Controls.Add(this.edLabel);
			this.Controls.Add(this.adText);
			this.Controls.Add(this.adLabel);
			this.Name = "CheckDirectory";
			this.Size = new System.Drawing.Size(584, 320);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Returns the title of the page, with appropriate sizing and punctuation.
		/// </summary>
		public string title
		{
			get
			{
				return "Check the Directory";
			}
		}

		/// <summary>
		/// Returns a description of the page, with appropriate sizing.
		/// </summary>
		public string description
		{
			get
			{
				return "Make sure the directory and your login are ready before the schema is extended.";
			}
		}
	}
}
