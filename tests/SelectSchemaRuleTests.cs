/*
 * Checks the Select schema page's rules for combining boxes and for leaving the page. A table
 * drives the check boxes in a set order and compares the method and three flags that the wizard
 * routes on. Two wizard tests fill the processor list directly and check Next's refusals and how
 * names without a dot are handled.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static BRIBELOR.SelectSchema.METHOD;

namespace Security.Tests
{
	public class SelectSchemaRuleTests
	{
		/// <summary>The boxes, checked in this order, clear the ones they exclude and give what Wizard routes on.</summary>
		[Fact]
		public void BoxesGiveTheMethodAndFlagsWizardRoutesOn()
		{
			using (var s = new BRIBELOR.SelectSchema())
			{
				// All five boxes are cleared before each row, so only that row's boxes, in order,
				// decide the result.
				string[] names = { "boxHPSchema", "boxDefSchema", "boxDirDisabled", "CheckKerberosEnable", "CheckKerberosDisable" };
				// Each row gives the boxes in the order ticked, then the expected method,
				// KERBEROSTYPE, DIRENABLED, KERBDISABLED and directoriesEnabled. For example,
				// ticking boxDefSchema then boxDirDisabled clears the schema box, which gives
				// DISABLED with every flag off.
				foreach (var c in new[] {
					("", DISABLED, 0, true, false, false),
					("boxHPSchema CheckKerberosEnable", EXTENDED_SCHEMA, 2, true, false, true),
					("CheckKerberosEnable", KERBEROS, 1, true, false, false),
					("boxDirDisabled CheckKerberosEnable", KERBEROS, 2, false, false, false),
					("boxDirDisabled CheckKerberosDisable", KERBDISABLED, 0, false, true, false),
					("boxHPSchema boxDefSchema", DEFAULT_SCHEMA, 0, true, false, true),
					("boxDefSchema boxDirDisabled", DISABLED, 0, false, false, false),
					("boxHPSchema CheckKerberosDisable", KERBDISABLED, 0, true, true, false),
					("CheckKerberosDisable boxDefSchema CheckKerberosEnable", DEFAULT_SCHEMA, 2, true, false, true),
				})
				{
					foreach (string n in names)
						Ui.Get<CheckBox>(s, n).Checked = false;
					foreach (string n in c.Item1.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries))
						Ui.Get<CheckBox>(s, n).Checked = true;
					s.PopulateSchemaMethod();
					// The box names are part of the tuple, so a failing comparison shows which row
					// failed.
					Assert.Equal(c, (c.Item1, s.schemaMethod, s.KERBEROSTYPE, s.DIRENABLED, s.KERBDISABLED, s.directoriesEnabled));
				}
			}
		}

		/// <summary>Next stays on the schema page, with a message, without a checked processor or for Kerberos with a disabled directory.</summary>
		[Fact]
		public void NextRefusesNoProcessorAndKerberosWithTheDirectoryDisabled()
		{
			using (var wizard = Ui.Show(new BRIBELOR.Wizard()))
			{
				// Three Nexts reach the schema page without any Find step, so the processor list
				// is still empty.
				for (int i = 0; i < 3; i++)
					Ui.Click(wizard, "nextButton");
				var s = Ui.Get<BRIBELOR.SelectSchema>(wizard, "selectSchema");
				s.boxHPSchema.Checked = true;
				Ui.Click(wizard, "nextButton");
				Assert.True(s.Visible);
				Assert.StartsWith("No Management Processor is selected", Ui.Messages.Last());

				// The row is added with columns set directly; only the name, address, type,
				// Kerberos state and credentials are filled.
				s.iLOListName.Items.Add(new ListViewItem(new[] { "t3-ilo5.security.test", "127.0.3.9", "iLO 5", "", "Kerberos Disabled", "Administrator", "Passw0rd", "1.40", "", "", "" }) { Checked = true });
				s.boxDirDisabled.Checked = true;
				s.CheckKerberosEnable.Checked = true;
				Ui.Click(wizard, "nextButton");
				Assert.True(s.Visible);
				Assert.StartsWith("Please Select One of the Directory methods", Ui.Messages.Last());
			}
		}

		/// <summary>A processor listed by a name without a dot (a short host name) goes on under that whole name, in no domain.</summary>
		[Fact]
		public void NextTakesANameWithoutADotWhole()
		{
			using (var wizard = Ui.Show(new BRIBELOR.Wizard()))
			{
				for (int i = 0; i < 3; i++)
					Ui.Click(wizard, "nextButton");
				var s = Ui.Get<BRIBELOR.SelectSchema>(wizard, "selectSchema");
				s.iLOListName.Items.Add(new ListViewItem(new[] { "t3-ilo6", "127.0.3.10", "iLO 5", "", "Kerberos Disabled", "Administrator", "Passw0rd", "1.40", "", "", "" }) { Checked = true });
				s.iLOListName.Items.Add(new ListViewItem(new[] { "t3-ilo7.security.test", "127.0.3.11", "iLO 4", "", "Kerberos Disabled", "Administrator", "Passw0rd", "2.55", "", "", "" }) { Checked = true });

				// the box, the page it leads to, that page's list and the list's column of short names
				foreach (var c in new[] { ("boxHPSchema", "name", "iLOListName", 3), ("boxDirDisabled", "simpleChange", "setupRIBList", 1) })
				{
					Ui.Get<CheckBox>(s, c.Item1).Checked = true;
					Ui.Click(wizard, "nextButton");
					// The list is looked up on whichever page the box led to, using that page's
					// control names.
					var rows = Ui.Get<ListView>(Ui.Get<object>(wizard, c.Item2), c.Item3).Items.Cast<ListViewItem>();
					Assert.Equal(new[] { "t3-ilo6", "t3-ilo7" }, rows.Select(r => r.SubItems[c.Item4].Text).OrderBy(n => n));
					Ui.Click(wizard, "backButton");
					Ui.Get<CheckBox>(s, c.Item1).Checked = false;
				}

				// One name has no domain and the other has security.test, so Kerberos warns that
				// the domains differ but still moves on to ConfigureKerberos.
				s.CheckKerberosEnable.Checked = true;
				Ui.Click(wizard, "nextButton");
				Assert.StartsWith("The selected Management Processors are on different network domains", Ui.Messages.Last());
				Assert.True(Ui.Get<BRIBELOR.ConfigureKerberos>(wizard, "configureKerberos").Visible);
			}
		}
	}
}
