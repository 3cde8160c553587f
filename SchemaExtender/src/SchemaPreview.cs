using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace SchemaExtender
{
	/// <summary>
	/// Wizard page that lists the attributes and classes the chosen schema definition files
	/// define, read as Results reads them, before anything is sent to the directory.
	/// </summary>
	public class SchemaPreview : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.ListView schemaList;
		private System.Windows.Forms.ColumnHeader nameHeader;
		private System.Windows.Forms.ColumnHeader kindHeader;
		private System.Windows.Forms.ColumnHeader oidHeader;
		private System.Windows.Forms.ColumnHeader typeHeader;
		private System.Windows.Forms.ColumnHeader containsHeader;
		private System.Windows.Forms.ColumnHeader descHeader;
		private System.Windows.Forms.Label statusLabel;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public SchemaPreview()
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
			this.schemaList = new System.Windows.Forms.ListView();
			this.nameHeader = new System.Windows.Forms.ColumnHeader();
			this.kindHeader = new System.Windows.Forms.ColumnHeader();
			this.oidHeader = new System.Windows.Forms.ColumnHeader();
			this.typeHeader = new System.Windows.Forms.ColumnHeader();
			this.containsHeader = new System.Windows.Forms.ColumnHeader();
			this.descHeader = new System.Windows.Forms.ColumnHeader();
			this.statusLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// schemaList
			// 
			this.schemaList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.nameHeader,
			this.kindHeader,
			this.oidHeader,
			this.typeHeader,
			this.containsHeader,
			this.descHeader});
			this.schemaList.FullRowSelect = true;
			this.schemaList.Location = new System.Drawing.Point(8, 8);
			this.schemaList.MultiSelect = false;
			this.schemaList.Name = "schemaList";
			this.schemaList.Size = new System.Drawing.Size(568, 272);
			this.schemaList.TabIndex = 0;
			this.schemaList.View = System.Windows.Forms.View.Details;
			// 
			// nameHeader
			// 
			this.nameHeader.Text = "Name";
			this.nameHeader.Width = 190;
			// 
			// kindHeader
			// 
			this.kindHeader.Text = "Kind";
			this.kindHeader.Width = 60;
			// 
			// oidHeader
			// 
			this.oidHeader.Text = "OID";
			this.oidHeader.Width = 150;
			// 
			// typeHeader
			// 
			this.typeHeader.Text = "Syntax / Type";
			this.typeHeader.Width = 150;
			// 
			// containsHeader
			// 
			this.containsHeader.Text = "Attributes";
			this.containsHeader.Width = 250;
			// 
			// descHeader
			// 
			this.descHeader.Text = "Description";
			this.descHeader.Width = 300;
			// 
			// statusLabel
			// 
			this.statusLabel.Location = new System.Drawing.Point(8, 288);
			this.statusLabel.Name = "statusLabel";
			this.statusLabel.Size = new System.Drawing.Size(568, 28);
			this.statusLabel.TabIndex = 1;
			// 
			// SchemaPreview
			// 
			this.Controls.Add(this.statusLabel);
			this.Controls.Add(this.schemaList);
			this.Name = "SchemaPreview";
			this.Size = new System.Drawing.Size(584, 320);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Lists what the given files define. Null entries are skipped, as the install skips them;
		/// a file that cannot be read is named in the status line.
		/// </summary>
		public void SetXMLFiles(string[] files)
		{
			int attributes = 0;
			int classes = 0;
			string errors = "";

			schemaList.BeginUpdate();
			schemaList.Items.Clear();
			foreach (string file in files)
			{
				if (file == null)
				{
					continue;
				}
				try
				{
					XmlDocument doc = new XmlDocument();
					// As at install, DTDs and external entities are not fetched.
					doc.XmlResolver = null;
					doc.Load(file);

					foreach (XmlElement a in doc.SelectNodes("//ATTRIBUTETYPES/ATTRIBUTE"))
					{
						string syntax = SyntaxName(a.GetAttribute("SYNTAX"));
						syntax += a.GetAttribute("SINGLE_VALUE").Equals("TRUE") ? ", single" : ", multi";
						AddRow(a, "Attribute", syntax, "");
						attributes++;
					}
					foreach (XmlElement c in doc.SelectNodes("//OBJECTCLASSES/CLASS"))
					{
						string type = c.GetAttribute("TYPE") + Names(c, "SUPERCLASSES/CLASS", ", from ");
						AddRow(c, "Class", type, (Names(c, "MUST/ATTRIBUTE", "must: ") + Names(c, "MAY/ATTRIBUTE", " may: ")).Trim());
						classes++;
					}
				}
				catch (Exception e)
				{
					errors += " " + Path.GetFileName(file) + ": " + e.Message;
				}
			}
			schemaList.EndUpdate();

			statusLabel.Text = attributes + " attributes and " + classes + " classes to add." + errors;
		}

		private void AddRow(XmlElement e, string kind, string type, string contains)
		{
			XmlNode name = e.SelectSingleNode("NAME");
			XmlNode desc = e.SelectSingleNode("DESC");
			ListViewItem item = new ListViewItem(name == null ? "" : name.InnerText);
			item.SubItems.Add(kind);
			item.SubItems.Add(e.GetAttribute("OID"));
			item.SubItems.Add(type);
			item.SubItems.Add(contains);
			item.SubItems.Add(desc == null ? "" : desc.InnerText);
			schemaList.Items.Add(item);
		}

		/// <summary>
		/// The NAME attributes of the elements at path, comma separated after label, or "" when
		/// there are none.
		/// </summary>
		private static string Names(XmlElement e, string path, string label)
		{
			string names = "";
			foreach (XmlElement n in e.SelectNodes(path))
			{
				names += (names.Length > 0 ? ", " : label) + n.GetAttribute("NAME");
			}
			return names;
		}

		/// <summary>
		/// Names the LDAP syntaxes that Results maps to Active Directory syntaxes. Any other
		/// syntax is shown as its OID; Results sets no syntax for it.
		/// </summary>
		private static string SyntaxName(string syntax)
		{
			switch (syntax.Split('{')[0])
			{
				case "1.3.6.1.4.1.1466.115.121.1.7": return "Boolean";
				case "1.3.6.1.4.1.1466.115.121.1.12": return "DN";
				case "1.3.6.1.4.1.1466.115.121.1.15": return "String";
				case "1.3.6.1.4.1.1466.115.121.1.26": return "IA5 String";
				case "1.3.6.1.4.1.1466.115.121.1.27": return "Integer";
				case "1.3.6.1.4.1.1466.115.121.1.40": return "Octet String";
			}
			return syntax;
		}

		/// <summary>
		/// Returns the title of the page, with appropriate sizing and punctuation.
		/// </summary>
		public string title
		{
			get
			{
				return "Schema Preview";
			}
		}

		/// <summary>
		/// Returns a description of the page, with appropriate sizing.
		/// </summary>
		public string description
		{
			get
			{
				return "These attributes and classes will be added to the directory's schema.";
			}
		}
	}
}
