/*
 * Shows a modal picker that lists the child objects of one directory container over LDAP, and the
 * caller reads the chosen distinguished name back through Dn. The constructor probes RootDSE once
 * to choose the bind type and then lists the parent of the given DN. Every later navigation
 * (activating an item, going up, changing the type filter or the layout) goes through
 * RefreshListView, which binds again with the stored credentials and refills the list. The text of
 * the selectedItem combo box is the shared state: selecting an item writes a full DN there,
 * activating an item reads it back as the new container, and Cancel restores the original DN.
 */
namespace BRIBELOR
{
  using System;
  using System.Diagnostics;
  using System.Resources;
  using System.Drawing;
  using System.Windows.Forms;
  using System.ComponentModel;
  using System.DirectoryServices;

  /// <summary>
  /// Dialog for browsing the objects of a directory server.
  /// </summary>
  public class BrowseDir : System.Windows.Forms.Form
  {
    private System.Windows.Forms.ListView listView;
    private System.Windows.Forms.Button openButton;
    private System.Windows.Forms.Button cancelButton;
    private System.ComponentModel.IContainer components = null;
    /// <summary>
    /// May be empty, in which case ProviderString builds paths with no server part.
    /// </summary>
    private string dirAddress;
    private string userName;
    private string password;
    private System.Windows.Forms.ImageList largeImageList;
    private System.Windows.Forms.ComboBox selectedItem;
    private System.Windows.Forms.Button upOne;
    /// <summary>
    /// The DN passed in, kept unchanged so Cancel can put it back into selectedItem.
    /// </summary>
    private string rootPath;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.ComboBox typeBox;
    /// <summary>
    /// The container whose children are listed now; item names are joined to it to form full DNs,
    /// and ParentPath works from it.
    /// </summary>
    private string currentRootPath;
    private System.Windows.Forms.ImageList imageListSmall;
    private System.Windows.Forms.Button layoutButton;
    /// <summary>
    /// Static, so EDirectory reports the result of the most recent probe made by any instance, not
    /// just this one.
    /// </summary>
    private static bool eDirectory = false;
    private System.Windows.Forms.View view = View.List;
    private System.DirectoryServices.AuthenticationTypes authentication;
    /// <summary>
    /// Stays false until the constructor's first listing succeeds; RefreshListView and
    /// typeBox_SelectedIndexChanged both check it.
    /// </summary>
    private bool initialized=false;
    private TypeFilter typeFilter;
    private System.Windows.Forms.ColumnHeader NameCol;
    private System.Windows.Forms.ColumnHeader category;
    /// <summary>
    /// Chooses which entry typeBox offers first; RefreshListView matches on the text of that entry,
    /// not on this value.
    /// </summary>
    public enum TypeFilter {CONTAINER, ROLE, GROUP, ALL};

    public BrowseDir(string dirAddress, string userName, string password, string rootPath, TypeFilter typeFilter)
    {
      //
      // Required for Windows Form Designer support
      //
      InitializeComponent();
      this.dirAddress = dirAddress;
      this.userName=userName;
      this.password=password;
      this.rootPath=rootPath;
      this.typeFilter = typeFilter;
      this.currentRootPath = rootPath;
      selectedItem.Text=rootPath;

      // For a narrowed filter the filter's own entry comes first and "All types" second, so the
      // default index 0 below applies the filter; ALL offers a single entry.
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

      // Provide default
      typeBox.SelectedIndex=0;

      // Check what type of directory we're using
      GetDirectoryServer();

      // The first attempt opens the parent of the supplied DN so that the supplied object itself
      // shows in the list. An empty path makes RefreshListView look up a starting root on the
      // server. If both attempts fail, the dialog shows the error, closes and throws it to the
      // caller, which then has no dialog to show.
      try
      {
        // Try to refresh listview with the parent path
        RefreshListView(this.ParentPath);
      }
      catch
      {
        try
        {
          // Try to refresh listview without root
          RefreshListView("");
        }
        catch
        {
          MessageBox.Show(this, 
            "Unable to access " + dirAddress + 
            ". Please verify that your login credentials, " + 
            "the directory server address and " + 
            "the distinguished name next to the Browse button " + 
            "are all valid. If unsure of what the distinguished name should be, " +
            "leave it blank.", 
            "ERROR", 
            System.Windows.Forms.MessageBoxButtons.OK, 
            System.Windows.Forms.MessageBoxIcon.Error);
          this.Close();
          throw;
        }
      }
      
      initialized = true;
    }

