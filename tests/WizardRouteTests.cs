/*
 * Each theory case checks boxes on the schema page, then walks Next through the named pages,
 * filling each page's required fields before leaving it and asserting that the page arrived at is
 * the only one visible, with the right title. After the directory tests page it checks that list,
 * then walks Back through the same pages in reverse. Route names are Wizard field names, read by
 * reflection.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Security.Tests
{
	public class WizardRouteTests
	{
		/// <summary>
		/// Shared by createObject, configGroups and configureKerberos, so a later page can be
		/// compared with what an earlier one typed.
		/// </summary>
		const string Dir = "127.0.0.1", Login = "Administrator@SECURITY.TEST", Password = "Passw0rd!23";

		/// <summary>Finds an iLO 3, 4 and 5, checks the boxes, walks Next to the directory tests and Back to the schema page.</summary>
		[Theory]
		[InlineData("boxHPSchema", "name createObject setupDir ldapCACertImport directoryTests")]
		[InlineData("boxDefSchema", "configGroups setupDir ldapCACertImport directoryTests")]
		[InlineData("CheckKerberosEnable", "configureKerberos kerberosCompObjects kerberosObjectsDisplay setupDirKerberos directoryTests")]
		[InlineData("boxHPSchema CheckKerberosEnable", "name createObject configureKerberos kerberosCompObjects kerberosObjectsDisplay setupDirKerberos directoryTests")]
		[InlineData("boxDefSchema CheckKerberosEnable", "configGroups configureKerberos kerberosCompObjects kerberosObjectsDisplay setupDirKerberos directoryTests")]
		[InlineData("boxDirDisabled", "simpleChange directoryTests")]
		[InlineData("CheckKerberosDisable", "simpleChange directoryTests")]
		public void NextReachesEveryPageOfTheRouteAndBackReturns(string boxes, string route)
		{
			using (new Devices("127.0.3.2;Administrator;Passw0rd;iLO 3;1.88;t3-ilo3;security.test;absent;iLO Advanced;Disabled",
				"127.0.3.3;Administrator;Passw0rd;iLO 4;2.55;t3-ilo4;security.test;absent;iLO Advanced;Disabled",
				"127.0.3.4;Administrator;Passw0rd;iLO 5;1.40;t3-ilo5;security.test;enabled;iLO Advanced;Enabled"))
			using (var wizard = Ui.Show(new BRIBELOR.Wizard()))
			{
				// Ui.Find itself clicks Next from the welcome page.
				var scan = Ui.Find(wizard, "127.0.3.2-4");
				Assert.Equal(3, scan.iLOList.Items.Count);
				Ui.Click(wizard, "nextButton");
				Ui.Click(wizard, "nextButton");
				var schema = Ui.Get<BRIBELOR.SelectSchema>(wizard, "selectSchema");
				Seen(wizard, "selectSchema");
				// Several boxes may be given, separated by spaces.
				foreach (string box in boxes.Split(' '))
					Ui.Get<CheckBox>(schema, box).Checked = true;

				// Prefixing selectSchema makes pages[i - 1] the page being left; "boxDirDisabled"
				// gives selectSchema, simpleChange and directoryTests, which takes two Next
				// clicks.
				string[] pages = ("selectSchema " + route).Split(' ');
				for (int i = 1; i < pages.Length; i++)
				{
					// Fill comes before Next because the wizard checks these fields before leaving
					// a page.
					Fill(wizard, pages[i - 1]);
					Ui.Click(wizard, "nextButton");
					Seen(wizard, pages[i]);
				}
				var tests = Ui.Get<BRIBELOR.DirectoryTests>(wizard, "directoryTests").dirTestList.Items.Cast<ListViewItem>();
				// Three devices were found but only iLO 4 and 5 are listed; sorted because row
				// order is not asserted.
				Assert.Equal(new[] { "iLO 4", "iLO 5" }, tests.Select(r => r.SubItems[2].Text).OrderBy(t => t));
				// Nothing has been run yet, so every row must still read "Not Run".
				Assert.All(tests, r => Assert.Equal("Not Run", r.SubItems[3].Text));

				// Starts one before the last page, so each Back lands on pages[i], ending at
				// selectSchema.
				for (int i = pages.Length - 2; i >= 0; i--)
				{
					Ui.Click(wizard, "backButton");
					Seen(wizard, pages[i]);
				}
			}
		}

		/// <summary>The page's own fields that Wizard checks before leaving it.</summary>
		static void Fill(BRIBELOR.Wizard wizard, string page)
		{
			object p = Ui.Get<object>(wizard, page);
			switch (page)
			{
				case "name":
				case "kerberosCompObjects":
					// Generating names fills the fields this page needs.
					Ui.Click(p, "genNamesButton");
					break;
				case "createObject":
					Ui.Get<TextBox>(p, "dirAddress").Text = Dir;
					Ui.Get<TextBox>(p, "dirLogin").Text = Login;
					Ui.Get<TextBox>(p, "dirPassword").Text = Password;
					break;
				case "configGroups":
					Ui.Get<TextBox>(p, "dirAddressTxt").Text = Dir;
					Ui.Get<TextBox>(p, "dirLoginTxt").Text = Login;
					Ui.Get<TextBox>(p, "dirPasswdTxt").Text = Password;
					break;
				case "configureKerberos":
					var k = (BRIBELOR.ConfigureKerberos)p;
					// When KERBEROSTYPE is 2 the page must already hold the same directory values;
					// otherwise the test types them.
					if (Ui.Get<BRIBELOR.SelectSchema>(wizard, "selectSchema").KERBEROSTYPE == 2)
						Assert.Equal(new[] { Dir, Login, Password }, new[] { k.dirAddress.Text, k.dirLoginName.Text, k.dirPassword.Text });
					else
					{
						k.dirAddress.Text = Dir;
						k.dirLoginName.Text = Login;
						k.dirPassword.Text = Password;
					}
					k.kerbRealmTxt.Text = "SECURITY.TEST";
					k.kerbAddressTxt.Text = Dir;
					k.kerbPortTxt.Text = "88";
					k.dirServerPort.Text = "636";
					k.contextDn1.Text = "CN=Domain Admins,CN=Users,DC=security,DC=test";
					k.groupSid1.Text = "S-1-5-21-1-2-3-512";
					break;
				case "kerberosObjectsDisplay":
					((BRIBELOR.KerbObjectsDisplay)p).containerDN.Text = "CN=Computers,DC=security,DC=test";
					break;
			}
		}

		/// <summary>The page is the only one shown, under its own title, its controls clear of the wizard's buttons.</summary>
		static void Seen(BRIBELOR.Wizard wizard, string page)
		{
			var p = Ui.Get<UserControl>(wizard, page);
			// Exactly one page may be visible, and it must be this one.
			Assert.Equal(new[] { p }, wizard.Controls.OfType<UserControl>().Where(c => c.Visible));
			// The page's title property is read by reflection and must match the wizard's title
			// label.
			Assert.Equal(p.GetType().GetProperty("title").GetValue(p), Ui.Get<Label>(wizard, "titleLabel").Text);
			// Mono's font scaling enlarges the one page that scales by font (KerbObjectsDisplay, as given)
			if (page != "kerberosObjectsDisplay")
				Assert.All(p.Controls.Cast<Control>(), c => Assert.True(c.Right <= 584 && c.Bottom <= 445, page + "." + c.Name + " " + c.Bounds));
		}
	}
}
