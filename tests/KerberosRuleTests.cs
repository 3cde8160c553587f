/*
 * Checks two rules of the Kerberos setup. One is the domain that each setup row receives from the
 * container DN. The other is the ktpass command line and keytab that RemoteXML produces for each
 * processor type and FIPS mode. The ktpass test points ProgramFiles at a temporary tree that
 * contains a recording ktpass.exe, reads back the arguments it wrote and parses the keytab's first
 * entry with Principal. The finally block restores the variable and deletes the tree.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using BRIBELOR;
using Xunit;

namespace Security.Tests
{
	public class KerberosRuleTests
	{
		[Fact]
		public void TheDomainGivenToEachRowIsTheDcPartOfTheContainerDn()
		{
			using (var wizard = Ui.Show(new Wizard()))
			{
				var names = Ui.Get<KerberosCompObjects>(wizard, "kerberosCompObjects");
				var objects = Ui.Get<KerbObjectsDisplay>(wizard, "kerberosObjectsDisplay");
				var setup = Ui.Get<SetupDirKerberos>(wizard, "setupDirKerberos");
				// name, address, type, iLO name, 4-6, DNS name, FIPS, as CopyFromSelectSchemaToKerbCompObjects makes them
				names.iLOListName.Items.Add(new ListViewItem(new[] { "web01", "127.0.5.2", "iLO 4", "web01", "", "", "", "web01.lab.corp.test", "Disabled" }) { Checked = true });
				names.iLOListName.Items.Add(new ListViewItem(new[] { "web02", "Unknown", "iLO 4", "web02", "", "", "", "web02.lab.corp.test", "Disabled" }) { Checked = true });
				names.iLOListName.Items.Add(new ListViewItem(new[] { "web03", "127.0.5.4", "iLO 5", "web03", "", "", "", "web03.lab.corp.test", "Enabled" }) { Checked = false });
				// The domain is built from the DC parts alone, so
				// "OU=iLO,OU=Lab,DC=lab,DC=corp,DC=test" gives "lab.corp.test" whatever OUs come
				// first.
				foreach (var (dn, domain) in new[] { ("CN=Computers,DC=security,DC=test", "security.test"), ("OU=iLO,OU=Lab,DC=lab,DC=corp,DC=test", "lab.corp.test") })
				{
					objects.containerDN.Text = dn;
					Ui.Call(wizard, "CopyFromKerberosObjectToSetupDirKerberos");
					// SetupDirKerberos hands RemoteXML column 8 ";" column 9 as the host and domain for ktpass
					var row = Assert.Single(setup.setupRIBList.Items.Cast<ListViewItem>());
					// Column 8 keeps the DNS name from the naming page, while column 9 follows the
					// container rather than that name.
					Assert.Equal(new[] { "127.0.5.2", "web01", "web01.lab.corp.test", domain, "Disabled" }, new[] { 0, 1, 8, 9, 10 }.Select(i => row.SubItems[i].Text));
				}
			}
		}

		[Fact]
		public void KtpassGetsTheHostForThePrincipalTheDomainForTheAccountAndTheCryptoOfTheProcessor()
		{
			string dir = Path.Combine(Path.GetTempPath(), "ktpass" + DateTime.Now.Ticks), programFiles = Environment.GetEnvironmentVariable("ProgramFiles");
			string args = RecordingKtpass(dir);
			// Pointing ProgramFiles at the temporary directory makes the keytab code find
			// dir/Support Tools/ktpass.exe.
			Environment.SetEnvironmentVariable("ProgramFiles", dir);
			try
			{
				using (new Devices("127.0.5.5;Administrator;Passw0rd;iLO 4;2.55;web01;lab.corp.test;absent;iLO Advanced;Disabled"))
				foreach (var (type, fips, crypto, enctype) in new[] { ("iLO 4", "Disabled", "RC4-HMAC-NT", 23), ("iLO 4", "Enabled", "AES256-SHA1", 18), ("iLO 5", "Disabled", "AES256-SHA1", 18) })
				{
					Label status = new Label();
					ProgressBar progress = new ProgressBar();
					var xml = new RemoteXML("127.0.5.5", "Administrator", "Passw0rd", true, false, true, "", "", "", "", "", "web01", "", "", "", "", "",
						ref status, ref progress, new GroupSetting[6], fips);
					// The host "Web01.Lab.Corp.Test" comes out lowercased in the principal, and
					// "corp.test", the part after the semicolon, is the account domain in
					// -mapuser.
					string keytab = (string)Ui.Call(xml, "createKeytab_base64", "SECURITY.TEST", "Web01.Lab.Corp.Test;corp.test", type);
					Assert.EndsWith("-ptype KRB5_NT_SRV_HST -mapuser web01$@corp.test -crypto " + crypto + " -princ HTTP/web01.lab.corp.test@SECURITY.TEST +rndpass +answer",
						File.ReadAllText(args).Trim());
					Assert.Equal("HTTP/web01.lab.corp.test@SECURITY.TEST " + enctype, Principal(keytab));
				}
			}
			finally
			{
				Environment.SetEnvironmentVariable("ProgramFiles", programFiles);
				Directory.Delete(dir, true);
			}
		}

		/// <summary>A ktpass.exe under dir/Support Tools that writes its arguments to the returned file and runs the stand-in.</summary>
		static string RecordingKtpass(string dir)
		{
			string ktpass = Path.Combine(dir, "Support Tools", "ktpass.exe");
			Directory.CreateDirectory(Path.GetDirectoryName(ktpass));
			// The script saves its arguments to "$0.args", its own path plus ".args", which is the
			// path returned, then passes the same arguments on to the program under Ui.Root/stubs.
			File.WriteAllText(ktpass, "#!/bin/bash\necho \"$@\" > \"$0.args\"\nexec \"" + Path.Combine(Ui.Root, "stubs", "Support Tools", "ktpass.exe") + "\" \"$@\"\n");
			// The script can be run directly only once it is executable.
			Process.Start("chmod", "+x \"" + ktpass + "\"").WaitForExit();
			return ktpass + ".args";
		}

		/// <summary>The first entry of a keytab (format 0x502): "name/host@REALM enctype".</summary>
		static string Principal(string base64)
		{
			var r = new BinaryReader(new MemoryStream(Convert.FromBase64String(base64)));
			// Keytab integers are big-endian: the high byte is read first, so bytes 05 02 give
			// 0x502.
			Func<int> n16 = () => r.ReadByte() << 8 | r.ReadByte();
			Func<string> text = () => Encoding.ASCII.GetString(r.ReadBytes(n16()));
			Assert.Equal(0x502, n16());
			// Skips the four-byte size of the first entry.
			r.ReadBytes(4);
			int count = n16();
			string realm = text();
			string name = string.Join("/", Enumerable.Range(0, count).Select(_ => text()));
			// Skips the 4-byte name type, the 4-byte timestamp and the 1-byte key version, which
			// leaves the 16-bit enctype to read.
			r.ReadBytes(9);
			return name + "@" + realm + " " + n16();
		}
	}
}
