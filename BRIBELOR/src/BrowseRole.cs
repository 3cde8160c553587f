/*
 * Lets the user walk an LDAP directory tree and collect distinguished names into a role list. The
 * constructor loads the list from a semicolon-separated string. It then checks RootDSE to choose
 * the binding type and set the static eDirectory flag, and that must happen before the first
 * RefreshListView call, which reads the flag. Each navigation step sets currentRootPath and calls
 * RefreshListView, which rebinds to that path and lists its children, filtered by schema class and
 * the Type box. The caller reads the final list back through Dn.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.DirectoryServices;

namespace BRIBELOR
{
	/// <summary>
	/// Dialog for browsing the directory and building a list of roles.
	/// </summary>
	public class BrowseRole : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ListView listView;
		private System.Windows.Forms.Button openButton;
		private System.Windows.Forms.Button cancelButton;
		
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Layout used for every refresh. RefreshListView copies it onto the list view, so it
		/// overrides the Details view set by the designer; layoutButton switches it between List
		/// and Details.
		/// </summary>
		private View view = View.List; 
		private string dirAddress;
		private string userName;
		private string password;
		private System.Windows.Forms.ImageList largeImageList;
		private System.Windows.Forms.ComboBox selectedItem;
		private System.Windows.Forms.Button upOne;
		/// <summary>
		/// Stays empty. The Cancel button puts it back into the Object box.
		/// </summary>
		private string rootPath;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ComboBox typeBox;
		/// <summary>
		/// DN of the branch now shown; empty means the directory's default root. ParentPath, item
		/// selection and navigation all work from this value.
		/// </summary>
		private string currentRootPath;
		private System.Windows.Forms.ImageList imageListSmall;
		private System.Windows.Forms.Button layoutButton;
		/// <summary>
		/// Static, so it is shared by all instances and read through EDirectory; the last
		/// GetDirectoryServer call of any instance decides it.
		/// </summary>
		private static bool eDirectory = false;
		/// <summary>
		/// Set once by GetDirectoryServer and applied to every entry RefreshListView binds.
		/// </summary>
		private AuthenticationTypes authentication;
		/// <summary>
		/// False until the constructor finishes. It keeps typeBox_SelectedIndexChanged from
		/// refreshing during setup, and it makes RefreshListView rethrow its errors while false.
		/// </summary>
		private bool initialized;
		private System.Windows.Forms.ColumnHeader NameCol;
		private System.Windows.Forms.ColumnHeader category;
		private System.Windows.Forms.ListBox roleList;
		private System.Windows.Forms.Button doneButton;
		private System.Windows.Forms.Button clearButton;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Button clearItemButton;

		public BrowseRole(string dirAddress, string userName, string password, string roles) {
			InitializeComponent();
			this.dirAddress = dirAddress;
			this.userName = userName;
			this.password = password;	
			
			// Setting SelectedIndex below raises typeBox_SelectedIndexChanged, but initialized is
			// still false, so no refresh runs yet.
			rootPath = "";
			currentRootPath = "";
			selectedItem.Text = rootPath;

			typeBox.Items.Add("DRARORO Roles");
			typeBox.Items.Add("All types");
			typeBox.SelectedIndex = 0;

			// For example, "CN=A,O=X;CN=B,O=X" becomes two list entries.
			AddRolesToList(roles);

			// Next, figure out what kind of a directory we're dealing with.
			GetDirectoryServer();

			// Now, we can get down to the nitty gritty.
			RefreshListView(ParentPath);
			// Reached only if the first refresh did not throw; from here on, binding errors show a
			// message and the dialog stays open.
			initialized = true;
		}

		//---------------------------------------------------------------------------------
		/// <summary>
		/// Figure out what kind of directory server we're using. This forms the basis
		/// for how we later pad the distinguished name for objects selected during
		/// navigation.
		/// </summary>
		private void GetDirectoryServer() {
			string root = "";
			// Reading defaultNamingContext from RootDSE is the probe: success or failure picks the
			// directory kind below.
			DirectoryEntry directoryRoot = new DirectoryEntry("LDAP://" + dirAddress + "/RootDSE", this.userName, this.password);
			try {
				root = (string) directoryRoot.Properties["defaultNamingContext"][0];
				// Secure binding is used only when RootDSE exposes defaultNamingContext. Otherwise
				// the directory gets a ServerBind over SSL, so the password never goes out in the
				// clear.
				this.authentication = AuthenticationTypes.Secure | AuthenticationTypes.ServerBind;
				eDirectory = false;
				System.Diagnostics.Trace.WriteLine("This directory is not EDirectory");		
				System.Diagnostics.Trace.WriteLine("The root is: " + root);						
			} 
			catch {
				// Any exception from the read above lands here, including a missing attribute, a
				// failed bind or an unreachable server, so all of these select the eDirectory
				// branch.
				this.authentication = AuthenticationTypes.ServerBind | AuthenticationTypes.SecureSocketsLayer;
				eDirectory = true;
				System.Diagnostics.Trace.WriteLine("This directory is EDirectory");				
			} 
			finally {
				directoryRoot.Close();
			}

		}

		//---------------------------------------------------------------------------------
		/// <summary>
		/// Display the contents of the currently selected branch of DIT.
		/// </summary>
		private void RefreshListView(string root) {
			// Clears the old children first, so a failed bind below leaves an empty view.
			this.listView.Items.Clear();
			this.listView.View = this.view;
			this.currentRootPath = root;
			DirectoryEntry entry;

			if (root.Length > 0) {
				entry = new DirectoryEntry("LDAP://" + this.dirAddress + "/" + root, this.userName, this.password);
			} 
			else {
				// Only for the non-eDirectory case is the empty root swapped for the default
				// naming context, and currentRootPath is updated so later child DNs and ParentPath
				// build on it. For eDirectory the root stays empty and the entry binds to the
				// server itself.
				if (EDirectory == false) {
					DirectoryEntry directoryRoot = new DirectoryEntry("LDAP://" + this.dirAddress + "/RootDSE", this.userName, this.password);
					try {
						root = (string) directoryRoot.Properties["defaultNamingContext"][0];
					} 
					catch {
						root = "";
					}
					System.Diagnostics.Trace.WriteLine("The root is: " + root);
					currentRootPath = root;
					directoryRoot.Close();  
				}
				
				// Also reached when the defaultNamingContext lookup above failed and set root back
				// to empty.
				if (root.Length == 0) {
					entry = new DirectoryEntry("LDAP://" + this.dirAddress, this.userName, this.password);
				} 
				else {
					entry = new DirectoryEntry("LDAP://" + this.dirAddress + "/" + root, this.userName, this.password);
				}
			}

			// Applies the binding type chosen by GetDirectoryServer together with the same
			// credentials passed to the constructor.
			entry.AuthenticationType = this.authentication;
			entry.Password = password;
			entry.Username = userName;
			
			// Children are read and enumerated inside the try, so bind or credential errors surface
			// in the catch below.
			try {
				DirectoryEntries children = entry.Children;
				foreach (DirectoryEntry child in children) {
					// child.Name is the relative name, such as "OU=Sales". The ImageIndex set
					// below picks an image from the small and large image lists.
					ListViewItem item = new ListViewItem(child.Name, 2);
					item.SubItems.Add(child.SchemaClassName);

					System.Diagnostics.Trace.WriteLine("Found object '" + child.Name + "'. Schema class name is '" + child.SchemaClassName + "'.");
				
					// With "DRARORO Roles" selected, only roles and container-like classes are
					// listed. The containers remain so the user can still navigate down to roles.
					if ((child.SchemaClassName.ToUpper() == "CYNOTROTARGET") 
						&& ((string)this.typeBox.SelectedItem == "All types")) {
						item.ImageIndex = 1;
						this.listView.Items.Add( item );
					}
					else if (child.SchemaClassName.ToUpper() == "CYNOTROLOMV100") {
						// A cynotroLOMv100 object counts as a role when it has cynotroTargetMembership or
						// cynotroRoleTimeRestriction, compared case-insensitively. It is then shown
						// with the role icon.
						bool containsOurs = false;  
						// A match ends the loop at the break below. With the Type box holding only
						// its two entries, a matching object is added under either choice.
						foreach(string propertyName in child.Properties.PropertyNames) {
							System.Diagnostics.Trace.WriteLine(">>>" + propertyName);
							if ((propertyName.ToUpper() == "cynotroTargetMembership".ToUpper()) || (propertyName.ToUpper() == "cynotroRoleTimeRestriction".ToUpper())) {
								containsOurs = true;
								System.Diagnostics.Trace.WriteLine("+++(1) Adding " + item.Text + " to list view.");
								item.ImageIndex = 4;
								if ((!((string)this.typeBox.SelectedItem == "All types")) && (!((string)this.typeBox.SelectedItem == "DRARORO Roles"))) {
									break;
								}
								System.Diagnostics.Trace.WriteLine("+++(2) Adding " + item.Text + " to list view.");
								this.listView.Items.Add( item );
								break;
							}
						}
						// An object without those attributes is shown with icon 1, and only under
						// "All types".
						if (!containsOurs) {
							item.ImageIndex = 1;
							if ((string)this.typeBox.SelectedItem == "All types") {
								this.listView.Items.Add( item );
							}
						}
					}
					else if ((child.SchemaClassName.ToUpper() == "CYNOTROROLE") 
						&& (((string)this.typeBox.SelectedItem == "All types") 
						|| ((string)this.typeBox.SelectedItem == "DRARORO Roles"))) {
						item.ImageIndex = 4;
						this.listView.Items.Add( item );
						continue;
					}
					else if ((child.SchemaClassName.ToUpper() == "CYNOTROPOLICY") 
						&& ((string)this.typeBox.SelectedItem == "All types")) {
						item.ImageIndex = 4;
						this.listView.Items.Add( item );
					}
					else if ((child.SchemaClassName.ToUpper() == "GROUP")
						&& ((string)this.typeBox.SelectedItem == "All types")) {
						item.ImageIndex = 2;
						this.listView.Items.Add( item );
					}
					else if ((child.SchemaClassName.ToUpper() == "INETORGPERSON")
						&& ((string)this.typeBox.SelectedItem == "All types")) {
						item.ImageIndex = 5;
						this.listView.Items.Add( item );
					}
					else if ((child.SchemaClassName.ToUpper() == "USER") 
						&& ((string)this.typeBox.SelectedItem == "All types")) {	
						item.ImageIndex = 5;
						this.listView.Items.Add( item );
					}
					else if (child.SchemaClassName.ToUpper() == "BHPORTALCONFIG") {
						item.ImageIndex = 3;			
						this.listView.Items.Add( item );
					}
					else if (child.SchemaClassName.ToUpper() == "ORGANIZATION") {
						item.ImageIndex = 3;			
						this.listView.Items.Add( item );
					}
					else if (child.SchemaClassName.ToUpper() == "ORGANIZATIONALUNIT") {
						item.ImageIndex = 3;			
						this.listView.Items.Add( item );
					}
					else if (child.SchemaClassName.ToUpper() == "CONTAINER") {
						item.ImageIndex = 6;			
						this.listView.Items.Add( item );
					}
					else if (child.SchemaClassName.ToUpper() == "DOMAIN") {
						item.ImageIndex = 6;			
						this.listView.Items.Add( item );
					}
					else {
						if ((string)this.typeBox.SelectedItem == "All types") {
							System.Diagnostics.Trace.WriteLine("   WARNING: This schema class name is not recognized. It will be rendered with a folder icon.");
							item.ImageIndex = 6;			
							this.listView.Items.Add( item );
						}
					}
				}
				entry.Close();
			}
			catch (Exception e) {
				System.Diagnostics.Trace.Write(e.Message);
				System.Diagnostics.Trace.WriteLine("");
				System.Diagnostics.Trace.Write(e.StackTrace);
				System.Diagnostics.Trace.WriteLine("");
				// entry.Path shows the exact LDAP URL that failed to bind, including the server
				// address and the DN.
				MessageBox.Show(this, "Unable to access " + entry.Path + ". Please verify that "
					+ "your login credentials, the directory server address and the distinguished "
					+ "name next to the Browse button are all valid. If unsure of what the "
					+ "distinguished name should be, leave it blank.", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
				// During construction the error is rethrown after the message, so the dialog is not
				// created. Later refreshes come from the dialog's own controls, so it stays open.
				if (!initialized)
					throw e;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			// components holds the two image lists, so they are freed with the form.
			if (disposing && (components != null)) {
				components.Dispose();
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(BrowseRole));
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
			this.roleList = new System.Windows.Forms.ListBox();
			this.doneButton = new System.Windows.Forms.Button();
			this.clearButton = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.clearItemButton = new System.Windows.Forms.Button();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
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
			this.listView.Size = new System.Drawing.Size(520, 200);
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
			this.openButton.Location = new System.Drawing.Point(408, 24);
			this.openButton.Name = "openButton";
			this.openButton.Size = new System.Drawing.Size(96, 23);
			this.openButton.TabIndex = 2;
			this.openButton.Text = "Add to Role List";
			this.openButton.Click += new System.EventHandler(this.openButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(32, 496);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(96, 23);
			this.cancelButton.TabIndex = 3;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// selectedItem
			// 
			this.selectedItem.Location = new System.Drawing.Point(112, 24);
			this.selectedItem.Name = "selectedItem";
			this.selectedItem.Size = new System.Drawing.Size(288, 21);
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
			this.label1.Location = new System.Drawing.Point(16, 24);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(88, 23);
			this.label1.TabIndex = 7;
			this.label1.Text = "Object:";
			// 
			// typeBox
			// 
			this.typeBox.Location = new System.Drawing.Point(112, 48);
			this.typeBox.Name = "typeBox";
			this.typeBox.Size = new System.Drawing.Size(288, 21);
			this.typeBox.TabIndex = 8;
			this.typeBox.SelectedIndexChanged += new System.EventHandler(this.typeBox_SelectedIndexChanged);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(16, 48);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(88, 23);
			this.label2.TabIndex = 9;
			this.label2.Text = "Type:";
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
			// roleList
			// 
			this.roleList.Location = new System.Drawing.Point(16, 24);
			this.roleList.Name = "roleList";
			this.roleList.Size = new System.Drawing.Size(488, 69);
			this.roleList.TabIndex = 12;
			this.roleList.SelectedIndexChanged += new System.EventHandler(this.roleList_SelectedIndexChanged);
			// 
			// doneButton
			// 
			this.doneButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.doneButton.Location = new System.Drawing.Point(424, 496);
			this.doneButton.Name = "doneButton";
			this.doneButton.Size = new System.Drawing.Size(96, 23);
			this.doneButton.TabIndex = 13;
			this.doneButton.Text = "Done";
			this.doneButton.Click += new System.EventHandler(this.doneButton_Click);
			// 
			// clearButton
			// 
			this.clearButton.Location = new System.Drawing.Point(408, 104);
			this.clearButton.Name = "clearButton";
			this.clearButton.Size = new System.Drawing.Size(96, 23);
			this.clearButton.TabIndex = 14;
			this.clearButton.Text = "Clear List";
			this.clearButton.Click += new System.EventHandler(this.clearButton_Click);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.clearItemButton,
																					this.roleList,
																					this.clearButton});
			this.groupBox1.Location = new System.Drawing.Point(16, 344);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(520, 144);
			this.groupBox1.TabIndex = 15;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Role List";
			// 
			// clearItemButton
			// 
			this.clearItemButton.Enabled = false;
			this.clearItemButton.Location = new System.Drawing.Point(16, 104);
			this.clearItemButton.Name = "clearItemButton";
			this.clearItemButton.Size = new System.Drawing.Size(96, 23);
			this.clearItemButton.TabIndex = 15;
			this.clearItemButton.Text = "Clear Item";
			this.clearItemButton.Click += new System.EventHandler(this.clearItemButton_Click);
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.openButton,
																					this.label2,
																					this.typeBox,
																					this.label1,
																					this.selectedItem});
			this.groupBox2.Location = new System.Drawing.Point(16, 248);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(520, 88);
			this.groupBox2.TabIndex = 16;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Selected Role";
			// 
			// BrowseRole
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(554, 536);
			this.ControlBox = false;
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.groupBox2,
																		  this.groupBox1,
																		  this.doneButton,
																		  this.layoutButton,
																		  this.upOne,
																		  this.cancelButton,
																		  this.listView});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "BrowseRole";
			this.ShowInTaskbar = false;
			this.Text = "Open";
			this.groupBox1.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Builds a full DN from the relative name and the current branch, for example "OU=Sales"
		/// under "DC=example,DC=com" gives "OU=Sales,DC=example,DC=com". At the root with an empty
		/// path, only the relative name is used.
		/// </summary>
		private void listView_SelectedIndexChanged(object sender, System.EventArgs e) {
			if (listView.SelectedItems.Count == 1) {
				this.selectedItem.Text = this.listView.SelectedItems[0].Text;

				if (this.currentRootPath.Length > 0) {
					selectedItem.Text = selectedItem.Text + "," + this.currentRootPath;
				}
			}
		}

		/// <summary>
		/// Relies on listView_SelectedIndexChanged having already put the child's full DN into the
		/// Object box. If no single item is selected, the current branch is simply refreshed.
		/// </summary>
		private void listView_ItemActivate(object sender, System.EventArgs e) {
			// Double clicking an item in the list (activating it) will take you to the next
			// level of depth in the directory.
			if (listView.SelectedItems.Count == 1) {
				this.currentRootPath = selectedItem.Text;
			}
			this.RefreshListView(this.currentRootPath);
		}	

		/// <summary>
		/// The button's DialogResult of Cancel closes the dialog; this handler only clears the
		/// Object box.
		/// </summary>
		private void cancelButton_Click(object sender, System.EventArgs e) {
			selectedItem.Text = this.rootPath;
		}

        /// <summary>
        /// Determine the parent path of the currently displayed branch. This
        /// function ensures that only valid ancestor roots are returned.
        /// </summary>
		private string ParentPath {
			// Strips the first RDN, for example "OU=Sales,DC=example,DC=com" gives
			// "DC=example,DC=com". A path that starts with "DC" (any case) is returned unchanged,
			// so going up stops at the domain components. A path without a comma gives "", which
			// refreshes at the default root. An empty path also gives "", which is why the
			// constructor's first refresh starts at the root.
			get {
				string path = this.currentRootPath;
				if (path.ToUpper().IndexOf("DC") == 0) {
	                return path;
				}

				int i = path.IndexOf(",");
				if (i == -1) { 
					return "";
				} else {
					return path.Substring(i + 1);
				}
			}
		}

		/// <summary>
		/// Sets currentRootPath before the refresh; RefreshListView sets it to the same value
		/// again.
		/// </summary>
		private void upOne_Click(object sender, System.EventArgs e) {
			this.currentRootPath = ParentPath;
			this.RefreshListView(this.currentRootPath);
		}

		/// <summary>
		/// Add the selected item to the list of items the user selected.
		/// </summary>
		private void openButton_Click(object sender, System.EventArgs e) {
			// The duplicate check is an exact, case-sensitive string comparison against every
			// entry, so "cn=A" and "CN=A" are both kept.
			bool isInList = false;
			foreach(string role in this.roleList.Items) {
				if (role == this.selectedItem.Text)
					isInList = true;
			}

			if (! isInList) {
				this.roleList.Items.Add(this.selectedItem.Text);
			} else {
				MessageBox.Show(this, "This item already exists on the list. It will not be re-added.", "Error", MessageBoxButtons.OK,	MessageBoxIcon.Error);
			}
		}

		private void typeBox_SelectedIndexChanged(object sender, System.EventArgs e) {
			if (this.initialized) {
				this.RefreshListView(this.currentRootPath);
			}
		}

		/// <summary>
		/// Refreshes the view to apply the new layout; this rebinds to the directory and reloads
		/// the children.
		/// </summary>
		private void layoutButton_Click(object sender, System.EventArgs e) {
			if (view == View.List)
				view = View.Details;
			else if (view == View.Details)
				view = View.List;

			RefreshListView(currentRootPath);
		}

		/// <summary>
		/// doneButton also has DialogResult OK, so the caller sees OK after Close.
		/// </summary>
		private void doneButton_Click(object sender, System.EventArgs e) {
			this.Close();
		}

		private void clearButton_Click(object sender, System.EventArgs e) {
			this.roleList.Items.Clear();
		}

		private void clearItemButton_Click(object sender, System.EventArgs e) {
			if (this.roleList.SelectedItem != null) {
				this.roleList.Items.Remove(this.roleList.SelectedItem);
			}
		}

		/// <summary>
		/// Entries are added in order and duplicates are not removed; an empty string adds nothing.
		/// </summary>
		private void AddRolesToList(string roles) {
			if (roles.Length == 0) { 
				return;
			}

			string[] rs = roles.Split(';');
			foreach(string r in rs) {
				this.roleList.Items.Add(r);
			}
		}

		/// <summary>
		/// Joins the role list with ';', the same separator AddRolesToList splits on, so a list
		/// passed in comes back unchanged if it is not edited; for example, entries "A" and "B"
		/// give "A;B". An empty list gives "".
		/// </summary>
		public string Dn {
			get {
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
		
				foreach(string s in this.roleList.Items) {
					if (sb.Length > 0) {
						sb.Append(";");
					}
					sb.Append(s);
				}

				return sb.ToString();
			}
		}

		public static bool EDirectory {
			get { return eDirectory; }
		}

		/// <summary>
		/// Enables Clear Item only while a role entry is selected, so clearItemButton_Click
		/// normally has something to remove.
		/// </summary>
		private void roleList_SelectedIndexChanged(object sender, System.EventArgs e) {
			if (this.roleList.SelectedItem != null) {
				this.clearItemButton.Enabled = true;
            } else {
				this.clearItemButton.Enabled = false;
			}
		}
	}
}