    private string ProviderString(string dirAddr)
    {
      string providerString = "LDAP://";
      if (dirAddr.Length != 0)
      {
        // for multi-tenant dirs, append the address
        providerString += dirAddr + @"/";
      }
      return providerString;
    }

    private string GetDirectoryServer ()
    {
      // A successful read of defaultNamingContext from RootDSE is taken to mean Active Directory,
      // which gets a Secure bind. Any failure marks the server as eDirectory or generic LDAP,
      // which gets a ServerBind over SSL, so the password never goes out in the clear. Later
      // binds in RefreshListView use the value stored here.
      DirectoryEntry directoryRoot = new DirectoryEntry(ProviderString(this.dirAddress) + 
        @"RootDSE", this.userName, this.password);
      string DomainNamingContext = "";

      try 
      {
        DomainNamingContext = (string) directoryRoot.Properties["defaultNamingContext"][0];
        this.authentication = AuthenticationTypes.ServerBind | AuthenticationTypes.Secure;
        eDirectory = false;
        Trace.WriteLine("This directory is not EDirectory");
        Trace.WriteLine("The root is: " + DomainNamingContext);
      }
      catch 
      {
        this.authentication = AuthenticationTypes.ServerBind | AuthenticationTypes.SecureSocketsLayer;
        eDirectory = true;
        Trace.WriteLine("This directory is EDirectory or Generic LDAP");
      }
      finally
      {
        directoryRoot.Close();
      }
      return DomainNamingContext;
    }

