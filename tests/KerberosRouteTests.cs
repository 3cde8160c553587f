/*
 * Drives the processor-configuration wizard through its Kerberos routes, using devices that exist
 * only inside each Devices block and a directory at 127.0.0.1. The first test walks Select schema,
 * ConfigureKerberos, computer naming, object creation and setup in that order. Along the way it
 * checks each refusal, the computer objects written to the directory and the Kerberos settings
 * each device then reports. The second test checks which earlier page supplies the directory
 * address and login that ConfigureKerberos shows. The third runs the create and configure steps on
 * edge inputs. OffThread returns a live list that the tests read after each background run, and
 * Entry opens directory objects for checks and cleanup.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Windows.Forms;
using BRIBELOR;
using Xunit;

namespace Security.Tests
{
	public class KerberosRouteTests
	{
		/// <summary>
		/// Container that receives the computer objects; the first test both creates objects under
		/// it and deletes them from it.
		/// </summary>
		const string Computers = "CN=Computers,DC=security,DC=test";

		[Fact]
		public void KerberosAloneCreatesTheComputerObjectsAndEnablesKerberosOnTheDevices()
		{
			// Ticks modulo one billion give a suffix of up to nine digits, so names differ from
			// run to run. For example, ticks ending in 123456789 give "k123456789", and the
			// devices are named "k123456789a" and "k123456789b".
			string id = "k" + DateTime.Now.Ticks % 1000000000;
			string[] addresses = { "127.0.5.2", "127.0.5.3" };
			// Each device string carries the generated name in its sixth field and "security.test"
			// as its domain; the naming page later returns exactly these names.
			using (new Devices(addresses[0] + ";Administrator;Passw0rd;iLO 4;2.55;" + id + "a;security.test;absent;iLO Advanced;Disabled",
				addresses[1] + ";Administrator;Passw0rd;iLO 5;1.40;" + id + "b;security.test;enabled;iLO Advanced;Enabled"))
			using (var wizard = Ui.Show(new Wizard()))
			{
				var select = ToSelectSchema(wizard, "127.0.5.2-3");
				var ck = Ui.Get<ConfigureKerberos>(wizard, "configureKerberos");
				var names = Ui.Get<KerberosCompObjects>(wizard, "kerberosCompObjects");
				var objects = Ui.Get<KerbObjectsDisplay>(wizard, "kerberosObjectsDisplay");
				var setup = Ui.Get<SetupDirKerberos>(wizard, "setupDirKerberos");

				// Kerberos with the directory disabled is refused: Kerberos alone is Enable Kerberos only.
				select.CheckKerberosEnable.Checked = true;
				// Directory disabled plus Kerberos enabled must be refused, and the wizard must
				// stay on the schema page.
				select.boxDirDisabled.Checked = true;
				Ui.Click(wizard, "nextButton");
				Assert.StartsWith("Please Select One of the Directory methods", Ui.Messages.Last());
				Assert.True(select.Visible);
				select.boxDirDisabled.Checked = false;
				// With only Kerberos ticked besides local accounts, the type is 1, which routes
				// straight to ConfigureKerberos without a directory page in between.
				Assert.Equal(1, select.KERBEROSTYPE);
				Ui.Click(wizard, "nextButton");
				Assert.True(ck.Visible);

				// Each entry holds a box, a valid value for it and the message expected when that
				// box alone is empty.
				var fields = new List<(TextBox box, string text, string message)>
				{
					(ck.kerbRealmTxt, "SECURITY.TEST", "Please enter the kerberos realm"),
					(ck.kerbAddressTxt, "127.0.0.1", "Please enter the KDC server address"),
					(ck.kerbPortTxt, "88", "Please enter the KDC server port"),
					(ck.dirAddress, "127.0.0.1", "Please enter the directory server Address"),
					(ck.dirServerPort, "389", "Please enter the directory server port"),
					(ck.dirLoginName, "Administrator@SECURITY.TEST", "Please enter the directory server login name"),
					(ck.dirPassword, "Passw0rd!23", "Please enter the directory server password"),
					(ck.contextDn1, "CN=Domain Admins,CN=Users,DC=security,DC=test", "Distinguished name cannot be blank"),
					// typed in: Get SIDs can't read objectSid under Mono
					(ck.groupSid1, "S-1-5-21-1004336348-1177238915-682003330-512", "Group SID cannot be blank"),
				};
				// Emptying group slots 2 to 6 leaves only the first DN and SID pair filled, so
				// group 1 is the only one checked later on the devices.
				foreach (TextBox box in new[] { ck.contextDn2, ck.contextDn3, ck.contextDn4, ck.contextDn5, ck.contextDn6,
					ck.groupSid2, ck.groupSid3, ck.groupSid4, ck.groupSid5, ck.groupSid6 })
					box.Text = "";
				// All required boxes are filled first, so that blanking one box in the loop makes
				// it the only failing field.
				fields.ForEach(f => f.box.Text = f.text);
				// Each pass blanks one field, expects its own message with the page still showing,
				// then restores the value before the next field is tried.
				foreach (var f in fields)
				{
					f.box.Text = "";
					Ui.Click(wizard, "nextButton");
					Assert.Equal(f.message, Ui.Messages.Last());
					Assert.True(ck.Visible);
					f.box.Text = f.text;
				}
				// With every field valid, Next now passes to the naming page.
				Ui.Click(wizard, "nextButton");
				Assert.True(names.Visible);

				Ui.Get<RadioButton>(names, "useDNSButton").Checked = true;
				// With DNS naming and no prefix or suffix, the generated names are the devices'
				// own names.
				Ui.Get<TextBox>(names, "prefixBox").Text = Ui.Get<TextBox>(names, "sufixBox").Text = "";
				Ui.Click(names, "genNamesButton");
				// Sorted before comparing because the test does not depend on list order.
				Assert.Equal(new[] { id + "a", id + "b" }, names.iLOListName.Items.Cast<ListViewItem>().Select(i => i.Text).OrderBy(n => n));
				Ui.Click(wizard, "nextButton");
				Assert.True(objects.Visible);

				objects.containerDN.Text = Computers;
				// The page logs to c:\logadcmd.txt: Mono 6.8 turns the backslash but not the drive, so it lands in ./c:/
				System.IO.Directory.CreateDirectory("c:");
				// The runs' changes of their pages are made on the pages' thread
				var offThread = OffThread(objects, Ui.Get<TextBox>(objects, "statusBar"), Ui.Get<Button>(objects, "createMPObjects"),
					setup, Ui.Get<Label>(setup, "statusBar"), Ui.Get<Button>(setup, "configureButton"),
					Ui.Get<Button>(wizard, "nextButton"), Ui.Get<Button>(wizard, "backButton"));
				// Creation runs in the background; the button is enabled again when the run ends,
				// which is what the pump waits for.
				Ui.Click(objects, "createMPObjects");
				Ui.Pump(() => Ui.Get<Button>(objects, "createMPObjects").Enabled, 60);
				// Empty means that every change the run made to the watched controls happened on
				// the test's own thread.
				Assert.Empty(offThread);
				// The finally block below removes the two computer objects even if an assertion
				// fails.
				try
				{
					foreach (string n in new[] { id + "a", id + "b" })
					{
						// userAccountControl is not set: Mono can't commit an int value
						var computer = Entry("CN=" + n + "," + Computers);
						// The host name is the device name joined to the domain, e.g.
						// "k123456789a.security.test".
						Assert.Equal(n + ".security.test", computer.Properties["dNSHostName"].Value);
						// The service principal is "HTTP/" followed by that same host name.
						Assert.Equal("HTTP/" + n + ".security.test", computer.Properties["servicePrincipalName"].Value);
					}
					Ui.Click(wizard, "nextButton");
					Assert.True(setup.Visible);

					Ui.Click(setup, "configureButton");
					Ui.Pump(() => Ui.Get<Button>(setup, "configureButton").Enabled, 60);
					// Column 4 of every setup row must read "Configured." once the run has ended.
					Assert.All(setup.setupRIBList.Items.Cast<ListViewItem>(), i => Assert.Equal("Configured.", i.SubItems[4].Text));
					Assert.Empty(offThread);
					foreach (string address in addresses)
					{
						Assert.Equal("Kerberos Enabled", new BRIBELOR.Version(address, "Administrator", "Passw0rd").KERBSetup);
						// Reads back the directory configuration with a three-line read request;
						// the assertions that follow look for the values typed on
						// ConfigureKerberos.
						string config = (string)Ui.Call(new RemoteXML(address, "Administrator", "Passw0rd"), "SendDirInfo",
							new List<string> { "<DIR_INFO MODE=\"read\">\r\n", "<GET_DIR_CONFIG/>\r\n", "</DIR_INFO>\r\n" });
						Assert.Contains("<DIR_KERBEROS_REALM VALUE=\"SECURITY.TEST\"/>", config);
						Assert.Contains("<DIR_KERBEROS_KDC_ADDRESS VALUE=\"127.0.0.1\"/>", config);
						Assert.Contains("<DIR_KERBEROS_KDC_PORT VALUE=\"88\"/>", config);
						Assert.Contains("<DIR_GRPACCT1_SID VALUE=\"S-1-5-21-1004336348-1177238915-682003330-512\"/>", config);
					}
				}
				finally
				{
					// Errors from DeleteTree are swallowed, so a missing object here cannot hide
					// the failure that ended the try block.
					foreach (string n in new[] { id + "a", id + "b" })
						try { Entry("CN=" + n + "," + Computers).DeleteTree(); } catch (Exception) { }
				}
			}
		}

		/// <summary>
		/// Checks that ConfigureKerberos takes its directory address, login and password from
		/// whichever page came before it on the route.
		/// </summary>
		[Fact]
		public void KerberosWithADirectoryMethodReachesConfigureKerberosWithTheDirectoryFilledIn()
		{
			using (new Devices("127.0.5.4;Administrator;Passw0rd;iLO 4;2.55;ilo-k2;security.test;absent;iLO Advanced;Disabled"))
			using (var wizard = Ui.Show(new Wizard()))
			{
				var select = ToSelectSchema(wizard, "127.0.5.4");
				var ck = Ui.Get<ConfigureKerberos>(wizard, "configureKerberos");
				var groups = Ui.Get<ConfigGroups>(wizard, "configGroups");
				var create = Ui.Get<CreateObject>(wizard, "createObject");
				// The default schema with Kerberos gives type 2, which routes through the group
				// page before ConfigureKerberos.
				select.boxDefSchema.Checked = select.CheckKerberosEnable.Checked = true;
				// Emptying these boxes first shows that the later values were copied in, not left
				// over from earlier.
				ck.dirAddress.Text = ck.dirLoginName.Text = ck.dirPassword.Text = "";
				Assert.Equal(2, select.KERBEROSTYPE);
				Ui.Click(wizard, "nextButton");
				Assert.True(groups.Visible);
				Ui.Get<TextBox>(groups, "dirAddressTxt").Text = "127.0.0.1";
				Ui.Get<TextBox>(groups, "dirLoginTxt").Text = "Administrator@SECURITY.TEST";
				Ui.Get<TextBox>(groups, "dirPasswdTxt").Text = "Passw0rd!23";
				Ui.Click(wizard, "nextButton");
				Assert.True(ck.Visible);
				Assert.Equal(new[] { "127.0.0.1", "Administrator@SECURITY.TEST", "Passw0rd!23" }, new[] { ck.dirAddress.Text, ck.dirLoginName.Text, ck.dirPassword.Text });

				Ui.Click(wizard, "backButton");
				Ui.Click(wizard, "backButton");
				// Ticking the HP schema box clears the default schema box, so the route now runs
				// through the naming and object-creation pages.
				select.boxHPSchema.Checked = true;
				Ui.Click(wizard, "nextButton");
				var name = Ui.Get<Name>(wizard, "name");
				Ui.Get<RadioButton>(name, "useNetworkButton").Checked = true;
				Ui.Click(name, "genNamesButton");
				Ui.Click(wizard, "nextButton");
				Assert.True(create.Visible);
				Ui.Get<TextBox>(create, "dirAddress").Text = "dc.security.test";
				Ui.Get<TextBox>(create, "dirLogin").Text = "SECURITY\\Administrator";
				Ui.Get<TextBox>(create, "dirPassword").Text = "Other!23";
				ck.dirAddress.Text = ck.dirLoginName.Text = ck.dirPassword.Text = "";
				Ui.Click(wizard, "nextButton");
				Assert.True(ck.Visible);
				Assert.Equal(new[] { "dc.security.test", "SECURITY\\Administrator", "Other!23" }, new[] { ck.dirAddress.Text, ck.dirLoginName.Text, ck.dirPassword.Text });
			}
		}

		/// <summary>
		/// Feeds the create and configure steps inputs that make them fail or do nothing, and
		/// checks that each run still ends and gives the page back.
		/// </summary>
		[Fact]
		public void UpdateDirectoryAndConfigureEndWithWhatHappenedAndCanRunAgain()
		{
			using (var wizard = Ui.Show(new Wizard()))
			{
				var objects = Ui.Get<KerbObjectsDisplay>(wizard, "kerberosObjectsDisplay");
				var setup = Ui.Get<SetupDirKerberos>(wizard, "setupDirKerberos");
				var update = Ui.Get<Button>(objects, "createMPObjects");
				var configure = Ui.Get<Button>(setup, "configureButton");
				// Seven settings and an empty group dictionary are supplied directly, so the page
				// can be used without walking the wizard.
				objects.Settings("127.0.0.1", "88", "SECURITY.TEST", "127.0.0.1", "389", "Administrator@SECURITY.TEST", "Passw0rd!23", new Dictionary<string, string>());
				// address, object name, product, DN, iLO name, as CopyFromKerberosToObjectDisplay makes them
				objects.iLOListObj.Items.Add(new ListViewItem(new[] { "127.0.5.6", "kbnowhere", "iLO 4", "", "kbnowhere" }));
				objects.Show();
				objects.BringToFront();
				System.IO.Directory.CreateDirectory("c:");

				// A container that does not exist: the object is not created, and the run does not say Done
				objects.containerDN.Text = "CN=Nowhere,DC=security,DC=test";
				Ui.Click(objects, "createMPObjects");
				Ui.Pump(() => update.Enabled, 60);
				// A container that does not exist fails the create, and the status names the full
				// DN that was tried.
				Assert.Equal("Failed: CN=kbnowhere,CN=Nowhere,DC=security,DC=test", Ui.Get<TextBox>(objects, "statusBar").Text);

				// A container of one letter: the run stops on it and gives the page back
				objects.containerDN.Text = "C";
				Ui.Click(objects, "createMPObjects");
				Ui.Pump(() => update.Enabled, 60);
				Assert.NotEqual("Done", Ui.Get<TextBox>(objects, "statusBar").Text);
				// After a run that stops early, both Next and Back must be usable again.
				Assert.True(Ui.Get<Button>(wizard, "nextButton").Enabled && Ui.Get<Button>(wizard, "backButton").Enabled);
				objects.containerDN.Text = Computers;
				// LatchSettings runs with the Computers container back in the box, so "C" is not
				// what remains latched.
				Ui.Call(objects, "LatchSettings");

				// Configure on an empty list, twice: each run ends
				objects.Hide();
				setup.Show();
				setup.BringToFront();
				// Two runs show that a second run can start after the first and that it also ends
				// with "Done".
				for (int run = 0; run < 2; run++)
				{
					Ui.Click(setup, "configureButton");
					Ui.Pump(() => configure.Enabled, 30);
					Assert.Equal("Done", Ui.Get<Label>(setup, "statusBar").Text);
				}
			}
		}

		/// <summary>Names of the controls changed on a thread other than the one calling this.</summary>
		static List<string> OffThread(params Control[] controls)
		{
			// The list is shared with the handler, which may run on other threads, hence the lock
			// around each Add.
			var names = new List<string>();
			// Id of the calling thread; any event raised on another thread is recorded.
			int page = System.Threading.Thread.CurrentThread.ManagedThreadId;
			EventHandler check = (s, e) =>
			{
				if (System.Threading.Thread.CurrentThread.ManagedThreadId != page)
					lock (names)
						names.Add(((Control)s).Name);
			};
			// Text, Enabled and Cursor changes are the events watched on each control; the
			// handlers stay attached, so the list keeps growing for as long as the controls live.
			foreach (Control c in controls)
			{
				c.TextChanged += check;
				c.EnabledChanged += check;
				c.CursorChanged += check;
			}
			return names;
		}

		/// <summary>Welcome -> Find on the addresses -> Firmware -> Select schema, with no box ticked.</summary>
		static SelectSchema ToSelectSchema(Wizard wizard, string addresses)
		{
			// Find on the addresses, then Next twice, passes the Find and Firmware pages.
			Ui.Find(wizard, addresses);
			Ui.Click(wizard, "nextButton");
			Ui.Click(wizard, "nextButton");
			var select = Ui.Get<SelectSchema>(wizard, "selectSchema");
			Assert.True(select.Visible);
			// Local accounts is ticked before the page is returned; callers add the schema and
			// Kerberos boxes on top of it.
			Ui.Get<CheckBox>(select, "boxLocalAccounts").Checked = true;
			return select;
		}

		static DirectoryEntry Entry(string dn)
		{
			// ServerBind makes the path name the server directly, and Secure binds with the given
			// credentials.
			return new DirectoryEntry("LDAP://127.0.0.1/" + dn, "Administrator@SECURITY.TEST", "Passw0rd!23", AuthenticationTypes.Secure | AuthenticationTypes.ServerBind);
		}
	}
}
