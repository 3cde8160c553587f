/*
 * Unit-tests three SchemaExtender pages outside the wizard. The preview page turns schema XML
 * files into list rows and a status line. The eDirectory results page builds a Java installer
 * command line from chosen options. The directory setup page ties its port to SSL and saves
 * settings to the local-machine registry. Two tests write to the registry: one sets a JRE version
 * so that Java is refused, and the other writes settings back so the key stays complete.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace Security.Tests
{
	public class SchemaExtenderRuleTests
	{
		[Fact]
		public void PreviewListsAttributesAndClassesAndNamesUnreadableFiles()
		{
			string dir = Path.Combine(Path.GetTempPath(), "t6preview");
			Directory.CreateDirectory(dir);
			// good.xml holds two attributes and two classes that cover a bounded String syntax
			// with one value, an unknown syntax with many values, a structural class with two
			// superclasses, and an auxiliary class.
			File.WriteAllText(Path.Combine(dir, "good.xml"), "<SCHEMADEF NAME=\"t\"><ATTRIBUTETYPES>" +
				"<ATTRIBUTE OID=\"1.1\" SYNTAX=\"1.3.6.1.4.1.1466.115.121.1.15{64}\" SINGLE_VALUE=\"TRUE\"><NAME>s</NAME><DESC>d</DESC></ATTRIBUTE>" +
				"<ATTRIBUTE OID=\"1.2\" SYNTAX=\"1.2.3\"><NAME>m</NAME></ATTRIBUTE></ATTRIBUTETYPES><OBJECTCLASSES>" +
				"<CLASS OID=\"2.1\" TYPE=\"STRUCTURAL\"><NAME>c</NAME><SUPERCLASSES><CLASS NAME=\"top\"/><CLASS NAME=\"x\"/></SUPERCLASSES>" +
				"<MUST><ATTRIBUTE NAME=\"s\"/></MUST><MAY><ATTRIBUTE NAME=\"m\"/><ATTRIBUTE NAME=\"s\"/></MAY></CLASS>" +
				"<CLASS OID=\"2.2\" TYPE=\"AUXILIARY\"><NAME>a</NAME><MAY><ATTRIBUTE NAME=\"m\"/></MAY></CLASS></OBJECTCLASSES></SCHEMADEF>");
			// An unclosed root element makes the file unreadable.
			File.WriteAllText(Path.Combine(dir, "bad.xml"), "<SCHEMADEF>");
			var preview = new SchemaExtender.SchemaPreview();

			// The list mixes a null entry, an unreadable file and a missing file; the null adds
			// neither rows nor status text.
			preview.SetXMLFiles(new[] { Path.Combine(dir, "good.xml"), null, Path.Combine(dir, "bad.xml"), Path.Combine(dir, "none.xml") });

			Assert.Equal(new[] {
				"s|Attribute|1.1|String, single||d",
				"m|Attribute|1.2|1.2.3, multi||",
				"c|Class|2.1|STRUCTURAL, from top, x|must: s may: m, s|",
				"a|Class|2.2|AUXILIARY|may: m|" },
				Ui.Get<ListView>(preview, "schemaList").Items.Cast<ListViewItem>().Select(i => string.Join("|", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))));
			string status = Ui.Get<Label>(preview, "statusLabel").Text;
			// The count covers only the readable file, and each unreadable file is named with its
			// error after the count.
			Assert.StartsWith("2 attributes and 2 classes to add. bad.xml: ", status);
			Assert.Contains(" none.xml: ", status);
		}

		[Fact]
		public void EDirectoryInstallerCommandLineCarriesOnlyTheChosenOptions()
		{
			// a JRE that is not 1.x is refused, so Java never runs here
			using (RegistryKey jre = Registry.LocalMachine.CreateSubKey(@"Software\JavaSoft\Java Runtime Environment"))
				jre.SetValue("CurrentVersion", "11");
			var nds = new SchemaExtender.ResultsNDS();
			const string cp = " -cp output\\FENVEFEN.jar;lib\\ldap.jar;lib\\crimson.jar;lib\\xalan.jar;lib\\jaxp.jar com.hp.app.ds.core.installer.SchemaInstaller2";

			// SSL on its own port, a login: no -z nor -p; quotes and backslashes escaped
			nds.StartUpdate(new[] { @"C:\my dir\s.xml", "t.xml" }, "dc1", "636", true, @"cn=a\""b", @"p\w\", () => { });
			// Inside quotes, a quote becomes \" and any backslashes before it are doubled. A
			// trailing backslash is also doubled, while other backslashes stay as typed, as in
			// "C:\my dir\s.xml".
			Assert.Equal(cp + @" -s ""dc1"" -u ""cn=a\\\""b"" -w ""p\w\\"" ""C:\my dir\s.xml"" ""t.xml""", Ui.Get<string>(nds, "commandLine"));
			Assert.StartsWith("ERROR: The Sun JVM", nds.resultsBoxNDS.Text);

			// no SSL, another port, no server; a password without a login is not sent
			nds.StartUpdate(new[] { "t.xml" }, "", "10389", false, "", "secret", () => { });
			Assert.Equal(cp + @" -z -p ""10389"" ""t.xml""", Ui.Get<string>(nds, "commandLine"));

			// no files: the last command line stays
			nds.StartUpdate(new string[0], "dc2", "389", true, "u", "p", () => { });
			Assert.Equal(cp + @" -z -p ""10389"" ""t.xml""", Ui.Get<string>(nds, "commandLine"));
		}

		[Fact]
		public void SetupPortFollowsSslAndSettingsComeBackFromTheRegistry()
		{
			string server = "dc" + System.DateTime.Now.Ticks;
			var setup = new SchemaExtender.DirectorySetup();
			// Turning SSL on and then off shows that the port falls back to 389 rather than
			// keeping 636.
			setup.adButton.Checked = true;
			setup.useSSL.Checked = true;
			setup.useSSL.Checked = false;
			Assert.Equal("389", setup.port.Text);
			Assert.False(setup.port.Enabled);	// Active Directory without SSL: Kerberos or NTLM on 389
			setup.edButton.Checked = true;
			Assert.True(setup.port.Enabled);
			setup.port.Text = "10389";
			setup.serverName.Text = server;
			setup.loginName.Text = "admin";
			// Saves to the registry; the new instance below reads these values back.
			setup.LatchSettings();

			// A server name built from ticks differs on each run, so reading it back shows that
			// the registry round trip happened.
			var read = new SchemaExtender.DirectorySetup();
			Assert.Equal(new object[] { false, true, false, server, "10389", "admin" },
				new object[] { read.adButton.Checked, read.edButton.Checked, read.useSSL.Checked, read.serverName.Text, read.port.Text, read.loginName.Text });
			read.useSSL.Checked = true;
			Assert.Equal("636", read.port.Text);

			// a missing value brings back every default
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\MivoVik\SchemaExtender", true))
				key.DeleteValue("loginName");
			var defaults = new SchemaExtender.DirectorySetup();
			Assert.Equal(new object[] { true, true, "", "636", "" },
				new object[] { defaults.adButton.Checked, defaults.useSSL.Checked, defaults.serverName.Text, defaults.port.Text, defaults.loginName.Text });
			// Writes the defaults back, so the key holds a full set of values again.
			defaults.LatchSettings();
		}
	}
}
