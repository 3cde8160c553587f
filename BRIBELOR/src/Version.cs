/*
 * Reads a remote management processor's identity and security settings once, at construction, and
 * keeps them as read-only properties. Both constructors go through Configure, which stores the
 * credentials, fills every reported field from a single RemoteXML.GetVersion call and then traces
 * a summary and shows it on the optional label. Only DomainName can be changed afterwards.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.DirectoryServices;
using System.Security.Cryptography;

namespace BRIBELOR
{
    public class Version
    {
        private ushort verHi;
        private ushort verLo;

        private string networkAddress;
        private string userName;
        private string password;
        private string domainNameVal;
        private System.Windows.Forms.Label statusBar;

        public Version(string address, string userName, string password, ref System.Windows.Forms.Label statusBar)
        {
            // the label is set before Configure, which shows the summary on it
            this.statusBar = statusBar;
            Configure (address, userName, password);
        }

        /// <summary>
        /// These initial values are overwritten by GetVersion's out parameters whenever
        /// construction succeeds.
        /// </summary>
        private bool supportsDirs = true;
        private string firmwareVersion = "";
        private string type = "";
        private string dnsName = "";
        private string ldapSetup = "Unknown";
        private string kerSetup = "Unknown";
        private string tpmstatus = "Unknown";
        private string licenseType = "Unknown";
        private string ldap_ca_cert_status = "Unknown";
	private string fips_status = "Unknown";

        /// <summary>
        /// No label is given here, so statusBar stays null and ShowStatus does nothing; only the
        /// trace lines record the result.
        /// </summary>
        public Version(string address, string userName, string password)
        {
            Configure (address, userName, password);
        }

        private void Configure (string address, string userName, string password)
        {
            this.userName = userName;
            this.password = password;
            networkAddress = address;

            // The using block disposes the connection right after the single query, even if
            // GetVersion throws.
            using (RemoteXML xml = new RemoteXML (address, userName, password)) {
                xml.GetVersion (out type, out firmwareVersion, out dnsName, out ldapSetup, out domainNameVal,
                                out kerSetup, out tpmstatus, out licenseType, out ldap_ca_cert_status, out fips_status);
            }

            Trace.WriteLine ("*********************************************");
            Trace.WriteLine (address + " is a(n) " + type + ".");
            // With type "X" and firmware "1.2", the label reads "addr is a(n) X running firmware
            // 1.2.".
            ShowStatus (address + " is a(n) " + ManagementProcessor + " running firmware " + firmwareVersion + ".");
        }

        private void ShowStatus (string status)
        {
            // A null label comes from the constructor without one.
            if (statusBar != null) {
                // the label is the Find page's: its thread writes it, as Mono's Windows Forms is not thread-safe
                statusBar.BeginInvoke (new MethodInvoker (delegate { statusBar.Text = status; }));
            }
        }

        public string FirmwareVersion {
            get { return firmwareVersion; }
        }

        public string ManagementProcessor {
            get { return type; }
        }

        public string LicenseType {
            get { return licenseType; }
        }

        public string DnsName {
            get { return dnsName; }
        }

        public string LDAPSetup {
            get { return ldapSetup; }
        }

        public string KERBSetup {
            get { return kerSetup; }
        }

        public string TPMstatus {
            get { return tpmstatus; }
        }
        
        /// <summary>
        /// This is the only settable value; setting it replaces the domain name reported at
        /// construction.
        /// </summary>
        public string DomainName {
	    get { return domainNameVal; }
	    set { domainNameVal = value;}
        }

        public string LDAPCACertStatus {
            get { return ldap_ca_cert_status; }
        }

        public string FIPSStatus {
            get { return fips_status; }
        }
    }
}
