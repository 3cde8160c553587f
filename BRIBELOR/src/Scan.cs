using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using System.Diagnostics;
using System.Data;


namespace BRIBELOR
{
    /// <summary>
    /// Window where target system scan parameters are specified and results are
    /// presented.
    /// </summary>
    public class Scan : System.Windows.Forms.UserControl
    {
        #region Class data members
    
        /// <summary>
        /// Enumeration of user interface modes.
        /// </summary>
        enum MODE
        {
            busy,                   // scan in progress
            start,                  // no scan results available
            update                  // scan completed or import from file
        }

        private GroupBox groupBox6;
        private GroupBox groupBox7;
        private Label label10;
        private Label label9;
        private TextBox addressBox;
        private TextBox password;
        private TextBox loginName;
        public ListView iLOList;
        private Button startButton;
        private Button nextButton;
        private IContainer components;
        private Label statusBar;

        /// <summary>
        /// Thread for processing the scan of network addresses.
        /// </summary>
        private Thread scanThread;

        /// <summary>
        /// Queue of network addresses yet to be scanned.
        /// </summary>        
        private Queue addressQueue;

        private HelpProvider helpProvider1;

        /// <summary>
        /// Counting semaphore used for managing work parallelization for scanning network addresses. 
        /// </summary>
        private CountingSemaphore semaphore = null;

        private Button importButton;
        private Button exportButton;
        private GroupBox groupBox1;
        private Button clearButton;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private ColumnHeader columnHeader3;
        private ColumnHeader columnHeader4;
        private ColumnHeader columnHeader5;
        private ColumnHeader columnHeader7;
        private Sort sorter;
        private ColumnHeader columnHeader6;

        private  Dictionary<string, string> scanDictionary;

        private bool cancelSearch;

        #endregion Class data members

        #region wizard support
        /// <summary>
        /// flag used to force the wizard hosted in the parent to update wizard buttons.
        /// </summary>        
        public bool nextDisable = false;
        
        // event (delegate) to cause the wizard host to enable or disable wizard pages
        public event System.EventHandler VerifyClicked;
        
        /// <summary>
        /// flag used to force the wizard hosted in the parent to update wizard buttons.
        /// </summary>        
        private bool updateWizardPages = true;
        #endregion wizard support

        #region Constructor / Destructor

        /// <summary>
        /// Constructor
        /// </summary>
        public Scan(ref System.Windows.Forms.Button nextButton) // self constructor
        {

            // Designer constructor
            InitializeComponent();

            // For all of these properties an exception will be thrown if in non debug mode in VS. We don't care if this happens, we want to run as fast as possible
            // so we get rid of checks.
            CheckForIllegalCrossThreadCalls = false;

            // Setup sorting of iLOList by IP Address
            sorter = new Sort();
            iLOList.ListViewItemSorter = sorter;

            scanDictionary = new Dictionary<string,string>();

            // Grab the next button from the parent class, we need it to be able to stop going to the menus until the scan is complete. 
            this.nextButton = nextButton;
           
            // Clear Fields
            loginName.Text = "";
            addressBox.Text = "";
            cancelSearch = false;
            try
            {
                Microsoft.Win32.RegistryKey localMachine = Microsoft.Win32.Registry.LocalMachine;
                Microsoft.Win32.RegistryKey applicationKey = localMachine.OpenSubKey("Software\\MivoVik\\MPScanner");
                if (applicationKey != null)
                {
                    loginName.Text = applicationKey.GetValue("loginName").ToString();
                    addressBox.Text = applicationKey.GetValue("addresses").ToString();
                }
            }
            catch
            {
            }
        }

