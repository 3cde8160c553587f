/*
 * Drives the whole wizard against locally started devices, checks what each page reports, then
 * walks Back to the Find page and checks the devices' new state. The helpers share one pattern:
 * set private text boxes by reflection, click, and pump the message loop until a button's text or
 * enabled state shows the worker finished. Rows turns any result list into a dictionary keyed by
 * its first column (the device address), so assertions pick columns by index.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BRIBELOR;
using Xunit;

namespace Security.Tests
{
	public class SetupDirTests
	{
		/// <summary>
		/// Builds one device line for Devices, keyed by address 127.0.2.n; typeFirmware carries two
		/// fields such as "iLO 4;2.55", and dir must begin with ';' to append further fields.
		/// </summary>
		static string Device(int n, string typeFirmware, string dir = "") =>
			"127.0.2." + n + ";Administrator;Passw0rd;" + typeFirmware + ";ilo-t" + n + ";security.test;absent;iLO Advanced;Disabled" + dir;

		/// <summary>Sets text boxes of a page, each given as "field=text".</summary>
		internal static void Type(object page, params string[] fields)
		{
			// Only the first '=' separates name from text, so
			// "context1=CN=Users,DC=security,DC=test" sets context1 to
			// "CN=Users,DC=security,DC=test"; "groupDn1=" clears the box.
			foreach (string f in fields)
				Ui.Get<TextBox>(page, f.Split('=')[0]).Text = f.Substring(f.IndexOf('=') + 1);
		}

		/// <summary>A list's rows by their first column.</summary>
		internal static Dictionary<string, string[]> Rows(ListView list) =>
			list.Items.Cast<ListViewItem>().ToDictionary(i => i.Text, i => i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray());

		/// <summary>Clicks a page's button and waits until its worker thread enables it again.</summary>
		internal static void Run(object page, string button, int seconds = 60)
		{
			Ui.Click(page, button);
			// Click pumps only once, so this wait is what keeps the next step from reading the
			// list before the worker has finished.
			Ui.Pump(() => Ui.Get<Button>(page, button).Enabled, seconds);
		}

		/// <summary>Find on the Find page (Verify once something is found); returns its rows.</summary>
		internal static Dictionary<string, string[]> Find(Wizard wizard, string addresses = "")
		{
			Scan scan = Ui.Get<Scan>(wizard, "scan");
			Button start = Ui.Get<Button>(scan, "startButton");
			// On a later visit the button reads "Verify" and the earlier address and login are
			// kept, so nothing is typed.
			if (start.Text == "Find")
				Type(scan, "addressBox=" + addresses, "loginName=Administrator", "password=Passw0rd");
			Ui.Click(scan, "startButton");
			Ui.Pump(() => start.Text == "Verify", 60);
			return Rows(scan.iLOList);
		}

		static void Next(Wizard wizard, int times = 1, string button = "nextButton")
		{
			for (int n = 0; n < times; n++)
				Ui.Click(wizard, button);
		}

		static SelectSchema Select(Wizard wizard, bool defaultSchema, bool local)
		{
			SelectSchema select = Ui.Get<SelectSchema>(wizard, "selectSchema");
			select.boxDefSchema.Checked = defaultSchema;
			select.boxGenericLDAP.Checked = false;
			// A non-default choice checks both disable boxes; generic LDAP is always cleared.
			select.boxDirDisabled.Checked = select.CheckKerberosDisable.Checked = !defaultSchema;
			Ui.Get<CheckBox>(select, "boxLocalAccounts").Checked = local;
			return select;
		}

		[Fact]
		public void DefaultSchemaWithoutGroupsIsWrittenThenTheCaCertificateImportedAndTheDirectoryTested()
		{
			// The tick count makes the subject unique per run, so the check against ca below
			// matches only this certificate.
			string cert = Path.GetTempFileName(), ca = "CN=CA" + DateTime.Now.Ticks;
			// WaitForExit makes sure the certificate file is written before the import page reads
			// it; the key is thrown away.
			Process.Start(new ProcessStartInfo("openssl", "req -x509 -newkey rsa:2048 -nodes -keyout /dev/null -days 2 -subj /" + ca + " -out " + cert) { UseShellExecute = false }).WaitForExit();
			using (new Devices(Device(4, "iLO 4;2.55"), Device(5, "iLO 5;1.40"), Device(6, "iLO 4;2.45")))
			using (Wizard wizard = Ui.Show(new Wizard()))
			{
				Next(wizard);
				// Column 4 is the directory state; all three devices start disabled.
				Assert.All(Find(wizard, "127.0.2.4-6").Values, r => Assert.Equal("LDAP Disabled", r[4]));
				Next(wizard, 2);
				Select(wizard, true, true);
				Next(wizard);
				// All six group DNs are cleared, so default schema is written without groups.
				Type(Ui.Get<ConfigGroups>(wizard, "configGroups"), "dirAddressTxt=127.0.0.1", "dirLoginTxt=Administrator@SECURITY.TEST", "dirPasswdTxt=Passw0rd!23",
					"groupDn1=", "groupDn2=", "groupDn3=", "groupDn4=", "groupDn5=", "groupDn6=");
				Next(wizard);
				SetupDir setup = Ui.Get<SetupDir>(wizard, "setupDir");
				Type(setup, "context1=CN=Users,DC=security,DC=test", "context2=", "context3=");
				// Under a locale with a decimal comma 2.45 is still below 2.53, which takes generic LDAP.
				CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
				// DefaultThreadCurrentCulture applies to threads started afterwards, so the
				// configure worker parses versions under de-DE; finally restores it for later
				// code.
				try { Run(setup, "configureButton"); }
				finally { CultureInfo.DefaultThreadCurrentCulture = null; }
				Assert.All(Rows(setup.setupRIBList).Values, r => Assert.Equal("Configured.", r[4]));

				// Certificate import takes iLO 4 from 2.53 on and iLO 5; the directory tests iLO 4 from 2.40.
				Next(wizard);
				LDAPCACertImport import = Ui.Get<LDAPCACertImport>(wizard, "ldapCACertImport");
				Type(import, "certFile=" + cert);
				Run(import, "importButton");
				var imported = Rows(import.ldapCACertImportList);
				// Keys are sorted because dictionary order is not part of the result.
				Assert.Equal(new[] { "127.0.2.4", "127.0.2.5" }, imported.Keys.OrderBy(k => k));
				Assert.All(imported.Values, r => Assert.Equal("Imported.", r[4]));

				Next(wizard);
				DirectoryTests tests = Ui.Get<DirectoryTests>(wizard, "directoryTests");
				Type(tests, "adminDN=", "adminPassword=", "testUser=", "testPassword=");
				Run(tests, "runButton");
				var summary = Rows(tests.dirTestList);
				// Seven results per device (4 + 1 + 2), matching the count checked below.
				Assert.Equal("Passed 4, Failed 1, Not Run 2", summary["127.0.2.4"][3]);
				Assert.Equal("Passed 4, Failed 1, Not Run 2", summary["127.0.2.5"][3]);
				Assert.Equal("Passed 4, Warning 1, Not Run 2", summary["127.0.2.6"][3]);
				tests.dirTestList.FindItemWithText("127.0.2.5").Selected = true;
				// One pump lets the selection handler fill testResultList.
				Ui.Pump(() => true, 1);
				var each = Rows(Ui.Get<ListView>(tests, "testResultList"));
				Assert.Equal(7, each.Count);
				Assert.Equal("Failed", each["Certificate of Directory Server"][1]);
				Assert.Contains("does not chain to " + ca, each["Certificate of Directory Server"][2]);

				// Six Backs lead from the directory tests to the Find page, mirroring the steps
				// taken forward.
				Next(wizard, 6, "backButton");
				var found = Find(wizard);
				Assert.All(found.Values, r => Assert.Equal("Default Schema", r[4]));
				Assert.Equal("Installed", found["127.0.2.5"][10]);
			}
			File.Delete(cert);
		}

		[Fact]
		public void SimpleChangeDisablesDirectoryAndKerberosButNotWithLocalAccounts()
		{
			// These extra fields make both devices start with directory and Kerberos enabled.
			string dir = ";DIR_AUTHENTICATION_ENABLED=Yes;DIR_ENABLE_GRP_ACCT=Yes;DIR_KERBEROS_ENABLED=Yes";
			using (new Devices(Device(7, "iLO 4;2.55", dir), Device(8, "iLO 5;1.40", dir)))
			using (Wizard wizard = Ui.Show(new Wizard()))
			{
				Next(wizard);
				// Columns 4 and 5 hold the directory and Kerberos states.
				Assert.All(Find(wizard, "127.0.2.7,127.0.2.8").Values, r => Assert.Equal(new[] { "Default Schema", "Kerberos Enabled" }, r.Skip(4).Take(2)));
				Next(wizard, 2);
				// Disabling the directory without local accounts must be refused at 135.
				SelectSchema select = Select(wizard, false, false);
				Next(wizard);
				SimpleChange simple = Ui.Get<SimpleChange>(wizard, "simpleChange");
				Run(simple, "applyButton");
				Assert.All(Rows(simple.setupRIBList).Values, r => Assert.Equal("Cannot disable both LDAP and Local User Accounts.", r[3]));

				// One Back returns to the schema page, where local accounts are turned on before
				// applying again.
				Next(wizard, 1, "backButton");
				Ui.Get<CheckBox>(select, "boxLocalAccounts").Checked = true;
				Next(wizard);
				Run(simple, "applyButton");
				Assert.All(Rows(simple.setupRIBList).Values, r => Assert.Equal("Configured.", r[3]));
				// Three Backs return to the Find page.
				Next(wizard, 3, "backButton");
				Assert.All(Find(wizard).Values, r => Assert.Equal(new[] { "LDAP Disabled", "Kerberos Disabled" }, r.Skip(4).Take(2)));
			}
		}
	}
}
