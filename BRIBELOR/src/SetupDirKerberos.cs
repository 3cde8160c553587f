/*
 * A wizard page that pushes directory and Kerberos settings to each management processor listed in
 * setupRIBList and shows a result for each row. Settings and KerberosSettings store the values,
 * and Configure passes on whatever they last stored. Clicking Configure saves the three user
 * contexts to the registry, disables the buttons and starts a worker thread running Configure. For
 * each row, Configure builds a RemoteXML, applies the Kerberos values when KerberosPath is set,
 * writes the directory settings and turns the returned code into text. All control changes made
 * from that thread are posted through OnPageThread, and the constructor reads the saved contexts
 * back.
 */
using System;
using System.ComponentModel;
using System.DirectoryServices;
using System.Drawing;
using Microsoft.Win32;
using System.Threading;
using System.Windows.Forms;

namespace BRIBELOR
{
    /// <summary>
    /// Summary description for SetupDir.
    /// </summary>
    public class SetupDirKerberos : System.Windows.Forms.UserControl
    {
        private System.Windows.Forms.Label statusBar;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.Button configureButton;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;
        private Button backButton;
        private Button nextButton;
        /// <summary>
        /// Directory server address. With dirPort, dirLoginName and dirPassword, it is set by
        /// Settings and handed unchanged to every RemoteXML.
        /// </summary>
        private string dirAddress;
        /// <summary>
        /// Realm, KDC port and KDC address come from KerberosSettings and reach RemoteXML.Settings
        /// only when KerberosPath is true.
        /// </summary>
        private string kerberosRealmValue;
        private string kdcPortValue;
        private string kdcAddressValue;

        private System.Collections.Generic.Dictionary<string, string> KerberosDictionary;

        //Pass the SID array from the Active Directory Forest.
        private string[] SidArray;

        /// <summary>
        /// When false, Configure skips the Kerberos call and only writes the directory settings.
        /// </summary>
        private bool KerberosPath;
        /// <summary>
        /// KerberosSettings stores this, but Configure replaces it for each row with sub-items 8
        /// and 9 joined by ";".
        /// </summary>
        private string domainName;
        /// <summary>
        /// Configure reads sub-items 0, 1, 2, 3, 5, 6, 8, 9 and 10 of each row and writes the
        /// result into sub-item 4.
        /// </summary>
        public ListView setupRIBList;
        private ColumnHeader addressColumn;
        private ColumnHeader nameColumn;
        private ColumnHeader mpColumn;
        private ColumnHeader dnColumn;
        /// <summary>
        /// Account options set by Settings and passed as they are to each RemoteXML.
        /// </summary>
        bool lclAcct;
        bool dirAcct;
        bool schemaless;
        string dirPort;
        string dirLoginName;
        private System.Windows.Forms.HelpProvider helpProviderDir;
        private ColumnHeader resultsColumn;
        string dirPassword;
        string ribPassword;
        /// <summary>
        /// The three contexts are saved by LatchSettings, loaded in the constructor and passed to
        /// each RemoteXML. panel1 holds them with Visible false.
        /// </summary>
        private TextBox context1;
        private Label label1;
        private Label label2;
        private TextBox context2;
        private Label label3;
        private TextBox context3;
        private Panel panel1;
        /// <summary>
        /// Group settings from Settings, shared by every row's RemoteXML.
        /// </summary>
        GroupSetting[] gs;

