/*
 * A user control that runs a Java schema installer as a child process and shows its output in a
 * read-only text box. StartUpdate stores the caller's settings, builds the command line and checks
 * the registry for a Java runtime. Only then does it start UpdateThread on a new thread. That
 * thread runs the process and appends its output through Results, then calls finishedUpdate.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;
using Microsoft.Win32;

namespace SchemaExtender
{
	public class ResultsNDS : System.Windows.Forms.UserControl
	{
		public System.Windows.Forms.TextBox resultsBoxNDS;

		/// <summary>
		/// Set only by StartUpdate and read by updateCommandLine and UpdateThread, so StartUpdate
		/// must run before either of them.
		/// </summary>
		private string[] selectedFiles;
		private string directoryServer;
		private string portName;
		private bool useSSL;
		private string userName;
		private string password;
		private string commandLine;
		private FinishedUpdateD	finishedUpdate;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public ResultsNDS()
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
			this.resultsBoxNDS = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// resultsBoxNDS
			// 
			this.resultsBoxNDS.AcceptsReturn = true;
			this.resultsBoxNDS.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.resultsBoxNDS.Location = new System.Drawing.Point(8, 8);
			this.resultsBoxNDS.Multiline = true;
			this.resultsBoxNDS.Name = "resultsBoxNDS";
			this.resultsBoxNDS.ReadOnly = true;
			this.resultsBoxNDS.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.resultsBoxNDS.Size = new System.Drawing.Size(568, 300);
			this.resultsBoxNDS.TabIndex = 2;
			// 
			// ResultsNDS
			// 
			this.Controls.Add(this.resultsBoxNDS);
			this.Name = "ResultsNDS";
			this.Size = new System.Drawing.Size(584, 320);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion


		/// <summary>
		/// With no files it returns early and leaves commandLine as it was. directoryServer,
		/// portName and userName are read with Length, so they must be non-null. Example: server
		/// "ds", SSL off, port "389", empty user and file a.sch append: -s "ds" -z "a.sch".
		/// </summary>
		void updateCommandLine() {
			if (selectedFiles.GetLength(0) == 0) {
				return;
			}
			
			commandLine = " -cp output\\FENVEFEN.jar;lib\\ldap.jar;"+
						"lib\\crimson.jar;lib\\xalan.jar;" +
						"lib\\jaxp.jar" +
						" com.hp.app.ds.core.installer." +
						"SchemaInstaller2";
		
			if (directoryServer.Length > 0) {
				commandLine += " -s "+quoteArgument(directoryServer);
			}
			if (!useSSL) {
				commandLine += " -z";
			}
			// The port is passed only when it is neither 389 nor 636.
			if (portName.Length > 0 && !portName.Equals("389") && !portName.Equals("636")) {
				commandLine += " -p "+quoteArgument(portName);
			}
			if (userName.Length > 0) {
				commandLine += " -u "+quoteArgument(userName)+" -w "+quoteArgument(password);
			}

			foreach (string s in selectedFiles) {
				commandLine += " "+quoteArgument(s);
			}
		}

		/// <summary>
		/// Wraps the value in double quotes. Backslashes stay single unless they come before a
		/// quote or the closing quote, because only there are they doubled. Example: c:\d\ becomes
		/// "c:\d\\" and a\"b becomes "a\\\"b". Null is treated as an empty string and gives "".
		/// </summary>
		static string quoteArgument(string value) {
			if (value == null) {
				value = "";
			}
			System.Text.StringBuilder quoted = new System.Text.StringBuilder("\"");
			int backslashes = 0;
			foreach (char ch in value) {
				if (ch == '\\') {
					backslashes++;
					continue;
				}
				if (ch == '"') {
					// Each backslash before a quote is doubled, and one more escapes the quote
					// itself.
					quoted.Append('\\', backslashes * 2 + 1);
				}
				else {
					quoted.Append('\\', backslashes);
				}
				backslashes = 0;
				quoted.Append(ch);
			}
			quoted.Append('\\', backslashes * 2);
			quoted.Append('"');
			return quoted.ToString();
		}

		/// <summary>
		/// Runs on a worker thread, so every change to the text box goes through Results rather
		/// than touching the control directly. Any exception from starting or reading the process
		/// is caught, and the JRE message is shown instead.
		/// </summary>
		void UpdateThread()
		{
			Results.OnPageThread(this, delegate { resultsBoxNDS.Text = ""; });
			Process P = null;

			try {
				P = new Process();
				P.StartInfo.CreateNoWindow = true;
				P.StartInfo.FileName = "JAVA";
				P.StartInfo.Arguments = commandLine;
				P.StartInfo.UseShellExecute = false;
				P.StartInfo.RedirectStandardOutput = true;
				P.StartInfo.RedirectStandardError = true;
	
				P.Start();
	
				// Stderr is read on its own while stdout is drained before WaitForExit, so neither
				// full pipe can stall the exit. Stderr is shown only on a nonzero exit code.
				System.Threading.Tasks.Task<string> error = P.StandardError.ReadToEndAsync();
				string result = P.StandardOutput.ReadToEnd();
				Results.AddResult(resultsBoxNDS, result);
				P.WaitForExit();
		
				if (P.ExitCode != 0)
				{
					// The process has already exited, so this wait only finishes the pending
					// stderr read.
					Results.AddResult(resultsBoxNDS, error.Result);
				}
				P.Close();
			}
			catch {
				Results.AddResult(resultsBoxNDS, "Unable to start JAVA. Please verify that the JRE is installed and that the path environment variable points to it.");
			}
			finally {
				if (P != null) {
					P.Close();
				}
				// In finally, so the callback fires on success, failure or start error, always on
				// the page's thread.
				Results.OnPageThread(this, delegate { finishedUpdate(); });
			}
		}

		/// <summary>
		/// On the error paths the text box is set and finishedUpdate is called on the caller's
		/// thread before returning. On success, finishedUpdate is called later by UpdateThread.
		/// </summary>
		public void StartUpdate(string[] selectedFiles,  string directoryServer,  string portName,  bool useSSL,  string userName,  string password, FinishedUpdateD finishedUpdate) 
		{
			bool found;

			found = false;

			this.selectedFiles = selectedFiles;
			this.directoryServer = directoryServer;
			this.portName = portName;
			this.useSSL = useSSL;
			this.userName = userName;
			this.password = password;
			this.finishedUpdate = finishedUpdate;

			updateCommandLine();

			try {
				Microsoft.Win32.RegistryKey HKLM = Microsoft.Win32.Registry.LocalMachine;
				using (Microsoft.Win32.RegistryKey k1 = HKLM.OpenSubKey(@"Software\JavaSoft\Java Runtime Environment"))
				if (k1 != null) {
					// The version string is only checked for its "1." prefix and is otherwise
					// unused.
					string version = k1.GetValue("CurrentVersion").ToString();
					// Only a registry CurrentVersion starting with "1." starts the installer.
					// Otherwise, finishedUpdate is called below with the error shown.
					if (version.StartsWith("1.")) {
						Thread up = new Thread(new ThreadStart(UpdateThread));
						up.Start();
						found = true;
					}
				}

				if (!found) {
					resultsBoxNDS.Text =  "ERROR: The Sun JVM must be installed in order to update the schema in eDirectory.";
					finishedUpdate();
				}
			}
			catch (Exception e) {
				// A missing CurrentVersion value throws here.
				Console.WriteLine("Exception when starting Java: "+e.Message);
				resultsBoxNDS.Text = "Exception when starting Java: "+e.Message;
				finishedUpdate();
			}
		}

		public string title {
			get {
				return "Results";
			}
		}
		
		public string description {
			get {
				return "This page shows the results of updating the schema in eDirectory.";
			}
		}
	}
}
