/*
 * Runs the wizard end to end against a directory reached over LDAP on the local host. It first
 * adds any schema attributes and classes the directory lacks. It then makes a fresh organizational
 * unit holding a new role, walks the wizard pages to the create page and runs Create twice. The
 * checks cover the page's rows and the membership values on both the role and the objects. Helpers
 * wrap DirectoryEntry for binding, adding children and reading values, and the finally block
 * deletes the unit's whole subtree even when an assertion fails.
 */
using System;
using System.Diagnostics;
using System.DirectoryServices;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;

namespace Security.Tests
{
	public class CreateObjectTests
	{
		internal const string Login = "Administrator@SECURITY.TEST", Password = "Passw0rd!23";
		const string Schema = "CN=Schema,CN=Configuration,DC=security,DC=test";

		/// <summary>Finds two processors, names them by DNS name and creates their objects in a new
		/// container, members of a new role; a second Create finds them there.</summary>
		[Fact]
		public void CreateMakesAnObjectPerProcessorInTheContainerAndAddsItToTheRole()
		{
			EnsureSchema();
			// The tick count makes every name unique per run, so leftovers from an earlier run
			// cannot collide. The role lives inside the unit, so DeleteTree removes it along with
			// everything else.
			string run = "t4-" + DateTime.Now.Ticks, ou = "OU=" + run + ",DC=security,DC=test", role = "CN=" + run + "-role," + ou;
			Add("DC=security,DC=test", "OU=" + run, "organizationalUnit");
			Add(ou, "CN=" + run + "-role", "cynotroRole");
			try
			{
				using (new Devices("127.0.4.2;Administrator;Passw0rd;iLO 4;2.55;" + run + "-a;security.test;absent;iLO Advanced;Disabled",
					"127.0.4.3;Administrator;Passw0rd;iLO 5;1.40;" + run + "-b;security.test;enabled;iLO Advanced;Enabled"))
				using (var wizard = Ui.Show(new BRIBELOR.Wizard()))
				{
					// The range's last octet runs from 2 to 3, covering exactly the two processors
					// set up above.
					Ui.Find(wizard, "127.0.4.2-3");
					Ui.Click(wizard, "nextButton");
					Ui.Click(wizard, "nextButton");
					var schema = Ui.Get<BRIBELOR.SelectSchema>(wizard, "selectSchema");
					// Clears every other schema and Kerberos option, so boxHPSchema is the only
					// checked box.
					foreach (string box in new[] { "boxDefSchema", "boxDirDisabled", "CheckKerberosEnable", "CheckKerberosDisable" })
						Ui.Get<CheckBox>(schema, box).Checked = false;
					Ui.Get<CheckBox>(schema, "boxHPSchema").Checked = true;
					Ui.Click(wizard, "nextButton");
					var name = Ui.Get<BRIBELOR.Name>(wizard, "name");
					Ui.Get<RadioButton>(name, "useDNSButton").Checked = true;
					// With an empty prefix and suffix the generated names are the bare DNS host
					// names, which is why the expected DNs are CN=<run>-a and CN=<run>-b inside
					// the unit.
					Ui.Get<TextBox>(name, "prefixBox").Text = Ui.Get<TextBox>(name, "sufixBox").Text = "";
					Ui.Click(name, "genNamesButton");
					Ui.Click(wizard, "nextButton");
					var page = Ui.Get<BRIBELOR.CreateObject>(wizard, "createObject");
					Assert.True(page.Visible);
					Ui.Get<TextBox>(page, "dirAddress").Text = "127.0.0.1";
					Ui.Get<TextBox>(page, "dirLogin").Text = Login;
					Ui.Get<TextBox>(page, "dirPassword").Text = Password;
					Ui.Get<TextBox>(page, "containerDN").Text = ou;
					Ui.Get<TextBox>(page, "roleDN").Text = role;
					string[] dns = { "CN=" + run + "-a," + ou, "CN=" + run + "-b," + ou };

					Create(page);
					Assert.Equal(dns, Rows(page));
					// The directory returns values in no fixed order, so they are sorted before
					// being compared with the sorted DNs.
					Assert.Equal(dns, Values(role, "cynotroTargetMembership").OrderBy(d => d));
					foreach (string dn in dns)
						Assert.Equal(new[] { role }, Values(dn, "cynotroRoleMembership"));

					// The second Create meets objects that already exist, so every row must start
					// with the error prefix instead of a DN.
					Create(page);
					Assert.All(Rows(page), r => Assert.StartsWith("ERROR: ", r));
				}
			}
			finally
			{
				// DeleteTree removes the unit together with the role and the created objects
				// beneath it.
				Entry(ou).DeleteTree();
			}
		}

		static void Create(BRIBELOR.CreateObject page)
		{
			Ui.Click(page, "createButton");
			// Create counts as finished once the create button is enabled again; the limit passed
			// is 60.
			Ui.Pump(() => Ui.Get<Button>(page, "createButton").Enabled, 60);
		}

