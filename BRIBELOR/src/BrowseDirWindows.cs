/*
 * Shows a dialog that lists the children of a directory entry over LDAP, so the user can walk the
 * tree and pick a distinguished name, which is read back through Dn. The constructors first probe
 * the server's RootDSE to choose the bind mode, then list the parent of the given path. Navigation
 * state is held in currentRootPath. Activating an item moves down using the DN built when it was
 * selected, the up button strips the first RDN, and changes to the type filter or layout relist
 * the same path. Each listing goes through RefreshListView, which applies the type filter and
 * picks an icon for each schema class.
 */
using System;
using System.ComponentModel;
using System.DirectoryServices;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace BRIBELOR
{
	/// <summary>
	/// Dialog for browsing a directory and selecting a distinguished name.
	/// </summary>
	public class BrowseDirWindows : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ListView listView;
		private System.Windows.Forms.Button openButton;
		private System.Windows.Forms.Button cancelButton;
		private System.ComponentModel.IContainer components;

		private string dirAddress;
		private string userName;
		private string password;
		private System.Windows.Forms.ImageList largeImageList;
		private System.Windows.Forms.ComboBox selectedItem;
		private System.Windows.Forms.Button upOne;
		/// <summary>
		/// The path the dialog opened with; cancelButton_Click puts it back so Dn returns it
		/// unchanged.
		/// </summary>
		private string rootPath;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ComboBox typeBox;
		/// <summary>
		/// The DN whose children are listed. An empty string means the server's default entry.
		/// </summary>
		private string currentRootPath;
		/// <summary>
		/// Layout applied on each refresh. It starts as List even though the designer sets Details,
		/// because RefreshListView overwrites the designer value.
		/// </summary>
		private System.Windows.Forms.View view = System.Windows.Forms.View.List;

		public enum TypeFilter {CONTAINER, ROLE, GROUP, ALL};

		private System.Windows.Forms.ImageList imageListSmall;

		private System.Windows.Forms.Button layoutButton;
		/// <summary>
		/// Static, so it is shared by every instance and EDirectory reports the result of the most
		/// recent probe.
		/// </summary>
		private static bool eDirectory;
		private System.DirectoryServices.AuthenticationTypes authentication;

		/// <summary>
		/// Stays false until the constructor's first successful listing. RefreshListView uses it to
		/// decide between throwing and showing a message box, and typeBox_SelectedIndexChanged uses
		/// it to skip relisting during setup.
		/// </summary>
		private bool initialized = false;
		TypeFilter typeFilter;

		private System.Windows.Forms.ColumnHeader NameCol;
		private System.Windows.Forms.ColumnHeader category;
		

		/// <summary>
		/// Builds the dialog and lists the parent of rootPath, so rootPath itself shows as a
		/// selectable entry. If that fails, it falls back to the directory's default root, and if
		/// that also fails it reports the error, closes and throws the error to the caller.
		/// </summary>
		public BrowseDirWindows(string dirAddress, string userName, string password, string rootPath, TypeFilter typeFilter)
		{
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

			this.dirAddress = dirAddress;
			this.userName = userName;
			this.password = password;
			this.rootPath = rootPath;
			this.typeFilter = typeFilter;
			currentRootPath = rootPath;

			selectedItem.Text = rootPath;

			// The first entry is the requested filter and "All types" is always offered.
			// RefreshListView compares against these exact strings, so renaming one changes what
			// is listed.
			switch (typeFilter)
			{
				case TypeFilter.ALL:
					typeBox.Items.Add("All types");
					break;
				case TypeFilter.CONTAINER:
					typeBox.Items.Add("Containers");
					typeBox.Items.Add("All types");
					break;
				case TypeFilter.ROLE:
					typeBox.Items.Add("DRARORO Roles");
					typeBox.Items.Add("All types");
					break;
				case TypeFilter.GROUP:
					typeBox.Items.Add("Groups");
					typeBox.Items.Add("All types");
					break;
			}
			// This raises SelectedIndexChanged, but initialized is still false here, so no listing
			// happens yet.
			typeBox.SelectedIndex = 0;


			// Must run before any listing: it sets the authentication mode and the eDirectory flag
			// that RefreshListView relies on. The returned DN is not used here.
			GetDirectoryServer();

			try
			{
				// Lists the parent, so the starting entry appears among the items. For
				// "OU=Sales,DC=x" this lists "DC=x".
				RefreshListView(ParentPath);
			}
			catch
			{
				try
				{
					RefreshListView("");
				}
				catch
				{
					MessageBox.Show(this, "Unable to access "+dirAddress+". Please verify that your login credentials, the directory server address and the distinguished name next to the Browse button are all valid. If unsure of what the distinguished name should be, leave it blank.", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
					this.Close();
					throw;
				}
			}
			
			initialized = true;
		}

		/// <summary>
		/// Same setup as the other constructor but takes no credentials. userName and password keep
		/// their default null when the entries are bound.
		/// </summary>
		public BrowseDirWindows(string dirAddress, string rootPath, TypeFilter typeFilter)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			this.dirAddress = dirAddress;
			this.rootPath = rootPath;
			this.typeFilter = typeFilter;
			currentRootPath = rootPath;

			selectedItem.Text = rootPath;

			switch (typeFilter)
			{
				case TypeFilter.ALL:
					typeBox.Items.Add("All types");
					break;
				case TypeFilter.CONTAINER:
					typeBox.Items.Add("Containers");
					typeBox.Items.Add("All types");
					break;
				case TypeFilter.ROLE:
					typeBox.Items.Add("DRARORO Roles");
					typeBox.Items.Add("All types");
					break;
				case TypeFilter.GROUP:
					typeBox.Items.Add("Groups");
					typeBox.Items.Add("All types");
					break;
			}
			typeBox.SelectedIndex = 0;


			GetDirectoryServer();

			try
			{
				RefreshListView(ParentPath);
			}
			catch
			{
				try
				{
					RefreshListView("");
				}
				catch
				{
					MessageBox.Show(this, "Unable to access "+dirAddress+". Please verify that your login credentials, the directory server address and the distinguished name next to the Browse button are all valid. If unsure of what the distinguished name should be, leave it blank.", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
					this.Close();
					throw;
				}
			}
			
			initialized = true;
		}


		private string ProviderString(string dirAddr)
		{
			string providerString = "LDAP://";
			if (dirAddr.Length > 0) { providerString += dirAddr + "/"; }
			return providerString;
		}
 

		/// <summary>
		/// Reads the default naming context from the directory's RootDSE and returns it.
		/// Additionally, this function sets a boolean indicating whether we are connected to eDirectory or not,
		/// and picks the authentication type to use accordingly.
		/// </summary>
		private string GetDirectoryServer()
		{
			DirectoryEntry directoryRoot = new DirectoryEntry(ProviderString(dirAddress)+"RootDSE");
			string dn = "";
			
			try 
			{
				// Indexing [0] throws when the attribute is missing, and that exception is what
				// selects the eDirectory branch below.
				dn = (string) directoryRoot.Properties["defaultNamingContext"][0];
				this.authentication = (System.DirectoryServices.AuthenticationTypes.Secure | System.DirectoryServices.AuthenticationTypes.ServerBind);
				eDirectory = false;
				Trace.WriteLine("This directory is not EDirectory");
				Trace.WriteLine("The root is: "+dn);
				
			}
			catch
			{
				// A server whose RootDSE gives no defaultNamingContext is treated as eDirectory
				// and bound with ServerBind over SSL, without Secure, so the password never goes
				// out in the clear.
				this.authentication = System.DirectoryServices.AuthenticationTypes.ServerBind | System.DirectoryServices.AuthenticationTypes.SecureSocketsLayer;
				eDirectory = true;
				Trace.WriteLine("This directory is EDirectory");
			}
			finally 
			{
				directoryRoot.Close();
			}
			
			return dn;
		}

		
		
		/// <summary>
		/// Replaces the list with the children of root. An empty root binds to the server's default
		/// entry.
		/// </summary>
		private void RefreshListView(string root)
		{
			listView.Items.Clear();
			listView.View = view;
			currentRootPath = root;

			try
			{
				DirectoryEntry directoryObject;
				if (root.Length > 0)
					directoryObject = new DirectoryEntry(ProviderString(dirAddress)+root);
				else
				{
					//Get the root if the root is blank, but only if it is not EDirectory
					if (!eDirectory)
					{
						DirectoryEntry directoryRoot = new DirectoryEntry(ProviderString(dirAddress)+"RootDSE");
						// The naming context is only used for display and for currentRootPath. The
						// bind below still goes to the bare server address.
						try { root = (string) directoryRoot.Properties["defaultNamingContext"][0]; }
						catch { root = ""; }
						currentRootPath = root;
						selectedItem.Text = root;
						directoryRoot.Close();
					}
					directoryObject = new DirectoryEntry("LDAP://"+dirAddress);
				}

				directoryObject.AuthenticationType = this.authentication;
				directoryObject.Password = password;
				directoryObject.Username = userName;
				
				DirectoryEntries children = directoryObject.Children;

				// Only the first matching class branch applies to each child. Roles and groups
				// pass their own filter or "All types". Targets, policies, persons and users
				// appear only under "All types". Organizations, units, containers, domains and the
				// portal config class appear under any filter. Unrecognized classes appear only
				// under "All types".
				foreach (DirectoryEntry child in children)
				{
					ListViewItem item = new ListViewItem(child.Name, 2);

					item.SubItems.Add(child.SchemaClassName);
					System.Diagnostics.Trace.WriteLine("Found object '"+child.Name+"'. Schema class name is '"+child.SchemaClassName+"'.");

					// Each comparison uses ToUpper, so schema class names match without regard to
					// case.
					if (child.SchemaClassName.ToUpper() == "CYNOTROTARGET" && ((string)typeBox.SelectedItem == "All types"))
					{
						item.ImageIndex = 1;
						listView.Items.Add(item);
					}
					else if (child.SchemaClassName.ToUpper() == "CYNOTROLOMV100")
					{
						if (((string)typeBox.SelectedItem == "All types") || ((string)typeBox.SelectedItem == "DRARORO Roles"))
						{
							item.ImageIndex = 4;
							listView.Items.Add(item);
						}
					}
					else if (child.SchemaClassName.ToUpper() == "CYNOTROROLE")
					{
						if (((string)typeBox.SelectedItem == "All types") || ((string)typeBox.SelectedItem == "DRARORO Roles"))
						{
							item.ImageIndex = 4;
							listView.Items.Add(item);
						}
					}
					else if (child.SchemaClassName.ToUpper() == "CYNOTROPOLICY" && ((string)typeBox.SelectedItem == "All types"))
					{
						item.ImageIndex = 4;
						listView.Items.Add(item);
					}
					else if (child.SchemaClassName.ToUpper() == "GROUP")
					{
						if (((string)typeBox.SelectedItem == "All types") || ((string)typeBox.SelectedItem == "Groups"))
						{
							item.ImageIndex = 2;
							listView.Items.Add(item);
						}
					}
					else if (child.SchemaClassName.ToUpper() == "BUILTINDOMAIN")
					{
						if (((string)typeBox.SelectedItem == "All types") || ((string)typeBox.SelectedItem == "Groups"))
						{
							item.ImageIndex = 3;
							listView.Items.Add(item);
						}
					}
					else if (child.SchemaClassName.ToUpper() == "INETORGPERSON" && ((string)typeBox.SelectedItem == "All types"))
					{
						item.ImageIndex = 5;
						listView.Items.Add(item);
					}
					else if (child.SchemaClassName.ToUpper() == "USER" && ((string)typeBox.SelectedItem == "All types"))
					{
						item.ImageIndex = 5;
						listView.Items.Add(item);
					}
					else if (child.SchemaClassName.ToUpper() == "BHPORTALCONFIG")
					{
						item.ImageIndex = 3;
						listView.Items.Add(item);
					}
					else if (child.SchemaClassName.ToUpper() == "ORGANIZATION")
					{
						item.ImageIndex = 3;
						listView.Items.Add(item);
					}
					else if (child.SchemaClassName.ToUpper() == "ORGANIZATIONALUNIT")
					{
						item.ImageIndex = 3;
						listView.Items.Add(item);
					}
					else if (child.SchemaClassName.ToUpper() == "CONTAINER")
					{
						item.ImageIndex = 6;
						listView.Items.Add(item);
					}
					else if (child.SchemaClassName.ToUpper() == "DOMAIN")
					{
						item.ImageIndex = 6;
						listView.Items.Add(item);
					}
					else if((string)typeBox.SelectedItem == "All types")
					{
						System.Diagnostics.Trace.WriteLine("   WARNING: This schema class name is not recognized. It will be rendered with a folder icon.");
						item.ImageIndex = 6;
						listView.Items.Add(item);
					}

				}
				directoryObject.Close();
			}
			catch(Exception e)
			{
				System.Diagnostics.Trace.Write(e.Message);
				System.Diagnostics.Trace.WriteLine("");
				System.Diagnostics.Trace.Write(e.StackTrace);
				System.Diagnostics.Trace.WriteLine("");
				// Traced here because the constructor's catch blocks discard the exception. Later
				// refreshes come from the dialog's own controls: the error is shown there and the
				// dialog stays open.
				if (!initialized)
					throw e;
				MessageBox.Show(this, "Unable to access "+dirAddress+": "+e.Message, "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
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
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(BrowseDir));
			this.listView = new System.Windows.Forms.ListView();
			this.NameCol = new System.Windows.Forms.ColumnHeader();
			this.category = new System.Windows.Forms.ColumnHeader();
			this.largeImageList = new System.Windows.Forms.ImageList(this.components);
			this.imageListSmall = new System.Windows.Forms.ImageList(this.components);
			this.openButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.selectedItem = new System.Windows.Forms.ComboBox();
			this.upOne = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.typeBox = new System.Windows.Forms.ComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.layoutButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// listView
			// 
			this.listView.Alignment = System.Windows.Forms.ListViewAlignment.Default;
			this.listView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																																							 this.NameCol,
																																							 this.category});
			this.listView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.listView.LargeImageList = this.largeImageList;
			this.listView.Location = new System.Drawing.Point(16, 40);
			this.listView.MultiSelect = false;
			this.listView.Name = "listView";
			this.listView.Size = new System.Drawing.Size(520, 296);
			this.listView.SmallImageList = this.imageListSmall;
			this.listView.Sorting = System.Windows.Forms.SortOrder.Descending;
			this.listView.TabIndex = 0;
			this.listView.View = System.Windows.Forms.View.Details;
			this.listView.ItemActivate += new System.EventHandler(this.listView_ItemActivate);
			this.listView.SelectedIndexChanged += new System.EventHandler(this.listView_SelectedIndexChanged);
			// 
			// NameCol
			// 
			this.NameCol.Text = "Name";
			this.NameCol.Width = 250;
			// 
			// category
			// 
			this.category.Text = "Schema Class Name";
			this.category.Width = 280;
			// 
			// largeImageList
			// 
			this.largeImageList.ImageSize = new System.Drawing.Size(32, 32);
			this.largeImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("largeImageList.ImageStream")));
			this.largeImageList.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// imageListSmall
			// 
			this.imageListSmall.ImageSize = new System.Drawing.Size(16, 16);
			this.imageListSmall.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListSmall.ImageStream")));
			this.imageListSmall.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// openButton
			// 
			this.openButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.openButton.Location = new System.Drawing.Point(464, 344);
			this.openButton.Name = "openButton";
			this.openButton.TabIndex = 2;
			this.openButton.Text = "Open";
			this.openButton.Click += new System.EventHandler(this.openButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(464, 368);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.TabIndex = 3;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// selectedItem
			// 
			this.selectedItem.Location = new System.Drawing.Point(112, 344);
			this.selectedItem.Name = "selectedItem";
			this.selectedItem.Size = new System.Drawing.Size(344, 21);
			this.selectedItem.TabIndex = 4;
			// 
			// upOne
			// 
			this.upOne.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.upOne.Image = ((System.Drawing.Image)(resources.GetObject("upOne.Image")));
			this.upOne.Location = new System.Drawing.Point(464, 8);
			this.upOne.Name = "upOne";
			this.upOne.Size = new System.Drawing.Size(32, 24);
			this.upOne.TabIndex = 5;
			this.upOne.Click += new System.EventHandler(this.upOne_Click);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(16, 344);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(88, 23);
			this.label1.TabIndex = 7;
			this.label1.Text = "Selected Object:";
			// 
			// typeBox
			// 
			this.typeBox.Location = new System.Drawing.Point(112, 368);
			this.typeBox.Name = "typeBox";
			this.typeBox.Size = new System.Drawing.Size(344, 21);
			this.typeBox.TabIndex = 8;
			this.typeBox.SelectedIndexChanged += new System.EventHandler(this.typeBox_SelectedIndexChanged);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(16, 368);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(88, 23);
			this.label2.TabIndex = 9;
			this.label2.Text = "Object type:";
			// 
			// layoutButton
			// 
			this.layoutButton.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.layoutButton.Image = ((System.Drawing.Image)(resources.GetObject("layoutButton.Image")));
			this.layoutButton.Location = new System.Drawing.Point(504, 8);
			this.layoutButton.Name = "layoutButton";
			this.layoutButton.Size = new System.Drawing.Size(32, 23);
			this.layoutButton.TabIndex = 11;
			this.layoutButton.Click += new System.EventHandler(this.layoutButton_Click);
			// 
			// BrowseDir
			// 
			this.AcceptButton = this.openButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(554, 400);
			this.ControlBox = false;
			this.Controls.Add(this.layoutButton);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.typeBox);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.upOne);
			this.Controls.Add(this.selectedItem);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.openButton);
			this.Controls.Add(this.listView);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "BrowseDir";
			this.ShowInTaskbar = false;
			this.Text = "Open";
			this.ResumeLayout(false);

		}
		#endregion




		/// <summary>
		/// Builds the full DN by prefixing the item's RDN to the current path. For example,
		/// "OU=Sales" under "DC=x,DC=y" gives "OU=Sales,DC=x,DC=y". listView_ItemActivate depends
		/// on this text.
		/// </summary>
		private void listView_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (listView.SelectedItems.Count == 1)
			{
				selectedItem.Text = listView.SelectedItems[0].Text;
				if (currentRootPath.Length > 0) 
					selectedItem.Text += "," + currentRootPath;
			}
		}

		private void listView_ItemActivate(object sender, System.EventArgs e)
		{
			if (listView.SelectedItems.Count == 1)
			{
				// Takes the DN written by listView_SelectedIndexChanged, which fires before
				// activation. Without a single selection, the current path is relisted instead.
				currentRootPath = selectedItem.Text;
			}
			RefreshListView(currentRootPath);
		}

		private void cancelButton_Click(object sender, System.EventArgs e)
		{
			// Resets the combo text so callers reading Dn after a cancel get the original path.
			selectedItem.Text = rootPath;
		}

		/// <summary>
		/// Drops the first RDN. "CN=Users,DC=x" gives "DC=x", and a path with no comma gives "". A
		/// path beginning with "DC" in any case is returned as is, so going up stops at domain
		/// components.
		/// </summary>
		private string ParentPath
		{
			get
			{
				//Check for a very poorly formed path and fix it
				if (currentRootPath.ToUpper().IndexOf("DC") == 0)
				{
					return currentRootPath;
				}

				int commaLoc = currentRootPath.IndexOf(",");

				if (commaLoc == -1)
					return "";	//We are at the root

				return currentRootPath.Substring(commaLoc+1);
			}
		}

		private void upOne_Click(object sender, System.EventArgs e)
		{
			currentRootPath = ParentPath;
			RefreshListView(currentRootPath);
		}

		private void openButton_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		public string Dn
		{
			// Returns whatever the combo shows, whether it was typed by the user or filled in by a
			// selection.
			get { return selectedItem.Text; }
		}

		public static bool EDirectory
		{
			get { return eDirectory; }
		}

		/// <summary>
		/// Relisting applies the new filter to the current path.
		/// </summary>
		private void typeBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (initialized)
				RefreshListView(currentRootPath);
		}

		/// <summary>
		/// Toggles between List and Details. The relist is what applies the new view to the list.
		/// </summary>
		private void layoutButton_Click(object sender, System.EventArgs e)
		{
			if (view == System.Windows.Forms.View.List)
			{
				view = System.Windows.Forms.View.Details;
			}
			else if (view == System.Windows.Forms.View.Details)
			{
				view = System.Windows.Forms.View.List;
			}
			
			RefreshListView(currentRootPath);
		}
	}
}
