/*
 * Runs a multi-page setup wizard inside one fixed-size form. Each page is a child control built in
 * Wizard_Load. All pages share one spot, and only one is shown at a time. nextButton_Click and
 * backButton_Click find the visible page and switch to the next or previous one. Before a page is
 * shown, a CopyFrom method rebuilds its list view from an earlier page's rows and reorders the
 * columns. The route depends on the schema method and Kerberos choices held by selectSchema, and
 * on two fields, kerberosPathInWizard and kerberosCapableCount, that carry state from one click to
 * the next.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace BRIBELOR
{
    /// <summary>
    /// Hosts every page and the shared Back, Next and Cancel buttons. Which page is current is
    /// never stored: the navigation handlers work it out from page visibility, so at most one page
    /// may be Visible at a time.
    /// </summary>
    public class Wizard : System.Windows.Forms.Form
    {
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.GroupBox groupBox5;
        private System.Windows.Forms.Label headerArea;
        private System.Windows.Forms.GroupBox headerDivider;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Button nextButton;
        private System.Windows.Forms.Button backButton;
        private System.Windows.Forms.Label titleLabel;
        private System.Windows.Forms.Label descriptionLabel;
        private System.Windows.Forms.PictureBox pictureBox1;

        private Welcome welcome;
        private Scan scan;
        private Name name;
        private Firmware firmware;
        private SetupDir setupDir;
        private CreateObject createObject;
        private SelectSchema selectSchema;
        private ConfigGroups configGroups;
        private SimpleChange simpleChange;
        private ConfigureKerberos configureKerberos;
        private KerberosCompObjects kerberosCompObjects;
        private KerbObjectsDisplay kerberosObjectsDisplay;
        private SetupDirKerberos setupDirKerberos;
        private DirectoryTests directoryTests;
        private LDAPCACertImport ldapCACertImport;
        /// <summary>
        /// Set to true only when Next on createObject or configGroups detours to the Kerberos
        /// pages. That happens when KERBEROSTYPE is 2 and kerberosCapableCount is above zero.
        /// backButton_Click reads it to route setupDir and directoryTests back, and clears it
        /// whenever Back returns to selectSchema.
        /// </summary>
        private bool kerberosPathInWizard;
        /// <summary>
        /// Count of checked selectSchema rows whose column 1 is not "Unknown" and whose column 2
        /// matches one of three listed type strings. It is recounted from zero on each Next from
        /// selectSchema. A count of zero turns the Kerberos steps into a message instead of a page.
        /// </summary>
        private int kerberosCapableCount;

        private System.IO.StreamWriter _outputStream;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public Wizard()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            // Both start cleared. Only nextButton_Click sets them, and backButton_Click clears the
            // flag.
            kerberosPathInWizard = false;
            kerberosCapableCount = 0;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only the designer container is disposed here. The pages joined the form through
            // Parent, so they sit in Controls and base.Dispose disposes them with the other child
            // controls.
            if ( disposing )
            {
                if( components != null )
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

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
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.headerDivider.SuspendLayout();
            this.groupBox3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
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
            this.cancelButton.Location = new System.Drawing.Point(504, 520);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 1;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // nextButton
            // 
            this.nextButton.Location = new System.Drawing.Point(416, 520);
            this.nextButton.Name = "nextButton";
            this.nextButton.Size = new System.Drawing.Size(75, 23);
            this.nextButton.TabIndex = 2;
            this.nextButton.Text = "Next >";
            this.nextButton.Click += new System.EventHandler(this.nextButton_Click);
            // 
            // backButton
            // 
            this.backButton.Location = new System.Drawing.Point(344, 520);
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
            this.groupBox5.Location = new System.Drawing.Point(0, 512);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Size = new System.Drawing.Size(584, 3);
            this.groupBox5.TabIndex = 6;
            this.groupBox5.TabStop = false;
            // 
            // titleLabel
            // 
            this.titleLabel.BackColor = System.Drawing.SystemColors.Window;
            this.titleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.titleLabel.Location = new System.Drawing.Point(24, 8);
            this.titleLabel.Name = "titleLabel";
            this.titleLabel.Size = new System.Drawing.Size(440, 23);
            this.titleLabel.TabIndex = 7;
            // 
            // descriptionLabel
            // 
            this.descriptionLabel.BackColor = System.Drawing.SystemColors.Window;
            this.descriptionLabel.Location = new System.Drawing.Point(24, 32);
            this.descriptionLabel.Name = "descriptionLabel";
            this.descriptionLabel.Size = new System.Drawing.Size(456, 32);
            this.descriptionLabel.TabIndex = 8;
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.SystemColors.Window;
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(486, 12);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(93, 40);
            this.pictureBox1.TabIndex = 5;
            this.pictureBox1.TabStop = false;
            // 
            // Wizard
            // 
            this.AcceptButton = this.nextButton;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(584, 556);
            this.Controls.Add(this.descriptionLabel);
            this.Controls.Add(this.titleLabel);
            this.Controls.Add(this.groupBox5);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.headerDivider);
            this.Controls.Add(this.backButton);
            this.Controls.Add(this.nextButton);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.headerArea);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.HelpButton = true;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Wizard";
            this.Text = "Directories Support for ProLiant Management Processors";
            this.Load += new System.EventHandler(this.Wizard_Load);
            this.headerDivider.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }
        /// <summary>
        /// Builds every page once, when the form loads. After this the navigation handlers only
        /// show, hide and refill pages; none is recreated, so a page keeps its control state while
        /// the user moves back and forth.
        /// </summary>
        private void Wizard_Load(object sender, System.EventArgs e)
        {
            //
            // Set the position and parent of the pages here so that they
            // get the same coordinate system as the buttons 
            //
            welcome = new Welcome();
            // Setting Parent adds the page to this form's Controls, so Location below is in the
            // same coordinates as the buttons and header labels.
            welcome.Parent = this;
            // The welcome page alone sits at headerArea's point (0,0) and is brought to the front,
            // so it covers the header strip. Pages placed later start at headerDivider (0,64),
            // below the title and description labels.
            welcome.Location = this.headerArea.Location;
            welcome.BringToFront();

            // Several pages are handed the form's button fields by ref, so the page receives the
            // fields themselves rather than copies of them.
            scan = new Scan(ref nextButton);
            scan.Parent = this;
            scan.Location = this.headerDivider.Location;
            // Every page except welcome starts hidden, so exactly one page is Visible when
            // navigation begins.
            scan.Hide();

            // add new and keep the paths intact i.e. in the same sequence
            directoryTests = new DirectoryTests(ref backButton, ref cancelButton);
            directoryTests.Parent = this;
            directoryTests.Location = this.headerDivider.Location;
            directoryTests.Hide();

            ldapCACertImport = new LDAPCACertImport(ref backButton, ref nextButton);
            ldapCACertImport.Parent = this;
            ldapCACertImport.Location = this.headerDivider.Location;
            ldapCACertImport.Hide();

            name = new Name(ref nextButton);
            name.Parent = this;
            name.Location = this.headerDivider.Location;
            name.Hide();

            firmware = new Firmware(ref backButton, ref nextButton, ref cancelButton);
            firmware.Parent = this;
            firmware.Location = this.headerDivider.Location;
            firmware.Hide();

            setupDir = new SetupDir(ref backButton, ref nextButton);
            setupDir.Parent = this;
            setupDir.Location = this.headerDivider.Location;
            setupDir.Hide();
            
            createObject = new CreateObject(ref backButton, ref nextButton);
            createObject.Parent = this;
            createObject.Location = this.headerDivider.Location;
            createObject.Hide();

            selectSchema = new SelectSchema();
            selectSchema.Parent = this;
            selectSchema.Location = this.headerDivider.Location;
            selectSchema.Hide();

            // selectSchema must be created above this line, because configGroups takes that field
            // as an argument and the field would still be null if it came first.
            configGroups = new ConfigGroups(ref nextButton, ref selectSchema);
            configGroups.Parent = this;
            configGroups.Location = this.headerDivider.Location;
            configGroups.Hide();

            simpleChange = new SimpleChange(ref nextButton, ref nextButton);
            simpleChange.Parent = this;
            simpleChange.Location = this.headerDivider.Location;
            simpleChange.Hide();

            configureKerberos = new ConfigureKerberos();
            configureKerberos.Parent = this;
            configureKerberos.Location = this.headerDivider.Location;
            configureKerberos.Hide();

            kerberosCompObjects = new KerberosCompObjects(ref nextButton);
            kerberosCompObjects.Parent = this;
            kerberosCompObjects.Location = this.headerDivider.Location;
            kerberosCompObjects.Hide();
            
            kerberosObjectsDisplay = new KerbObjectsDisplay(ref nextButton, ref backButton);
            kerberosObjectsDisplay.Parent = this;
            kerberosObjectsDisplay.Location = this.headerDivider.Location;
            kerberosObjectsDisplay.Hide();

            setupDirKerberos = new SetupDirKerberos(ref nextButton, ref backButton);
            setupDirKerberos.Parent = this;
            setupDirKerberos.Location = this.headerDivider.Location;
            setupDirKerberos.Hide();

            // Back is off on the welcome page. nextButton_Click turns it on when moving to scan,
            // and backButton_Click turns it off again when returning to welcome.
            backButton.Enabled = false;
        }

        /// <summary>
        /// Handler for scan.VerifyClicked. It copies scan.nextDisable onto Next, so Next is enabled
        /// exactly when that flag is false. It only assigns Enabled, so calling it several times
        /// gives the same result as calling it once.
        /// </summary>
        private void NextDisable(object sender, System.EventArgs e)
        {
            if (scan.nextDisable)
            {
                nextButton.Enabled = false;
            }
            else
            {
                nextButton.Enabled = true;
            }
        }

        /// <summary>
        /// Rebuilds the firmware list from scratch on every Next from scan, so checks or edits made
        /// earlier on the firmware list do not survive a Back and Next. Each kept scan row becomes
        /// a checked row of fourteen columns, 0 to 13, taken from scan columns in the order 0, 1,
        /// 2, 6, blank, 5, 7, 8, 3, 0, 4, 9, 10, 11.
        /// </summary>
        private void CopyFromScanToFirmware()
        {
            firmware.firmwareView.Items.Clear();
            
            foreach (ListViewItem l in scan.iLOList.Items)
            {
                ListViewItem x = new ListViewItem(l.Text);
                // A row is copied only when its column 1 matches none of the eight status strings
                // listed here, such as "Unknown", "Invalid Address" or "Connect Failed". A row
                // with "Connect Failed" is skipped, while any other text passes.
                if (!l.SubItems[1].Text.Equals("Unknown") && !l.SubItems[1].Text.Equals("RIBCL via IPv6 is not supported") && !l.SubItems[1].Text.Equals("iLO") && !l.SubItems[1].Text.Equals("iLO 2") && !l.SubItems[1].Text.Equals("RILOE") && !l.SubItems[1].Text.Equals("RILOE II") && !l.SubItems[1].Text.Equals("Invalid Address") && !l.SubItems[1].Text.Equals("Connect Failed"))
                {
                    try
                    {
                        x.SubItems.Add(l.SubItems[1].Text);
                    }
                    catch (System.ArgumentOutOfRangeException)
                    {
                        // A missing source column 1, 2 or 6 drops the whole row, because continue
                        // moves to the next scan row before x is added.
                        continue;
                    }

                    try
                    {
                        x.SubItems.Add(l.SubItems[2].Text);
                    }
                    catch (System.ArgumentOutOfRangeException)
                    {
                        continue;
                    }

                    try
                    {
                        x.SubItems.Add(l.SubItems[6].Text);
                    }
                    catch (System.ArgumentOutOfRangeException)
                    {
                        continue;
                    }

                    // Column 4 is always left blank here.
                    x.SubItems.Add("");

                    try
                    {
                        // From this point a missing source column becomes an empty string instead
                        // of dropping the row, so every row keeps the same column count. Later
                        // readers such as CopyFromFirmwareToSelectSchema index up to column 13.
                        x.SubItems.Add(l.SubItems[5].Text); /* ILO Generation */
                    }
                    catch (System.ArgumentOutOfRangeException)
                    {
                        x.SubItems.Add("");
                    }

                    try
                    {
                        x.SubItems.Add(l.SubItems[7].Text); /* iLO Group support */
                    }
                    catch (System.ArgumentOutOfRangeException)
                    {
                        x.SubItems.Add("");
                    }

                    try
                    {
                        x.SubItems.Add(l.SubItems[8].Text); /* LOM system */
                    }
                    catch (System.ArgumentOutOfRangeException)
                    {
                        x.SubItems.Add("");
                    }
                    
                    try
                    {
                        x.SubItems.Add(l.SubItems[3].Text); /* LDAP status */
                    }
                    catch (System.ArgumentOutOfRangeException)
                    {
                        // A missing column 3 shows a message box, then goes on with a blank column
                        // like the others.
                        System.Windows.Forms.MessageBox.Show("LDAP status exception");
                        x.SubItems.Add("");
                    }
                    
                    try
                    {
                        x.SubItems.Add(l.SubItems[0].Text);/* IP */
                    }
                    catch (System.ArgumentOutOfRangeException)
                    {
                        x.SubItems.Add("");
                    }

                    try
                    {
                        x.SubItems.Add(l.SubItems[4].Text);/* expected behavior message */
                    }
                    catch (System.ArgumentOutOfRangeException)
                    {
                        x.SubItems.Add("");
                    }

                    try
                    {
                        // Columns 9 to 11 catch any Exception rather than only
                        // ArgumentOutOfRangeException, and fall back to a blank column.
                        x.SubItems.Add(l.SubItems[9].Text); /* iLO Hostname */
                    }
                    catch (Exception)
                    {
                        x.SubItems.Add("");
                    }

                    try
                    {
                        x.SubItems.Add(l.SubItems[10].Text); /* iLO user name */
                    }
                    catch (Exception)
                    {
                        x.SubItems.Add("");
                    }

                    try
                    {
                        x.SubItems.Add(l.SubItems[11].Text); /* iLO password */
                    }
                    catch (Exception)
                    {
                        x.SubItems.Add("");
                    }
                    // Rows start checked, so every device that passes the filter is selected by
                    // default on the firmware page.
                    x.Checked = true;
                    firmware.firmwareView.Items.Add(x);
                }
            }
        }

        /// <summary>
        /// Fills the name page with the checked selectSchema rows whose column 1 is not "Unknown".
        /// Column 0 is left empty. nextButton_Click will not leave the name page while any checked
        /// row still has that empty text, so the name page must fill it in.
        /// </summary>
        private void CopyFromSelectSchemaToName()
        {
            name.iLOListName.Items.Clear();

            foreach (ListViewItem l in selectSchema.iLOListName.Items)
            {
                if (l.Checked && (!l.SubItems[1].Text.Equals("Unknown")))
                {
                    ListViewItem x = new ListViewItem("");
                    // The part before the first dot is used as the short name, so
                    // "ilo01.corp.example.com" gives "ilo01"; a name without a dot is used whole.
                    int index = l.SubItems[0].Text.IndexOf('.');
                    string iLOname = index < 0 ? l.SubItems[0].Text : l.SubItems[0].Text.Substring(0, index);
                    // The name row layout is: 1 and 2 from selectSchema 1 and 2, 3 the short name,
                    // then selectSchema 5, 6, 7 and 9 in columns 4 to 7.
                    x.SubItems.Add(l.SubItems[1].Text);
                    x.SubItems.Add(l.SubItems[2].Text);
                    x.SubItems.Add(iLOname);
                    x.SubItems.Add(l.SubItems[5].Text);
                    x.SubItems.Add(l.SubItems[6].Text);
                    x.SubItems.Add(l.SubItems[7].Text); // GROUP SUPPORT 
                    x.SubItems.Add(l.SubItems[9].Text); // user name 
                    x.Checked = true;
                    name.iLOListName.Items.Add(x);
                }
            }
        }

        /// <summary>
        /// Fills kerberosCompObjects from the checked selectSchema rows. The outer test drops a row
        /// only when three things hold at once: the row is checked, BoxKerberosSupport is checked,
        /// and column 4 reads "Kerberos Unsupported". With the box unchecked, such a row is kept.
        /// </summary>
        private void CopyFromSelectSchemaToKerbCompObjects()
        {
            kerberosCompObjects.iLOListName.Items.Clear();
            foreach (ListViewItem l in selectSchema.iLOListName.Items)
            {
                if (!l.Checked || !selectSchema.BoxKerberosSupport.Checked || !l.SubItems[4].Text.Equals("Kerberos Unsupported"))
                {
                    if (l.Checked)
                    {
                        int index = l.SubItems[0].Text.IndexOf('.');
                        string iLOname = index < 0 ? l.SubItems[0].Text : l.SubItems[0].Text.Substring(0, index);
                        // A row passes when column 1 is not "Unknown", or when its type column
                        // equals the single type string named here.
                        if ((!l.SubItems[1].Text.Equals("Unknown")) || l.SubItems[2].Text.Equals("iLO 3"))
                        {
                            // Column 0 starts empty, like on the name page. The
                            // kerberosCompObjects branch of nextButton_Click stops while any
                            // checked row has empty text.
                            ListViewItem x = new ListViewItem("");
                            x.SubItems.Add(l.SubItems[1].Text);
                            x.SubItems.Add(l.SubItems[2].Text);
                            x.SubItems.Add(iLOname);
                            x.SubItems.Add(l.SubItems[5].Text);
                            x.SubItems.Add(l.SubItems[6].Text);
                            x.SubItems.Add(l.SubItems[7].Text);
                            // Column 7 keeps the full selectSchema column 0 text, before it was
                            // cut at the dot. Column 8 carries selectSchema column 10.
                            // CopyFromKerberosToObjectDisplay and
                            // CopyFromKerberosObjectToSetupDirKerberos read both.
                            x.SubItems.Add(l.SubItems[0].Text); /* iLO IP */
                            x.SubItems.Add(l.SubItems[10].Text); /* iLO SPN */
                            x.Checked = true;
                            kerberosCompObjects.iLOListName.Items.Add(x);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies only the checked name rows, so rows the user unchecked on the name page never
        /// reach createObject.
        /// </summary>
        private void CopyFromNameToCreateObject()
        {
            createObject.iLOListObj.Items.Clear();

            foreach (ListViewItem l in name.iLOListName.Items)
            {
                if (l.Checked)
                {
                    // The generated name from name column 0 moves to column 1, and name column 1
                    // becomes the row text. Column 3 is set blank, so the short name in name
                    // column 3 is not carried over. Name columns 4 to 7 keep their positions.
                    ListViewItem x = new ListViewItem(l.SubItems[1].Text);
                    x.SubItems.Add(l.Text);
                    x.SubItems.Add(l.SubItems[2].Text);
                    x.SubItems.Add("");
                    x.SubItems.Add(l.SubItems[4].Text);
                    x.SubItems.Add(l.SubItems[5].Text);
                    x.SubItems.Add(l.SubItems[6].Text);
                    x.SubItems.Add(l.SubItems[7].Text);
                    createObject.iLOListObj.Items.Add(x);
                }
            }
        }

        /// <summary>
        /// Copies the checked kerberosCompObjects rows to the display page. It swaps columns 0 and
        /// 1 the same way CopyFromNameToCreateObject does, inserts a blank at 3, and shifts source
        /// columns 3 to 8 into 4 to 9, so the last column ends up in 9.
        /// </summary>
        private void CopyFromKerberosToObjectDisplay()
        {
            kerberosObjectsDisplay.iLOListObj.Items.Clear();
            foreach (ListViewItem l in kerberosCompObjects.iLOListName.Items)
            {
                if (l.Checked)
                {
                    ListViewItem x = new ListViewItem(l.SubItems[1].Text);
                    x.SubItems.Add(l.Text);
                    x.SubItems.Add(l.SubItems[2].Text);
                    x.SubItems.Add("");
                    x.SubItems.Add(l.SubItems[3].Text);
                    x.SubItems.Add(l.SubItems[4].Text);
                    x.SubItems.Add(l.SubItems[5].Text);
                    x.SubItems.Add(l.SubItems[6].Text);
                    x.SubItems.Add(l.SubItems[7].Text);
                    x.SubItems.Add(l.SubItems[8].Text); /* SPN Name */
                    kerberosObjectsDisplay.iLOListObj.Items.Add(x);
                }
            }
        }

        /// <summary>
        /// Reads the checked rows of kerberosCompObjects, not of the display page. Only the domain
        /// name comes from the display page, so the containerDN check in nextButton_Click must run
        /// before this method.
        /// </summary>
        private void CopyFromKerberosObjectToSetupDirKerberos()
        {
            setupDirKerberos.setupRIBList.Items.Clear();

            //iLO 5
            string domainName = kerberosObjectsDisplay.containerDN.Text;
            // The domain is built from the DC parts of the container DN. For
            // "CN=Computers,DC=corp,DC=example,DC=com", the text after the first "DC=" is
            // "corp,DC=example,DC=com", and replacing ",DC=" with "." gives "corp.example.com".
            int dcIndex = domainName.IndexOf("DC=");
            domainName = domainName.Substring(dcIndex + 3);
            domainName = domainName.Replace(",DC=", ".");

            foreach (ListViewItem l in kerberosCompObjects.iLOListName.Items)
            {
                if (l.Checked)
                {
                    if (l.SubItems[1].Text != "Unknown")
                    {
                        // Columns 0 and 1 swap as in the display copy. Source columns 2 and 3 stay
                        // in place, column 4 is blank, and source 4 to 7 move to 5 to 8.
                        // CopyFromSetupDirKerberosToDirectoryTests parses column 7, which holds
                        // source column 6.
                        ListViewItem x = new ListViewItem(l.SubItems[1].Text);
                        x.SubItems.Add(l.SubItems[0].Text);
                        x.SubItems.Add(l.SubItems[2].Text);
                        x.SubItems.Add(l.SubItems[3].Text);
                        x.SubItems.Add("");
                        x.SubItems.Add(l.SubItems[4].Text);
                        x.SubItems.Add(l.SubItems[5].Text);
                        x.SubItems.Add(l.SubItems[6].Text);
                        x.SubItems.Add(l.SubItems[7].Text);
                        // Every row gets the same domain in column 9. The SPN from source column 8
                        // follows it in column 10.
                        x.SubItems.Add(domainName); /* append domain name in row 0 */
                        x.SubItems.Add(l.SubItems[8].Text); /* SPN */
                        setupDirKerberos.setupRIBList.Items.Add(x);
                    }
                }
            }
        }

        /// <summary>
        /// Builds setupDir rows from the checked kerberosCompObjects rows in the same shape as the
        /// Kerberos setup list, but with "N/A" in column 3 and no domain or SPN columns after
        /// column 7.
        /// </summary>
        private void CopyFromKerberosObjectToSetupDir()
        {
            setupDir.setupRIBList.Items.Clear();

            foreach (ListViewItem l in kerberosCompObjects.iLOListName.Items)
            {
                if (l.Checked)
                {
                    if (l.SubItems[1].Text != "Unknown")
                    {
                        ListViewItem x = new ListViewItem(l.SubItems[1].Text);
                        x.SubItems.Add(l.SubItems[0].Text);
                        x.SubItems.Add(l.SubItems[2].Text);
                        x.SubItems.Add("N/A");
                        x.SubItems.Add("");
                        x.SubItems.Add(l.SubItems[4].Text); /* iLO Generation */
                        x.SubItems.Add(l.SubItems[5].Text); /* iLO Group support */
                        x.SubItems.Add(l.SubItems[6].Text); /* LOM system */
                        setupDir.setupRIBList.Items.Add(x);
                    }
                }
            }
        }

        /// <summary>
        /// Fills setupDir on the default-schema route, from the checked selectSchema rows whose
        /// column 1 is not "Unknown". The nine-column layout matches what
        /// CopyFromCreateObjectToSetupDir produces, so setupDir sees the same shape from both
        /// routes.
        /// </summary>
        private void CopyFromSelectSchemaToSetupDir()
        {
            setupDir.setupRIBList.Items.Clear();

            foreach (ListViewItem l in selectSchema.iLOListName.Items)
            {
                if (l.Checked && (!l.SubItems[1].Text.Equals("Unknown")))
                {
                    ListViewItem x = new ListViewItem(l.SubItems[1].Text);
                    int index = l.SubItems[0].Text.IndexOf('.');
                    string iLOname = index < 0 ? l.SubItems[0].Text : l.SubItems[0].Text.Substring(0, index);
                    x.SubItems.Add(iLOname);
                    x.SubItems.Add(l.SubItems[2].Text);
                    // Column 3 is fixed at "N/A" and column 4 at blank. Column 7 receives
                    // selectSchema column 7, the value that CopyFromSetupDirToDirectoryTests and
                    // CopyFromSetupDirToLDAPCACertImport parse as a version number.
                    x.SubItems.Add("N/A");
                    x.SubItems.Add("");
                    x.SubItems.Add(l.SubItems[5].Text); /* iLO Generation */
                    x.SubItems.Add(l.SubItems[6].Text); /* iLO Group support */
                    x.SubItems.Add(l.SubItems[7].Text); /* LOM system */
                    x.SubItems.Add(l.SubItems[9].Text); /* username */
                    setupDir.setupRIBList.Items.Add(x);
                }
            }
        }

        /// <summary>
        /// Copies every createObject row, with no Checked test, because CopyFromNameToCreateObject
        /// already dropped the unchecked ones.
        /// </summary>
        private void CopyFromCreateObjectToSetupDir()
        {
            setupDir.setupRIBList.Items.Clear();

            foreach (ListViewItem l in createObject.iLOListObj.Items)
            {
                ListViewItem x = new ListViewItem(l.Text);
                x.SubItems.Add(l.SubItems[1].Text);
                x.SubItems.Add(l.SubItems[2].Text);
                x.SubItems.Add(l.SubItems[3].Text);
                // A blank column goes into position 4, shifting source columns 4 to 7 to 5 to 8.
                // This gives the same layout as CopyFromSelectSchemaToSetupDir.
                x.SubItems.Add("");
                x.SubItems.Add(l.SubItems[4].Text);
                x.SubItems.Add(l.SubItems[5].Text);
                x.SubItems.Add(l.SubItems[6].Text);
                x.SubItems.Add(l.SubItems[7].Text);
                setupDir.setupRIBList.Items.Add(x);
            }
        }

        /// <summary>
        /// Fills simpleChange for the remaining schema methods. The outer test uses
        /// BoxKerberosDisable the same way CopyFromSelectSchemaToKerbCompObjects uses
        /// BoxKerberosSupport: a checked row marked "Kerberos Unsupported" is dropped only while
        /// that box is checked.
        /// </summary>
        private void CopyFromSelectSchemaToSimple()
        {
            simpleChange.setupRIBList.Items.Clear();

            foreach (ListViewItem l in selectSchema.iLOListName.Items)
            {
                if (!l.Checked || !selectSchema.BoxKerberosDisable.Checked || !l.SubItems[4].Text.Equals("Kerberos Unsupported"))
                {
                    if (l.Checked && (!l.SubItems[1].Text.Equals("Unknown")))
                    {
                        if (!l.SubItems[1].Text.Equals("Unknown"))
                        {
                            int index = l.SubItems[0].Text.IndexOf('.');
                            string iLOname = index < 0 ? l.SubItems[0].Text : l.SubItems[0].Text.Substring(0, index);
                            // This layout has no "N/A" column. selectSchema column 7 lands in
                            // column 6, which is the column CopyFromSimpleToDirectoryTests parses.
                            ListViewItem x = new ListViewItem(l.SubItems[1].Text);
                            x.SubItems.Add(iLOname);
                            x.SubItems.Add(l.SubItems[2].Text);
                            x.SubItems.Add("");
                            x.SubItems.Add(l.SubItems[5].Text); // ilo generation
                            x.SubItems.Add(l.SubItems[6].Text); // support group
                            x.SubItems.Add(l.SubItems[7].Text); // lom type
                            x.SubItems.Add(l.SubItems[9].Text); // user name
                            simpleChange.setupRIBList.Items.Add(x);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the directory test list from every simpleChange row, with no Checked test. A row
        /// is kept only when its type and version pass the check below. Rows that pass are added
        /// checked, with status "Not Run".
        /// </summary>
        private void CopyFromSimpleToDirectoryTests()
        {
            directoryTests.dirTestList.Items.Clear();
            foreach (ListViewItem l in simpleChange.setupRIBList.Items)
            {
                if (!l.SubItems[1].Text.Equals("Unknown"))
                {
                    // Each of the two type strings has its own minimum version in column 6: 1.10
                    // for the first and 2.40 for the second. For example, "2.44" passes the second
                    // test and "2.30" does not. Because && short-circuits, float.Parse runs only
                    // on rows of a matching type, and it throws if that text is not a number.
                    if ((l.SubItems[2].Text == "iLO 5" && float.Parse(l.SubItems[6].Text) >= (float)1.10) || (l.SubItems[2].Text == "iLO 4" && float.Parse(l.SubItems[6].Text) >= (float)2.40))
                    {
                        ListViewItem x = new ListViewItem(l.SubItems[0].Text);
                        x.SubItems.Add(l.SubItems[1].Text);
                        x.SubItems.Add(l.SubItems[2].Text);
                        // Column 3 is a fresh "Not Run" status, and columns 4 and 5 take source
                        // columns 4 and 5.
                        x.SubItems.Add("Not Run");
                        x.SubItems.Add(l.SubItems[4].Text);
                        x.SubItems.Add(l.SubItems[5].Text);
                        x.Checked = true;
                        directoryTests.dirTestList.Items.Add(x);
                    }
                }
            }
        }

        /// <summary>
        /// Same idea as CopyFromSimpleToDirectoryTests, but for the nine-column setupDir layout, so
        /// the version sits in column 7 and the extra columns come from 5 and 6.
        /// </summary>
        private void CopyFromSetupDirToDirectoryTests()
        {
            directoryTests.dirTestList.Items.Clear();
            foreach (ListViewItem l in setupDir.setupRIBList.Items)
            {
                if (!l.SubItems[1].Text.Equals("Unknown"))
                {
                    // Only one type string is version-gated here, at 2.40. The other is accepted
                    // at any version, so its version text is never parsed.
                    if ((l.SubItems[2].Text == "iLO 4" && float.Parse(l.SubItems[7].Text) >= (float)2.40) || (l.SubItems[2].Text == "iLO 5"))
                    {
                        ListViewItem x = new ListViewItem(l.SubItems[0].Text);
                        x.SubItems.Add(l.SubItems[1].Text);
                        x.SubItems.Add(l.SubItems[2].Text);
                        x.SubItems.Add("Not Run");
                        x.SubItems.Add(l.SubItems[5].Text);
                        x.SubItems.Add(l.SubItems[6].Text);
                        x.Checked = true;
                        directoryTests.dirTestList.Items.Add(x);
                    }
                }
            }
        }


        /* iLO 5 */
        private void CopyFromSetupDirToLDAPCACertImport()
        {
            // Fills the certificate import list from every setupDir row not marked "Unknown" whose
            // type and version qualify. It reuses the nine-column setupDir layout, so the version
            // is read from column 7.
            ldapCACertImport.ldapCACertImportList.Items.Clear();
            foreach (ListViewItem l in setupDir.setupRIBList.Items)
            {
                if (!l.SubItems[1].Text.Equals("Unknown"))
                {
                    // One type string is accepted at any version. The other needs a version of at
                    // least 2.53, so for example "2.50" is left out while "2.53" is kept.
                    if (l.SubItems[2].Text == "iLO 5" || ((l.SubItems[2].Text == "iLO 4") && (float.Parse(l.SubItems[7].Text) >= (float)2.53)))
                    {
                        ListViewItem x = new ListViewItem(l.SubItems[0].Text);
                        x.SubItems.Add(l.SubItems[1].Text);
                        x.SubItems.Add(l.SubItems[2].Text);
                        // Column 3 carries setupDir column 8, and column 4 is left blank.
                        x.SubItems.Add(l.SubItems[8].Text);
                        x.SubItems.Add("");
                        x.SubItems.Add(l.SubItems[5].Text);
                        x.SubItems.Add(l.SubItems[6].Text);
                        x.Checked = true;
                        ldapCACertImport.ldapCACertImportList.Items.Add(x);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the directory test list after the Kerberos setup page, with the same version
        /// thresholds as CopyFromSimpleToDirectoryTests: 1.10 and 2.40. Here they are read from
        /// column 7 of the Kerberos setup layout.
        /// </summary>
        private void CopyFromSetupDirKerberosToDirectoryTests()
        {
            directoryTests.dirTestList.Items.Clear();
            foreach (ListViewItem l in setupDirKerberos.setupRIBList.Items)
            {
                if (!l.SubItems[1].Text.Equals("Unknown"))
                {
                    if ((l.SubItems[2].Text == "iLO 5" && float.Parse(l.SubItems[7].Text) >= (float)1.10) || (l.SubItems[2].Text == "iLO 4" && float.Parse(l.SubItems[7].Text) >= (float)2.40))
                    {
                        ListViewItem x = new ListViewItem(l.SubItems[0].Text);
                        // Column 1 takes source column 3 rather than 1, because in the Kerberos
                        // setup layout column 1 holds the generated object name and column 3 holds
                        // the short name.
                        x.SubItems.Add(l.SubItems[3].Text);
                        x.SubItems.Add(l.SubItems[2].Text);
                        x.SubItems.Add("Not Run");
                        x.SubItems.Add(l.SubItems[5].Text);
                        x.SubItems.Add(l.SubItems[6].Text);
                        x.Checked = true;
                        directoryTests.dirTestList.Items.Add(x);
                    }
                }
            }
        }

        /// <summary>
        /// Runs on every Next from the firmware page. The schema and Kerberos checkboxes are
        /// cleared first, so the choice must be made again each time, and then the selectSchema
        /// list is rebuilt from the firmware rows.
        /// </summary>
        private void CopyFromFirmwareToSelectSchema()
        {
            selectSchema.boxDefSchema.Checked = false;
            selectSchema.boxDirDisabled.Checked = false;
            selectSchema.boxHPSchema.Checked = false;
            
            selectSchema.CheckKerberosDisable.Checked = false;
            selectSchema.CheckKerberosEnable.Checked = false;

            selectSchema.iLOListName.Items.Clear();

            foreach (ListViewItem l in firmware.firmwareView.Items)
            {
                // Rows whose column 0 reads "Unknown" are left out. Every other firmware row is
                // added, checked or not.
                if (!l.SubItems[0].Text.Equals("Unknown"))
                {
                    // The row text comes from firmware column 8, followed by firmware columns 0,
                    // 1, 10, 5, 6, 7, 2, 11, 12 and 13 in columns 1 to 10. The copy methods above
                    // index this order.
                    ListViewItem x = new ListViewItem(l.SubItems[8].Text);
                    x.SubItems.Add(l.SubItems[0].Text);  /* firmware version */
                    x.SubItems.Add(l.SubItems[1].Text);  /* iLO Type */
                    x.SubItems.Add(l.SubItems[10].Text);  /* iLO Hostname */
                    x.SubItems.Add(l.SubItems[5].Text);  /* iLO Generation */
                    x.SubItems.Add(l.SubItems[6].Text);  /* iLO Group support*/
                    x.SubItems.Add(l.SubItems[7].Text);  /* LOM system */
                    x.SubItems.Add(l.SubItems[2].Text);  /* LDAP Status */
                    x.SubItems.Add(l.SubItems[11].Text);  /* username */
                    x.SubItems.Add(l.SubItems[12].Text);  /* password */
                    x.SubItems.Add(l.SubItems[13].Text);  /* iLO SPN */
                    // SetCheck receives the row before it joins the list, so any Checked value it
                    // sets is in place when the row appears.
                    selectSchema.SetCheck(ref x);
                    selectSchema.iLOListName.Items.Add(x);
                }
            }
        }

        /// <summary>
        /// Moves forward one step. The else-if chain checks the pages in a fixed order and acts on
        /// the first visible one. A branch either returns early and leaves the current page on
        /// screen, or hides it, fills and shows the next page, and copies that page's title and
        /// description into the header labels.
        /// </summary>
        private void nextButton_Click(object sender, System.EventArgs e)
        {
            // This flag is set only inside the selectSchema branch. It records whether any
            // selected row is marked "Kerberos Unsupported" while the relevant Kerberos box is
            // checked.
            bool kerberosUnsupported = false;
            if (welcome.Visible)
            {
                backButton.Enabled = true;
                nextButton.Enabled = true;
                welcome.Hide();
                scan.Show();
                titleLabel.Text = scan.title;
                descriptionLabel.Text = scan.description;
                // The handler is attached each time the user leaves welcome. Repeated passes
                // attach it again, and since NextDisable only sets Enabled, the repeated calls
                // agree with each other.
                scan.VerifyClicked += new EventHandler(NextDisable);
            }
            else if (scan.Visible)
            {
                // Zero scan results only raises a question. Answering Yes carries on with an empty
                // firmware list.
                if (scan.iLOList.Items.Count == 0)
                {
                    DialogResult dlgResult = MessageBox.Show(this, "No Management Processor is found, do you want to continue anyway?", "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                    if (dlgResult == DialogResult.No)
                    {
                        return;
                    }
                }
                // The copy runs before Stop and Hide, while scan.iLOList still holds the scan
                // results.
                CopyFromScanToFirmware();
                scan.Stop();
                scan.Hide();
                firmware.Show();
                titleLabel.Text = firmware.title;
                descriptionLabel.Text = firmware.description;
            }
            else if (firmware.Visible)
            {
                CopyFromFirmwareToSelectSchema();
                firmware.Hide();
                selectSchema.Show();
                titleLabel.Text = selectSchema.title;
                descriptionLabel.Text = selectSchema.description;
            }
            else if (selectSchema.Visible)
            {
                // The domain check runs only when BoxKerberosSupport is checked. The part after
                // the first dot of each checked row's column 0 is compared with the first checked
                // row's domain. For example, "a.x.com" and "b.y.com" differ, while "a.X.COM"
                // matches "b.x.com".
                if (selectSchema.BoxKerberosSupport.Checked)
                {
                    bool domainsDiffer = false;
                    int cnt = 0;
                    int i = 0;
                    string refDomain = "";
                    string curntDomain = "";
                    foreach (ListViewItem l in selectSchema.iLOListName.Items)
                    {
                        if (l.Checked)
                        {
                            if (cnt == 0)
                            {
                                // The text after the first '.' is treated as the domain.
                                // "ilo01.corp.example.com" gives "corp.example.com", a name
                                // without a dot gives no domain. The first
                                // checked row sets the reference that all later checked rows are
                                // compared with.
                                i = l.SubItems[0].Text.IndexOf('.');
                                refDomain = i < 0 ? "" : l.SubItems[0].Text.Substring(i + 1);
                                curntDomain = refDomain;
                            }
                            else
                            {
                                i = l.SubItems[0].Text.IndexOf('.');
                                curntDomain = i < 0 ? "" : l.SubItems[0].Text.Substring(i + 1);
                            }
                            // A row counts as the same domain when the reference equals its
                            // domain, whatever the case. One mismatch is enough to raise the
                            // prompt below.
                            if (!refDomain.Equals(curntDomain, StringComparison.OrdinalIgnoreCase))
                            {
                                domainsDiffer = true;
                            }
                            // cnt only marks whether the reference domain has been taken yet. Only
                            // checked rows advance it.
                            cnt++;
                        }
                    }

                    // Answering No keeps the user on selectSchema. The page is not hidden yet at
                    // this point, so the Show call leaves it as it is.
                    if (domainsDiffer)
                    {
                        DialogResult dlgResult = MessageBox.Show(this, "The selected Management Processors are on different network domains, do you want to continue?", "INFORMATION", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                        if (dlgResult == DialogResult.No)
                        {
                            selectSchema.Show();
                            return;
                        }
                    }
                }                

                // At least one row must be checked, and the only way out of this warning is OK,
                // which returns to the page.
                int SelectedCount = 0;
                foreach (ListViewItem l in selectSchema.iLOListName.Items)
                {
                    if (l.Checked)
                        SelectedCount++;
                }

                if (SelectedCount == 0)
                {
                    DialogResult dlgResult = MessageBox.Show(this, "No Management Processor is selected. Please select some of the Management Processors before proceeding further", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    if (dlgResult == DialogResult.OK)
                    {
                        selectSchema.Show();
                        return;
                    }
                }

                // kerberosCapableCount is recounted on every pass so it reflects the current
                // checks. The createObject, configGroups and KERBDISABLED steps read it later.
                kerberosCapableCount = 0;
                foreach (ListViewItem l in selectSchema.iLOListName.Items)
                {
                    if (l.Checked && (!l.SubItems[1].Text.Equals("Unknown")))
                    {
                        if (l.SubItems[2].Text.Equals("iLO 3") || l.SubItems[2].Text.Equals("iLO 4") || l.SubItems[2].Text.Equals("iLO 5"))
                        {
                            kerberosCapableCount += 1;
                        }
                    }
                }


                // KERBEROSTYPE 2 needs directories enabled. The check runs before selectSchema is
                // hidden, so returning here keeps the page in view.
                if (selectSchema.KERBEROSTYPE == 2 && !(selectSchema.DIRENABLED))
                {
                    MessageBox.Show("Please Select One of the Directory methods for Kerberos with LDAP\n\nThis option can not be used when Directory is disabled");
                    return;
                }
                
                // From here selectSchema is hidden. Every early return below calls
                // selectSchema.Show() again, so the user is not left without a visible page.
                selectSchema.Hide();
                // The branch below reads schemaMethod only after these two calls, so keep them
                // ahead of it.
                selectSchema.LatchSettings();
                selectSchema.PopulateSchemaMethod();

                // On the pure Kerberos route, selected rows marked "Kerberos Unsupported" are
                // announced with a Yes or No prompt. They are dropped later by
                // CopyFromSelectSchemaToKerbCompObjects.
                if (selectSchema.schemaMethod == SelectSchema.METHOD.KERBEROS)
                {
                    foreach (ListViewItem l in selectSchema.iLOListName.Items)
                    {
                        if (l.Checked && selectSchema.BoxKerberosSupport.Checked && l.SubItems[4].Text.Equals("Kerberos Unsupported"))
                        {
                            kerberosUnsupported = true;
                        }
                    }
                    if (kerberosUnsupported)
                    {
                        DialogResult dlgResultKerb = MessageBox.Show(this, "Any Management Processor that does not support Kerberos authentication will be filtered out. Do you want to continue anyway?", "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                        if (dlgResultKerb == DialogResult.No)
                        {
                            selectSchema.Show();
                            return;
                        }
                    }
                    // ktpass.exe is looked for in three places: the system directory, then
                    // "Support Tools" under ProgramFiles, then under ProgramFiles(x86). The route
                    // stops only when all three are missing.
                    if (!System.IO.File.Exists(Environment.SystemDirectory + "\\ktpass.exe") && !System.IO.File.Exists(Environment.GetEnvironmentVariable("ProgramFiles") + "\\Support Tools\\ktpass.exe") && !System.IO.File.Exists(Environment.GetEnvironmentVariable("ProgramFiles(x86)") + "\\Support Tools\\ktpass.exe") )
                    {
                        DialogResult ktPassResult = MessageBox.Show(this, "Kerberos configuration can not be carried out from this system, since ktpass.exe is not found at standard path.", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        if (ktPassResult == DialogResult.OK)
                        {
                            selectSchema.Show();
                            return;
                        }
                    }

                    // The Kerberos route reached directly from selectSchema leaves
                    // kerberosPathInWizard false. Only the detours from createObject and
                    // configGroups set it.
                    configureKerberos.Show();
                    titleLabel.Text = configureKerberos.title;
                    descriptionLabel.Text = configureKerberos.description;

                }
                else if (selectSchema.schemaMethod == SelectSchema.METHOD.EXTENDED_SCHEMA)
                {
                    // The extended-schema route continues to the name page, which is filled just
                    // before it is shown.
                    CopyFromSelectSchemaToName();
                    name.Show();
                    titleLabel.Text = name.title;
                    descriptionLabel.Text = name.description;
                }
                else if (selectSchema.schemaMethod == SelectSchema.METHOD.DEFAULT_SCHEMA)
                {
                    configGroups.Show();
                    // configGroups gets the account and directory enable flags from selectSchema
                    // at the moment it is shown.
                    configGroups.Settings(selectSchema.localAccountsEnabled, selectSchema.directoriesEnabled);
                    titleLabel.Text = configGroups.title;
                    descriptionLabel.Text = configGroups.description;
                }
                else
                {
                    // In the remaining methods, unsupported rows only trigger a note with an OK
                    // button before CopyFromSelectSchemaToSimple filters them out.
                    foreach (ListViewItem l in selectSchema.iLOListName.Items)
                    {
                        if (l.Checked && selectSchema.BoxKerberosDisable.Checked && l.SubItems[4].Text.Equals("Kerberos Unsupported"))
                        {
                            kerberosUnsupported = true;
                        }
                    }
                    if (kerberosUnsupported)
                    {
                        DialogResult dlgResultKerb = MessageBox.Show(this, "Any Management Processor that does not support Kerberos authentication will be filtered out.", "INFO", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        if (dlgResultKerb == DialogResult.No)
                        {
                            selectSchema.Show();
                            return;
                        }
                    }
                    // The simpleChange list is rebuilt before the KERBDISABLED check, so it is
                    // already filled even if that check returns to selectSchema.
                    CopyFromSelectSchemaToSimple();
                    bool pswdChangeReq = false;

                    // With KERBDISABLED, at least one capable device is needed. In that case
                    // pswdChangeReq becomes true and simpleChange receives KERBDISABLED and a copy
                    // of DIRENABLED. With no capable device the user is sent back to selectSchema.
                    if (selectSchema.KERBDISABLED)
                    {
                        if(kerberosCapableCount > 0)
                        {
                            pswdChangeReq = true;
                            simpleChange.KERBDISABLED = true;
                            if (selectSchema.DIRENABLED)
                            {
                                simpleChange.DIRENABLED = true;
                            }
                            else
                            {
                                simpleChange.DIRENABLED = false;
                            }
                        }
                        else
                        {
                            MessageBox.Show("No suitable devices are found for Kerberos configuration.\r\n\r\nKerberos settings are supported only in iLO 3, iLO 4 and iLO 5 devices");
                            selectSchema.Show();
                            return;
                        }
                    }
                    
                    // The directory address comes from createObject even on this route, where the
                    // createObject page is not visited. The four empty strings and the null fill
                    // arguments this route does not collect.
                    simpleChange.Settings(createObject.DirAddress, "", "", "", "", selectSchema.localAccountsEnabled, selectSchema.directoriesEnabled, false, null, pswdChangeReq);
                    simpleChange.Show();
                    nextButton.Enabled = true;
                    // The status bar text is cleared so text from an earlier visit to this page
                    // does not show.
                    simpleChange.statusBar.Text = "";     
                    titleLabel.Text = simpleChange.title;
                    descriptionLabel.Text = simpleChange.description;
                }
            }
            // configure kerberos - ldap extended schema path
            else if (configureKerberos.Visible)
            {
                // The fields are checked in a fixed order, and each empty one returns at once. So
                // one click shows at most one warning, for the first empty field in this order:
                // realm, KDC address, KDC port, directory address, directory port, login,
                // password.
                if (configureKerberos.kerbRealmTxt.Text == "")
                {
                    DialogResult configResult = MessageBox.Show(this, "Please enter the kerberos realm", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                    if (configResult == DialogResult.OK)
                    {
                        return;
                    }
                }

                if (configureKerberos.kerbAddressTxt.Text == "")
                {
                    DialogResult configResult = MessageBox.Show(this, "Please enter the KDC server address", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                    if (configResult == DialogResult.OK)
                    {
                        return;
                    }
                }

                if (configureKerberos.kerbPortTxt.Text == "")
                {
                    DialogResult configResult = MessageBox.Show(this, "Please enter the KDC server port", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                    if (configResult == DialogResult.OK)
                    {
                        return;
                    }
                }
                
                if (configureKerberos.dirAddress.Text == "")
                {
                    DialogResult configResult = MessageBox.Show(this, "Please enter the directory server Address", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                    if (configResult == DialogResult.OK)
                    {
                        return;
                    }
                }

                if (configureKerberos.dirServerPort.Text == "")
                {
                    DialogResult configResult = MessageBox.Show(this, "Please enter the directory server port", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                    if (configResult == DialogResult.OK)
                    {
                        return;
                    }
                }

                if (configureKerberos.dirLoginName.Text == "")
                {
                    DialogResult configResult = MessageBox.Show(this, "Please enter the directory server login name", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                    if (configResult == DialogResult.OK)
                    {
                        return;
                    }
                }

                if (configureKerberos.dirPassword.Text == "")
                {
                    DialogResult configResult = MessageBox.Show(this, "Please enter the directory server password", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                    if (configResult == DialogResult.OK)
                    {
                        return;
                    }
                }
                // Any one of the six context DN boxes is enough. The warning shows only when all
                // six are empty, and the group SID check below works the same way.
                if (configureKerberos.contextDn1.Text == "" && configureKerberos.contextDn2.Text == "" 
                    && configureKerberos.contextDn3.Text == "" && configureKerberos.contextDn4.Text == ""
                    && configureKerberos.contextDn5.Text == "" && configureKerberos.contextDn6.Text == "")
                {
                    DialogResult configResult = MessageBox.Show(this, "Distinguished name cannot be blank", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                    if (configResult == DialogResult.OK)
                    {
                        return;
                    }
                }
                if (configureKerberos.groupSid1.Text == "" && configureKerberos.groupSid2.Text == ""
                    && configureKerberos.groupSid3.Text == "" && configureKerberos.groupSid4.Text == ""
                    && configureKerberos.groupSid5.Text == "" && configureKerberos.groupSid6.Text == "")
                {
                    DialogResult configResult = MessageBox.Show(this, "Group SID cannot be blank", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                    if (configResult == DialogResult.OK)
                    {
                        return;
                    }
                }
                // The settings are latched after validation passes, so a click that fails a check
                // never latches partial input.
                configureKerberos.Hide();
                configureKerberos.LatchSettings();
                // kerberosCompObjects is rebuilt from selectSchema each time, so names generated
                // on an earlier visit are replaced with empty text again.
                CopyFromSelectSchemaToKerbCompObjects();
                kerberosCompObjects.Show();

                titleLabel.Text = kerberosCompObjects.title;
                descriptionLabel.Text = kerberosCompObjects.description;

            }
            // KERBEROS + LDAP path continues
            else if (kerberosCompObjects.Visible)
            {
                // Checked rows without a generated name block the step. With no checked rows this
                // loop finds nothing, and the zero-selection question below decides instead.
                foreach (ListViewItem l in kerberosCompObjects.iLOListName.Items)
                {
                    if (l.Checked)
                    {
                        if (l.Text == "")
                        {
                            MessageBox.Show("Object Names have not been generated. Click on the Create Names button to create the names");
                            return;
                        }
                    }
                }

                int SelectedCount = 0;
                foreach (ListViewItem l in kerberosCompObjects.iLOListName.Items)
                {
                    if (l.Checked)
                        SelectedCount++;
                }

                if (SelectedCount == 0)
                {
                    DialogResult dlgResult = MessageBox.Show(this, "No management processors have been selected, do you want to continue anyway?", "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                    if (dlgResult == DialogResult.No)
                    {
                        return;
                    }
                }

                string dirLogin, dirPassword;
                // The directory login and password are read from configureKerberos and passed on.
                // The display page also receives the dictionary built by the scan page.
                configureKerberos.GetParams(out dirLogin, out dirPassword);


                kerberosCompObjects.Hide();

                CopyFromKerberosToObjectDisplay();


                kerberosObjectsDisplay.Settings(configureKerberos.KerberosAddress, configureKerberos.KerberosPort, configureKerberos.KerberosRealm, configureKerberos.DirAddress,
                    configureKerberos.DirPort, dirLogin, dirPassword, scan.GetDictionary);
                kerberosObjectsDisplay.Show();

                titleLabel.Text = kerberosObjectsDisplay.title;
                descriptionLabel.Text = kerberosObjectsDisplay.description;

            }

            else if (kerberosObjectsDisplay.Visible)
            {
                // A container DN is required because CopyFromKerberosObjectToSetupDirKerberos
                // takes the domain name from the DC parts of this field.
                if (kerberosObjectsDisplay.containerDN.Text == "")
                {
                    MessageBox.Show(this, "The Container DN field is blank. Please select \"Computers\" as Container DN from AD", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                CopyFromKerberosObjectToSetupDirKerberos();
                
                string dirLogin, dirPassword;
                configureKerberos.GetParams(out dirLogin, out dirPassword);


                kerberosObjectsDisplay.Hide();

                // Settings receives an empty initial password and true for the flag that the
                // default-schema route also passes as true. KerberosSettings then passes the
                // Kerberos server, realm, dictionary, SID and domain values.
                setupDirKerberos.Settings(configureKerberos.DirAddress, configureKerberos.DirPort, dirLogin, dirPassword, "", selectSchema.localAccountsEnabled, selectSchema.directoriesEnabled, true, configureKerberos.grs);
                setupDirKerberos.KerberosSettings(configureKerberos.KerberosAddress, configureKerberos.KerberosPort, configureKerberos.KerberosRealm, kerberosObjectsDisplay.KerberosDictionary, configureKerberos.GetSID, true,  kerberosObjectsDisplay.domainNameK);
                setupDirKerberos.Show();

                titleLabel.Text = setupDirKerberos.title;
                descriptionLabel.Text = setupDirKerberos.description;

            }
            else if (name.Visible)
            {
                // The name page follows the same rules as kerberosCompObjects: every checked row
                // needs a generated name, and zero checked rows asks before going on.
                foreach (ListViewItem l in name.iLOListName.Items)
                {
                    if (l.Checked)
                    {
                        if (l.Text == "")
                        {
                            MessageBox.Show("Object Names has not been created. Click on the Create Names button to create the names.", "Alert");
                            return;
                        }
                    }
                }

                int SelectedCount = 0;
                foreach (ListViewItem l in name.iLOListName.Items)
                {
                    if (l.Checked)
                        SelectedCount++;
                }

                if (SelectedCount == 0)
                {
                    DialogResult dlgResult = MessageBox.Show(this, "No management processors have been selected, do you want to continue anyway?", "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                    if (dlgResult == DialogResult.No)
                    {
                        return;
                    }
                }

                CopyFromNameToCreateObject();
                name.Hide();
                createObject.Show();
                titleLabel.Text = createObject.title;
                descriptionLabel.Text = createObject.description;
            }
            else if (createObject.Visible)
            {
                // createObject is hidden before the Kerberos check, and both paths below show some
                // other page, so no early return leaves the screen empty.
                createObject.Hide();
                string dirLogin, dirPassword, initPswd;
                createObject.GetParms(out dirLogin, out dirPassword, out initPswd);

                // With KERBEROSTYPE 2 and at least one capable device, the route detours to
                // configureKerberos, with the directory address, login and password from
                // createObject filled in. setupDir is reached later through the Kerberos pages
                // instead.
                if (selectSchema.KERBEROSTYPE == 2)
                {
                    if (kerberosCapableCount > 0)
                    {
                        kerberosPathInWizard = true;
                        configureKerberos.PopulateDirAddress = true;
                        configureKerberos.DirectorySettings(createObject.DirAddress, dirLogin, dirPassword);
                        configureKerberos.Show();
                        titleLabel.Text = configureKerberos.title;
                        descriptionLabel.Text = configureKerberos.description;
                        return;
                    }
                    else
                    {
                        MessageBox.Show("No suitable devices are found for Kerberos configuration.\r\n\r\nKerberos settings are supported only in iLO 3, iLO 4 and iLO 5 devices\r\nSkipping Kerberos settings");
                        // With no capable device, the Kerberos settings are skipped, and the route
                        // falls through to the normal setupDir step.
                        configureKerberos.PopulateDirAddress = false;
                    }
                }

                CopyFromCreateObjectToSetupDir();
    
                setupDir.Settings(createObject.DirAddress, createObject.DirPort, dirLogin, dirPassword, initPswd, selectSchema.localAccountsEnabled, selectSchema.directoriesEnabled, false, null, false);
                // The non-Kerberos route still calls KerberosSettings, with empty strings, a null
                // dictionary and a one-element array.
                setupDir.KerberosSettings("", "", "", null, new string[1], false);
                setupDir.Show();
                titleLabel.Text = setupDir.title;
                descriptionLabel.Text = setupDir.description;
            }
            else if (configGroups.Visible)
            {
                // kerberos config path interrupt - PATH Kerberos + groups + single domain
                configGroups.Hide();
                // This is the same Kerberos detour as on createObject, but the directory address,
                // login and password come from configGroups.
                if (selectSchema.KERBEROSTYPE == 2)
                {
                    if (kerberosCapableCount > 0)
                    {
                        kerberosPathInWizard = true;
                        configureKerberos.Show();
                        configureKerberos.PopulateDirAddress = true;
                        configureKerberos.DirectorySettings(configGroups.directoryAddress, configGroups.dirLogin, configGroups.dirPasswd);

                        titleLabel.Text = configureKerberos.title;
                        descriptionLabel.Text = configureKerberos.description;

                        return;
                    }
                    else
                    {
                        MessageBox.Show("No suitable devices are found for Kerberos configuration.\r\n\r\nKerberos settings are supported only in iLO 3, iLO 4 and iLO 5 devices\r\nSkipping Kerberos settings");
                        configureKerberos.PopulateDirAddress = false;
                    }
                }       
                CopyFromSelectSchemaToSetupDir();
                
                // The default-schema route fixes the directory port at "636", the standard LDAPS
                // port, instead of taking a port from the page.
                setupDir.Settings(configGroups.directoryAddress, "636", configGroups.dirLogin, configGroups.dirPasswd, "", selectSchema.localAccountsEnabled, selectSchema.directoriesEnabled, true, configGroups.grs, selectSchema.genericLDAPEnabled);
                setupDir.KerberosSettings("", "", "", null, new string[1], false);
                setupDir.Show();
                titleLabel.Text = setupDir.title;
                descriptionLabel.Text = setupDir.description;
            }
            else if (simpleChange.Visible)
            {
                // The message always shows, even if every device passes. The copy below then keeps
                // only rows that meet the version limits.
                MessageBox.Show("Directory Tests are supported only on iLO 4 Firmware version 2.40 onwards and iLO 5 from BRIBELOR.", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                CopyFromSimpleToDirectoryTests();
                titleLabel.Text = directoryTests.title;
                descriptionLabel.Text = directoryTests.description;
                simpleChange.Hide();
                directoryTests.Show();
                // directoryTests is the last page on every route. Next is turned off, and Cancel
                // is relabelled "Done". Either label still exits through cancelButton_Click.
                nextButton.Enabled = false;
                cancelButton.Text = "Done";
            }
            else if (setupDir.Visible)
            {
                /* iLO 5 */
                MessageBox.Show("LDAP CA Certificate feature is supported only on iLO 4 Firmware version 2.53 onwards and iLO 5.", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                // setupDir always leads to the certificate import page, which is filled from
                // setupDir's list.
                CopyFromSetupDirToLDAPCACertImport();
                titleLabel.Text = ldapCACertImport.title;
                descriptionLabel.Text = ldapCACertImport.description;
                setupDir.Hide();
                ldapCACertImport.Show();
            }
            else if (setupDirKerberos.Visible)
            {
                MessageBox.Show("Directory Tests are supported only on iLO 4 Firmware version 2.40 onwards and iLO 5 from BRIBELOR.", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                CopyFromSetupDirKerberosToDirectoryTests();
                titleLabel.Text = directoryTests.title;
                descriptionLabel.Text = directoryTests.description;
                setupDirKerberos.Hide();
                directoryTests.Show();
                nextButton.Enabled = false;
                cancelButton.Text = "Done";
            }
            else if (ldapCACertImport.Visible)
            {
                MessageBox.Show("Directory Tests are supported only on iLO 4 Firmware version 2.40 onwards and iLO 5 from BRIBELOR.", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                // The test list is filled from whichever list the schema method used: the setupDir
                // list for default and extended schema, or the simpleChange list for the disabled
                // and KERBDISABLED methods.
                if (selectSchema.schemaMethod == SelectSchema.METHOD.DEFAULT_SCHEMA || selectSchema.schemaMethod == SelectSchema.METHOD.EXTENDED_SCHEMA)
                {
                    CopyFromSetupDirToDirectoryTests();
                }
                else if (selectSchema.schemaMethod == SelectSchema.METHOD.DISABLED || selectSchema.schemaMethod == SelectSchema.METHOD.KERBDISABLED)
                {
                    CopyFromSimpleToDirectoryTests();
                }
                titleLabel.Text = directoryTests.title;
                descriptionLabel.Text = directoryTests.description;
                ldapCACertImport.Hide();
                directoryTests.Show();
                nextButton.Enabled = false;
                cancelButton.Text = "Done";
            }

        }

        /// <summary>
        /// Moves back one step, checking the pages in a fixed order. Every Back click first
        /// re-enables Next and resets its label, so a page that had turned Next off gets it back.
        /// </summary>
        private void backButton_Click(object sender, System.EventArgs e)
        {
            nextButton.Enabled = true;

            nextButton.Text = "Next >";

            // Going back to welcome turns Back off again, mirroring Wizard_Load.
            if (scan.Visible)
            {
                backButton.Enabled = false;
                welcome.Show();
                scan.Hide();
            }
            else if (firmware.Visible)
            {
                scan.Show();
                firmware.Hide();
                titleLabel.Text = scan.title;
                descriptionLabel.Text = scan.description;
            }
            else if (selectSchema.Visible)
            {
                firmware.Show();
                selectSchema.Hide();
                titleLabel.Text = firmware.title;
                descriptionLabel.Text = firmware.description;
            }
            else if (name.Visible)
            {
                selectSchema.Show();
                // Back to selectSchema always clears kerberosPathInWizard, so a fresh schema
                // choice starts without the Kerberos detour.
                kerberosPathInWizard = false;
                name.Hide();
                titleLabel.Text = selectSchema.title;
                descriptionLabel.Text = selectSchema.description;
            }
            else if (createObject.Visible)
            {
                name.Show();
                createObject.Hide();
                titleLabel.Text = name.title;
                descriptionLabel.Text = name.description;
            }

            else if (setupDir.Visible)
            {
                // Back from setupDir also restores the Cancel label, in case it had been changed
                // to "Done".
                nextButton.Enabled = true;
                cancelButton.Text = "Cancel";

                setupDir.Hide();

                // On the Kerberos detour, only KERBEROSTYPE 1 has a page to return to here. That
                // is kerberosObjectsDisplay, shown without updating the header labels.
                if (kerberosPathInWizard)
                {
                    // don't move this up else it will lead to problems KERB-LDAP path else K-L-Extended path
                    if (selectSchema.KERBEROSTYPE == 1)
                    {
                        kerberosObjectsDisplay.Show();
                        return;
                    }
                }
                else
                {
                    // Without the detour flag, the previous page follows schemaMethod:
                    // createObject for extended schema, and configGroups for every other method.
                    if (selectSchema.schemaMethod == SelectSchema.METHOD.EXTENDED_SCHEMA)
                    {
                        createObject.Show();
                        titleLabel.Text = createObject.title;
                        descriptionLabel.Text = createObject.description;
                        return;
                    }
                    else
                    {
                        // K - L - DEFAULT PATH
                        configGroups.Show();
                        titleLabel.Text = configGroups.title;
                        descriptionLabel.Text = configGroups.description;
                        return;
                    }
                }
            }
            else if (configGroups.Visible)
            {
                nextButton.Enabled = true;
                cancelButton.Text = "Cancel";
                selectSchema.Show();
                kerberosPathInWizard = false;
                configGroups.Hide();
                titleLabel.Text = selectSchema.title;
                descriptionLabel.Text = selectSchema.description;
            }
            else if (kerberosCompObjects.Visible)
            {
                // Both branches show configureKerberos, so Back from kerberosCompObjects always
                // returns there, whatever KERBEROSTYPE is.
                if (selectSchema.KERBEROSTYPE == 2)
                {
                    configureKerberos.Show(); 

                }
                else
                {
                    configureKerberos.Show();

                }

                kerberosCompObjects.Hide();
                titleLabel.Text = configureKerberos.title;
                descriptionLabel.Text = configureKerberos.description;
            }
            else if (configureKerberos.Visible)
            {
                // KERBEROS EXTENDED SCHEMA PATH
                if (selectSchema.KERBEROSTYPE == 2 && selectSchema.schemaMethod == SelectSchema.METHOD.EXTENDED_SCHEMA)
                {
                    // Back from configureKerberos goes to the page that led to it. With
                    // KERBEROSTYPE 2 that is createObject for extended schema or configGroups for
                    // default schema. In every other case it is selectSchema, and the detour flag
                    // is cleared.
                    createObject.Show();
                    titleLabel.Text = createObject.title;
                    descriptionLabel.Text = createObject.description;
                }
                else if (selectSchema.KERBEROSTYPE == 2 && selectSchema.schemaMethod == SelectSchema.METHOD.DEFAULT_SCHEMA)
                {
                    configGroups.Show();
                    titleLabel.Text = configGroups.title;
                    descriptionLabel.Text = configGroups.description;
                }
                else
                {
                    selectSchema.Show();
                    kerberosPathInWizard = false;
                    titleLabel.Text = selectSchema.title;
                    descriptionLabel.Text = selectSchema.description;
                }

                // configureKerberos is hidden only after the previous page is shown, so it is
                // hidden on every branch.
                configureKerberos.Hide();
            }
            else if (kerberosObjectsDisplay.Visible)
            {
                // kerberosObjectsDisplay always returns to kerberosCompObjects, whose rows and
                // generated names are still on that page.
                kerberosCompObjects.Show();
                kerberosObjectsDisplay.Hide();
                titleLabel.Text = kerberosCompObjects.title;
                descriptionLabel.Text = kerberosCompObjects.description;
            }
            else if (simpleChange.Visible)
            {
                // simpleChange returns to selectSchema and clears the detour flag, like the other
                // pages that lead back to the schema choice.
                kerberosPathInWizard = false;
                selectSchema.Show();
                simpleChange.Hide();
                titleLabel.Text = selectSchema.title;
                descriptionLabel.Text = selectSchema.description;
            }
            else if (setupDirKerberos.Visible)
            {
                // setupDirKerberos always returns to the object display page.
                kerberosObjectsDisplay.Show();
                setupDirKerberos.Hide();
                titleLabel.Text = kerberosObjectsDisplay.title;
                descriptionLabel.Text = kerberosObjectsDisplay.description;
            }
                // add new and keep paths intact
            else if (ldapCACertImport.Visible)
            {
                // The certificate import page returns to setupDir, the only page that leads to it.
                ldapCACertImport.Hide();
                setupDir.Show();
                titleLabel.Text = setupDir.title;
                descriptionLabel.Text = setupDir.description;
            }
            else if (directoryTests.Visible)
            {
                directoryTests.Hide();
                // The previous page is chosen by schema method because directoryTests is reached
                // from three different pages. A Kerberos detour from a schema ends at setupDirKerberos.
                if (!kerberosPathInWizard && (selectSchema.schemaMethod == SelectSchema.METHOD.DEFAULT_SCHEMA || selectSchema.schemaMethod == SelectSchema.METHOD.EXTENDED_SCHEMA))
                {
                    ldapCACertImport.Show();
                    nextButton.Enabled = true;
                    titleLabel.Text = ldapCACertImport.title;
                    descriptionLabel.Text = ldapCACertImport.description;
                }
                else if (kerberosPathInWizard || selectSchema.schemaMethod == SelectSchema.METHOD.KERBEROS)
                {
                    setupDirKerberos.Show();
                    titleLabel.Text = setupDirKerberos.title;
                    descriptionLabel.Text = setupDirKerberos.description;
                }
                else if (selectSchema.schemaMethod == SelectSchema.METHOD.DISABLED || selectSchema.schemaMethod == SelectSchema.METHOD.KERBDISABLED)
                {
                    simpleChange.Show();
                    titleLabel.Text = simpleChange.title;
                    descriptionLabel.Text = simpleChange.description;
                }
                // Leaving the final page restores the Cancel label that the forward step changed
                // to "Done".
                cancelButton.Text = "Cancel";
            }
        }

        /// <summary>
        /// Both "Cancel" and "Done" end up here, and so does the Esc key, because the form's
        /// CancelButton is this button. Application.Exit closes the whole application, not just
        /// this form.
        /// </summary>
        private void cancelButton_Click(object sender, System.EventArgs e)
        {
            System.Windows.Forms.Application.Exit();
        }
    }
}
