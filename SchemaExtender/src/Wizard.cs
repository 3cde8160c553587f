/*
 * Runs the schema extender as a step-by-step wizard, where each step is a panel placed on this
 * form and only one is shown at a time. The Next and Back handlers find the current step by
 * checking which panel is Visible, then swap panels and copy that panel's title and description
 * into the header labels. The order is Welcome, CheckDirectory, SchemaPreview, DirectorySetup, and
 * then either Results or ResultsNDS. On the last step, the files chosen on Welcome and the
 * connection settings from DirectorySetup are handed to the chosen results panel, along with a
 * callback that unlocks the buttons again.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.DirectoryServices;

namespace SchemaExtender
{
		/// <summary>
		/// Callback with no arguments, handed to a results panel's StartUpdate so the wizard can
		/// re-enable its buttons.
		/// </summary>
		public delegate void FinishedUpdateD();

	public class Wizard : System.Windows.Forms.Form
	{
		#region Layout variables
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Label headerArea;
		private System.Windows.Forms.GroupBox headerDivider;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Button nextButton;
		private System.Windows.Forms.Button backButton;
		private System.Windows.Forms.Label titleLabel;
		private System.Windows.Forms.Label descriptionLabel;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.GroupBox groupBox4;
		private System.Windows.Forms.GroupBox groupBox5;
		#endregion
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// The step panels; whichever one is Visible is the current step.
		/// </summary>
		private Welcome wl;
		private CheckDirectory cd;
		public DirectorySetup ds;
		public SchemaPreview sp;
		public Results rs;
		public ResultsNDS rn;

		public Wizard()
		{
			
			InitializeComponent();


		}
		[STAThread]
		static void Main() 
		{
			// Turns off the WinForms check that throws when a control is used from a thread other
			// than the one that created it.
			Control.CheckForIllegalCrossThreadCalls = false;

			Application.Run(new Wizard());
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Wizard));
			this.headerArea = new System.Windows.Forms.Label();
			this.cancelButton = new System.Windows.Forms.Button();
			this.nextButton = new System.Windows.Forms.Button();
			this.backButton = new System.Windows.Forms.Button();
			this.headerDivider = new System.Windows.Forms.GroupBox();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.groupBox4 = new System.Windows.Forms.GroupBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.groupBox5 = new System.Windows.Forms.GroupBox();
			this.titleLabel = new System.Windows.Forms.Label();
			this.descriptionLabel = new System.Windows.Forms.Label();
			this.headerDivider.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.SuspendLayout();
			// 
			// headerArea
			// 
			this.headerArea.BackColor = System.Drawing.SystemColors.Window;
			this.headerArea.Location = new System.Drawing.Point(0, 0);
			this.headerArea.Name = "headerArea";
			this.headerArea.Size = new System.Drawing.Size(584, 64);
			this.headerArea.TabIndex = 0;
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(504, 392);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 1;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// nextButton
			// 
			this.nextButton.Location = new System.Drawing.Point(416, 392);
			this.nextButton.Name = "nextButton";
			this.nextButton.Size = new System.Drawing.Size(75, 23);
			this.nextButton.TabIndex = 2;
			this.nextButton.Text = "Next >";
			this.nextButton.Click += new System.EventHandler(this.nextButton_Click);
			// 
			// backButton
			// 
			this.backButton.Location = new System.Drawing.Point(344, 392);
			this.backButton.Name = "backButton";
			this.backButton.Size = new System.Drawing.Size(75, 23);
			this.backButton.TabIndex = 3;
			this.backButton.Text = "< Back";
			this.backButton.Click += new System.EventHandler(this.backButton_Click);
			// 
			// headerDivider
			// 
			this.headerDivider.Controls.Add(this.groupBox3);
			this.headerDivider.Controls.Add(this.groupBox2);
			this.headerDivider.Location = new System.Drawing.Point(0, 64);
			this.headerDivider.Name = "headerDivider";
			this.headerDivider.Size = new System.Drawing.Size(584, 3);
			this.headerDivider.TabIndex = 4;
			this.headerDivider.TabStop = false;
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this.groupBox4);
			this.groupBox3.Location = new System.Drawing.Point(0, 0);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(368, 3);
			this.groupBox3.TabIndex = 6;
			this.groupBox3.TabStop = false;
			// 
			// groupBox4
			// 
			this.groupBox4.Location = new System.Drawing.Point(0, 0);
			this.groupBox4.Name = "groupBox4";
			this.groupBox4.Size = new System.Drawing.Size(368, 3);
			this.groupBox4.TabIndex = 5;
			this.groupBox4.TabStop = false;
			// 
			// groupBox2
			// 
			this.groupBox2.Location = new System.Drawing.Point(0, 0);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(368, 3);
			this.groupBox2.TabIndex = 5;
			this.groupBox2.TabStop = false;
			// 
			// groupBox5
			// 
			this.groupBox5.Location = new System.Drawing.Point(0, 384);
			this.groupBox5.Name = "groupBox5";
			this.groupBox5.Size = new System.Drawing.Size(584, 3);
			this.groupBox5.TabIndex = 6;
			this.groupBox5.TabStop = false;
			// 
			// titleLabel
			// 
			this.titleLabel.BackColor = System.Drawing.SystemColors.Window;
			this.titleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.titleLabel.Location = new System.Drawing.Point(24, 8);
			this.titleLabel.Name = "titleLabel";
			this.titleLabel.Size = new System.Drawing.Size(440, 23);
			this.titleLabel.TabIndex = 7;
			// 
			// descriptionLabel
			// 
			this.descriptionLabel.BackColor = System.Drawing.SystemColors.Window;
			this.descriptionLabel.Location = new System.Drawing.Point(48, 32);
			this.descriptionLabel.Name = "descriptionLabel";
			this.descriptionLabel.Size = new System.Drawing.Size(416, 23);
			this.descriptionLabel.TabIndex = 8;
			// 
			// Wizard
			// 
			this.AcceptButton = this.nextButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(584, 422);
			this.Controls.Add(this.descriptionLabel);
			this.Controls.Add(this.titleLabel);
			this.Controls.Add(this.groupBox5);
			this.Controls.Add(this.headerDivider);
			this.Controls.Add(this.backButton);
			this.Controls.Add(this.nextButton);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.headerArea);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Wizard";
			this.Text = "DRARORO Management Devices Schema Extender";
			this.Load += new System.EventHandler(this.Wizard_Load);
			this.headerDivider.ResumeLayout(false);
			this.groupBox3.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Only Welcome stays visible, at the header's origin; every other panel is hidden and
		/// placed at the divider, just below the header.
		/// </summary>
		private void Wizard_Load(object sender, System.EventArgs e)
		{
			wl = new Welcome();
			wl.Parent = this;
			wl.Location = headerArea.Location;
			wl.BringToFront();
			
			cd = new CheckDirectory();
			cd.Parent = this;
			cd.Location = headerDivider.Location;
			cd.Hide();

			sp = new SchemaPreview();
			sp.Parent = this;
			sp.Location = headerDivider.Location;
			sp.Hide();

			ds = new DirectorySetup();
			ds.Parent = this;
			ds.Location = headerDivider.Location;
			ds.Hide();
			
			rs = new Results();
			rs.Parent = this;
			rs.Location = headerDivider.Location;
			rs.Hide();

			rn = new ResultsNDS();
			rn.Parent = this;
			rn.Location = headerDivider.Location;
			rn.Hide();
			
			backButton.Enabled = false;
		}

		/// <summary>
		/// Passed to StartUpdate through a FinishedUpdateD and re-enables Back and Cancel when it
		/// is invoked; Next stays disabled.
		/// </summary>
		private void FinishedUpdate() {
			backButton.Enabled = true;
			cancelButton.Enabled = true;
		}

		private void nextButton_Click(object sender, System.EventArgs e)
		{
			
			if(wl.Visible == true)
			{
				// Passes the selected files to the preview before Welcome is hidden.
				sp.SetXMLFiles(wl.GetSelectedFiles());

				
				
				backButton.Enabled = true;
				nextButton.Enabled = true;
				wl.Hide();
				cd.Show();
				titleLabel.Text=cd.title;
				descriptionLabel.Text=cd.description;
				
			}
			else if(cd.Visible == true)
			{
				cd.Hide();
				sp.Show();
				titleLabel.Text=sp.title;
				descriptionLabel.Text=sp.description;
			}
			else if(sp.Visible == true)
			{
				sp.Hide();
				ds.Show();
				nextButton.Text = "Install";
				titleLabel.Text=ds.title;
				descriptionLabel.Text=ds.description;
			}
			
			else if(ds.Visible == true)
			{

				FinishedUpdateD finishedUpdate;
				finishedUpdate = new FinishedUpdateD(FinishedUpdate);
				// Locks every button while the update starts; Cancel is relabelled Finish for when
				// FinishedUpdate unlocks it.
				nextButton.Enabled = false;
				backButton.Enabled = false;
				cancelButton.Enabled = false;
				cancelButton.Text = "Finish";
				


				// Called before the panel is hidden and before its fields are read below.
				ds.LatchSettings();
				ds.Hide();
				
				
				
				// Both branches pass the same arguments; only the panel that receives them
				// differs, chosen by edButton.
				if(ds.edButton.Checked == false)
				{
					rs.Show();
					titleLabel.Text=rs.title;
					descriptionLabel.Text=rs.description;
					rs.StartUpdate(wl.GetSelectedFiles(), ds.serverName.Text, ds.port.Text, ds.useSSL.Checked, ds.loginName.Text, ds.password.Text,finishedUpdate);
				}
				else
				{
					rn.Show();
					titleLabel.Text=rn.title;
					descriptionLabel.Text=rn.description;
					rn.StartUpdate(wl.GetSelectedFiles(), ds.serverName.Text, ds.port.Text, ds.useSSL.Checked, ds.loginName.Text, ds.password.Text,finishedUpdate);
				}
			}
		}

		/// <summary>
		/// Walks the same panel order backwards; from either results panel it returns to
		/// DirectorySetup and restores the Cancel label.
		/// </summary>
		private void backButton_Click(object sender, System.EventArgs e)
		{
			if(cd.Visible == true)
			{
				// Back is disabled again on the first step, as in Wizard_Load.
				backButton.Enabled = false;
				wl.Show();
				cd.Hide();
			}
			else if(sp.Visible == true)
			{
				cd.Show();
				sp.Hide();
				titleLabel.Text=cd.title;
				descriptionLabel.Text=cd.description;
			}
			else if(ds.Visible == true)
			{
				sp.Show();
				ds.Hide();
				
				nextButton.Text = "Next";
				titleLabel.Text=sp.title;
				descriptionLabel.Text=sp.description;
			}
			else if(rs.Visible == true)
			{
				backButton.Enabled = true;
				nextButton.Enabled = true;
				ds.Show();
				rs.Hide();
				titleLabel.Text=ds.title;
				descriptionLabel.Text=ds.description;
				cancelButton.Text = "Cancel";
			}
			else if(rn.Visible == true)
			{
				backButton.Enabled = true;
				nextButton.Enabled = true;
				ds.Show();
				rn.Hide();
				titleLabel.Text=ds.title;
				descriptionLabel.Text=ds.description;
				cancelButton.Text = "Cancel";
			}
		}

		/// <summary>
		/// Exits the whole application, whether the button reads Cancel or Finish.
		/// </summary>
		private void cancelButton_Click(object sender, System.EventArgs e)
		{
			Application.Exit();
		}
	}
}