        protected override void Dispose( bool disposing )
        {
            if ( scanThread != null && scanThread.IsAlive )
            {
                scanThread.Abort();
                scanThread.Join(5000);
            }

            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        public Dictionary<string, string> GetDictionary
        {
           get 
            { 
                return scanDictionary; 
            }
        }

        // Handles laying out the form controls
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Scan));
            this.iLOList = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader7 = new System.Windows.Forms.ColumnHeader();
            this.startButton = new System.Windows.Forms.Button();
            this.groupBox6 = new System.Windows.Forms.GroupBox();
            this.addressBox = new System.Windows.Forms.TextBox();
            this.groupBox7 = new System.Windows.Forms.GroupBox();
            this.password = new System.Windows.Forms.TextBox();
            this.loginName = new System.Windows.Forms.TextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.statusBar = new System.Windows.Forms.Label();
            this.helpProvider1 = new System.Windows.Forms.HelpProvider();
            this.importButton = new System.Windows.Forms.Button();
            this.exportButton = new System.Windows.Forms.Button();
            this.clearButton = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.columnHeader6 = new System.Windows.Forms.ColumnHeader();
            this.groupBox6.SuspendLayout();
            this.groupBox7.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // iLOList
            // 
            this.iLOList.AutoArrange = false;
            this.iLOList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3,
            this.columnHeader4,
            this.columnHeader5,
            this.columnHeader7});
            this.iLOList.GridLines = true;
            this.iLOList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.helpProvider1.SetHelpString(this.iLOList, resources.GetString("iLOList.HelpString"));
            this.iLOList.Location = new System.Drawing.Point(13, 18);
            this.iLOList.Name = "iLOList";
            this.helpProvider1.SetShowHelp(this.iLOList, true);
            this.iLOList.Size = new System.Drawing.Size(568, 296);
            this.iLOList.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.iLOList.TabIndex = 20;
            this.iLOList.UseCompatibleStateImageBehavior = false;
            this.iLOList.View = System.Windows.Forms.View.Details;
            this.iLOList.ItemActivate += new System.EventHandler(this.iLOList_ItemActivate);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = " Network Address";
            this.columnHeader1.Width = 96;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Product";
            this.columnHeader2.Width = 52;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "F/W Version";
            this.columnHeader3.Width = 75;
            // 
            // columnHeader4
            // 
            this.columnHeader4.Text = "    DNS Name";
            this.columnHeader4.Width = 136;
            // 
            // columnHeader5
            // 
            this.columnHeader5.Text = "   LDAP Status";
            this.columnHeader5.Width = 96;
            // 
            // columnHeader7
            // 
            this.columnHeader7.Text = "   Kerberos Status";
            this.columnHeader7.Width = 108;
            // 
            // startButton
            // 
            this.startButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.helpProvider1.SetHelpString(this.startButton, resources.GetString("startButton.HelpString"));
            this.startButton.Location = new System.Drawing.Point(216, 320);
            this.startButton.Name = "startButton";
            this.helpProvider1.SetShowHelp(this.startButton, true);
            this.startButton.Size = new System.Drawing.Size(72, 23);
            this.startButton.TabIndex = 23;
            this.startButton.Text = "Find";
            this.startButton.Click += new System.EventHandler(this.startButton_Click);
            // 
            // groupBox6
            // 
            this.groupBox6.Controls.Add(this.addressBox);
            this.groupBox6.Location = new System.Drawing.Point(8, 360);
            this.groupBox6.Name = "groupBox6";
            this.groupBox6.Size = new System.Drawing.Size(280, 80);
            this.groupBox6.TabIndex = 21;
            this.groupBox6.TabStop = false;
            this.groupBox6.Text = "Addresses";
            // 
            // addressBox
            // 
            this.helpProvider1.SetHelpString(this.addressBox, resources.GetString("addressBox.HelpString"));
            this.addressBox.Location = new System.Drawing.Point(16, 24);
            this.addressBox.Multiline = true;
            this.addressBox.Name = "addressBox";
            this.helpProvider1.SetShowHelp(this.addressBox, true);
            this.addressBox.Size = new System.Drawing.Size(248, 48);
            this.addressBox.TabIndex = 0;
            // 
            // groupBox7
            // 
            this.groupBox7.Controls.Add(this.password);
            this.groupBox7.Controls.Add(this.loginName);
            this.groupBox7.Controls.Add(this.label10);
            this.groupBox7.Controls.Add(this.label9);
            this.groupBox7.Location = new System.Drawing.Point(296, 360);
            this.groupBox7.Name = "groupBox7";
            this.groupBox7.Size = new System.Drawing.Size(280, 80);
            this.groupBox7.TabIndex = 22;
            this.groupBox7.TabStop = false;
            this.groupBox7.Text = "Management Processor Login";
            // 
            // password
            // 
            this.helpProvider1.SetHelpString(this.password, "This is the password for an account that is common to all of the management proces" +
        "sors on this page.");
            this.password.Location = new System.Drawing.Point(96, 52);
            this.password.Name = "password";
            this.password.PasswordChar = '*';
            this.helpProvider1.SetShowHelp(this.password, true);
            this.password.Size = new System.Drawing.Size(168, 20);
            this.password.TabIndex = 15;
            // 
            // loginName
            // 
            this.helpProvider1.SetHelpString(this.loginName, "This is the login name for an account that is common to all of the management pro" +
        "cessors on this page.");
            this.loginName.Location = new System.Drawing.Point(96, 24);
            this.loginName.Name = "loginName";
            this.helpProvider1.SetShowHelp(this.loginName, true);
            this.loginName.Size = new System.Drawing.Size(168, 20);
            this.loginName.TabIndex = 14;
            // 
            // label10
            // 
            this.label10.Location = new System.Drawing.Point(16, 54);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(80, 23);
            this.label10.TabIndex = 13;
            this.label10.Text = "Password";
            // 
            // label9
            // 
            this.label9.Location = new System.Drawing.Point(16, 24);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(80, 23);
            this.label9.TabIndex = 12;
            this.label9.Text = "Login Name";
            // 
            // statusBar
            // 
            this.statusBar.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.statusBar.Location = new System.Drawing.Point(296, 320);
            this.statusBar.Name = "statusBar";
            this.statusBar.Size = new System.Drawing.Size(280, 24);
            this.statusBar.TabIndex = 24;
            // 
            // importButton
            // 
            this.helpProvider1.SetHelpString(this.importButton, "This brings up a dialog box that allows management processor information to be l" +
        "oaded from a file rather than scanned. ");
            this.importButton.Location = new System.Drawing.Point(8, 13);
            this.importButton.Name = "importButton";
            this.helpProvider1.SetShowHelp(this.importButton, true);
            this.importButton.Size = new System.Drawing.Size(56, 23);
            this.importButton.TabIndex = 25;
            this.importButton.Text = "Import";
            this.importButton.Click += new System.EventHandler(this.importButton_Click);
            // 
            // exportButton
            // 
            this.helpProvider1.SetHelpString(this.exportButton, "This brings up a dialog box that allows management processor information that ha" +
        "s been scanned or imported to be saved to a file. ");
            this.exportButton.Location = new System.Drawing.Point(64, 13);
            this.exportButton.Name = "exportButton";
            this.helpProvider1.SetShowHelp(this.exportButton, true);
            this.exportButton.Size = new System.Drawing.Size(56, 23);
            this.exportButton.TabIndex = 26;
            this.exportButton.Text = "Export";
            this.exportButton.Click += new System.EventHandler(this.exportButton_Click);
            // 
            // clearButton
            // 
            this.helpProvider1.SetHelpString(this.clearButton, "This clears all entries in the list box.");
            this.clearButton.Location = new System.Drawing.Point(136, 13);
            this.clearButton.Name = "clearButton";
            this.helpProvider1.SetShowHelp(this.clearButton, true);
            this.clearButton.Size = new System.Drawing.Size(40, 23);
            this.clearButton.TabIndex = 27;
            this.clearButton.Text = "Clear";
            this.clearButton.Click += new System.EventHandler(this.clearButton_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.clearButton);
            this.groupBox1.Controls.Add(this.exportButton);
            this.groupBox1.Controls.Add(this.importButton);
            this.groupBox1.Location = new System.Drawing.Point(8, 317);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(184, 42);
            this.groupBox1.TabIndex = 27;
            this.groupBox1.TabStop = false;
            // 
            // Scan
            // 
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.statusBar);
            this.Controls.Add(this.iLOList);
            this.Controls.Add(this.startButton);
            this.Controls.Add(this.groupBox6);
            this.Controls.Add(this.groupBox7);
            this.Name = "Scan";
            this.Size = new System.Drawing.Size(584, 448);
            this.groupBox6.ResumeLayout(false);
            this.groupBox6.PerformLayout();
            this.groupBox7.ResumeLayout(false);
            this.groupBox7.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion Constructor / Destructor

        #region Version and Management Methods
       
        /// <summary>
        /// Invokes methods on the Version class instance for a specified target system to gather information for
        /// display in the user interface.
        /// </summary>
        /// <param name="address">Network address of the target system to gather information from.</param>
        private void GetVersions(string address)
        {
            string loginname = this.loginName.Text;
            string pword = this.password.Text;

            // Look for user-specified login credentials for this address
            lock (this)
            {
                foreach (ListViewItem item in iLOList.Items)
                {
                    if (item.SubItems[0].Text == address)
                    {
                        if (item.SubItems.Count > 6 && item.SubItems[7].Text.Length>0)
                        {
                            loginname = item.SubItems[7].Text;
                        }

                        if (item.SubItems.Count > 7 && item.SubItems[8].Text.Length>0)
                        {
                            pword = item.SubItems[8].Text;
                        }
                    }
                }
            }

            /* Create a management processor version object using the supplied, common credentials
             * and perform the actual scanning of the target system. */
            Version mpVersion = new Version(address, loginname, pword, ref this.statusBar);

            if (mpVersion.ManagementProcessor != "")
            {
                lock (this)
                {
                    /* If a management processor was detected, representative strings from methods invoked
                     * on the management processor version object are added to the grid in the user 
                     * interface. */
                    ListViewItem gridLine = new ListViewItem(address);
                    gridLine.SubItems.Add(mpVersion.ManagementProcessor);
                    gridLine.SubItems.Add(mpVersion.FirmwareVersion);
                    gridLine.SubItems.Add(mpVersion.DnsName + '.' + mpVersion.DomainName);
                    gridLine.SubItems.Add(mpVersion.LDAPSetup);
                    gridLine.SubItems.Add(mpVersion.KERBSetup);
                    gridLine.SubItems.Add(mpVersion.TPMstatus);

                    if (mpVersion.ManagementProcessor != "Unknown")
                    {
                        gridLine.SubItems.Add(loginname);
                        gridLine.SubItems.Add(pword);
                        gridLine.SubItems.Add(mpVersion.LicenseType);
                        gridLine.SubItems.Add(mpVersion.LDAPCACertStatus);
                        gridLine.SubItems.Add(mpVersion.FIPSStatus);

                        //addded to support loading Accelerator 2 bundle config
                        //one entry per address; ScanThread clears the dictionary once per scan
                        if (mpVersion.ManagementProcessor.Equals("iLO 3"))
                        {
                            scanDictionary[address] = mpVersion.DnsName + '.' + mpVersion.DomainName;
                        }                        
                    }
                    else
                    {
                        gridLine.SubItems.Add("");
                        gridLine.SubItems.Add("");
                        gridLine.SubItems.Add("");
                        gridLine.SubItems.Add("");
                        gridLine.SubItems.Add("");
                    }

                    // the list is the page's: its thread changes it, under the lock the workers read it with
                    OnPageThread(delegate
                    {
                    lock (this)
                    {
                    //Remove entries in List View if it already exits. Associated with fixing Space Question #74. 
                    foreach (ListViewItem item in iLOList.Items)
                    {
                        if (item.SubItems[0].Text == gridLine.SubItems[0].Text)
                        {
                            item.Remove();
                        }
                    }

                    //finally add the new row in the list view.
                    iLOList.Items.Add(gridLine);

                    //add sort here instead of TableSorter
                    iLOList.Sort();
                    }
                    });
                }
            }
            else
            {
                // Else silently return as we are not interested in the non iLO boxes.
                return;
            }
        }

        /// <summary>
        /// Thread start method for scanning a target address. The invocation of <code>GetVersions</code>
        /// is protected by a global try block so that a single bad target address does not interfere with
        /// other ongoing scan worker threads. If a target address is not a valid management processor 
        /// such as the scan ports being blocked by a firewall, then a message indicating such is added to the 
        /// GUI display. The counting semaphore is released after a target has been processed to account for 
        /// completion of a work item through <code>GetVersions</code>.
        /// </summary>
        /// <param name="obj">Network address of the target system to gather information from.</param>
        private void ScanWorkerThread(object obj)
        {
            string address = (string) obj;

            try
            {
                if ((address != null) && (address.Length > 0) && !cancelSearch)
                {
                    GetVersions(address);
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("");
                System.Diagnostics.Trace.WriteLine(address + ": " + e.Message);
                System.Diagnostics.Trace.WriteLine(address + ": " + e.StackTrace);
                System.Diagnostics.Trace.WriteLine(address +": " + e.TargetSite);

                if( e.InnerException != null )
                {
                    System.Diagnostics.Trace.WriteLine(address + ": " + e.InnerException.Message);
                }

                System.Diagnostics.Trace.WriteLine("");

                OnPageThread(delegate
                {
                try {
                    foreach (ListViewItem item in iLOList.Items) {
                        if (item.SubItems[0].Text == address) {
                            item.SubItems[1].Text = "Connect Failed";
                            item.SubItems[2].Text = "";
                            item.SubItems[3].Text = "";
                            item.SubItems[4].Text = "";
                            item.SubItems[5].Text = "";
                        }
                    }
                }
                catch
                {
                }
                });
            }
            finally
            {
                lock(this)
                {
                    // release semaphore to account for this work item; under the lock, so that this status line
                    // reaches the page before the end of the scan does
                    semaphore.V();

                    string status;
                    if (cancelSearch)
                    {
                        status = "Search stopped by User, please wait for sometime..";
                    }
                    else
                    {
                        status = semaphore.Count.ToString() +
                            " remain(s) to be checked.";
                    }
                    OnPageThread(delegate { statusBar.Text = status; });
                }
            }

        }

        /// <summary>
        /// Thread start method performing initialization and then forking worker threads to scan 
        /// individual addresses upon completion of setup activity, the GUI will be configured to the 
        /// update mode where the user can verify data and make edits if wanted. 
        /// </summary>        
        private void ScanThread()
        {
            // disable the GUI controls that could cause confusion during the scan process
            OnPageThread(delegate
            {
                clearButton.Enabled = false;
                loginName.Enabled = false;
                password.Enabled = false;
                importButton.Enabled = false;
                exportButton.Enabled = false;
            });

            //clear dictionary each time that you do a scan, before its workers add to it
            scanDictionary.Clear();

            // configure a counting semaphore with the initial count of the number of target addresses
            semaphore = new CountingSemaphore(addressQueue.Count);
            int queueCount = addressQueue.Count;
            // every address is handed out: after Stop the workers skip theirs, so the semaphore still reaches zero
            while (addressQueue.Count > 0)
            {
                try
                {
                    // dequeue a target address and fork another thread to scan it
                    string address = (string) addressQueue.Dequeue();
                    ThreadPool.QueueUserWorkItem(new WaitCallback(ScanWorkerThread), address);    
                }
                catch
                {
                }
            }

            // wait for all of the work items to finish
            semaphore.WaitAll();

            // the end of the scan changes the page and the wizard, so it runs on the page's thread
            lock (this)
            {
                OnPageThread(delegate { ScanDone(queueCount); });
            }
        }

        /// <summary>
        /// Ends a scan on the page's thread: enables the controls again and shows the result.
        /// </summary>
        /// <param name="queueCount">Number of addresses the scan was given.</param>
        private void ScanDone(int queueCount)
        {
            // enable the GUI controls that were disabled during the scan process
            clearButton.Enabled = true;
            password.Enabled = true;
            loginName.Enabled = true;
            importButton.Enabled = true;
            exportButton.Enabled = true;

            // update the status bar
            statusBar.Text = "Done";

            // reconfigure the startButton as indicated by spec
            startButton.Enabled = true;

            //Added for continuous scan support. 
            nextDisable = false;

            // inform the wizard host the class is done.
            VerifyClicked(this, EventArgs.Empty);
           
            // reconfigure the user interface depending on the results of scanning
            if ((0 == iLOList.Items.Count) && (queueCount > 0))
            {
                // if no management processors were located display a message box indicating such 
                // and return to the starting state
                MessageBox.Show(this,
                    "No management processors were found. \n" +
                    "1) Please verify if you have specified valid IP address or host name.\n" +
                    "2) Please verify that your login credentials are for a valid account on the" + 
                    " management processors that you expected to find.", "Information",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                ChangeMode(MODE.start);

            }
            else
            {
                ChangeMode(MODE.update);
            }
                

        }

        /// <summary>
        /// Hands a change of the page's controls to the page's thread, without waiting for it: Mono's Windows
        /// Forms is not thread-safe. Once the wizard is closed during a scan the page is gone, and so is the change.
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

        #endregion Management Processor and Version methods

        #region Address entry and queue management methods

        /// <summary>
        /// Given a network address, checks to ensure that the address is a valid host address before 
        /// inserting it in the address queue. If an address is not a valid host address, then the GUI is 
        /// updated to generate a helpful message. 
        /// </summary>
        /// <param name="address">Address to enqueue.</param>
        void Enqueue(string address)
        {
            bool duplicate = false;

            try
            {
                if (( (Uri.CheckHostName(address) == UriHostNameType.Dns)
                    || (Uri.CheckHostName(address) == UriHostNameType.IPv4)
                    || (Uri.CheckHostName(address) == UriHostNameType.IPv6) ) )
                {
                    addressQueue.Enqueue(address);
                }
                else
                {
                    throw new Exception("Invalid network address.", new Exception(address + " Invalid network address." ));
                }
            }
            catch
            {
                foreach (ListViewItem item in iLOList.Items)
                {
                    if (item.SubItems[0].Text == address)
                    {
                        duplicate = true;
                        item.SubItems[1].Text = "Invalid Address";
                    }
                }

                if (!duplicate)
                {
                    try
                    {
                        ListViewItem gridLine = new ListViewItem(address);
                        gridLine.SubItems.Add("Invalid Address");
                        iLOList.Items.Add(gridLine);
                        iLOList.Sort();
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Checks an address for the specification of an address range and generates 
        /// queue entries for the appropriate network addresses if a range is included in
        /// the specified address.
        /// <remarks>
        /// Address ranges are only supported for the ipv4 format and are limited
        /// to the range bounded by 0.0.0.0 through 255.255.255.255.  
        /// </remarks>
        /// </summary>
        /// <param name="address">Network address which may be a range.</param>
        private void HandleRange(string address)
        {

            // The possibilities are aaa.bbb.ccc.ddd | aaa.bbb.ccc.ddd-eee | aaa.bbb.ccc-ddd.eee
            //                       aaa.bbb-ccc.ddd.eee | aaa-bbb.ccc.ddd.eee (not currently suppoted
            string[] parts = address.Split(new char[] { '.' });
            int minRange, maxRange;
            
            // the only supported permutation is aaa.bbb.ccc.ddd-eee
            if (parts.Length != 4)
            {
                Enqueue(address);
                return;
            }
            try
            {
                if (-1 == parts[0].IndexOf('-') &&
                    -1 == parts[1].IndexOf('-') &&
                    -1 == parts[2].IndexOf('-'))
                {
                    string[] range = parts[3].Split(new char[] { '-' });

                    minRange = Convert.ToInt32(range[0], 10);

                    maxRange = 0;
                    if (range[1] != "")
                    {
                        maxRange = Convert.ToInt32(range[1], 10);

                        if (minRange > maxRange)
                        {
                            MessageBox.Show("Upper limit of the range should be greater than lower limit. " + address + " will be ignored.", "Invalid range", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return;
                        }

                    }
                    else
                    {
                        MessageBox.Show("Upper limit for the range is missing. " + address + " will be ignored.", "Invalid range", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }

                    if (minRange >= 0 && minRange <= 255 &&
                         maxRange >= 0 && maxRange <= 255 && maxRange >= minRange)
                    {
                        for (int i = minRange; i <= maxRange; ++i)
                        {
                            Enqueue(parts[0] + "." +
                                     parts[1] + "." +
                                     parts[2] + "." +
                                     i);
                        }
                    }
                    else
                    {
                        Enqueue(address);
                    }
                }
                else
                {
                    // a dash before the last octet is no range: the address is a host name such as a-b.c.d.e
                    Enqueue(address);
                }
            }
            catch (Exception e)
            {
                // hopefully if a non-numeric string was parsed for a valid address to parse
                // we will regain faith in humanity 
                string message = e.Message;
                if (e.InnerException != null)
                    message = message + System.Environment.NewLine + System.Environment.NewLine + e.InnerException.Message;
                if (string.Compare(message, "Additional non-parsable characters are at the end of the string.", true) == 0)
                {
                    //Must not be a range string, lets pass this string on as a complete address for scanning
                    Enqueue(address);
                }
                //This is a range excetption that is not expected.. so display this risk within the messages..
                else
                {
                    MessageBox.Show(this, message, "Exception", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }

        /// <summary>
        /// Checks an address for the specification of wildcard address range and generates 
        /// queue entries for the appropriate network addresses if a range is included in
        /// the specified address. Wildcards are only supported for the last two octets of an
        /// IPv4 address.
        /// <remarks>
        /// Wildcards are only supported for the ipv4 format and are limited
        /// to the range bounded by 0.0.0.0 through 255.255.255.255.  
        /// </remarks>
        /// </summary>
        /// <param name="address">Network address which may contain a wildcard.</param>
        private void HandleWildCards(string address)
        {
            // fail = true
            bool fail = false;

            string[] parts = address.Split(new char[] { '.' });
            if (parts.Length != 4)
            {
                MessageBox.Show(this, address + " is not a valid network address and will be ignored.",
                    "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

                return;
            }
            // authorize wildcard for 3rd and 4th octet.
            if (parts[0] != "*" && parts[1] != "*")
            {
                uint val0 = 0, val1 = 0, val2 = 0;

                try
                {
                    val0 = Convert.ToUInt32(parts[0]);
                    val1 = Convert.ToUInt32(parts[1]);
                }
                catch
                {
                    fail = true;
                }

                if (val0 > 255 || val1 > 255 || fail)
                {
                    MessageBox.Show(this, address + " is not a valid network range and will be ignored.",
                        "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                if (parts[2] == "*")
                {
                    for (int i = 0; i < 256; i++)
                    {
                        if (parts[3] == "*")
                        {
                            for (int j = 1; j < 255; j++)
                            {
                                Enqueue(parts[0] + "." + parts[1] + "." + i + "." + j);
                            }
                        }
                    }
                    return;
                }
                else
                {
                    try
                    {
                        val2 = Convert.ToUInt32(parts[2]);
                    }
                    catch
                    {
                        fail = true;
                    }
                    if (val2 > 255 || fail)
                    {
                        MessageBox.Show(this, address + " is not a valid network range and will be ignored.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }

                    if (parts[3] == "*")
                    {
                        for (int j = 1; j < 255; j++)
                        {
                            Enqueue(parts[0] + "." + parts[1] + "." + parts[2] + "." + j);
                        }
                        return;
                    }
                }

            }
            else
            {
                MessageBox.Show(address + " is not supported and will be ignored. Asterisk(*) can be only used in third and fourth octet.",
                    "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Removes all entries from the queue, processes the string of target addresses entered by the user and performs
        /// initial address or range processing of the entry string and enqueues the network addresses 
        /// extracted from the entry string.
        /// <remarks>
        /// Addresses may be separated by either comma(,) or semicolon(;).
        /// </remarks>
        /// </summary>
        void BuildQueue()
        {
            // create a new queue for addresses
            addressQueue = new Queue();

            String[] addresses;
            int delim = addressBox.Text.IndexOfAny(new char[] { ',', ';' });
            if (-1 != delim)
            {
                if (',' == addressBox.Text[delim])
                {
                    addresses = addressBox.Text.Split(new char[] { ',' });
                }
                else
                {
                    addresses = addressBox.Text.Split(new char[] { ';' });
                }
            }
            else
            {
                addresses = new String[] { this.addressBox.Text };
            }

            // process the addresses entered in the text box
            foreach (String s in addresses)
            {
                string address = s.Trim();
                if (address.IndexOf('*') != -1)
                {
                    if (address.IndexOf('-') == -1)
                    {
                        HandleWildCards(address);
                    }
                }
                else
                {
                    if (address.IndexOf('-') != -1)
                    {
                        HandleRange(address);
                    }
                    else if (address.Length > 0)
                    {
                        Enqueue(address);
                    }
                }
            }
        }

        void BuildQueueFromTable()
        {
            // create a new queue for addresses
            addressQueue = new Queue();

            foreach (ListViewItem item in iLOList.Items)
            {
                Enqueue(item.SubItems[0].Text);
            }
        }

        /// <summary>
        /// Stores the entered addresses and login name in the registry so that they are restored
        /// the next time the page is created.
        /// </summary>
        private void LatchSettings()
        {
            // Update the registry with the scan settings

            try
            {
                Microsoft.Win32.RegistryKey localMachine = Microsoft.Win32.Registry.LocalMachine;
                using (Microsoft.Win32.RegistryKey softwareKey = localMachine.OpenSubKey("Software", true))
                using (Microsoft.Win32.RegistryKey companyKey = softwareKey.CreateSubKey("MivoVik"))
                using (Microsoft.Win32.RegistryKey applicationKey = companyKey.CreateSubKey("MPScanner"))
                {
                    applicationKey.SetValue("addresses", addressBox.Text);
                    applicationKey.SetValue("loginName", loginName.Text);
                }
            }
            catch (UnauthorizedAccessException)
            { }
        }

        /// <summary>
        /// Click handler for the startButton: starts a find, a verify or stops a running scan.
        /// </summary>
        private void startButton_Click( object sender, EventArgs e )
        {
            // clear the status bar every time the Find or Stop button is clicked
            statusBar.Text = "";

            if( "Find" == startButton.Text )
            {
                if (addressBox.Text == string.Empty)
                {
                    MessageBox.Show("Please specify iLO Addresses and then click Find button", "Addresses Box Empty!");
                    return;
                }
                if(addressBox.Text.Contains(";") && addressBox.Text.Contains(","))
                {
                    MessageBox.Show("Please use either semicolon or comma, not both together.",
                      "Information",
                      MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                cancelSearch = false;

                addressBox.Enabled = false;

                LatchSettings();

                updateWizardPages = true;

                //Added for continous scan support
                nextDisable = true;

                VerifyClicked(this, EventArgs.Empty);

                startButton.Text = "Stop";
                
                // process all of the addresses
                BuildQueue();

                // kickoff a thread to process the addresses in parallel
                scanThread = new Thread(new ThreadStart(this.ScanThread));
                scanThread.Start();

            }
            else if (startButton.Text == "Verify")
            {
                //Added for Continuous Scan support. 
                nextDisable = true;
                VerifyClicked(this, EventArgs.Empty);

                cancelSearch = false;

                LatchSettings();

                updateWizardPages = true;

                startButton.Text = "Stop";

                BuildQueueFromTable();

                scanThread = new Thread(new ThreadStart(this.ScanThread));
                scanThread.Start();
            }
            else if( "Stop" == startButton.Text )
            {
                //Added for continous scan support
                nextDisable = false;
                VerifyClicked(this, EventArgs.Empty);

                cancelSearch = true;

                startButton.Enabled = false;

                startButton.Text = "Wait";
            }
            else 
            {
                cancelSearch = false;

                startButton.Enabled = false;

                startButton.Text = "Wait";
            }
        }

        /// <summary>
        /// Ensures that the scan start button says Find and enables navigation to the next 
        /// wizard page. This allows navigation to subsequest wizard pages in the case that a previously performed 
        /// find has not been stopped.
        /// </summary>
        public void Stop()
        {
            if ("Stop" == startButton.Text )
            {
                startButton.PerformClick();    
            }
        }

        #endregion Address entry and queue management methods
                
        #region accessors and mutators for wizard support
        
        /// <summary>
        /// Used by the wizard host to control the need to call update on the subordinate pages in the wizards.
        /// </summary>
        public bool UpdateWizardPages
        {
            get
            {
                return updateWizardPages;
            }
            set
            {
                updateWizardPages = value;
            }
        }

        /// <summary>
        /// Gets page title for wizard support.
        /// </summary>
        public string title
        {
            get
            {
                return "Find Management Processors";
            }
        }

        /// <summary>
        /// Gets sub title for wizard support.
        /// </summary>
        public string description
        {
            get
            {
                return "Scan network addresses and subnets to find all management processors that you wish to configure.";
            }
        }

        #endregion accessors and mutators for wizard support

        /// <summary>
        /// Triggered when the import button is clicked. This displays the open file dialogue box to select a file
        /// to import. Entries already listed for an imported address are replaced. 
        /// The file that is imported is expected to be of the same format as an export file.
        /// </summary>
        private void importButton_Click(object sender, EventArgs e)
        {
          
            OpenFileDialog importFileDialog = new OpenFileDialog();

            importFileDialog.Filter = "Text files (*.txt)|*.txt";
            importFileDialog.FilterIndex = 1;
            importFileDialog.DefaultExt = "txt";
            importFileDialog.RestoreDirectory = true;
            importFileDialog.CheckFileExists = true;

             
            if (importFileDialog.ShowDialog() == DialogResult.OK)
            {
                using (StreamReader importStream = new StreamReader(importFileDialog.OpenFile()))
                {                        
                                           
                    try
                    {
                        string line;  
                        
                        while ((line = importStream.ReadLine()) != null)
                        {
                            if(line != "")
                            {
                                string[] parts = line.Split(new char[] { ';', ',' }, 12);
                                if (parts.Length > 6)
                                 {
                                    ListViewItem gridLine = new ListViewItem(parts[0]);
                                    gridLine.SubItems.Add(parts[1]);
                                    gridLine.SubItems.Add(parts[2]);
                                    gridLine.SubItems.Add(parts[3]);
                                    gridLine.SubItems.Add(parts.Length > 7 ? parts[7] : "");
                                    if (parts.Length > 8)
                                    {
                                        gridLine.SubItems.Add(parts[8]);
                                    }
                                    else
                                    {
                                        gridLine.SubItems.Add("");
                                    }
                                    gridLine.SubItems.Add(parts[4]);
                                    gridLine.SubItems.Add(parts[5]);
                                    gridLine.SubItems.Add(parts[6]);


                                    try
                                    {
                                        gridLine.SubItems.Add(parts[9]);
                                    }
                                    catch (Exception)
                                    {
                                        gridLine.SubItems.Add("");
                                    }

                                    try
                                    {
                                        gridLine.SubItems.Add(parts[10]);
                                    }
                                    catch (Exception)
                                    {
                                        gridLine.SubItems.Add("");
                                    }

                                    try
                                    {
                                        gridLine.SubItems.Add(parts[11]);
                                    }
                                    catch (Exception)
                                    {
                                        gridLine.SubItems.Add("");
                                    }

                                    //Remove entries in List View if they already exits. Associated with fixing Space Question #74. 
                                    foreach (ListViewItem item in iLOList.Items)
                                    {
                                        if (item.SubItems[0].Text == gridLine.SubItems[0].Text)
                                        {
                                            item.Remove();
                                        }
                                    }

                                    iLOList.Items.Add(gridLine);

                                    //add sort here instead of TableSorter
                                    iLOList.Sort();
                                }
                            }
                        }

                    }
                    catch (Exception)
                    {
                        MessageBox.Show("Error while importing the file! File may be corrupt!", "File Import",
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);

                        return;
                    }
                    
                }
            }

            if (iLOList.Items.Count > 0)
            {
                ChangeMode(MODE.update);
            }
        }

        /// <summary>
        /// Triggered when the export button is clicked. This displays the save file dialogue to specify an export
        /// file and then exports information from the datagrid to the file. If information for any management
        /// processors has not been gathered, then file specification is not provided and a helpful message is generated.
        /// </summary>
        private void exportButton_Click(object sender, EventArgs e)
        {
            bool isData = false;
          
            if (iLOList.Items.Count == 0)
            {
                MessageBox.Show("List is empty. No data to export.", "Alert!",
                                 MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            foreach (ListViewItem item in iLOList.Items)
            {
                if (item.SubItems[1].Text != "Unknown" && item.SubItems[1].Text != "RIBCL via IPv6 is not supported" &&
                    item.SubItems[1].Text != "Invalid Address" && item.SubItems[1].Text != "Connect Failed")
                {
                    // Validate that there is some data to export.
                    isData = true;
                    break;
                }
            }

            if (!isData)
            {
                // No data to export since all scans returned Not Available
                MessageBox.Show("No data to export", "Alert!", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
       
            SavePasswords passwordsWarning = new SavePasswords();
            if (!passwordsWarning.SkipWarning)
            {
                passwordsWarning.ShowDialog();
            }

            SaveFileDialog exportFileDialog = new SaveFileDialog();

            exportFileDialog.Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*";
            exportFileDialog.FilterIndex = 1;
            exportFileDialog.RestoreDirectory = true;
            exportFileDialog.DefaultExt = "txt";
            exportFileDialog.CreatePrompt = true;

            if (exportFileDialog.ShowDialog() == DialogResult.OK)
            {
                using (StreamWriter exportStream = new StreamWriter(exportFileDialog.OpenFile()))
                {
                    foreach (ListViewItem item in iLOList.Items)
                    {
                        if (item.SubItems[1].Text != "Unknown" && item.SubItems[1].Text != "RIBCL via IPv6 is not supported" &&
                            item.SubItems[1].Text != "Invalid Address" && item.SubItems[1].Text != "Connect Failed")
                            {
                                // The login name and password are written right after the DNS name,
                                // followed by the LDAP and Kerberos status and the remaining fields.

                                exportStream.Write(item.SubItems[0].Text);
                                exportStream.Write(";" + item.SubItems[1].Text);
                                exportStream.Write(";" + item.SubItems[2].Text);
                                exportStream.Write(";" + item.SubItems[3].Text);
                                exportStream.Write(";" + item.SubItems[6].Text);
                                exportStream.Write(";" + item.SubItems[7].Text);
                                exportStream.Write(";" + item.SubItems[8].Text);
                                exportStream.Write(";" + item.SubItems[4].Text);
                                exportStream.Write(";" + item.SubItems[5].Text);
                                exportStream.Write(";" + item.SubItems[9].Text);
                                exportStream.Write(";" + item.SubItems[10].Text);
                                exportStream.Write(";" + item.SubItems[11].Text);

                                exportStream.WriteLine("");
                            }
                    }
                }
            }
        }

        /// <summary>
        /// Triggered when the clear button is clicked. This leaves the current mode in the Find state and clears
        /// the management processors currently listed in the data grid. 
        /// </summary>
        private void clearButton_Click(object sender, EventArgs e)
        {
            loginName.Enabled = true;
            password.Enabled = true;
            ChangeMode(MODE.start);
        }

        /// <summary>
        /// Switches the mode of the find tab between find, verify, and busy modes. In find mode addresses can be entered and the find button
        /// clicked. In the verify mode the address box is disabled and the button verifies the listed addresses. The
        /// busy mode is currently unused.
        /// </summary>
        /// <param name="mode">The mode for the Find tab</param>
        private void ChangeMode(MODE mode)
        {
            switch (mode)
            {
                case MODE.start:
                    iLOList.Items.Clear();
                    startButton.Text = "Find";
                    addressBox.Enabled = true;
                    break;

                case MODE.update:
                    startButton.Text = "Verify";
                    addressBox.Enabled = false;
                    break;
                case MODE.busy:
                default:
                    break;
            }
        }

        /// <summary>
        /// Opens an Internet page to the active management processor selected in the scan results
        /// data grid displayed in the GUI. The page that opens is the management processor's main 
        /// GUI page. 
        /// </summary>
        private void iLOList_ItemActivate(object sender, EventArgs e)
        {
            try
            {
                Process mpGUIActivator = new Process();

                // if the network address contains a colon then this is an ipv6 address
                if (iLOList.SelectedItems[0].Text.Contains(":"))
                {
                    // surround the address with square brackets
                    mpGUIActivator.StartInfo.FileName = "http://[" + iLOList.SelectedItems[0].Text + "]";
                }
                else
                {
                    mpGUIActivator.StartInfo.FileName = "http://" + iLOList.SelectedItems[0].Text;
                }

                mpGUIActivator.StartInfo.Verb = "open";
                mpGUIActivator.StartInfo.UseShellExecute = true;
                mpGUIActivator.Start();
                mpGUIActivator.Close();
            }
            catch
            {
            }
        }
    }
}