        /// <summary>
        /// The Next and Back buttons are only stored here. Configure and the click handler disable
        /// and re-enable them around a run.
        /// </summary>
        public SetupDirKerberos(ref Button nextButton, ref Button backButton)
        {
                this.nextButton = nextButton;
                this.backButton = backButton;
                // Six empty slots, used until KerberosSettings replaces the array.
                this.SidArray = new string[6];
                InitializeComponent();

                // A missing value makes GetValue return null, so ToString throws and the empty
                // catch stops loading there. If context2 is absent, context1 is filled while
                // context2 and context3 stay empty.
                try
                {
                    RegistryKey local = Registry.LocalMachine;
                    // The key is null until LatchSettings has written it once, and then no box is
                    // filled.
                    using (RegistryKey key = local.OpenSubKey(@"Software\MivoVik\MPScanner"))
                    if (key != null)
                    {
                        context1.Text = key.GetValue("context1").ToString();
                        context2.Text = key.GetValue("context2").ToString();
                        context3.Text = key.GetValue("context3").ToString();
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
            this.configureButton = new System.Windows.Forms.Button();
            this.statusBar = new System.Windows.Forms.Label();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.setupRIBList = new System.Windows.Forms.ListView();
            this.addressColumn = new System.Windows.Forms.ColumnHeader();
            this.nameColumn = new System.Windows.Forms.ColumnHeader();
            this.mpColumn = new System.Windows.Forms.ColumnHeader();
            this.dnColumn = new System.Windows.Forms.ColumnHeader();
            this.resultsColumn = new System.Windows.Forms.ColumnHeader();
            this.helpProviderDir = new System.Windows.Forms.HelpProvider();
            this.context1 = new System.Windows.Forms.TextBox();
            this.context2 = new System.Windows.Forms.TextBox();
            this.context3 = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // configureButton
            // 
            this.configureButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.helpProviderDir.SetHelpString(this.configureButton, "When this Configure button is pressed, this utility will attempt to configure al" +
        "l of the management processors in the above list box with the settings on this " +
        "page.");
            this.configureButton.Location = new System.Drawing.Point(463, 353);
            this.configureButton.Name = "configureButton";
            this.helpProviderDir.SetShowHelp(this.configureButton, true);
            this.configureButton.Size = new System.Drawing.Size(112, 23);
            this.configureButton.TabIndex = 47;
            this.configureButton.Text = "Configure";
            this.configureButton.Click += new System.EventHandler(this.configureButton_Click);
            // 
            // statusBar
            // 
            this.statusBar.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.statusBar.Location = new System.Drawing.Point(8, 408);
            this.statusBar.Name = "statusBar";
            this.statusBar.Size = new System.Drawing.Size(568, 32);
            this.statusBar.TabIndex = 60;
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(8, 392);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(568, 16);
            this.progressBar.TabIndex = 61;
            // 
            // setupRIBList
            // 
            this.setupRIBList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.addressColumn,
            this.nameColumn,
            this.mpColumn,
            this.dnColumn,
            this.resultsColumn});
            this.setupRIBList.FullRowSelect = true;
            this.setupRIBList.GridLines = true;
            this.setupRIBList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.setupRIBList.Location = new System.Drawing.Point(8, 8);
            this.setupRIBList.MultiSelect = false;
            this.setupRIBList.Name = "setupRIBList";
            this.setupRIBList.Size = new System.Drawing.Size(568, 316);
            this.setupRIBList.TabIndex = 62;
            this.setupRIBList.UseCompatibleStateImageBehavior = false;
            this.setupRIBList.View = System.Windows.Forms.View.Details;
            // 
            // addressColumn
            // 
            this.addressColumn.Text = "Network Address";
            this.addressColumn.Width = 100;
            // 
            // nameColumn
            // 
            this.nameColumn.Text = "Object Name";
            this.nameColumn.Width = 90;
            // 
            // mpColumn
            // 
            this.mpColumn.Text = "Product";
            this.mpColumn.Width = 50;
            // 
            // dnColumn
            // 
            this.dnColumn.Text = "iLO Name";
            this.dnColumn.Width = 106;
            // 
            // resultsColumn
            // 
            this.resultsColumn.Text = "Results";
            this.resultsColumn.Width = 250;
            // 
            // context1
            // 
            this.helpProviderDir.SetHelpString(this.context1, "The management processor will append this to whatever the user types in as a login" +
        " name to create a full distinguished name.");
            this.context1.Location = new System.Drawing.Point(116, 16);
            this.context1.Name = "context1";
            this.helpProviderDir.SetShowHelp(this.context1, true);
            this.context1.Size = new System.Drawing.Size(384, 20);
            this.context1.TabIndex = 65;
            // 
            // context2
            // 
            this.helpProviderDir.SetHelpString(this.context2, "The management processor will append this to whatever the user types in as a login" +
        " name to create a full distinguished name.");
            this.context2.Location = new System.Drawing.Point(116, 42);
            this.context2.Name = "context2";
            this.helpProviderDir.SetShowHelp(this.context2, true);
            this.context2.Size = new System.Drawing.Size(384, 20);
            this.context2.TabIndex = 68;
            // 
            // context3
            // 
            this.helpProviderDir.SetHelpString(this.context3, "The management processor will append this to whatever the user types in as a login" +
        " name to create a full distinguished name.");
            this.context3.Location = new System.Drawing.Point(116, 67);
            this.context3.Name = "context3";
            this.helpProviderDir.SetShowHelp(this.context3, true);
            this.context3.Size = new System.Drawing.Size(384, 20);
            this.context3.TabIndex = 71;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(15, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(88, 23);
            this.label1.TabIndex = 64;
            this.label1.Text = "User Context 1";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(15, 42);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(88, 23);
            this.label2.TabIndex = 67;
            this.label2.Text = "User Context 2";
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(15, 67);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(88, 23);
            this.label3.TabIndex = 70;
            this.label3.Text = "User Context 3";
            // 
            // panel1
            // 
            this.panel1.AutoScroll = true;
            this.panel1.Controls.Add(this.context3);
            this.panel1.Controls.Add(this.label3);
            this.panel1.Controls.Add(this.context2);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.context1);
            this.panel1.Location = new System.Drawing.Point(23, 330);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(521, 23);
            this.panel1.TabIndex = 66;
            this.panel1.Visible = false;
            // 
            // SetupDirKerberos
            // 
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.setupRIBList);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.statusBar);
            this.Controls.Add(this.configureButton);
            this.Name = "SetupDirKerberos";
            this.Size = new System.Drawing.Size(584, 448);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// This writes the three contexts under HKLM\Software\MivoVik\MPScanner, where the
        /// constructor reads them back. Only a lack of write access is swallowed:
        /// UnauthorizedAccessException, or SecurityException when the Software key cannot be
        /// opened for writing.
        /// </summary>
        private void LatchSettings()
        {
            try
            {
                RegistryKey local = Registry.LocalMachine;
                // CreateSubKey opens each key if it exists and creates it otherwise, so the first
                // save builds the whole path.
                using (RegistryKey hp = local.OpenSubKey("Software", true))
                using (RegistryKey hpsim = hp.CreateSubKey(@"MivoVik"))
                using (RegistryKey subKey = hpsim.CreateSubKey(@"MPScanner"))
                {
                    subKey.SetValue("context1", context1.Text);
                    subKey.SetValue("context2", context2.Text);
                    subKey.SetValue("context3", context3.Text);
                    subKey.Close();
                }
            }
            catch (UnauthorizedAccessException)
            {
                // be silent
            }
            catch (System.Security.SecurityException)
            {
                // be silent
            }
        }

