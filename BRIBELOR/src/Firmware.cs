/*
 * Update copies the checked rows into an array, asks about each row whose TPM is enabled and
 * records the answer in its Tag, then disables the page and wizard buttons and starts Flash on a
 * new thread. Flash works through that array in order, flashing each row over a session that uses
 * the login and password from columns 6 and 7. It writes the outcome through ResultText and
 * refreshes the firmware column after a success. Its outer finally re-enables every button.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace BRIBELOR
{
	/// <summary>
	/// Flashes a firmware image into the checked management processors. Columns 0 to 4 are shown
	/// (address, type, firmware, TPM status, result); 5 to 13 carry the scan data on, with the
	/// login at 6 and the password at 7.
	/// </summary>
	public class Firmware : System.Windows.Forms.UserControl
	{
		public System.Windows.Forms.ListView firmwareView;
		private System.Windows.Forms.ColumnHeader addressColumn;
		private System.Windows.Forms.ColumnHeader mpColumn;
		private System.Windows.Forms.ColumnHeader versionColumn;
		private System.Windows.Forms.ColumnHeader tpmColumn;
		private System.Windows.Forms.ColumnHeader resultsColumn;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox imageFile;
		private System.Windows.Forms.Button browseButton;
		private System.Windows.Forms.Button updateButton;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ProgressBar progressBar;
		private System.Windows.Forms.Label statusBar;
		private System.Windows.Forms.OpenFileDialog openFileDialog;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private Button backButton;
		private Button nextButton;
		private Button cancelButton;
		/// <summary>
		/// rows and image are filled in by updateButton_Click before the worker starts, so later
		/// changes to the checks or the path text do not affect a running update.
		/// </summary>
		private ListViewItem[] rows;
		private string image;

		// Seconds WaitForReset waits for the reset, and again for the restart.
		private const int maxTime = 120;

		public Firmware(ref Button backButton, ref Button nextButton, ref Button cancelButton)
		{
			this.backButton = backButton;
			this.nextButton = nextButton;
			this.cancelButton = cancelButton;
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
			this.firmwareView = new System.Windows.Forms.ListView();
			this.addressColumn = new System.Windows.Forms.ColumnHeader();
			this.mpColumn = new System.Windows.Forms.ColumnHeader();
			this.versionColumn = new System.Windows.Forms.ColumnHeader();
			this.tpmColumn = new System.Windows.Forms.ColumnHeader();
			this.resultsColumn = new System.Windows.Forms.ColumnHeader();
			this.label1 = new System.Windows.Forms.Label();
			this.imageFile = new System.Windows.Forms.TextBox();
			this.browseButton = new System.Windows.Forms.Button();
			this.updateButton = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.statusBar = new System.Windows.Forms.Label();
			this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.SuspendLayout();
			// 
			// firmwareView
			// 
			this.firmwareView.CheckBoxes = true;
			this.firmwareView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.addressColumn,
			this.mpColumn,
			this.versionColumn,
			this.tpmColumn,
			this.resultsColumn});
			this.firmwareView.FullRowSelect = true;
			this.firmwareView.GridLines = true;
			this.firmwareView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.firmwareView.Location = new System.Drawing.Point(8, 8);
			this.firmwareView.MultiSelect = false;
			this.firmwareView.Name = "firmwareView";
			this.firmwareView.Size = new System.Drawing.Size(568, 296);
			this.firmwareView.TabIndex = 0;
			this.firmwareView.UseCompatibleStateImageBehavior = false;
			this.firmwareView.View = System.Windows.Forms.View.Details;
			// 
			// addressColumn
			// 
			this.addressColumn.Text = "Network Address";
			this.addressColumn.Width = 110;
			// 
			// mpColumn
			// 
			this.mpColumn.Text = "Product";
			this.mpColumn.Width = 60;
			// 
			// versionColumn
			// 
			this.versionColumn.Text = "Firmware";
			this.versionColumn.Width = 60;
			// 
			// tpmColumn
			// 
			this.tpmColumn.Text = "TPM";
			this.tpmColumn.Width = 100;
			// 
			// resultsColumn
			// 
			this.resultsColumn.Text = "Results";
			this.resultsColumn.Width = 230;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 312);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(440, 16);
			this.label1.TabIndex = 1;
			this.label1.Text = "Firmware image file";
			// 
			// imageFile
			// 
			this.imageFile.Location = new System.Drawing.Point(8, 328);
			this.imageFile.Name = "imageFile";
			this.imageFile.Size = new System.Drawing.Size(440, 20);
			this.imageFile.TabIndex = 2;
			// 
			// browseButton
			// 
			this.browseButton.Location = new System.Drawing.Point(463, 326);
			this.browseButton.Name = "browseButton";
			this.browseButton.Size = new System.Drawing.Size(112, 23);
			this.browseButton.TabIndex = 3;
			this.browseButton.Text = "Browse...";
			this.browseButton.Click += new System.EventHandler(this.browseButton_Click);
			// 
			// updateButton
			// 
			this.updateButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.updateButton.Location = new System.Drawing.Point(463, 358);
			this.updateButton.Name = "updateButton";
			this.updateButton.Size = new System.Drawing.Size(112, 23);
			this.updateButton.TabIndex = 4;
			this.updateButton.Text = "Update";
			this.updateButton.Click += new System.EventHandler(this.updateButton_Click);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 356);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(440, 32);
			this.label2.TabIndex = 5;
			this.label2.Text = "Update flashes the image into each checked management processor, which then rese" +
	"ts. Click Next to go on without updating.";
			// 
			// progressBar
			// 
			this.progressBar.Location = new System.Drawing.Point(8, 392);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(568, 16);
			this.progressBar.TabIndex = 6;
			// 
			// statusBar
			// 
			this.statusBar.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.statusBar.Location = new System.Drawing.Point(8, 408);
			this.statusBar.Name = "statusBar";
			this.statusBar.Size = new System.Drawing.Size(568, 32);
			this.statusBar.TabIndex = 7;
			// 
			// openFileDialog
			// 
			this.openFileDialog.Filter = "Firmware images (*.bin)|*.bin|All files (*.*)|*.*";
			this.openFileDialog.Title = "Firmware image file";
			// 
			// Firmware
			// 
			this.Controls.Add(this.statusBar);
			this.Controls.Add(this.progressBar);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.updateButton);
			this.Controls.Add(this.browseButton);
			this.Controls.Add(this.imageFile);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.firmwareView);
			this.Name = "Firmware";
			this.Size = new System.Drawing.Size(584, 448);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		private void browseButton_Click(object sender, System.EventArgs e)
		{
			if (openFileDialog.ShowDialog(this) == DialogResult.OK)
			{
				imageFile.Text = openFileDialog.FileName;
			}
		}

		private void updateButton_Click(object sender, System.EventArgs e)
		{
			// When the path does not name an existing file, nothing on the page is changed and no
			// thread starts.
			if (!File.Exists(imageFile.Text))
			{
				MessageBox.Show(this, "Please choose an existing firmware image file.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			rows = new ListViewItem[firmwareView.CheckedItems.Count];
			firmwareView.CheckedItems.CopyTo(rows, 0);
			// The questions are asked here, before the worker starts. The Tag holds the TPM
			// status passed to UpdateiLOFirmware, or -1 for a processor that is left alone.
			foreach (ListViewItem row in rows)
			{
				// Each row starts at Tag 0 with an empty result. The TPM question is asked only
				// when the TPM column contains "Enabled", a case-sensitive match anywhere in the
				// cell.
				row.SubItems[4].Text = "";
				row.Tag = 0;
				if (row.SubItems[3].Text.IndexOf("Enabled") >= 0)
				{
					DialogResult answer = MessageBox.Show(this, row.Text + ": a Trusted Platform Module is enabled on this server. After a firmware update the server may ask for its TPM recovery key at the next boot.\r\n\r\nUpdate this management processor anyway?", "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
					row.Tag = answer == DialogResult.Yes ? 1 : -1;
				}
			}
			image = imageFile.Text;
			progressBar.Value = 0;
			progressBar.Step = 1;
			// With no checked rows the maximum is 0, and Flash finds nothing to do and only
			// re-enables the buttons.
			progressBar.Maximum = rows.Length;
			updateButton.Enabled = false;
			browseButton.Enabled = false;
			backButton.Enabled = false;
			nextButton.Enabled = false;
			cancelButton.Enabled = false;
			// Flashing and the wait for each reset take minutes, so they run on their own thread.
			Thread t = new Thread(new ThreadStart(Flash));
			t.Start();
		}

		private void Flash()
		{
			try
			{
				foreach (ListViewItem row in rows)
				{
					try
					{
						// A -1 Tag marks a row whose TPM question was answered No. The row still
						// takes a progress step in the finally.
						if ((int)row.Tag < 0)
						{
							row.SubItems[4].Text = "Skipped: TPM enabled.";
							continue;
						}
						statusBar.Text = "Updating " + row.Text + ". This can take several minutes.";
						int result;
						using (RemoteXML xml = new RemoteXML(row.Text, row.SubItems[6].Text, row.SubItems[7].Text))
						{
							// The Tag, 0 or 1, is unboxed and passed as the TPM status, together
							// with maxTime and the product text from column 1. The returned code
							// is shown through ResultText.
							result = xml.UpdateiLOFirmware(image, maxTime, (int)row.Tag, row.SubItems[1].Text);
						}
						row.SubItems[4].Text = ResultText(result);
						if (result == 0)
						{
							// The firmware column shows the version now running. If it cannot be
							// read, the old one stays.
							try
							{
								// The version is read over a new session with the same login. Any
								// exception here is swallowed, so the row still reads Updated.
								row.SubItems[2].Text = new Version(row.Text, row.SubItems[6].Text, row.SubItems[7].Text).FirmwareVersion;
							}
							catch {}
						}
					}
					catch (Exception e)
					{
						// An exception from the session or the flash marks only this row, and the
						// loop continues with the next.
						row.SubItems[4].Text = "ERROR: " + e.Message;
						System.Diagnostics.Trace.WriteLine(row.Text + ": " + e.Message);
					}
					finally
					{
						progressBar.PerformStep();
					}
				}
			}
			finally
			{
				statusBar.Text = "Done";
				updateButton.Enabled = true;
				browseButton.Enabled = true;
				backButton.Enabled = true;
				nextButton.Enabled = true;
				cancelButton.Enabled = true;
			}
		}

		/// <summary>
		/// The codes FlashiLO returns, and those of WaitForReset after a completed flash.
		/// </summary>
		private static string ResultText(int result)
		{
			// Codes not listed here show as "Error" and the number, e.g. -3 gives "Error -3.". The
			// -9 text quotes maxTime, giving "within 120 seconds".
			switch (result)
			{
				case 0:
					return "Updated";
				case 1:
					return "Not updated: a TPM is enabled on the server.";
				case -1:
					return "Image transfer failed.";
				case -2:
					return "Firmware flash failed.";
				case -6:
					return "Insufficient privilege (Configure iLO Settings).";
				case -8:
					return "Login failed.";
				case -9:
					return "Flashed, but no restart within " + maxTime + " seconds.";
				case -10:
					return "Flashed, but the reset could not be watched (ping failed).";
			}
			return "Error " + result + ".";
		}

		/// <summary>
		/// Returns the title of the page, with appropriate sizing and punctuation.
		/// </summary>
		public string title
		{
			get
			{
				return "Update management processor firmware";
			}
		}

		/// <summary>
		/// Returns a description of the page, with appropriate sizing.
		/// </summary>
		public string description
		{
			get
			{
				return "Directory support needs recent firmware. Choose an image and update the checked management processors, or click Next to skip this step.";
			}
		}
	}
}
