/*
 * Reads a CA certificate file, turns it into one PEM block, and sends it to the processor of each
 * checked row on a worker thread. The import click handler parses the file first and shows an
 * error on failure. On success it saves the path to the registry, disables the import, back and
 * next buttons, and starts Import. Import connects with each row's address, login and password,
 * writes the outcome into column 4, steps the progress bar, and turns the buttons back on when it
 * ends. The pemCertificate field carries the certificate from the click handler to the thread.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using Microsoft.Win32;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace BRIBELOR
{
	/// <summary>
	/// Imports the directory server's CA certificate into the checked management processors.
	/// Column 0 holds the network address, 1 the iLO name, 2 the product, 3 the certificate
	/// status found by the scan, 4 the result, 5 and 6 the login and password.
	/// </summary>
	public class LDAPCACertImport : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.Label statusBar;
		private System.Windows.Forms.ProgressBar progressBar;
		private System.Windows.Forms.Button importButton;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private Button backButton;
		private Button nextButton;
		public ListView ldapCACertImportList;
		private ColumnHeader addressColumn;
		private ColumnHeader nameColumn;
		private ColumnHeader mpColumn;
		private ColumnHeader certColumn;
		private ColumnHeader resultsColumn;
		private Label label1;
		private TextBox certFile;
		private Button browseButton;
		private OpenFileDialog certFileDialog;
		private System.Windows.Forms.HelpProvider helpProviderDir;
		/// <summary>
		/// Set by importButton_Click before the worker thread starts; Import only reads it.
		/// </summary>
		private string pemCertificate;

		public LDAPCACertImport(ref Button backButton, ref Button nextButton)
		{
			this.backButton = backButton;
			this.nextButton = nextButton;
			InitializeComponent();

			try
			{
				RegistryKey local = Registry.LocalMachine;
				RegistryKey key = local.OpenSubKey(@"Software\MivoVik\MPScanner");
				if (key != null)
				{
					// If the ldapCACertFile value is absent, GetValue returns null, ToString
					// throws, and the empty catch leaves the box blank.
					certFile.Text = key.GetValue("ldapCACertFile").ToString();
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
			this.importButton = new System.Windows.Forms.Button();
			this.statusBar = new System.Windows.Forms.Label();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.ldapCACertImportList = new System.Windows.Forms.ListView();
			this.addressColumn = new System.Windows.Forms.ColumnHeader();
			this.nameColumn = new System.Windows.Forms.ColumnHeader();
			this.mpColumn = new System.Windows.Forms.ColumnHeader();
			this.certColumn = new System.Windows.Forms.ColumnHeader();
			this.resultsColumn = new System.Windows.Forms.ColumnHeader();
			this.label1 = new System.Windows.Forms.Label();
			this.certFile = new System.Windows.Forms.TextBox();
			this.browseButton = new System.Windows.Forms.Button();
			this.certFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.helpProviderDir = new System.Windows.Forms.HelpProvider();
			this.SuspendLayout();
			// 
			// importButton
			// 
			this.importButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.helpProviderDir.SetHelpString(this.importButton, "When this button is pressed, the certificate file above is imported into each checked management processor.");
			this.importButton.Location = new System.Drawing.Point(463, 353);
			this.importButton.Name = "importButton";
			this.helpProviderDir.SetShowHelp(this.importButton, true);
			this.importButton.Size = new System.Drawing.Size(112, 23);
			this.importButton.TabIndex = 3;
			this.importButton.Text = "Import";
			this.importButton.Click += new System.EventHandler(this.importButton_Click);
			// 
			// statusBar
			// 
			this.statusBar.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.statusBar.Location = new System.Drawing.Point(8, 408);
			this.statusBar.Name = "statusBar";
			this.statusBar.Size = new System.Drawing.Size(568, 32);
			this.statusBar.TabIndex = 5;
			// 
			// progressBar
			// 
			this.progressBar.Location = new System.Drawing.Point(8, 392);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(568, 16);
			this.progressBar.TabIndex = 4;
			// 
			// ldapCACertImportList
			// 
			this.ldapCACertImportList.CheckBoxes = true;
			this.ldapCACertImportList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.addressColumn,
			this.nameColumn,
			this.mpColumn,
			this.certColumn,
			this.resultsColumn});
			this.ldapCACertImportList.FullRowSelect = true;
			this.ldapCACertImportList.GridLines = true;
			this.ldapCACertImportList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.ldapCACertImportList.Location = new System.Drawing.Point(8, 8);
			this.ldapCACertImportList.MultiSelect = false;
			this.ldapCACertImportList.Name = "ldapCACertImportList";
			this.ldapCACertImportList.Size = new System.Drawing.Size(568, 300);
			this.ldapCACertImportList.TabIndex = 0;
			this.ldapCACertImportList.UseCompatibleStateImageBehavior = false;
			this.ldapCACertImportList.View = System.Windows.Forms.View.Details;
			// 
			// addressColumn
			// 
			this.addressColumn.Text = "Network Address";
			this.addressColumn.Width = 110;
			// 
			// nameColumn
			// 
			this.nameColumn.Text = "iLO Name";
			this.nameColumn.Width = 100;
			// 
			// mpColumn
			// 
			this.mpColumn.Text = "Product";
			this.mpColumn.Width = 60;
			// 
			// certColumn
			// 
			this.certColumn.Text = "CA Certificate";
			this.certColumn.Width = 90;
			// 
			// resultsColumn
			// 
			this.resultsColumn.Text = "Results";
			this.resultsColumn.Width = 186;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 325);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(96, 20);
			this.label1.TabIndex = 6;
			this.label1.Text = "Certificate File";
			// 
			// certFile
			// 
			this.helpProviderDir.SetHelpString(this.certFile, "The CA certificate of the directory server, as a PEM or DER file.");
			this.certFile.Location = new System.Drawing.Point(104, 322);
			this.certFile.Name = "certFile";
			this.helpProviderDir.SetShowHelp(this.certFile, true);
			this.certFile.Size = new System.Drawing.Size(352, 20);
			this.certFile.TabIndex = 1;
			// 
			// browseButton
			// 
			this.browseButton.Location = new System.Drawing.Point(463, 321);
			this.browseButton.Name = "browseButton";
			this.browseButton.Size = new System.Drawing.Size(112, 23);
			this.browseButton.TabIndex = 2;
			this.browseButton.Text = "Browse...";
			this.browseButton.Click += new System.EventHandler(this.browseButton_Click);
			// 
			// certFileDialog
			// 
			this.certFileDialog.Filter = "Certificate files (*.pem;*.crt;*.cer;*.der)|*.pem;*.crt;*.cer;*.der|All files (*.*)|*.*";
			this.certFileDialog.Title = "Choose the CA certificate";
			// 
			// LDAPCACertImport
			// 
			this.Controls.Add(this.browseButton);
			this.Controls.Add(this.certFile);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.ldapCACertImportList);
			this.Controls.Add(this.progressBar);
			this.Controls.Add(this.statusBar);
			this.Controls.Add(this.importButton);
			this.Name = "LDAPCACertImport";
			this.Size = new System.Drawing.Size(584, 448);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// This writes the certificate file name under HKLM\Software\MivoVik\MPScanner, where the
		/// constructor reads it back.
		/// </summary>
		private void LatchSettings()
		{
			try
			{
				RegistryKey local = Registry.LocalMachine;
				// The key is opened writable so that CreateSubKey below can add MivoVik under it.
				RegistryKey hp = local.OpenSubKey("Software", true);
				RegistryKey hpsim = hp.CreateSubKey(@"MivoVik");
				RegistryKey subKey = hpsim.CreateSubKey(@"MPScanner");
				subKey.SetValue("ldapCACertFile", certFile.Text);
				subKey.Close();
			}
			catch (UnauthorizedAccessException)
			{
				// be silent
			}
		}

		/// <summary>
		/// A PEM file gives its first certificate block as it is. Any other file is read as DER
		/// and written out as PEM, 64 base64 characters a line.
		/// </summary>
		private static string ReadCertificate(string path)
		{
			string text = File.ReadAllText(path);
			int begin = text.IndexOf("-----BEGIN CERTIFICATE-----");
			// Math.Max keeps the search start valid when there is no BEGIN marker: begin is -1, so
			// the search starts at 0.
			int end = text.IndexOf("-----END CERTIFICATE-----", Math.Max(begin, 0));
			if (begin >= 0 && end > begin)
			{
				// The length runs through the END marker, so the block returned includes both
				// markers.
				return text.Substring(begin, end - begin + "-----END CERTIFICATE-----".Length);
			}
			// A file without both markers in order is parsed as DER; a parse failure reaches
			// importButton_Click, which reports it.
			X509Certificate2 cert = new X509Certificate2(File.ReadAllBytes(path));
			// Example: 1000 raw bytes give 1336 base64 characters, so 20 lines of 64 and one of
			// 56. TrimEnd drops the break left after a final full line.
			return "-----BEGIN CERTIFICATE-----\r\n" + Regex.Replace(Convert.ToBase64String(cert.RawData), ".{64}", "$0\r\n").TrimEnd() + "\r\n-----END CERTIFICATE-----";
		}

		private void Import()
		{
			progressBar.Value = 0;
			try
			{
				progressBar.Step = 1;
				// With no rows checked, Maximum stays 1 so the bar is never given a zero range.
				progressBar.Maximum = Math.Max(1, ldapCACertImportList.CheckedItems.Count);
				foreach (ListViewItem i in ldapCACertImportList.Items)
				{
					if (!i.Checked)
					{
						continue;
					}
					try
					{
						statusBar.Text = "Importing the certificate into " + i.SubItems[0].Text + ".";
						// Columns 0, 5 and 6 give the address, login and password. The using block
						// disposes the connection even when the import throws.
						using (RemoteXML remoteXML = new RemoteXML(i.SubItems[0].Text, i.SubItems[5].Text, i.SubItems[6].Text))
						{
							remoteXML.ImportLDAPCACertificate(pemCertificate);
						}
						i.SubItems[4].Text = "Imported.";
					}
					catch (Exception e)
					{
						// A failing row is recorded in its own Results cell and the loop goes on
						// to the next checked row.
						statusBar.Text = i.SubItems[0].Text + ": " + e.Message;
						System.Diagnostics.Trace.WriteLine(statusBar.Text);
						i.SubItems[4].Text = "ERROR: " + e.Message;
					}
					finally
					{
						// The step is taken on success and failure alike, so the bar reaches
						// Maximum after the last checked row.
						progressBar.PerformStep();
					}
				}
			}
			finally
			{
				// The outer finally turns the buttons back on even if something outside the
				// per-row handler throws.
				statusBar.Text = "Done";
				importButton.Enabled = true;
				nextButton.Enabled = true;
				backButton.Enabled = true;
			}
		}

		private void browseButton_Click(object sender, System.EventArgs e)
		{
			if (certFileDialog.ShowDialog(this) == DialogResult.OK)
			{
				certFile.Text = certFileDialog.FileName;
			}
		}

		private void importButton_Click(object sender, System.EventArgs e)
		{
			try
			{
				// The file is parsed before anything is disabled, so an unreadable file leaves the
				// page unchanged.
				pemCertificate = ReadCertificate(certFile.Text);
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, "\"" + certFile.Text + "\" is not a readable certificate file: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			// The path is saved only once it has parsed as a certificate.
			LatchSettings();
			importButton.Enabled = false;
			nextButton.Enabled = false;
			backButton.Enabled = false;
			Thread t = new Thread(new ThreadStart(Import));
			t.Start();
		}

		/// <summary>
		/// Returns the title of the page, with appropriate sizing and punctuation.
		/// </summary>
		public string title
		{
			get
			{
				return "Import LDAP CA Certificate";
			}
		}

		/// <summary>
		/// Returns a description of the page, with appropriate sizing.
		/// </summary>
		public string description
		{
			get
			{
				return "The CA certificate of the directory server will be imported into the checked management processors, so they can trust its certificate.";
			}
		}
	}
}
