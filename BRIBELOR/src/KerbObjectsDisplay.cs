namespace BRIBELOR
{
	using System;
	using System.IO;
	using System.Drawing;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Data;
	using System.Threading;
	using System.Diagnostics;

	//**
	// * KerbSettings
	// * Kerberos settings 
	// */
	public class KerbObjectsDisplay : System.Windows.Forms.UserControl
	{
		private TextWriter logWriter;
		private bool KerberosWindows;
		private string kerberosAddress;
		private string kerberosPort;
		private string kerberosRealm;

		private Dictionary<string, string> kerbDictionary;
		private Dictionary<string, string> scanDictionary;
		private string directoryAddress;
		private string directoryPortValue;
		private string dirLoginName;
		private string dirPassword;
		private string logadcmd;

		private Button nextButton;
		private Button prevButton;
		private System.ComponentModel.IContainer components;
		private TextBox statusBar;
		private HelpProvider helpProvider1;
		private ProgressBar progressBar;
		public ListView iLOListObj;
		private ColumnHeader addressColumn;
		private ColumnHeader nameColumn;
		private ColumnHeader mpColumn;
		private ColumnHeader dnColumn;
		private Button createMPObjects;
		private Button browseDirObj;
		public TextBox containerDN;

		private Label label3;
		private Label label1;
		private ColumnHeader dnsName;

		public Dictionary<string, string> KerberosDictionary
		{
			get
			{
				return kerbDictionary;
			}
		}

		public void Settings(string kerbAdd, string kerbPort, string kerbRealm, string dirAdd, string dirPort, string dirLogin, string dirPwd, Dictionary<string, string> scanDic)
		{
			kerberosAddress = kerbAdd;
			kerberosPort = kerbPort;
			kerberosRealm = kerbRealm;
			directoryAddress = dirAdd;
			directoryPortValue = dirPort;
			dirLoginName = dirLogin;
			dirPassword = dirPwd;
			scanDictionary = scanDic;
		}
		public bool KERBEROSTYPE
		{
			get
			{
				return this.KerberosWindows;
			}
			set
			{
				this.KerberosWindows = value;

			}
		}

		//**
		// * Constructor
		// */
		public KerbObjectsDisplay(ref Button nextButton, ref Button prevButton)
		{
			this.nextButton = nextButton;
			this.prevButton = prevButton;
			InitializeComponent();
			kerbDictionary = new Dictionary<string, string>();
            try
            {
                Microsoft.Win32.RegistryKey keyHP = Microsoft.Win32.Registry.LocalMachine;
                // The container path is kept under HKLM\Software\MivoVik\MPScanner. If the key is
                // absent, the field keeps its designer default.
                using (Microsoft.Win32.RegistryKey keyOpt = keyHP.OpenSubKey(@"Software\MivoVik\MPScanner"))
                if (keyOpt != null)
                {
                    // GetValue returns null when the value is missing, so ToString throws. The
                    // empty catch then leaves the field as it was.
                    containerDN.Text = keyOpt.GetValue("containerDN").ToString();
                }
            }
            catch { }
        }
        /// <summary>
        /// Saves the container DN to the same key the constructor reads, creating the subkeys if
        /// needed. Only a lack of write access (UnauthorizedAccessException, or SecurityException
        /// when the Software key cannot be opened for writing) is swallowed, so a non-admin run
        /// carries on without saving; any other exception reaches the caller.
        /// </summary>
        private void LatchSettings()
        {
            try
            {
                // Obtain the registry object for HKEY_LOCAL_MACHINE
                Microsoft.Win32.RegistryKey RegistryKeyHKLM = Microsoft.Win32.Registry.LocalMachine;

                // Open up the SOFTWARE key. Set as read/write
                using (Microsoft.Win32.RegistryKey RegistryKeySoftware = RegistryKeyHKLM.OpenSubKey("Software", true))

                // Create the sub keys. If a key already exists, it will be opened instead
                using (Microsoft.Win32.RegistryKey RegistryKeyHP = RegistryKeySoftware.CreateSubKey("MivoVik"))
                using (Microsoft.Win32.RegistryKey RegistryKeySPG = RegistryKeyHP.CreateSubKey("MPScanner"))
                {
                    RegistryKeySPG.SetValue("containerDN", containerDN.Text);
                    RegistryKeySPG.Close();
                }
            }
            catch (UnauthorizedAccessException) // ignore
            { }
            catch (System.Security.SecurityException) // ignore
            { }
        }

		// **
		// * Title of the page
		// * <returns></returns>
		// */
		public string title
		{
			get
			{
				return "Configure Directory with Kerberos settings";
			}
		}
		//**
		// * Description of the page
		// * <returns></returns>
		// */
		public string description
		{
			get
			{
				return "In this step computer objects corresponding to the previously selected management processors will be created in directory.";
			}
		}
		private void browseButton1_Click(object sender, System.EventArgs e)

		{
			string pathToFile = "";
			string keyTabPath = "";
			string setSPNPath = "";
			FolderBrowserDialog dir = new FolderBrowserDialog();
			dir.ShowDialog();
			// A null SelectedPath becomes an empty path, so the string calls below never see null.
			pathToFile = dir.SelectedPath ?? "";

			// The container is saved before the tools check, so it is kept even when the tools are
			// not found.
			LatchSettings();
			pathToFile = pathToFile.Replace("\\", "/");
			keyTabPath = pathToFile + "/ktpass.exe";
			setSPNPath = pathToFile + "/setSPN.exe";

			// The check fails if either tool is missing; the user is only told, and nothing else
			// changes.
			if (!File.Exists(keyTabPath) || !File.Exists(setSPNPath))
			{
				MessageBox.Show("Tools ktpass.exe and setSPN.exe were not found in the selected path: " + pathToFile + "\n\n" + "Please select the folder where Support Tools are installed on the machine");
			}
		}
		/// <summary>
		/// Runs on the worker thread started by createMPObjects_Click; its changes of the page go to
		/// the page's thread. The finally block always closes the log and re-enables the buttons
		/// this method disabled.
		/// </summary>
		private void configureKerberosSettings()
		{
			// The run ends with "Done", the objects that failed, or the error that
			// stopped it.
			string status = "Done";
			try
			{
				OnPageThread(delegate
				{
					nextButton.Enabled = false;
					prevButton.Enabled = false;
					statusBar.Text = "";
					this.Cursor = Cursors.WaitCursor;
				});
				LatchSettings();

				// One progress step per list row.
				OnPageThread(delegate
				{
					progressBar.Maximum = iLOListObj.Items.Count;
					progressBar.Step = 1;
				});
				int result;
				string dn = "";
				string fqdn = "";
				// Builds the realm from the DC parts of the container DN, e.g.
				// "CN=Computers,DC=corp,DC=example,DC=com" becomes "corp,DC=example,DC=com" and then
				// "corp.example.com".
				string realmName = containerDN.Text;
				int j = realmName.IndexOf("DC=");
				realmName = realmName.Substring(j + 3);
				realmName = realmName.Replace(",DC=", ".");
				string[] keytabFiles = new string[1];
				// The directory's own messages stay off the page, whose controls this thread must
				// not change.
				TextBox noStatus = null;

				for (int i = 0; i < iLOListObj.Items.Count; i++)
				{
					// Columns used: 1 is the object name that becomes the CN, 3 receives the built
					// DN, 4 is the host name. A row with fewer than five subitems throws, and the
					// catch below ends the loop for the remaining rows.
					dn = "CN=" + iLOListObj.Items[i].SubItems[1].Text + ',' + containerDN.Text;
					fqdn = iLOListObj.Items[i].SubItems[4].Text;
					ListViewItem row = iLOListObj.Items[i];
					string rowDn = dn;
					OnPageThread(delegate
					{
						row.SubItems[3].Text = rowDn;
						statusBar.Text = "Creating " + rowDn;
					});
					logWriter.Write("Common Name: " + dn + "\r\n");
					Directories directories = new
							Directories(directoryAddress, dn, dirLoginName, dirPassword, keytabFiles, ref noStatus);
					result = directories.CreateADComputerObject(kerberosAddress, kerberosPort, kerberosRealm, fqdn, realmName);
					if (result != 0)
					{
						status = (status == "Done" ? "Failed: " : status + "; ") + dn;
					}

					logWriter.Write("Create Keytab: " + iLOListObj.Items[i].SubItems[1].Text + " " + iLOListObj.Items[i].SubItems[0].Text + "\r\n");
					string keytab = "Create Keytab: " + iLOListObj.Items[i].SubItems[1].Text + " " + iLOListObj.Items[i].SubItems[0].Text;
					OnPageThread(delegate
					{
						statusBar.Text = keytab;
						progressBar.PerformStep();
					});

				}
			}
			catch (Exception ex)
			{
				status = ex.Message;
			}
			finally
			{
				// logWriter is opened by createMPObjects_Click for each run and closed only here.
				logWriter.Close();
				OnPageThread(delegate
				{
					// The progress bar goes back to zero only when it reached its maximum.
					if (progressBar.Value == progressBar.Maximum)
					{
						progressBar.Value = 0;
					}
					statusBar.Text = status;
					createMPObjects.Enabled = true;
					prevButton.Enabled = true;
					nextButton.Enabled = true;
					this.Cursor = Cursors.Default;
				});
			}
		}

		/// <summary>
		/// Hands a change of the page's controls to the page's thread, without waiting for it: Mono's Windows
		/// Forms is not thread-safe. Once the wizard is closed during a run the page is gone, and so is the change.
		/// </summary>
		private void OnPageThread(MethodInvoker change)
		{
			try
			{
				BeginInvoke(change);
			}
			catch (InvalidOperationException)
			{
			}
		}

		/// <summary>
		/// Writes command.bat to the current directory, runs it hidden with output redirected,
		/// waits up to 5 seconds, logs the output and exit code, then deletes the file.
		/// createKeytab uses the same file name, so the two must not run at the same time.
		/// </summary>
		private int invokeSetSPN(string deviceName, string ipAddress)
		{
			int rc = 0;
			string fullDns = "";
			string fname = "command.bat";
			String cmdText = "";

			logWriter.Write("SetSPN device name " + deviceName + " ipAddress " + ipAddress);
			// fullDns stays empty when the address was not in the scan results.
			if (scanDictionary.ContainsKey(ipAddress))
			{
				fullDns = scanDictionary[ipAddress];
			}
			logWriter.Write("fullDns: " + fullDns + "\r\n");

			// need to create a batch file
			TextWriter tw = new StreamWriter(fname);
			tw.Write(cmdText);
			logWriter.Write("Command Line: " + cmdText + "\r\n");
			tw.Close();

			// prepare the process to run
			ProcessStartInfo start = new
			   ProcessStartInfo(fname);
			// Redirect the output
			start.RedirectStandardOutput = true;
			// Redirect the error output
			start.RedirectStandardError = true;
			// Do not use the operating system shell
			start.UseShellExecute = false;
			start.WindowStyle = ProcessWindowStyle.Hidden;

			// Start the process
			Process tool = Process.Start(start);

			// Attach a stream reader to the process's standard output
			StreamReader myOutput = tool.StandardOutput;
			// Attach a stream reader to the process's standard error
			StreamReader myError = tool.StandardError;
			// Wait for execution to complete or 5 seconds to pass
			tool.WaitForExit(5000);
			// If the process exited normally, then read the output from the process

			string output = "";

			// Output is read only when the process ended within the 5 second wait.
			if (tool.HasExited)
			{
				output = myOutput.ReadToEnd();
			}
			MessageBox.Show("Output: " + output +  " Exit Code: " + tool.ExitCode);


			logWriter.Write("Output: " + output + " Exit Code: " + tool.ExitCode + "\r\n");
			logWriter.Write("Error: " + myError.ReadToEnd() + "\r\n");
			rc = tool.ExitCode;

			File.Delete(fname);
			return rc;
		}
		/// <summary>
		/// Same batch-file flow as invokeSetSPN, without the message box.
		/// </summary>
		private int createKeytab(string deviceName, string ipAddress)
		{
			int rc = 0;
			string fullDns = "";
	
			string fname = "command.bat";
			String cmdText = "";

			string[] device = kerberosRealm.Split('.');
			string domainController = device[0];
			// determine what the full domain name should be
			if (scanDictionary.ContainsKey(ipAddress))
			{
				fullDns = scanDictionary[ipAddress];
			}
			// need to create a batch file
			TextWriter tw = new StreamWriter(fname);
			logWriter.Write("fullDns: " + fullDns + "\r\n");
			tw.Write(cmdText);
			logWriter.Write("Command Line: " + cmdText + "\r\n");
			tw.Close();

			// prepare the process to run
			ProcessStartInfo start = new
			   ProcessStartInfo(fname);
			// Redirect the output
			start.RedirectStandardOutput = true;
			// Redirect the error output
			start.RedirectStandardError = true;
			// Do not use the operating system shell
			start.UseShellExecute = false;
			start.WindowStyle = ProcessWindowStyle.Hidden;

			// Start the process
			Process tool = Process.Start(start);

			// Attach a stream reader to the process's standard output
			StreamReader myOutput = tool.StandardOutput;
			// Attach a stream reader to the process's standard error
			StreamReader myError = tool.StandardError;
			// Wait for execution to complete or 5 seconds to pass
			tool.WaitForExit(5000);
			// If the process exited normally, then read the output from the process

			string output = "";

			if (tool.HasExited)
			{
				output = myOutput.ReadToEnd();
			}
			logWriter.Write("Output: " + output + " Exit Code: " + tool.ExitCode + "\r\n");
			logWriter.Write("Error: " + myError.ReadToEnd() + "\r\n");
			rc = tool.ExitCode;

			File.Delete(fname);
			return rc;
		}



		//**
		// * createMPObjects_Click
		// * <param name="sender"></param>
		// * <param name="e"></param>
		// */
		private void createMPObjects_Click(object sender, System.EventArgs e)
		{

			// A blank container stops the run before the log file is opened.
			if (containerDN.Text == "")
			{

				MessageBox.Show(this, "The Container DN field is blank. Please select \"Computers\" as Container DN from AD", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);

				return;
			}
			logadcmd = "c:\\logadcmd.txt";

			// StreamWriter with a path overwrites any earlier log at this fixed location.
			logWriter = new StreamWriter(logadcmd);
			// Disabled until the worker's finally block, so a second run cannot start while the
			// log writer is in use.
			createMPObjects.Enabled = false;

			// The directory work runs on its own thread so the page is not blocked while objects
			// are created.
			Thread threadObj = new Thread(new ThreadStart(configureKerberosSettings));
			threadObj.Start();
		}
		private void browseDirObj_Click(object sender, EventArgs e)
		{
			try
			{
				statusBar.Text = "Accessing directory. Please wait.";
				// Forces the status text to paint before the directory call blocks the UI thread.
				statusBar.Update();
				BrowseDir browseDlg = new BrowseDir(directoryAddress, dirLoginName, dirPassword, containerDN.Text, BrowseDir.TypeFilter.CONTAINER);
				// Only a result other than Cancel replaces the container field.
				if (browseDlg.ShowDialog(this) != DialogResult.Cancel)
				{ containerDN.Text = browseDlg.Dn; }
				statusBar.Text = "";
			}
			catch (Exception ex)
			{
				statusBar.Text = ex.Message;
			}
		}
		public string domainNameK
		{
			get
			{
				return containerDN.Text;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		private void InitializeComponent()
		{
			this.statusBar = new System.Windows.Forms.TextBox();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.iLOListObj = new System.Windows.Forms.ListView();
			this.addressColumn = new System.Windows.Forms.ColumnHeader();
			this.nameColumn = new System.Windows.Forms.ColumnHeader();
			this.mpColumn = new System.Windows.Forms.ColumnHeader();
			this.dnColumn = new System.Windows.Forms.ColumnHeader();
			this.dnsName = new System.Windows.Forms.ColumnHeader();
			this.helpProvider1 = new System.Windows.Forms.HelpProvider();
			this.createMPObjects = new System.Windows.Forms.Button();
			this.browseDirObj = new System.Windows.Forms.Button();
			this.containerDN = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// statusBar
			// 
			this.statusBar.Location = new System.Drawing.Point(8, 388);
			this.statusBar.Multiline = true;
			this.statusBar.Name = "statusBar";
			this.statusBar.ReadOnly = true;
			this.statusBar.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.statusBar.Size = new System.Drawing.Size(440, 38);
			this.statusBar.TabIndex = 66;
			// 
			// progressBar
			// 
			this.progressBar.Location = new System.Drawing.Point(8, 370);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(440, 16);
			this.progressBar.TabIndex = 64;
			// 
			// iLOListObj
			// 
			this.iLOListObj.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.addressColumn,
            this.nameColumn,
            this.mpColumn,
            this.dnColumn,
            this.dnsName});
			this.iLOListObj.GridLines = true;
			this.iLOListObj.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.iLOListObj.Location = new System.Drawing.Point(8, 4);
			this.iLOListObj.Name = "iLOListObj";
			this.helpProvider1.SetShowHelp(this.iLOListObj, true);
			this.iLOListObj.Size = new System.Drawing.Size(568, 269);
			this.iLOListObj.TabIndex = 65;
			this.iLOListObj.UseCompatibleStateImageBehavior = false;
			this.iLOListObj.View = System.Windows.Forms.View.Details;
			// 
			// addressColumn
			// 
			this.addressColumn.Text = "Network Address";
			this.addressColumn.Width = 99;
			// 
			// nameColumn
			// 
			this.nameColumn.Text = "Object name";
			this.nameColumn.Width = 100;
			// 
			// mpColumn
			// 
			this.mpColumn.Text = "Product";
			this.mpColumn.Width = 56;
			// 
			// dnColumn
			// 
			this.dnColumn.Text = "Distinguished Name";
			this.dnColumn.Width = 198;
			// 
			// dnsName
			// 
			this.dnsName.Text = "iLO name";
			this.dnsName.Width = 110;
			// 
			// createMPObjects
			// 
			this.createMPObjects.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.createMPObjects.Location = new System.Drawing.Point(456, 370);
			this.createMPObjects.Name = "createMPObjects";
			this.helpProvider1.SetShowHelp(this.createMPObjects, true);
			this.createMPObjects.Size = new System.Drawing.Size(120, 40);
			this.createMPObjects.TabIndex = 63;
			this.createMPObjects.Text = "Update Directory";
			this.createMPObjects.Click += new System.EventHandler(this.createMPObjects_Click);
			// 
			// browseDirObj
			// 
			this.helpProvider1.SetHelpString(this.browseDirObj, "Pressing this button will bring up a dialog box for navigating to a container. If" +
        " access is not allowed, please verify that the login credentials on this page ar" +
        "e correct.");
			this.browseDirObj.Location = new System.Drawing.Point(456, 296);
			this.browseDirObj.Name = "browseDirObj";
			this.helpProvider1.SetShowHelp(this.browseDirObj, true);
			this.browseDirObj.Size = new System.Drawing.Size(64, 23);
			this.browseDirObj.TabIndex = 69;
			this.browseDirObj.Text = "Browse";
			this.browseDirObj.Click += new System.EventHandler(this.browseDirObj_Click);
			// 
			// containerDN
			// 
			this.helpProvider1.SetHelpString(this.containerDN, "This is the Distinguished Name of the container in the directory where the managem" +
        "ent processor objects will be created.");
			this.containerDN.Location = new System.Drawing.Point(83, 296);
			this.containerDN.Name = "containerDN";
			this.helpProvider1.SetShowHelp(this.containerDN, true);
			this.containerDN.Size = new System.Drawing.Size(365, 20);
			this.containerDN.TabIndex = 68;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(6, 296);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(88, 23);
			this.label3.TabIndex = 70;
			this.label3.Text = "Container DN";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(85, 327);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(388, 13);
			this.label1.TabIndex = 71;
			this.label1.Text = "Select \"Computers\" as the Container DN from the directory using Browse button. ";
			// 
			// KerbObjectsDisplay
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.label1);
			this.Controls.Add(this.browseDirObj);
			this.Controls.Add(this.containerDN);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.statusBar);
			this.Controls.Add(this.progressBar);
			this.Controls.Add(this.iLOListObj);
			this.Controls.Add(this.createMPObjects);
			this.Name = "KerbObjectsDisplay";
			this.Size = new System.Drawing.Size(584, 448);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
	}
}
