using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace SchemaExtender
{
	/// <summary>
	/// First page of the wizard. It covers the header area as well, and lists the schema
	/// definition files shipped beside the program for the user to choose from.
	/// </summary>
	public class Welcome : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.Panel bannerPanel;
		private System.Windows.Forms.Label bannerLabel;
		private System.Windows.Forms.Label welcomeLabel;
		private System.Windows.Forms.Label introLabel;
		private System.Windows.Forms.Label filesLabel;
		private System.Windows.Forms.CheckedListBox fileList;
		private System.Windows.Forms.Label continueLabel;
		/// <summary>
		/// Full paths of the files in fileList, at the same index.
		/// </summary>
		private string[] files;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public Welcome()
		{
			InitializeComponent();

			// Every definition file beside the program is offered, and all start checked.
			files = Directory.GetFiles(Path.GetDirectoryName(typeof(Welcome).Assembly.Location), "*.xml");
			Array.Sort(files);
			foreach (string file in files)
			{
				fileList.Items.Add(Path.GetFileName(file), true);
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
			this.bannerPanel = new System.Windows.Forms.Panel();
			this.bannerLabel = new System.Windows.Forms.Label();
			this.welcomeLabel = new System.Windows.Forms.Label();
			this.introLabel = new System.Windows.Forms.Label();
			this.filesLabel = new System.Windows.Forms.Label();
			this.fileList = new System.Windows.Forms.CheckedListBox();
			this.continueLabel = new System.Windows.Forms.Label();
			this.bannerPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// bannerPanel
			// 
			this.bannerPanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(102)))));
			this.bannerPanel.Controls.Add(this.bannerLabel);
			this.bannerPanel.Location = new System.Drawing.Point(0, 0);
			this.bannerPanel.Name = "bannerPanel";
			this.bannerPanel.Size = new System.Drawing.Size(164, 384);
			this.bannerPanel.TabIndex = 0;
			// 
			// bannerLabel
			// 
			this.bannerLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.bannerLabel.ForeColor = System.Drawing.Color.White;
			this.bannerLabel.Location = new System.Drawing.Point(12, 24);
			this.bannerLabel.Name = "bannerLabel";
			this.bannerLabel.Size = new System.Drawing.Size(140, 120);
			this.bannerLabel.TabIndex = 0;
			this.bannerLabel.Text = "DRARORO Management Devices Schema Extender";
			// 
			// welcomeLabel
			// 
			this.welcomeLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.welcomeLabel.Location = new System.Drawing.Point(184, 24);
			this.welcomeLabel.Name = "welcomeLabel";
			this.welcomeLabel.Size = new System.Drawing.Size(384, 48);
			this.welcomeLabel.TabIndex = 1;
			this.welcomeLabel.Text = "Welcome to the Management Devices Schema Extender";
			// 
			// introLabel
			// 
			this.introLabel.Location = new System.Drawing.Point(184, 80);
			this.introLabel.Name = "introLabel";
			this.introLabel.Size = new System.Drawing.Size(384, 72);
			this.introLabel.TabIndex = 2;
			this.introLabel.Text = "This wizard adds the attributes and classes of the management devices to the " +
				"schema of your directory, Active Directory or eDirectory, and on Active Directory " +
				"installs how the new objects are displayed. Schema extensions cannot be undone.";
			// 
			// filesLabel
			// 
			this.filesLabel.Location = new System.Drawing.Point(184, 160);
			this.filesLabel.Name = "filesLabel";
			this.filesLabel.Size = new System.Drawing.Size(384, 16);
			this.filesLabel.TabIndex = 3;
			this.filesLabel.Text = "Schema definition files to install:";
			// 
			// fileList
			// 
			this.fileList.CheckOnClick = true;
			this.fileList.Location = new System.Drawing.Point(184, 180);
			this.fileList.Name = "fileList";
			this.fileList.Size = new System.Drawing.Size(384, 124);
			this.fileList.TabIndex = 4;
			// 
			// continueLabel
			// 
			this.continueLabel.Location = new System.Drawing.Point(184, 320);
			this.continueLabel.Name = "continueLabel";
			this.continueLabel.Size = new System.Drawing.Size(384, 48);
			this.continueLabel.TabIndex = 5;
			this.continueLabel.Text = "You need an account that may change the directory's schema. To continue, click Next.";
			// 
			// Welcome
			// 
			this.BackColor = System.Drawing.SystemColors.Window;
			this.Controls.Add(this.continueLabel);
			this.Controls.Add(this.fileList);
			this.Controls.Add(this.filesLabel);
			this.Controls.Add(this.introLabel);
			this.Controls.Add(this.welcomeLabel);
			this.Controls.Add(this.bannerPanel);
			this.Name = "Welcome";
			this.Size = new System.Drawing.Size(584, 384);
			this.bannerPanel.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Returns the full paths of the checked schema definition files.
		/// </summary>
		public string[] GetSelectedFiles()
		{
			string[] selected = new string[fileList.CheckedIndices.Count];
			for (int i = 0; i < selected.Length; i++)
			{
				selected[i] = files[fileList.CheckedIndices[i]];
			}
			return selected;
		}

		/// <summary>
		/// Returns the title of the page, with appropriate sizing and punctuation.
		/// </summary>
		public string title
		{
			get
			{
				return "Welcome";
			}
		}

		/// <summary>
		/// Returns a description of the page, with appropriate sizing.
		/// </summary>
		public string description
		{
			get
			{
				return "Choose the schema definition files to install.";
			}
		}
	}
}
