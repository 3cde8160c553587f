using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Xunit;

namespace Security.Tests
{
	public class BrowseDirTests
	{
		const string Domain = "DC=security,DC=test", Users = "CN=Users," + Domain, Admins = "CN=Domain Admins," + Users;
		/// <summary>Nothing answers here but the relay below, while a test keeps it.</summary>
		const string Lost = "127.0.6.1";

		/// <summary>Opened on a container, the dialog lists the domain's children; a double-click
		/// moves into one, a click selects a DN, Up moves back and stops at the domain, Cancel gives
		/// back the DN it was opened on. "All types": under Mono every class name reads "top".</summary>
		[Fact]
		public void BrowseListsChildrenAndMovesThroughTheTree()
		{
			foreach (Form dialog in new Form[] {
				new BRIBELOR.BrowseDir("127.0.0.1", CreateObjectTests.Login, CreateObjectTests.Password, Users, BRIBELOR.BrowseDir.TypeFilter.CONTAINER),
				new BRIBELOR.BrowseDirWindows("127.0.0.1", CreateObjectTests.Login, CreateObjectTests.Password, Users, BRIBELOR.BrowseDirWindows.TypeFilter.CONTAINER) })
				using (var d = Ui.Show(dialog))
				{
					var list = Ui.Get<ListView>(d, "listView");
					var selected = Ui.Get<ComboBox>(d, "selectedItem");
					Ui.Get<ComboBox>(d, "typeBox").SelectedItem = "All types";
					Assert.Contains("CN=Computers", Names(list));
					Open(d, "CN=Users");
					Assert.Contains("CN=Domain Admins", Names(list));
					list.Items.Cast<ListViewItem>().First(i => i.Text == "CN=Domain Admins").Selected = true;
					Assert.Equal(Admins, selected.Text);
					Ui.Click(d, "upOne");
					Ui.Click(d, "upOne");
					Assert.Contains("CN=Users", Names(list));
					Ui.Click(d, "cancelButton");
					Assert.Equal(Users, selected.Text);
				}
		}

		/// <summary>The roles the page had come back joined by ';' with the ones added; one already
		/// listed is refused.</summary>
		[Fact]
		public void BrowseRoleAddsEachRoleOnce()
		{
			using (var d = Ui.Show(new BRIBELOR.BrowseRole("127.0.0.1", CreateObjectTests.Login, CreateObjectTests.Password, Users + ";" + Admins)))
			{
				Ui.Get<ComboBox>(d, "selectedItem").Text = Domain;
				Ui.Click(d, "openButton");
				Ui.Click(d, "openButton");
				Ui.Pump(() => Ui.Messages.Any(m => m.Contains("already exists")), 5);
				Assert.Equal(Users + ";" + Admins + ";" + Domain, d.Dn);
			}
		}

		/// <summary>A dialog whose server goes away while it is open says so on Up and on a change
		/// of layout and stays open; one that cannot reach the server at all says so and throws,
		/// so the page that opens it gets no dialog and keeps working.</summary>
		[Fact]
		public void BrowseDialogsReportAServerTheyCannotReach()
		{
			foreach (Func<Form> open in new Func<Form>[] {
				() => new BRIBELOR.BrowseDir(Lost, CreateObjectTests.Login, CreateObjectTests.Password, Users, BRIBELOR.BrowseDir.TypeFilter.CONTAINER),
				() => new BRIBELOR.BrowseDirWindows(Lost, CreateObjectTests.Login, CreateObjectTests.Password, Users, BRIBELOR.BrowseDirWindows.TypeFilter.CONTAINER),
				() => new BRIBELOR.BrowseRole(Lost, CreateObjectTests.Login, CreateObjectTests.Password, "") })
			{
				Form d;
				using (new Relay())
					d = Ui.Show(open());
				using (d)
				{
					Ui.Click(d, "upOne");
					Ui.Click(d, "layoutButton");
					Assert.Equal(2, Ui.Messages.Count(m => m.StartsWith("Unable to access")));
					Assert.False(d.IsDisposed);
				}
				Ui.Messages.Clear();
				Assert.ThrowsAny<Exception>(() => open());
				Assert.Contains(Ui.Messages, m => m.StartsWith("Unable to access"));
			}
		}

		/// <summary>Passes LDAP on from the lost address to the directory until disposed.</summary>
		sealed class Relay : IDisposable
		{
			readonly TcpListener listener = new TcpListener(IPAddress.Parse(Lost), 389);

			public Relay()
			{
				listener.Start();
				listener.BeginAcceptTcpClient(Accept, null);
			}

			void Accept(IAsyncResult result)
			{
				TcpClient client;
				try { client = listener.EndAcceptTcpClient(result); }
				catch (Exception e) when (e is ObjectDisposedException || e is SocketException) { return; }
				TcpClient server = new TcpClient("127.0.0.1", 389);
				client.GetStream().CopyToAsync(server.GetStream());
				server.GetStream().CopyToAsync(client.GetStream());
				listener.BeginAcceptTcpClient(Accept, null);
			}

			public void Dispose()
			{
				listener.Stop();
			}
		}

		static string[] Names(ListView list)
		{
			return list.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
		}

		static void Open(Form d, string name)
		{
			Ui.Get<ListView>(d, "listView").Items.Cast<ListViewItem>().First(i => i.Text == name).Selected = true;
			Ui.Call(d, "listView_ItemActivate", d, EventArgs.Empty);
		}
	}
}
