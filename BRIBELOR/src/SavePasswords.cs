using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;

namespace BRIBELOR
{
	/// <summary>
	/// Warning shown before the found list is exported: the file holds each management
	/// processor's login name and password. The user can turn the warning off; that choice is
	/// kept in the registry and read back by the constructor.
	/// </summary>
	public class SavePasswords : System.Windows.Forms.Form
	{
		private System.Windows.Forms.PictureBox warningIcon;
		private System.Windows.Forms.Label messageLabel;
		private System.Windows.Forms.CheckBox dontShowBox;
		private System.Windows.Forms.Button okButton;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private bool skipWarning = false;

		public SavePasswords()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			try
			{
				RegistryKey applicationKey = Registry.LocalMachine.OpenSubKey(@"Software\MivoVik\MPScanner");
				if (applicationKey != null)
				{
					skipWarning = applicationKey.GetValue("skipPasswordsWarning", "").ToString() == "1";
					applicationKey.Close();
				}
			}
			catch
			{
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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.warningIcon = new System.Windows.Forms.PictureBox();
			this.messageLabel = new System.Windows.Forms.Label();
			this.dontShowBox = new System.Windows.Forms.CheckBox();
			this.okButton = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.warningIcon)).BeginInit();
			this.SuspendLayout();
			// 
			// warningIcon
			// 
			this.warningIcon.Image = System.Drawing.SystemIcons.Warning.ToBitmap();
			this.warningIcon.Location = new System.Drawing.Point(16, 16);
			this.warningIcon.Name = "warningIcon";
			this.warningIcon.Size = new System.Drawing.Size(32, 32);
			this.warningIcon.TabIndex = 0;
			this.warningIcon.TabStop = false;
			// 
			// messageLabel
			// 
			this.messageLabel.Location = new System.Drawing.Point(64, 16);
			this.messageLabel.Name = "messageLabel";
			this.messageLabel.Size = new System.Drawing.Size(312, 56);
			this.messageLabel.TabIndex = 1;
			this.messageLabel.Text = "The exported list holds the login name and password of each management " +
				"processor in plain text. Keep the file where only trusted users can read it.";
			// 
			// dontShowBox
			// 
			this.dontShowBox.Location = new System.Drawing.Point(64, 84);
			this.dontShowBox.Name = "dontShowBox";
			this.dontShowBox.Size = new System.Drawing.Size(224, 24);
			this.dontShowBox.TabIndex = 2;
			this.dontShowBox.Text = "Do not show this warning again";
			// 
			// okButton
			// 
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(301, 84);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 3;
			this.okButton.Text = "OK";
			// 
			// SavePasswords
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.okButton;
			this.ClientSize = new System.Drawing.Size(392, 120);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.dontShowBox);
			this.Controls.Add(this.messageLabel);
			this.Controls.Add(this.warningIcon);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SavePasswords";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Export holds passwords";
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.SavePasswords_FormClosed);
			((System.ComponentModel.ISupportInitialize)(this.warningIcon)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// True when the user chose not to see this warning again.
		/// </summary>
		public bool SkipWarning
		{
			get
			{
				return skipWarning;
			}
		}

		// The choice counts however the dialog is closed.
		private void SavePasswords_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
		{
			if (!dontShowBox.Checked)
			{
				return;
			}

			skipWarning = true;
			try
			{
				RegistryKey applicationKey = Registry.LocalMachine.CreateSubKey(@"Software\MivoVik\MPScanner");
				applicationKey.SetValue("skipPasswordsWarning", "1");
				applicationKey.Close();
			}
			catch
			{
			}
		}
	}
}
