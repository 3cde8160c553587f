using System;
using System.DirectoryServices;
using System.Security.Principal;
using System.Windows.Forms;

namespace BRIBELOR
{
	/// <summary>
	/// Directory work on one object (the DN given to the constructor): the computer object a
	/// Kerberos processor is mapped to, the management processor object of the extended schema and
	/// its roles, and the SIDs of groups.
	/// </summary>
	public class Directories
	{
		private string dirAddress;
		private string dn;
		private string userName;
		private string password;
		private TextBox statusBar;
		// Active Directory binds, as the browse dialogs make them.
		private AuthenticationTypes authentication = AuthenticationTypes.Secure | AuthenticationTypes.ServerBind;

		/// <summary>
		/// Nothing is read or written here. filterStrings is not used by these calls; statusBar may
		/// be null.
		/// </summary>
		public Directories(string dirAddress, string dn, string userName, string password, string[] filterStrings, ref TextBox statusBar)
		{
			this.dirAddress = dirAddress;
			this.dn = dn;
			this.userName = userName;
			this.password = password;
			this.statusBar = statusBar;
		}

		private DirectoryEntry Entry(string path)
		{
			return new DirectoryEntry("LDAP://" + dirAddress + "/" + path, userName, password, authentication);
		}

		/// <summary>
		/// The object named by dn, added under its parent but not yet committed. "CN=a,OU=b,DC=c"
		/// is added as "CN=a" to "OU=b,DC=c".
		/// </summary>
		private DirectoryEntry NewObject(string className)
		{
			int i = dn.IndexOf(',');
			DirectoryEntry entry = Entry(dn.Substring(i + 1)).Children.Add(dn.Substring(0, i), className);
			entry.Properties["objectClass"].Add(className);
			return entry;
		}

		private void Status(string text)
		{
			System.Diagnostics.Trace.WriteLine(text);
			if (statusBar != null)
			{
				statusBar.Text = text;
			}
		}

		/// <summary>
		/// Creates the computer object that ktpass maps the processor's key to: sAMAccountName
		/// NAME$, dNSHostName and the HTTP service principal of the processor. A host name without
		/// a domain gets realmName (the domain of the container). The KDC address and port are the
		/// processor's settings; the object does not need them. Returns 0 when the object was
		/// created and made a workstation account, 1 otherwise (the reason goes to the trace, and to the
		/// status bar when one is given).
		/// </summary>
		public int CreateADComputerObject(string kdcAddress, string kdcPort, string realm, string fqdn, string realmName)
		{
			string name = dn.Substring(3, dn.IndexOf(',') - 3);
			if (fqdn.IndexOf('.') < 0)
			{
				fqdn += "." + realmName;
			}
			fqdn = fqdn.ToLower();
			try
			{
				DirectoryEntry computer = NewObject("computer");
				computer.Properties["sAMAccountName"].Add(name + "$");
				computer.Properties["dNSHostName"].Add(fqdn);
				computer.Properties["servicePrincipalName"].Add("HTTP/" + fqdn);
				computer.CommitChanges();
				// Workstation trust account, enabled. Set once the object exists.
				computer.Properties["userAccountControl"].Value = 0x1000;
				computer.CommitChanges();
				Status("Created " + dn);
				return 0;
			}
			catch (Exception e)
			{
				Status(dn + ": " + e.Message);
				return 1;
			}
		}

		/// <summary>
		/// Creates the management processor object (extended schema) named by dn. Directory errors
		/// reach the caller.
		/// </summary>
		public void CreateMPObject()
		{
			NewObject("cynotroTarget").CommitChanges();
		}

		/// <summary>
		/// Adds the object to a role: the role lists the device and the device lists the role.
		/// </summary>
		public void AddToRole(string roleDn)
		{
			DirectoryEntry role = Entry(roleDn);
			role.Properties["cynotroTargetMembership"].Add(dn);
			role.CommitChanges();
			DirectoryEntry target = Entry(dn);
			target.Properties["cynotroRoleMembership"].Add(roleDn);
			target.CommitChanges();
		}

		/// <summary>
		/// The group's SID in its string form, e.g. "S-1-5-21-...-512", read from objectSid.
		/// </summary>
		public string GetSidOfGroup(string groupDn)
		{
			byte[] sid = (byte[])Entry(groupDn).Properties["objectSid"][0];
			return new SecurityIdentifier(sid, 0).ToString();
		}
	}
}