		static string[] Rows(BRIBELOR.CreateObject page)
		{
			// Sub-item 3 holds each object's DN. Sorting removes any dependence on the order in
			// which the rows were filled.
			return page.iLOListObj.Items.Cast<ListViewItem>().Select(i => i.SubItems[3].Text).OrderBy(d => d).ToArray();
		}

		static DirectoryEntry Entry(string dn)
		{
			// Binds to the named server with ServerBind, and the Secure flag authenticates with
			// the given login and password.
			return new DirectoryEntry("LDAP://127.0.0.1/" + dn, Login, Password, AuthenticationTypes.Secure | AuthenticationTypes.ServerBind);
		}

		static void Add(string parent, string rdn, string objectClass)
		{
			DirectoryEntry entry = Entry(parent).Children.Add(rdn, objectClass);
			entry.Properties["objectClass"].Add(objectClass);
			entry.CommitChanges();
		}

		static string[] Values(string dn, string property)
		{
			return Entry(dn).Properties[property].Cast<string>().ToArray();
		}

		/// <summary>
		/// The attributes and classes of the shipped schema.xml that the directory lacks, added with
		/// Samba's ldbadd, with the values Results writes: under Mono the SchemaExtender's own install
		/// stops at its first step (RootDSE), and its bool values can't be committed.
		/// </summary>
		static void EnsureSchema()
		{
			// syntaxMap is read by reflection. Each entry maps an LDAP syntax OID to a value
			// holding its X.500 OID, then a second LDIF line "oMSyntax: n", so one lookup writes
			// both lines.
			var syntax = ((Array)Ui.Get<object>(new SchemaExtender.Results(), "syntaxMap")).Cast<object>()
				.ToDictionary(m => Ui.Get<string>(m, "ldapOID"), m => Ui.Get<string>(m, "x500OID") + "\noMSyntax: " + Ui.Get<uint>(m, "MSADsyn"));
			var ldif = new StringBuilder();
			// Root.Elements().Elements() reaches the attribute and class definitions, which sit
			// two levels below the root.
			foreach (XElement e in XDocument.Load(Path.Combine(Ui.Root, "SchemaExtender", "src", "schema.xml")).Root.Elements().Elements())
			{
				string name = (string)e.Element("NAME");
				try
				{
					// RefreshCache throws when the schema entry does not exist. Existing names are
					// skipped, so a rerun adds only what is still missing.
					Entry("CN=" + name + "," + Schema).RefreshCache();
					continue;
				}
				catch (Exception)
				{
					// not there yet
				}
				ldif.Append("dn: CN=" + name + "," + Schema + "\ncn: " + name + "\nlDAPDisplayName: " + name + "\ndescription: " + (string)e.Element("DESC") + "\nshowInAdvancedViewOnly: FALSE\n");
				if (e.Name == "ATTRIBUTE")
					ldif.Append("objectClass: attributeSchema\nattributeID: " + (string)e.Attribute("OID") + "\nisSingleValued: " + (string)e.Attribute("SINGLE_VALUE") + "\nattributeSyntax: " + syntax[(string)e.Attribute("SYNTAX")]);
				else
				{
					// The category is the TYPE's position plus one: STRUCTURAL gives 1, ABSTRACT
					// 2, AUXILIARY 3, and an unknown type gives -1 + 1 = 0.
					ldif.Append("objectClass: classSchema\ngovernsID: " + (string)e.Attribute("OID") + "\ndefaultHidingValue: TRUE\nobjectClassCategory: " + (Array.IndexOf(new[] { "STRUCTURAL", "ABSTRACT", "AUXILIARY" }, (string)e.Attribute("TYPE")) + 1));
					// Each named descendant becomes subClassOf under SUPERCLASSES, mayContain
					// under MAY, and mustContain under any other parent.
					foreach (XElement c in e.Descendants().Where(d => d.Attribute("NAME") != null))
						ldif.Append("\n" + (c.Parent.Name == "SUPERCLASSES" ? "subClassOf" : c.Parent.Name == "MAY" ? "mayContain" : "mustContain") + ": " + (string)c.Attribute("NAME"));
				}
				// A blank line ends each LDIF record.
				ldif.Append("\n\n");
			}
			// When nothing is missing, ldbadd is not started at all.
			if (ldif.Length == 0)
				return;
			// The login goes to -U as "login%password". Redirecting stdin lets the LDIF be piped
			// in, and the redirected output streams are collected below.
			var psi = new ProcessStartInfo("ldbadd", "-H ldap://127.0.0.1 -U \"" + Login + "%" + Password + "\"") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
			using (Process ldbadd = Process.Start(psi))
			{
				ldbadd.StandardInput.Write(ldif.ToString());
				ldbadd.StandardInput.Close();
				// The combined output serves as the assertion message, so a failed import shows
				// what ldbadd printed.
				string output = ldbadd.StandardOutput.ReadToEnd() + ldbadd.StandardError.ReadToEnd();
				ldbadd.WaitForExit();
				Assert.True(ldbadd.ExitCode == 0, output);
			}
		}
	}
}
