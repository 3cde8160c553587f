using System;
using System.Windows.Forms;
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
	}
}