    void RefreshListView(string root)
    {
      // Remove all items from listview
      listView.Items.Clear();
      // Set preferred view
      listView.View = view;
      // Set before binding, so ParentPath and later selections use this path even if the listing
      // below fails.
      currentRootPath = root;
      try
      {
        DirectoryEntry entry;
        DirectoryEntries entries;

        // A non-empty root is bound directly; an empty one means no starting point is known yet
        // and one is looked up on the server.
        if (root.Length > 0)
        {
          entry = new DirectoryEntry(ProviderString(dirAddress) + root, userName, password, authentication);
        }
        else
        {
          // get the DN-START to use as the initial root
          DirectoryEntry directoryRoot = new DirectoryEntry(ProviderString(dirAddress) + "RootDSE", userName, password, authentication);
          try
          {
            root = (string)directoryRoot.Properties["defaultNamingContext"][0];
          }
          catch
          {
            // Falls back to the first value of namingContexts, which is loaded explicitly with
            // RefreshCache before it is read; if that also fails the root stays empty.
            try
            {
              directoryRoot.RefreshCache(new String[]{"namingContexts"});
              root = (string)directoryRoot.Properties["namingContexts"][0];
            }
            catch
            {
              root = "";
            }
          }
          // The looked-up root is shown to the user and becomes the current path, so selections
          // below it produce full DNs.
          currentRootPath = root;
          selectedItem.Text = root;
          directoryRoot.Close();

          // create the entry for enumeration to begin
          if (root.Length > 0)
          {
            entry = new DirectoryEntry(ProviderString(dirAddress) + root, userName, password, authentication);
          }
          else
          {
            // With no naming context found, this binds to the address alone.
            entry = new DirectoryEntry("LDAP://" + dirAddress, userName, password, authentication);
          }
        }
        entries = entry.Children;
        // Filter rules, compared case-insensitively through ToUpper: CYNOTROTARGET, CYNOTROPOLICY,
        // inetOrgPerson and user appear only under "All types"; CYNOTROLOMV100 and CYNOTROROLE
        // also appear under "DRARORO Roles"; group, groupOfNames and builtinDomain also appear
        // under "Groups". The "Containers" entry has no branch of its own, so under it only the
        // always-shown classes appear.
        foreach(DirectoryEntry child in entries)
        {
          // Image 2 is only a starting value; each branch that adds the item sets its own index
          // into both image lists.
          ListViewItem item = new ListViewItem(child.Name, 2);
          item.SubItems.Add(child.SchemaClassName);
          Trace.WriteLine("Found object '" + child.Name + "'. Schema class name is '" + child.SchemaClassName + "'.");
          if(child.SchemaClassName.ToUpper() == "CYNOTROTARGET" && (string)this.typeBox.SelectedItem == "All types")
          {
            item.ImageIndex = 1;
            listView.Items.Add(item);
            continue;
          }
          if(child.SchemaClassName.ToUpper() == "CYNOTROLOMV100" && ((string)this.typeBox.SelectedItem == "All types" || (string)this.typeBox.SelectedItem == "DRARORO Roles"))
          {
            item.ImageIndex = 4;
            listView.Items.Add(item);
            continue;
          }
          if(child.SchemaClassName.ToUpper() == "CYNOTROROLE" && ((string)this.typeBox.SelectedItem == "All types" || (string)this.typeBox.SelectedItem == "DRARORO Roles"))
          {
            item.ImageIndex = 4;
            listView.Items.Add(item);
            continue;
          }
          if(child.SchemaClassName.ToUpper() == "CYNOTROPOLICY" && (string)this.typeBox.SelectedItem == "All types")
          {
            item.ImageIndex = 4;
            listView.Items.Add(item);
            continue;
          }
          if((child.SchemaClassName.ToUpper() == "GROUP" || child.SchemaClassName.ToUpper() == "GROUPOFNAMES") && ((string)this.typeBox.SelectedItem == "All types" || (string)this.typeBox.SelectedItem == "Groups"))
          {
            item.ImageIndex = 2;
            listView.Items.Add(item);
            continue;
          }
          if(child.SchemaClassName.ToUpper() == "BUILTINDOMAIN" && ((string)this.typeBox.SelectedItem == "All types" || (string)this.typeBox.SelectedItem == "Groups"))
          {
            item.ImageIndex = 3;
            listView.Items.Add(item);
            continue;
          }
          if(child.SchemaClassName.ToUpper() == "INETORGPERSON" && (string)this.typeBox.SelectedItem == "All types")
          {
            item.ImageIndex = 5;
            listView.Items.Add(item);
            continue;
          }
          if(child.SchemaClassName.ToUpper() == "USER" && (string)this.typeBox.SelectedItem == "All types")
          {
            item.ImageIndex = 5;
            listView.Items.Add(item);
            continue;
          }
          // From here on, BHPORTALCONFIG, organization, organizationalUnit, container and domain
          // are added under every filter, so the user can still navigate down through them.
          if(child.SchemaClassName.ToUpper() == "BHPORTALCONFIG")
          {
            item.ImageIndex = 3;
            listView.Items.Add(item);
            continue;
          }
          if(child.SchemaClassName.ToUpper() == "ORGANIZATION")
          {
            item.ImageIndex = 3;
            listView.Items.Add(item);
            continue;
          }
          if(child.SchemaClassName.ToUpper() == "ORGANIZATIONALUNIT")
          {
            item.ImageIndex = 3;
            listView.Items.Add(item);
            continue;
          }
          if(child.SchemaClassName.ToUpper() == "CONTAINER")
          {
            item.ImageIndex = 6;
            listView.Items.Add(item);
            continue;
          }
          if(child.SchemaClassName.ToUpper() == "DOMAIN")
          {
            item.ImageIndex = 6;
            listView.Items.Add(item);
            continue;
          }
          else
          {
            // Any class not matched above is listed, with image 6, only when "All types" is
            // selected; otherwise it is dropped.
            if((string)this.typeBox.SelectedItem == "All types")
            {
              Trace.WriteLine("   WARNING: This schema class name is not recognized. It will be rendered with a folder icon.");
              item.ImageIndex = 6;
              listView.Items.Add(item);
            }
          }
        }
        entry.Close();
      }
      catch (Exception e)
      {
        Trace.Write(e.Message);
        Trace.WriteLine("");
        Trace.Write(e.StackTrace);
        Trace.WriteLine("");
        // During construction the exception is rethrown so that the constructor's fallback and
        // error message can run. Later refreshes come from the dialog's own controls: the error
        // is shown there and the dialog stays open.
        if (!initialized)
          throw e;
        MessageBox.Show(this, "Unable to access " + dirAddress + ": " + e.Message, "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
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
      this.listView.Alignment = System.Windows.Forms.ListViewAlignment.Default;
      this.listView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[]{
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

    private void listView_SelectedIndexChanged(object sender, System.EventArgs e)
    {
      // MultiSelect is off, so the count is 0 or 1; the check skips the event raised when the
      // selection is cleared. Example: item "CN=Admins" under "DC=ex,DC=com" gives
      // "CN=Admins,DC=ex,DC=com".
      if(this.listView.SelectedItems.Count == 1)
      {
        this.selectedItem.Text = this.listView.SelectedItems[0].Text;
        if(this.currentRootPath.Length > 0)
        {
          this.selectedItem.Text = this.selectedItem.Text + "," + currentRootPath;
        }
      }
    }

    private void listView_ItemActivate(object sender, System.EventArgs e)
    {
      if(this.listView.SelectedItems.Count == 1)
      {
        // Reads the DN written by listView_SelectedIndexChanged, so activating an item descends
        // into it; with nothing selected the current container is just listed again.
        this.currentRootPath = this.selectedItem.Text;
      }
      RefreshListView(currentRootPath);
    }

    private void cancelButton_Click(object sender, System.EventArgs e)
    {
      // The Cancel button's DialogResult closes the dialog; this makes Dn report the DN the caller
      // supplied.
      selectedItem.Text = this.rootPath;
    }

    private string ParentPath
    {
      get
      {
        // A path starting with "DC" is returned unchanged, so going up stops at the
        // domain-component part. Example: "OU=Sales,DC=ex,DC=com" gives "DC=ex,DC=com", which then
        // stays where it is.
        if(this.currentRootPath.ToUpper().IndexOf("DC") == 0)
          return currentRootPath;
        int index = this.currentRootPath.IndexOf(",");
        // A path with no comma has no parent here; the empty result makes RefreshListView look up
        // a root on the server.
        if(index == -1)
        {
          return "";
        }
        return this.currentRootPath.Substring(index+1);
      }
    }

    private void upOne_Click(object sender, System.EventArgs e)
    {
      currentRootPath = this.ParentPath;
      RefreshListView(currentRootPath);
    }

    /// <summary>
    /// The dialog result comes from the button's DialogResult of OK; closing leaves selectedItem's
    /// text for Dn to return.
    /// </summary>
    private void openButton_Click(object sender, System.EventArgs e)
    {
      this.Close();
    }

    public string Dn
    {
      // Returns whatever selectedItem holds, including text the user typed into the combo box, not
      // only DNs built from a selection.
      get
      {
        return this.selectedItem.Text;
      }
    }

    private void typeBox_SelectedIndexChanged(object sender, System.EventArgs e)
    {
	    // The constructor sets SelectedIndex to 0 before the first listing; the guard keeps that
	    // change from starting a refresh early.
	    if(initialized == true)
        RefreshListView(this.currentRootPath);
    }

    private void layoutButton_Click(object sender, System.EventArgs e)
    {
      // Toggles between List and Details; RefreshListView applies the new view and also queries
      // the server again.
      if(view == View.List)
      {
        view = View.Details;
      }
      else
      {
        if(view == View.Details)
        {
          view = View.List;
        }
      }
      RefreshListView(this.currentRootPath);
    }

    static public bool EDirectory 
    {
      // Only meaningful after a BrowseDir has been constructed, since GetDirectoryServer sets the
      // static field.
      get 
      {
        return eDirectory;
      }
    }


  } // End class
} // End namespace
