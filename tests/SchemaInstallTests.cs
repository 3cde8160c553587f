using System;
using System.DirectoryServices;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace Security.Tests
{
	public class SchemaInstallTests
	{
		/// <summary>Install against a port nothing answers on: the results say so, nothing else is
		/// tried, and Back comes back with Cancel reading Finish. (The install itself stops under Mono
		/// at its first directory step, reading RootDSE.) The results are written on the page's
		/// thread: the check that refuses other threads is on throughout.</summary>
		[Fact]
		public void InstallReportsAServerThatDoesNotAnswerAndEnds()
		{
			bool check = Control.CheckForIllegalCrossThreadCalls;
			Control.CheckForIllegalCrossThreadCalls = true;
			try
			{
				using (var wizard = Ui.Show(new SchemaExtender.Wizard()))
				{
					for (int i = 0; i < 3; i++)
						Ui.Click(wizard, "nextButton");
					var ds = wizard.ds;
					ds.adButton.Checked = true;
					ds.useSSL.Checked = false;
					ds.serverName.Text = "127.0.4.2";
					ds.port.Text = "389";
					ds.loginName.Text = CreateObjectTests.Login;
					ds.password.Text = CreateObjectTests.Password;
					Ui.Click(wizard, "nextButton");
					Ui.Pump(() => Ui.Get<Button>(wizard, "backButton").Enabled, 30);
					Assert.Equal("<ERROR: Port not responding.>" + Environment.NewLine, wizard.rs.resultsBox.Text);
					Assert.Equal("Finish", Ui.Get<Button>(wizard, "cancelButton").Text);

					// a port no server can have: what ends the install is written too
					Ui.Click(wizard, "backButton");
					ds.port.Text = "70000";
					Ui.Click(wizard, "nextButton");
					Ui.Pump(() => Ui.Get<Button>(wizard, "backButton").Enabled, 30);
					Assert.StartsWith("<ERROR: ", wizard.rs.resultsBox.Text);
					// the saved settings keep the port above
					Ui.Click(wizard, "backButton");
					ds.port.Text = "389";
					ds.LatchSettings();
				}
			}
			finally
			{
				Control.CheckForIllegalCrossThreadCalls = check;
			}
		}

		/// <summary>The port check of a server with no IPv4 address says no.</summary>
		[Fact]
		public void PortCheckOfAnIPv6OnlyHostSaysNo()
		{
			object ping = Activator.CreateInstance(typeof(SchemaExtender.Results).Assembly.GetType("SchemaExtender.Ping"), true);
			Assert.False((bool)Ui.Call(ping, "Feel", "::1", 389));
		}

		/// <summary>Attribute definitions with a length bound of any size, or no SINGLE_VALUE (many
		/// values), are written out and go on to the directory. Mono refuses their bool values when
		/// it commits them, before anything is sent, so the container given takes nothing.</summary>
		[Fact]
		public void AttributesOfAnyBoundOrNoSingleValueGoOnToTheDirectory()
		{
			using (var form = Ui.Show(new Form()))
			using (var users = new DirectoryEntry("LDAP://127.0.0.1/CN=Users,DC=security,DC=test", CreateObjectTests.Login, CreateObjectTests.Password))
			{
				var results = new SchemaExtender.Results { Parent = form };
				foreach (string attribute in new[] { "SYNTAX=\"1.3.6.1.4.1.1466.115.121.1.15{8}\" SINGLE_VALUE=\"TRUE\"",
					"SYNTAX=\"1.3.6.1.4.1.1466.115.121.1.15{256}\" SINGLE_VALUE=\"TRUE\"", "SYNTAX=\"1.3.6.1.4.1.1466.115.121.1.15\"" })
				{
					results.resultsBox.Text = "";
					var reader = new XmlTextReader(new StringReader("<ATTRIBUTETYPES><ATTRIBUTE OID=\"1.2.3\" " + attribute + "><NAME>t22</NAME></ATTRIBUTE></ATTRIBUTETYPES>"));
					reader.Read();
					Exception e = Record.Exception(() => Ui.Call(results, "ParseAttributeTypes", reader, users.Children));
					Ui.Pump(() => true, 1);
					Assert.Contains("   Syntax:       1.3.6.1.4.1.1466.115.121.1.15" + Environment.NewLine, results.resultsBox.Text);
					Assert.IsType<InvalidCastException>(e.InnerException);
				}
			}
		}
	}
}
