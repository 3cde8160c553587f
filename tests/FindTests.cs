/*
 * Drives the wizard's scan page. Find turns the address box into a queue of addresses, scans them
 * while a Devices object is in scope, and lists one row per answering or failing address; Next
 * carries the good rows on to the firmware page. Helpers fill in the box and press Find, and they
 * build the queue through the private BuildQueue without scanning. Other helpers flatten list rows
 * into ';'-joined strings and use a timer to answer the password warning and file dialog that
 * export and import open. The tests cover separators, ranges, wildcards, Stop, export and import,
 * and the full-name dictionary.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace Security.Tests
{
	public class FindTests
	{
		/// <summary>
		/// These are the columns that every fully read row shares after the presence column.
		/// </summary>
		const string Right = "Administrator;Passw0rd;iLO Advanced;Not Installed;";

		[Fact]
		public void FindListsEachAddressAsItAnswersAndNextCarriesTheProcessorsToFirmware()
		{
			using (new Devices("127.0.1.2;Administrator;Passw0rd;iLO 4;2.55;ilo-t1a;security.test;absent;iLO Advanced;Disabled",
				"127.0.1.3;Administrator;Passw0rd;iLO 5;1.40;ilo-t1b;security.test;enabled;iLO Advanced;Enabled;DIR_AUTHENTICATION_ENABLED=Yes;DIR_ENABLE_GRP_ACCT=Yes;DIR_KERBEROS_ENABLED=Yes",
				"127.0.1.4;Administrator;Other;iLO 4;2.30;ilo-t1c;security.test;disabled;iLO Standard;Disabled"))
			using (var wizard = Ui.Show(new BRIBELOR.Wizard()))
			{
				// 127.0.1.5 does not answer: it gets no row
				var scan = Page(wizard);
				// The label keeps only its latest text, so every change is collected to catch the
				// per-address status lines.
				var status = new System.Collections.Generic.List<string>();
				Ui.Get<Label>(scan, "statusBar").TextChanged += (s, e) => status.Add(((Label)s).Text);
				// The range 2-5 covers four addresses, but only three of them answer. The button
				// reads Verify once the scan leaves rows to check again.
				Assert.Equal("Verify", Find(scan, "127.0.1.2-5, bad!name").Text);
				Assert.Contains("127.0.1.2 is a(n) iLO 4 running firmware 2.55.", status);
				Assert.Contains("127.0.1.3 is a(n) iLO 5 running firmware 1.40.", status);
				// The third device expects another password, so its row reads Unknown and Invalid
				// Login. The name containing '!' gets only Invalid Address.
				Assert.Equal(new[] {
					"127.0.1.2;iLO 4;2.55;ilo-t1a.security.test;LDAP Disabled;Kerberos Disabled;Not Present;" + Right + "Disabled",
					"127.0.1.3;iLO 5;1.40;ilo-t1b.security.test;Default Schema;Kerberos Enabled;Present:Enabled;" + Right + "Enabled",
					"127.0.1.4;Unknown;Invalid Login;.;;;;;;;;",
					"bad!name;Invalid Address" }, Rows(scan.iLOList));

				Ui.Click(wizard, "nextButton");
				var view = Ui.Get<BRIBELOR.Firmware>(wizard, "firmware").firmwareView;
				// Only the two fully read rows reach the firmware page. There the columns are
				// reordered and the stored credentials appear, and every row starts checked.
				Assert.Equal(new[] {
					"127.0.1.2;iLO 4;2.55;Not Present;;Kerberos Disabled;Administrator;Passw0rd;ilo-t1a.security.test;127.0.1.2;LDAP Disabled;iLO Advanced;Not Installed;Disabled",
					"127.0.1.3;iLO 5;1.40;Present:Enabled;;Kerberos Enabled;Administrator;Passw0rd;ilo-t1b.security.test;127.0.1.3;Default Schema;iLO Advanced;Not Installed;Enabled" }, Rows(view));
				Assert.All(view.Items.Cast<ListViewItem>(), i => Assert.True(i.Checked));
			}
		}

		/// <summary>The Kerberos pages look up each iLO 3's full name by its address, from one scan with several.</summary>
		[Fact]
		public void FindKeepsTheFullNameOfEveryiLO3()
		{
			using (new Devices("127.0.1.12;Administrator;Passw0rd;iLO 3;1.88;ilo-t1g;security.test;absent;iLO Advanced;Disabled",
				"127.0.1.13;Administrator;Passw0rd;iLO 3;1.88;ilo-t1h;security.test;absent;iLO Advanced;Disabled",
				"127.0.1.14;Administrator;Passw0rd;iLO 4;2.55;ilo-t1i;security.test;absent;iLO Advanced;Disabled"))
			using (var wizard = Ui.Show(new BRIBELOR.Wizard()))
			{
				var scan = Page(wizard);
				Find(scan, "127.0.1.12-14");
				Assert.Equal(3, scan.iLOList.Items.Count);
				// The dictionary holds address and full name for the two "iLO 3" devices only. The
				// third device, of another model, is left out.
				Assert.Equal(new[] { "127.0.1.12 ilo-t1g.security.test", "127.0.1.13 ilo-t1h.security.test" },
					scan.GetDictionary.Select(p => p.Key + " " + p.Value).OrderBy(p => p));
			}
		}

		[Fact]
		public void ExportClearImportGivesTheListBackAndVerifyScansItsRowsAgain()
		{
			// The tick count keeps the export file name unique in the shared temp folder.
			string file = Path.Combine(Path.GetTempPath(), "t1-export-" + DateTime.Now.Ticks + ".txt");
			string row = "127.0.1.6;iLO 4;2.55;ilo-t1d.security.test;LDAP Disabled;Kerberos Disabled;Not Present;" + Right + "Disabled";
			// skipPasswordsWarning is reset to "0" before exporting, and the test then expects the
			// warning form to appear.
			Registry.LocalMachine.CreateSubKey(@"Software\MivoVik\MPScanner").SetValue("skipPasswordsWarning", "0");
			// The devices are held in a variable so the test can dispose them partway through and
			// watch the scan fail.
			var devices = new Devices("127.0.1.6;Administrator;Passw0rd;iLO 4;2.55;ilo-t1d;security.test;absent;iLO Advanced;Disabled");
			using (devices)
			using (var wizard = Ui.Show(new BRIBELOR.Wizard()))
			{
				var scan = Page(wizard);
				var find = Find(scan, "127.0.1.6, bad!name");
				string warning = null;
				Dialogs(file, f => warning = f.Text, () => Ui.Click(scan, "exportButton"));
				Assert.Equal("Export holds passwords", warning);
				// Export writes the credentials and uses a column order different from the list's,
				// with 12 fields per row.
				Assert.Equal(new[] { "127.0.1.6;iLO 4;2.55;ilo-t1d.security.test;Not Present;Administrator;Passw0rd;LDAP Disabled;Kerberos Disabled;iLO Advanced;Not Installed;Disabled" }, File.ReadAllLines(file));

				Ui.Click(scan, "clearButton");
				Assert.Empty(scan.iLOList.Items);
				Assert.Equal("Find", find.Text);

				// the imported rows keep their own login for Verify
				Ui.Get<TextBox>(scan, "password").Text = "wrong";
				// Import restores the same row the scan produced, and the button returns to
				// Verify.
				Dialogs(file, null, () => Ui.Click(scan, "importButton"));
				Assert.Equal(new[] { row }, Rows(scan.iLOList));
				Assert.Equal("Verify", find.Text);
				Ui.Click(scan, "startButton");
				// Verify rescans the imported row with the login stored in it, so the wrong
				// password typed above leaves the row unchanged.
				Ui.Pump(() => find.Text == "Verify", 30);
				Assert.Equal(new[] { row }, Rows(scan.iLOList));

				// Once the devices are gone, Verify marks the row Connect Failed. It clears the
				// model, firmware and name columns but keeps the imported tail.
				devices.Dispose();
				Ui.Click(scan, "startButton");
				Ui.Pump(() => find.Text == "Verify", 30);
				Assert.Equal(new[] { "127.0.1.6;Connect Failed;;;;;Not Present;" + Right + "Disabled" }, Rows(scan.iLOList));

				// a list kept without the Kerberos status or without the last three columns exports in full
				string older = file + ".older.txt", again = file + ".again.txt";
				// The two rows have 8 and 9 fields, short of the full 12.
				File.WriteAllLines(older, new[] {
					"127.0.1.20;iLO 4;2.55;ilo-t1e.security.test;Not Present;Administrator;Passw0rd;LDAP Disabled",
					"127.0.1.21;iLO 4;2.55;ilo-t1f.security.test;Not Present;Administrator;Passw0rd;LDAP Disabled;Kerberos Disabled" });
				Ui.Click(scan, "clearButton");
				Dialogs(older, null, () => Ui.Click(scan, "importButton"));
				Dialogs(again, f => { }, () => Ui.Click(scan, "exportButton"));
				// On export each short row is padded with empty fields up to the full 12 columns.
				Assert.Equal(new[] {
					"127.0.1.20;iLO 4;2.55;ilo-t1e.security.test;Not Present;Administrator;Passw0rd;LDAP Disabled;;;;",
					"127.0.1.21;iLO 4;2.55;ilo-t1f.security.test;Not Present;Administrator;Passw0rd;LDAP Disabled;Kerberos Disabled;;;" }, File.ReadAllLines(again));
				File.Delete(older);
				File.Delete(again);
			}
			// The export file is deleted only after the wizard and devices are disposed.
			File.Delete(file);
		}

		[Fact]
		public void AListIsSplitByCommasOrBySemicolonsNotBoth()
		{
			using (var wizard = Ui.Show(new BRIBELOR.Wizard()))
			{
				var scan = Page(wizard);
				Assert.Equal("127.0.1.7 127.0.1.8", Queued(scan, "127.0.1.7, 127.0.1.8"));
				Assert.Equal("127.0.1.9 ilo-t1", Queued(scan, "127.0.1.9;ilo-t1"));

				// Mixing both separators rejects the whole text: nothing is scanned, the button
				// stays Find, and exactly one message is shown.
				Assert.Equal("Find", Find(scan, "127.0.1.7,127.0.1.8;127.0.1.9").Text);
				Assert.Equal(new[] { "Please use either semicolon or comma, not both together." }, Ui.Messages);
				// An empty box is refused with its own message, and no rows appear.
				Find(scan, "");
				Assert.Equal("Please specify iLO Addresses and then click Find button", Ui.Messages.Last());
				Assert.Empty(scan.iLOList.Items);
			}
		}

		[Fact]
		public void ARangeCoversTheLastOctetFromLowToHigh()
		{
			using (var wizard = Ui.Show(new BRIBELOR.Wizard()))
			{
				var scan = Page(wizard);
				Assert.Equal("127.0.1.7 127.0.1.8 127.0.1.9", Queued(scan, "127.0.1.7-9"));
				// Queued lists the queue before the messages, so a result that starts with the
				// message means nothing was queued.
				Assert.StartsWith("Upper limit of the range should be greater than lower limit.", Queued(scan, "127.0.1.9-7"));
				Assert.StartsWith("Upper limit for the range is missing.", Queued(scan, "127.0.1.7-"));
				// a number past 255 or one that runs on into letters makes the whole text a host name
				Assert.Equal("127.0.1.250-256", Queued(scan, "127.0.1.250-256"));
				Assert.Equal("127.0.1.7-9x", Queued(scan, "127.0.1.7-9x"));
				// The result equals the single message, so nothing was queued and exactly one
				// message was shown.
				string shown = Queued(scan, "127.0.1.x-9");
				Assert.Equal(Ui.Messages.Single(), shown);
				// a dash before the last octet makes no range: the whole text is a host name
				Assert.Equal("ilo-t1.corp.security.test", Queued(scan, "ilo-t1.corp.security.test"));
				// The dash sits in the third octet, so the text is queued unchanged as one host
				// name.
				Assert.Equal("127.0-1.1.7", Queued(scan, "127.0-1.1.7"));
			}
		}

		[Fact]
		public void AWildcardCoversTheThirdAndFourthOctetsOnly()
		{
			using (var wizard = Ui.Show(new BRIBELOR.Wizard()))
			{
				var scan = Page(wizard);
				// hosts 1 to 254: not the network (.0) nor the broadcast (.255)
				Assert.Equal(string.Join(" ", Enumerable.Range(1, 254).Select(j => "127.0.9." + j)), Queued(scan, "127.0.9.*"));
				// Wildcards in the third and fourth octets give 256 networks of 254 hosts each,
				// 65024 addresses in all, from .0.1 to .255.254.
				string all = Queued(scan, "127.0.*.*");
				Assert.Equal(256 * 254, all.Split(' ').Length);
				Assert.StartsWith("127.0.0.1 ", all);
				Assert.EndsWith(" 127.0.255.254", all);
				// These two forms queue nothing and show no message.
				Assert.Equal("", Queued(scan, "127.0.*.5"));
				Assert.Equal("", Queued(scan, "127.0.1-2.*"));
				// EndsWith allows other text before this message.
				Assert.EndsWith("Asterisk(*) can be only used in third and fourth octet.", Queued(scan, "127.*.1.*"));
				// Three octets plus a wildcard, an octet over 255, or a non-numeric third octet
				// each give one message and queue nothing.
				Assert.Equal("127.0.* is not a valid network address and will be ignored.", Queued(scan, "127.0.*"));
				Assert.Equal("127.300.*.* is not a valid network range and will be ignored.", Queued(scan, "127.300.*.*"));
				Assert.Equal("127.0.x.* is not a valid network range and will be ignored.", Queued(scan, "127.0.x.*"));
			}
		}

		[Fact]
		public void StopEndsAScanEvenBeforeEveryAddressIsHandedOut()
		{
			using (var wizard = Ui.Show(new BRIBELOR.Wizard()))
			{
				var scan = Page(wizard);
				Ui.Get<TextBox>(scan, "addressBox").Text = "127.0.9.*";
				var find = Ui.Get<Button>(scan, "startButton");
				// The second click lands while the scan runs, so it stops the scan. The button
				// then reads Wait until the scan has ended, and reads Find and is enabled again
				// afterwards.
				find.PerformClick();
				find.PerformClick();
				Assert.Equal("Wait", find.Text);
				Ui.Pump(() => find.Text == "Find" && find.Enabled, 20);
				Assert.StartsWith("No management processors were found.", Ui.Messages.Single());
			}
		}

		static BRIBELOR.Scan Page(Form wizard)
		{
			// A single Next moves from the wizard's first page to the scan page.
			Ui.Click(wizard, "nextButton");
			return Ui.Get<BRIBELOR.Scan>(wizard, "scan");
		}

		static Button Find(BRIBELOR.Scan scan, string addresses)
		{
			Ui.Get<TextBox>(scan, "addressBox").Text = addresses;
			Ui.Get<TextBox>(scan, "loginName").Text = "Administrator";
			Ui.Get<TextBox>(scan, "password").Text = "Passw0rd";
			var find = Ui.Get<Button>(scan, "startButton");
			Ui.Click(scan, "startButton");
			// Find counts as finished when the button no longer reads Stop and is enabled again.
			Ui.Pump(() => find.Text != "Stop" && find.Enabled, 60);
			return find;
		}

		// The addresses Find would scan, built without scanning, then the messages shown meanwhile.
		static string Queued(BRIBELOR.Scan scan, string addresses)
		{
			// Messages are cleared first, so the result holds only what this BuildQueue call
			// showed.
			Ui.Messages.Clear();
			Ui.Get<TextBox>(scan, "addressBox").Text = addresses;
			Ui.Call(scan, "BuildQueue");
			return string.Join(" ", Ui.Get<Queue>(scan, "addressQueue").Cast<string>().Concat(Ui.Messages));
		}

		static string[] Rows(ListView list)
		{
			// Each row becomes the texts of all its sub-items joined with ';', the first column
			// included.
			return list.Items.Cast<ListViewItem>().Select(i => string.Join(";", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))).ToArray();
		}

		// Runs the action, answering the save-passwords warning with OK and giving the path to Mono's file dialog:
		// first its folder, which the dialog opens (it refuses to save from a folder that doesn't exist, such as
		// a new machine's Desktop), then the whole path.
		static void Dialogs(string path, Action<Form> warning, Action action)
		{
			using (var timer = new Timer { Interval = 100, Enabled = true })
			{
				timer.Tick += (s, e) =>
				{
					// The "seen" tag stops later ticks from handling the same form again while it
					// closes.
					foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Tag == null && f.Visible).ToArray())
					{
						if (f is BRIBELOR.SavePasswords)
						{
							f.Tag = "seen";
							warning(f);
							((Button)f.AcceptButton).PerformClick();
						}
						else if (f.GetType().Name == "DialogForm")
						{
							f.Tag = "seen";
							// The form's "owner" field gives the FileDialog, whose private
							// controls Field reads by reflection.
							var dialog = Ui.Get<FileDialog>(f, "owner");
							foreach (string name in new[] { Path.GetDirectoryName(path), path })
							{
								Field<ComboBox>(dialog, "fileNameComboBox").Text = name;
								Field<Button>(dialog, "openSaveButton").PerformClick();
							}
						}
					}
				};
				// The action opens modal forms, and the Windows Forms timer keeps ticking on the
				// UI thread inside their message loop. That lets the handler above answer them
				// before the action returns.
				action();
			}
		}

		static T Field<T>(FileDialog dialog, string name)
		{
			// Reads a private instance field of FileDialog by name and casts it to the requested
			// type.
			return (T)typeof(FileDialog).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog);
		}
	}
}