        /// <summary>
        /// Runs on the thread configureButton_Click starts; its changes of the page go to the
        /// page's thread.
        /// </summary>
        private void Configure()
        {
            OnPageThread(delegate
            {
                // An earlier run on an empty list left a maximum of zero.
                progressBar.Value = Math.Min(1, progressBar.Maximum);
                progressBar.ForeColor = Color.DarkBlue;
            });
 
            // Declared outside the loop, so each row overwrites the previous row's code.
            int result = 0;
            
            try
            {
                bool pass = true;
                // configureButton and nextButton were already disabled by the click handler. The
                // outer finally re-enables all three.
                OnPageThread(delegate { backButton.Enabled = false; });
                // Any row with a blank sub-item 0 or 3 stops the run before any processor is
                // contacted. The finally still re-enables the buttons and shows "Done".
                foreach (ListViewItem item in setupRIBList.Items)
                {
                    if (item.SubItems[0].Text.Length == 0 || item.SubItems[3].Text.Length == 0)
                    {
                        pass = false;
                    }
                }
                if (pass == false)
                {
                    OnPageThread(delegate { MessageBox.Show(this, "Distinguished names cannot be blank. Please re-run the \"Configure Directory\" step.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error); });
                    return;
                }

                // With a step of 1 and a maximum equal to the row count, one PerformStep per row
                // fills the bar. For example, 4 rows take 4 steps.
                OnPageThread(delegate
                {
                    progressBar.Step = 1;
                    progressBar.Maximum = setupRIBList.Items.Count;
                });
                foreach ( ListViewItem i in setupRIBList.Items )
                {
                    try
                    {
                        string address = i.SubItems[0].Text;
                        string name = i.SubItems[1].Text;
                        string dn = i.SubItems[3].Text;
                        string login = i.SubItems[5].Text;
                        string password = i.SubItems[6].Text;
                        string mpType = i.SubItems[2].Text;
                        // No firmware version is known here, so an empty string goes to
                        // WriteiLODirectorySettings.
                        string mpFWVer = "";
                        domainName = i.SubItems[8].Text + ";" + i.SubItems[9].Text;

                        System.Diagnostics.Trace.WriteLine(address + ": Configuring with " + dn + ".");
                        OnPageThread(delegate { statusBar.Text = "Configuring " + address + "."; });

                        // The status label and progress bar are passed by ref, so RemoteXML can
                        // write to them.
                        RemoteXML remoteXML = new RemoteXML(address, login, password, lclAcct, dirAcct, schemaless, dirAddress, dirPort, dirLoginName, dirPassword, 
                        dn, name, domainName, ribPassword, context1.Text, context2.Text, context3.Text, ref statusBar, ref progressBar, gs, i.SubItems[10].Text);
                        try
                        {
                            if (KerberosPath)
                            {
                                remoteXML.Settings(kdcAddressValue, kdcPortValue, kerberosRealmValue, KerberosDictionary, SidArray);
                            }
                             
                            // Codes 0 to 5 are mapped to text below. Any other code leaves the
                            // Results cell unchanged.
                            result = remoteXML.WriteiLODirectorySettings(mpType, mpFWVer);
                        }
                        finally
                        {
                            // Runs even when Settings or the write throws. The exception then
                            // reaches the row's catch, and the loop goes on with the next row.
                            remoteXML.Dispose();
                        }

                        // The posted delegate runs later, after result may already hold the next
                        // row's code. Copying it here fixes the value for this row.
                        int rowResult = result;
                        OnPageThread(delegate
                        {
                            switch (rowResult)
                            {
                                case 0:
                                    i.SubItems[4].Text = "Configured.";
                                    break;
                                case 1:
                                    i.SubItems[4].Text = "Insufficient Privilege.";
                                    break;
                                case 2:
                                    i.SubItems[4].Text = "Configuration Incomplete. Invalid Group name.";
                                    break;
                                case 3:
                                    i.SubItems[4].Text = "Configuration Incomplete. Duplicate Group name exist.";
                                    break;
                                case 4:
                                    i.SubItems[4].Text = "Login failed.";
                                    break;
                                case 5:
                                    i.SubItems[4].Text = "Cannot disable both LDAP and Local User Accounts.";
                                    break;
                            }
                        });
                    }
                    catch ( Exception e)
                    {
                        // Only this row is marked as failed, and the remaining rows are still
                        // configured.
                        string error = i.SubItems[0].Text + ": " + e.Message;
                        System.Diagnostics.Trace.WriteLine(error);
                        OnPageThread(delegate
                        {
                            statusBar.Text = error;
                            i.SubItems[4].Text = "ERROR: " + e.Message;
                        });
                    }
                    finally
                    {
                        // Stepping in finally advances the bar for failed rows too, so it still
                        // reaches its maximum.
                        OnPageThread(delegate { progressBar.PerformStep(); });
                    }
                }
            }
            finally
            {
                // Also runs after the early return for blank names, so the page never stays
                // locked.
                OnPageThread(delegate
                {
                    statusBar.Text = "Done";
                    configureButton.Enabled = true;
                    nextButton.Enabled = true;
                    backButton.Enabled = true;
                    this.progressBar.ForeColor = Color.LightGray;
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
                // Because BeginInvoke does not wait, posted changes run in order after the worker
                // has moved on. That is why loop values are copied before they are captured.
                BeginInvoke(change);
            }
            catch (InvalidOperationException)
            {
            }
        }

        private void configureButton_Click(object sender, System.EventArgs e)
        {
            // Runs on the page thread before the worker starts, so the saved contexts match what
            // is on screen at the click.
            LatchSettings();
            configureButton.Enabled = false;
            nextButton.Enabled = false;
            // Configure runs on its own thread so the page keeps responding while processors are
            // contacted one by one.
            Thread t = new Thread(new ThreadStart(Configure));
            t.Start();
        }

        /// <summary>
        /// Stores directory and account options for the next run and resets the progress bar to
        /// zero.
        /// </summary>
        public void Settings(string dirAddress, string dirPort, string dirLoginName, string dirPassword, string ribPassword, bool lclAcct, bool dirAcct, bool schemaLess, GroupSetting[] gs)
        {
            this.dirAddress = dirAddress;
            this.dirPort = dirPort;
            this.dirLoginName = dirLoginName;
            this.dirPassword = dirPassword;
            this.ribPassword = ribPassword;
            this.lclAcct = lclAcct;
            this.dirAcct = dirAcct;
            this.schemaless = schemaLess;
            this.gs = gs;
            progressBar.Value = 0;
        }
        
        public void KerberosSettings(string kerbAdd, string kerbPort, string kerbRealm, System.Collections.Generic.Dictionary<string, string> kerbDic,  string[] sidArr, bool kerbPath, string domainName)
        {
            this.kerberosRealmValue = kerbRealm;
            this.kdcPortValue = kerbPort;
            this.kdcAddressValue = kerbAdd;
            this.KerberosDictionary = kerbDic;
            this.SidArray = sidArr;
            this.domainName = domainName;
            this.KerberosPath = kerbPath;
            // Overwrites any context loaded from the registry. For example, realm "EXAMPLE.COM"
            // gives "@EXAMPLE.COM", which the next click then saves.
            context1.Text = "@" + kerberosRealmValue;
        }

        /// <summary>
        /// Returns the title of the page, with appropriate sizing and punctuation.
        /// </summary>
        public string title
        {
            get
            {
                // A constant string that no state of the page affects.
                return "Configure Management Processors for Kerberos authentication";
            }
        }

        /// <summary>
        /// Returns a description of the page, with appropriate sizing.
        /// </summary>
        public string description
        {
            get
            {
                // A constant string, like title.
                return "The selected management processors will be configured to enable Kerberos based authentication.";
            }
        }
    }
}
