/*
 * Builds the first wizard page from designer code: the constructor lays out a dark banner panel
 * holding its own title label on the left and four text labels on the right, and Dispose releases
 * the designer container before the base control. The title and description properties return
 * fixed strings and keep no state.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace BRIBELOR
{
	/// <summary>
	/// First page of the wizard. It covers the header area as well, so it carries its own
	/// title, and tells what the following pages do.
	/// </summary>
	public class Welcome : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// The banner is 164 pixels wide and the page's full 512 pixels tall, so it runs through
		/// the area a header would take.
		/// </summary>
		private System.Windows.Forms.Panel bannerPanel;
		private System.Windows.Forms.Label bannerLabel;
		private System.Windows.Forms.Label welcomeLabel;
		private System.Windows.Forms.Label introLabel;
		private System.Windows.Forms.Label stepsLabel;
		private System.Windows.Forms.Label continueLabel;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public Welcome()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// Nothing in this class assigns components, so it stays null and only the base
				// Dispose does work.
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
			this.stepsLabel = new System.Windows.Forms.Label();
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
			this.bannerPanel.Size = new System.Drawing.Size(164, 512);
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
			this.bannerLabel.Text = "Directories Support for Management Processors";
			// 
			// welcomeLabel
			// 
			this.welcomeLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.welcomeLabel.Location = new System.Drawing.Point(184, 24);
			this.welcomeLabel.Name = "welcomeLabel";
			this.welcomeLabel.Size = new System.Drawing.Size(384, 48);
			this.welcomeLabel.TabIndex = 1;
			this.welcomeLabel.Text = "Welcome to the Directories Support for Management Processors wizard";
			// 
			// introLabel
			// 
			this.introLabel.Location = new System.Drawing.Point(184, 88);
			this.introLabel.Name = "introLabel";
			this.introLabel.Size = new System.Drawing.Size(384, 48);
			this.introLabel.TabIndex = 2;
			this.introLabel.Text = "This wizard prepares the management processors on your network so that users " +
				"can log in to them with their directory accounts. It will:";
			// 
			// stepsLabel
			// 
			this.stepsLabel.Location = new System.Drawing.Point(200, 144);
			this.stepsLabel.Name = "stepsLabel";
			this.stepsLabel.Size = new System.Drawing.Size(368, 208);
			this.stepsLabel.TabIndex = 3;
			this.stepsLabel.Text = "- Find the management processors at the network addresses you give: single " +
				"addresses, lists, ranges or wildcards.\r\n\r\n" +
				"- Update their firmware from an image file.\r\n\r\n" +
				"- Configure directory log-in: create and name their objects in the directory " +
				"(extended schema), or set the directory groups and their privileges (default " +
				"schema), or turn directory log-in off.\r\n\r\n" +
				"- Configure Kerberos log-in: create the computer objects in the directory and " +
				"give each processor its keytab.\r\n\r\n" +
				"- Import the directory's CA certificate and run the directory tests.";
			// 
			// continueLabel
			// 
			this.continueLabel.Location = new System.Drawing.Point(184, 440);
			this.continueLabel.Name = "continueLabel";
			this.continueLabel.Size = new System.Drawing.Size(384, 56);
			this.continueLabel.TabIndex = 4;
			this.continueLabel.Text = "You need a login name and password for the management processors, and for the " +
				"directory steps an account that may write to the directory. To continue, click Next.";
			// 
			// Welcome
			// 
			this.BackColor = System.Drawing.SystemColors.Window;
			this.Controls.Add(this.continueLabel);
			this.Controls.Add(this.stepsLabel);
			this.Controls.Add(this.introLabel);
			this.Controls.Add(this.welcomeLabel);
			this.Controls.Add(this.bannerPanel);
			this.Name = "Welcome";
			this.Size = new System.Drawing.Size(584, 512);
			this.bannerPanel.ResumeLayout(false);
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
				return "Finds management processors, updates their firmware and configures their directory and Kerberos log-in.";
			}
		}
	}
}
