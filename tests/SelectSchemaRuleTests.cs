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
				string[] names = { "boxHPSchema", "boxDefSchema", "boxDirDisabled", "CheckKerberosEnable", "CheckKerberosDisable" };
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
				for (int i = 0; i < 3; i++)
					Ui.Click(wizard, "nextButton");
				var s = Ui.Get<BRIBELOR.SelectSchema>(wizard, "selectSchema");
				s.boxHPSchema.Checked = true;
				Ui.Click(wizard, "nextButton");
				Assert.True(s.Visible);
				Assert.StartsWith("No Management Processor is selected", Ui.Messages.Last());

				s.iLOListName.Items.Add(new ListViewItem(new[] { "t3-ilo5.security.test", "127.0.3.9", "iLO 5", "", "Kerberos Disabled", "Administrator", "Passw0rd", "1.40", "", "", "" }) { Checked = true });
				s.boxDirDisabled.Checked = true;
				s.CheckKerberosEnable.Checked = true;
				Ui.Click(wizard, "nextButton");
				Assert.True(s.Visible);
				Assert.StartsWith("Please Select One of the Directory methods", Ui.Messages.Last());
			}
		}
	}
}
