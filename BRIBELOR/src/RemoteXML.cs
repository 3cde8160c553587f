/*
 * Drives a management processor over HTTP on a TLS socket by posting RIBCL XML scripts to /ribcl
 * and reading back their STATUS and MESSAGE attributes. The three-argument constructor reads a
 * port override from the registry and probes the device with checkiLODevice. GetVersion runs the
 * full read query only when that probe succeeded. Directory settings are written by the write
 * methods or through SendDirInfo, and Kerberos data has to arrive through Settings first. FlashiLO
 * uploads firmware on its own connection, and WaitForReset then pings until the device restarts.
 * Script calls share and replace one tcpClient/tcpSession pair, so an instance serves one request
 * at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Security.Authentication;
using System.Net.NetworkInformation;
using HPSSLConnection;

namespace BRIBELOR
{
	/// <summary>
	/// Every constructor chains to the three-argument one, so each instance probes its device once
	/// when it is created. The longer overloads only add the directory data that
	/// WriteiLODirectorySettings turns into script elements. Dispose closes the shared socket pair
	/// if one is still open.
	/// </summary>
	public class RemoteXML : IDisposable
	{
		/// <summary>
		/// These timeouts are static, so a change affects every instance. OpenTCPSession and
		/// checkiLODevice copy the send and receive values onto each new TcpClient they create.
		/// </summary>
		public static int txTimeout = 35000;		// transmit timeout in millisec
		public static int rxTimeout = 120000;	    // receive timeout in millisec
		public static int cnTimeout = 10000;	    // connect timeout in millisec

		public static bool keepAlive = true;		// SSL/TCP socket keep alive
		public static char[] service = {'H','T','T','P'};

		/// <summary>
		/// Return codes of the two directory write methods. Each code stands for one device STATUS
		/// value found in the reply text, and SUCCESS covers every reply that carries none of the
		/// recognised values.
		/// </summary>
		private static class Constants
		{
			public const int SUCCESS = 0;
			public const int INSUFFICIENT_PIR = 1;
			public const int INVALID_GROUPNAME = 2;
			public const int DUPLICATE_GROUP = 3;
			public const int LOGIN_FAILED = 4;
			public const int CANNOT_DISABLE_BOTH_LDAP_AND_LOCAL = 5;
		}
		
		/// <summary>
		/// Phases of WaitForReset: WAIT_FOR_RESET lasts until a ping fails or maxTime passes,
		/// WAIT_FOR_READY lasts until a ping succeeds again, and READY ends the polling loop.
		/// </summary>
		private enum State
		{
			WAIT_FOR_RESET,
			WAIT_FOR_READY,
			READY
		};
		/// <summary>
		/// Result of the probe run in the three-argument constructor; GetVersion contacts the
		/// device only when it is true.
		/// </summary>
		private bool iLODevice;
		/// <summary>
		/// Changed through KERBDIS; when true, WriteiLODirectorySettings adds a
		/// DIR_KERBEROS_ENABLED No element to its script.
		/// </summary>
		private bool kerberosDisabled;
		/// <summary>
		/// Set only by Settings. It selects the Kerberos branch of WriteiLODirectorySettings, which
		/// relies on the realm, the KDC values and SidArray stored at the same time.
		/// </summary>
		private bool KerberosSettingRequired;
		private string kerberosRealmValue;
		private string kdcPortValue;
		private string kdcAddressValue;
		private Dictionary<string, string> KerberosDictionary;
		/// <summary>
		/// SIDs for group slots 1 to 6 in the Kerberos branch. Entry i is read only when gs[i].dn
		/// is non-empty, and a null entry leaves that slot without a SID element.
		/// </summary>
		private string[] SidArray;
		private string ipAddress;
		private string loginName;
		private string password;
		private ProgressBar progressBar;
		private String dirAddress;
		private String dirPort;
		private String dirLoginName;
		private String dirPassword;
		/// <summary>
		/// localAccounts and dirAccounts become the Yes/No values of DIR_LOCAL_USER_ACCT and
		/// DIR_AUTHENTICATION_ENABLED. schemaless chooses between writing the object DN and
		/// password, or writing group accounts with SIDs.
		/// </summary>
		private bool localAccounts;
		private bool dirAccounts;
		private bool schemaless;
		private String objectDN;
		/// <summary>
		/// ObjectName, domainName and fips_status are filled only by the first detailed
		/// constructor, and createKeytab_base64 reads them when it builds the keytab command.
		/// </summary>
		private String ObjectName;
		private String domainName;
		private String ribPassword;
		/// <summary>
		/// User search contexts, written as DIR_USER_CONTEXT_1 to 15. The first detailed
		/// constructor sets only the first three. A null context concatenates as an empty string,
		/// so for such an instance the script carries value= "" for contexts 4 to 15.
		/// </summary>
		private String context1;
		private String context2;
		private String context3;
		private String context4;
		private String context5;
		private String context6;
		private String context7;
		private String context8;
		private String context9;
		private String context10;
		private String context11;
		private String context12;
		private String context13;
		private String context14;
		private String context15;
		/// <summary>
		/// Port used for every TLS connection. It stays 443 unless the registry override read in
		/// the constructor holds a value from 1 to 65534.
		/// </summary>
		private int mpSSLPort = 443;
		/// <summary>
		/// The current socket and its TLS stream, shared by checkiLODevice, OpenTCPSession and
		/// every method that sends a script. Each new session closes and replaces the previous
		/// pair.
		/// </summary>
		private TcpClient tcpClient = null;
		private SslStream tcpSession = null;
		private double ribClVer;
		/// <summary>
		/// Six group slots, indexed 0 to 5 by WriteiLODirectorySettings. In the branches that use
		/// them, each element's dn and lgnpriv must be non-null, because their Length is read.
		/// </summary>
		private GroupSetting[] gs;
		private bool genericLDAPEnabled;
		private string fips_status;

		public struct _keytab_entry
		{
			public uint size;
			public ushort num_comp;
			public _octet_str realm;
			public _octet_str component1;
			public _octet_str component2;
			public uint name_type;
			public uint timestamp;
			public Byte vno8;
			public _key_block key;
		};

		public struct _octet_str
		{
			public ushort length;
			public char[] data;
		};

		public struct _key_block
		{
			public ushort type;
			public _octet_str keystr;
		};

		public struct _keytab
		{
			public ushort format_version;
			public _keytab_entry kt_entry;
		};

		/// <summary>
		/// Stores the credentials, then reads an optional port override and probes the device, so
		/// creating an instance already opens and closes one TLS connection. Exceptions from
		/// checkiLODevice, other than a failed TLS authentication, propagate out of this
		/// constructor.
		/// </summary>
		public RemoteXML(String ipAddress, String userName, String password)
		{
			this.ipAddress = ipAddress;
			this.loginName = userName;
			this.password = password;
			this.iLODevice = false;
			this.kerberosDisabled = false;
			this.KerberosSettingRequired = false;

			try
			{
				Microsoft.Win32.RegistryKey Root, Key;
				Root = Microsoft.Win32.Registry.LocalMachine;
				Key = Root.OpenSubKey("Software\\HewlettPackardEnterprise\\MPScanner");
				if (Key != null)
				{
					// GetValue returns null when the value is absent, so ToString throws. The same
					// happens with non-numeric text in Convert.ToInt32. In both cases the catch
					// only traces, and mpSSLPort stays 443.
					string ssl_port = Key.GetValue("mpSSLPort").ToString();
					int port = Convert.ToInt32(ssl_port, 10);
					// Accepts 1 to 65534; values such as 0, 65535 or -5 leave the default port in
					// place.
					if ( port < 65535 && port > 0 )
					{
						mpSSLPort = port;
					}
				}
			}
			catch
			{
				Trace.WriteLine("RemoteXML:reading registry");
			}
			this.iLODevice = checkiLODevice();
		}

		/// <summary>
		/// Posts an empty RIBCL document without credentials and reports whether the reply contains
		/// an HTTP 200 status line. A failed TLS authentication returns false, and any other
		/// exception is traced and rethrown. The shared tcpClient and tcpSession fields are used
		/// here and closed in finally, so afterwards they are closed, not null.
		/// </summary>
		public bool checkiLODevice()
		{
			bool status = false;
			string answer = "";

			Trace.WriteLine("Inside checkiLODevice()..");
			Trace.WriteLine(ipAddress + "\n");
			// The first blank line ends the headers. The second CRLF and the empty RIBCL element
			// make up the body.
			string[] strarrayReq = 
				{   "POST /ribcl HTTP/1.1\r\n",
					"HOST: Unknown\r\n", 
					"Content-length: 30\r\n",
					"Connection: Close\r\n",
					"\r\n",
					"\r\n",
					"<RIBCL VERSION=\"2.0\"></RIBCL>\r\n" };
			byte[] writeBuff = new byte[4096];
			StringBuilder myCompleteMessage = new StringBuilder();
			int numberOfBytesRead;
			try
			{
				tcpClient = new TcpClient(ipAddress, mpSSLPort);
				tcpClient.SendTimeout = txTimeout;
				tcpClient.ReceiveTimeout = rxTimeout;
				tcpSession = new SslStream(tcpClient.GetStream(), false, new RemoteCertificateValidationCallback(ValidateServerCertificate), null);
				try
				{
					// Offers TLS 1.0, 1.1 and 1.2, presents no client certificates and skips
					// revocation checking. An AuthenticationException closes the socket, and the
					// probe reports false.
					tcpSession.AuthenticateAsClient(ipAddress, null, SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12, false); 
				}
				catch (AuthenticationException e)
				{
					Console.WriteLine("Exception: {0}", e.Message);
					if (e.InnerException != null)
					{
						Console.WriteLine("Inner exception: {0}", e.InnerException.Message);
					}
					Console.WriteLine("Authentication failed - closing the connection.");
					tcpClient.Close();
					return status;
				}

				// Each line is ASCII-encoded into writeBuff at offset 0 and written by its
				// character count, which equals its byte count in ASCII. Every line therefore has
				// to fit in the 4096-byte buffer.
				for (int i = 0; i < strarrayReq.Length; i++)
				{
					string data = strarrayReq[i];
					ASCIIEncoding encoding = new ASCIIEncoding();
					encoding.GetBytes(data, 0, data.Length, writeBuff, 0);
					tcpSession.Write(writeBuff, 0, data.Length);
					Trace.WriteLine("Sending ...line:\n " + data + "\n");
				}
                Trace.WriteLine("Waiting for Read()");
				numberOfBytesRead = -1;
				// Reads until the peer closes, an HTTP error page or a lowercase "Connection:
				// close" header appears, or a RIBCL end marker arrives. Each check runs on all the
				// text gathered so far, so a marker split across two reads is still found.
				do {
						numberOfBytesRead = tcpSession.Read(writeBuff, 0, writeBuff.Length);

						if (numberOfBytesRead == 0) {
							Trace.WriteLine("checkiLODevice: No more data to read on the SSL stream from system:" + ipAddress);
							break;
						}

						Decoder utf8Decoder = Encoding.UTF8.GetDecoder();
						Char[] chars = new Char[utf8Decoder.GetCharCount(writeBuff, 0, numberOfBytesRead)];
						utf8Decoder.GetChars(writeBuff, 0, numberOfBytesRead, chars, 0);
						myCompleteMessage.Append(chars);

						answer = myCompleteMessage.ToString();
						Trace.WriteLine("checkiLODevice: Read string\n" + answer);
						if ((answer.IndexOf("Bad Request") > 0) || (answer.IndexOf("Not Implemented") > 0) || (answer.IndexOf("</HTML>") > 0) || (answer.IndexOf("Connection: close") > 0) )
						{
							break;
						}

						if (answer.IndexOf("</RIBCL>") != -1 || answer.IndexOf("<END_RIBCL/>") != -1)
						{
							break;
						}
					}while (numberOfBytesRead != 0);

				// IndexOf has to return a value above 0, and a normal status line meets that: in
				// "HTTP/1.1 200 OK" the match starts at index 5.
				if (answer.IndexOf("1.1 200 OK") > 0)
				{
					status = true;
				}
				else
				{
					status = false;
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine("checkiLODevice: Read exception with IP:" + ipAddress);
				throw ex;
			}
			finally
			{
				if (tcpClient != null)
				{
					tcpClient.Close();
				}
				if (tcpSession != null)
				{
					tcpSession.Close();
				}
			}
			return status;
		}

		//Constructor for iLO 3
		public RemoteXML(String ipAddress, String userName, String password, bool localAccounts,
										bool dirAccounts, bool schemaless, String dirAddress,
										String dirPort, String dirLoginName, String dirPassword,
										String objectDN, String ObjectName, String domainName, String ribPassword,
										String context1, String context2, String context3, ref Label statusBar,
										ref ProgressBar progressBar, GroupSetting[] gs, String fips_status)
			: this(ipAddress, userName, password)
		{
			// Runs after the three-argument constructor, so the device probe has already happened.
			// This overload keeps domainName, ObjectName and fips_status for keytab creation and
			// leaves contexts 4 to 15 null. progressBar must be non-null, because its Minimum is
			// reset to 0 here.
			this.localAccounts = localAccounts;
			this.dirAccounts = dirAccounts;
			this.dirAddress = dirAddress;
			this.schemaless = schemaless;
			this.dirPort = dirPort;
			this.dirLoginName = dirLoginName;
			this.dirPassword = dirPassword;
			this.objectDN = objectDN;
			this.ObjectName = ObjectName;
			this.domainName = domainName;
			this.ribPassword = ribPassword;
			this.context1 = context1;
			this.context2 = context2;
			this.context3 = context3;
			this.progressBar = progressBar;
			this.gs = gs;
			this.fips_status = fips_status;
			progressBar.Minimum = 0;
			this.kerberosDisabled = false;
			this.KerberosSettingRequired = false;
		}

		//Constructor for iLO4
		public RemoteXML(String ipAddress, String userName, String password, bool localAccounts,
										bool dirAccounts, bool schemaless, String dirAddress,
										String dirPort, String dirLoginName, String dirPassword,
										String objectDN, String ribPassword, String context1, String context2,
										String context3, String context4, String context5, String context6,
										String context7, String context8, String context9, String context10,
										String context11, String context12, String context13, String context14,
										String context15, ref Label statusBar, ref ProgressBar progressBar, 
										GroupSetting[] gs, bool genericLDAPEnabled)
			: this(ipAddress, userName, password)
		{
			// Same as the other detailed overload, but it takes fifteen user contexts and the
			// generic LDAP flag. It leaves domainName, ObjectName and fips_status at their
			// defaults, and progressBar must again be non-null.
			this.localAccounts = localAccounts;
			this.dirAccounts = dirAccounts;
			this.dirAddress = dirAddress;
			this.schemaless = schemaless;
			this.dirPort = dirPort;
			this.dirLoginName = dirLoginName;
			this.dirPassword = dirPassword;
			this.objectDN = objectDN;
			this.ribPassword = ribPassword;
			this.context1 = context1;
			this.context2 = context2;
			this.context3 = context3;
			this.context4 = context4;
			this.context5 = context5;
			this.context6 = context6;
			this.context7 = context7;
			this.context8 = context8;
			this.context9 = context9;
			this.context10 = context10;
			this.context11 = context11;
			this.context12 = context12;
			this.context13 = context13;
			this.context14 = context14;
			this.context15 = context15;
			this.progressBar = progressBar;
			this.gs = gs;
			this.genericLDAPEnabled = genericLDAPEnabled;
			progressBar.Minimum = 0;
			this.kerberosDisabled = false;
			this.KerberosSettingRequired = false;
		}
		
		/// <summary>
		/// Switches WriteiLODirectorySettings to its Kerberos branch and stores the realm, the KDC
		/// address and port, and the per-slot SIDs, so it must run before that write. sidArr
		/// replaces the array allocated just above. It needs an entry for each of the six group
		/// slots whose dn is non-empty.
		/// </summary>
		public void Settings(string kerbAdd, string kerbPort, string kerbRealm, Dictionary<string, string> kerbDic, string[] sidArr)
		{
			if (SidArray == null)
			{
				SidArray = new string[6];
			}
			this.KerberosSettingRequired = true;
			this.kerberosRealmValue = kerbRealm;
			this.kdcPortValue = kerbPort;
			this.kdcAddressValue = kerbAdd;
			this.KerberosDictionary = kerbDic;
			this.SidArray = sidArr;
		}

		/// <summary>
		/// Closes the session stream and its socket when either exists. FlashiLO calls this itself
		/// before it returns 1 for the TPM case.
		/// </summary>
		public void Dispose()
		{
			if (tcpSession != null)
			{
				tcpSession.Close();
			}
			if (tcpClient != null)
			{
				tcpClient.Close();
			}
		}
		
		public static bool ValidateServerCertificate( object sender,
			X509Certificate certificate,
			X509Chain chain,
			SslPolicyErrors sslPolicyErrors)
		{
			return true;
		} // ValidateServerCertificate()

		/// <summary>
		/// Polls once a second with a 32-byte ping and a 300 ms timeout. It returns 0 once the
		/// device has gone down and come back, -9 if it does not come back within maxTime seconds,
		/// and -10 after two ping exceptions. If no failed ping is seen within maxTime seconds, it
		/// moves on to waiting for readiness anyway. Example: the pings answer for 8 s, fail for 40
		/// s, then answer again; the first failure switches phase, and the first success after it
		/// brings a 5 s pause and 0.
		/// </summary>
		public int WaitForReset(int maxTime)
		{
			string data = "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa";
			byte[] buff = Encoding.ASCII.GetBytes(data);
			Ping p = new Ping();
			PingOptions pOptions = new PingOptions();

			State state = State.WAIT_FOR_RESET;
			int cnt = 0;
			PingReply reply;
			// Two exceptions from Ping.Send end the loop with -10, and each exception adds an
			// extra 5 s pause.
			int errorcount = 2;
			while (state != State.READY && errorcount > 0)
			{
				Thread.Sleep(1000);		// 1-second polling time
				cnt++;					// keeps track of the time spent 
				try
				{
					switch (state)
					{
						case State.WAIT_FOR_RESET:
							reply = p.Send(ipAddress, 300, buff, pOptions);
							if (reply.Status != IPStatus.Success)
							{
								Trace.WriteLine(ipAddress + ": reset detected.");
								state = State.WAIT_FOR_READY;
								cnt = 0;
							}
							else if (cnt >= maxTime)
							{
								Trace.WriteLine(ipAddress + ": timed out after " + maxTime + " seconds waiting for reset.");
								state = State.WAIT_FOR_READY;
								cnt = 0;
							}
							break;

						case State.WAIT_FOR_READY:
							reply = p.Send(ipAddress, 300, buff, pOptions);
							if (reply.Status == IPStatus.Success)
							{
								Trace.WriteLine(ipAddress + ": restart detected.");
								Thread.Sleep(5000);	// make sure iLO Server is ready to accept next command/login...
								state = State.READY;
							}
							else if (cnt >= maxTime)
							{
								Trace.WriteLine(ipAddress + ": timed out after " + maxTime + " seconds waiting for restart.");
								return -9;
							}
							break;

					}
				}
				catch (Exception)
				{
					errorcount--;
					// Together with the cnt++ above, this keeps the 1 s sleep and the 5 s pause of
					// a failed attempt out of the maxTime count.
					cnt = cnt -1; // when exception we should not increment
					Thread.Sleep(5000);
				}
			}
			if (errorcount == 0)
			{
				return -10;
			}
			return 0;
		}

		/// <summary>
		/// Time of day for trace lines, formatted as HH:MM:SS:mmm, for example 09:05:03:042.
		/// </summary>
		public String now
		{
			get
			{
				return System.DateTime.Now.Hour.ToString("00") + ":" +
					System.DateTime.Now.Minute.ToString("00") + ":" +
					System.DateTime.Now.Second.ToString("00") + ":" +
					System.DateTime.Now.Millisecond.ToString("000");
			}
		}

		/// <summary>
		/// Read-write access to kerberosDisabled. Every constructor starts it at false; setting it
		/// true makes WriteiLODirectorySettings emit DIR_KERBEROS_ENABLED No.
		/// </summary>
		public bool KERBDIS
		{
			get
			{
				return this.kerberosDisabled;
			}
			set
			{
				this.kerberosDisabled = value;
			}
		}

		//Hides password values of a RIBCL script before it is written to the trace
		private static string MaskSecrets(string text)
		{
			// The pattern matches any attribute name ending in PASSWORD, with or without a
			// following word VALUE, in any letter case. So LOGIN PASSWORD, DIR_OBJECT_PASSWORD
			// value and DIR_ADMIN_PASSWORD VALUE are all masked. Only double-quoted values are
			// replaced: PASSWORD="s3cret" becomes PASSWORD="****". Null is returned unchanged.
			if (text == null)
			{
				return text;
			}
			return Regex.Replace(text, "(PASSWORD(?:\\s+value)?\\s*=\\s*)\"[^\"]*\"", "$1\"****\"", RegexOptions.IgnoreCase);
		}

		/// <summary>
		/// Sends one pre-built request over the already open tcpSession, so OpenTCPSession must run
		/// first, and line must fit the 4096-byte buffer. It collects the reply until a RIBCL end
		/// marker, an HTTP error text or the 201st read. The first STATUS attribute in the reply
		/// decides the outcome: 0x0000 returns the text, any other code throws with a category
		/// message, and every exception is traced and rethrown.
		/// </summary>
		private String SendLine(String line)
		{
			String inStr = "";
			Byte[] buffer = new byte[4096];	// receive buffer

			StringBuilder myCompleteMessage = new StringBuilder();
			ASCIIEncoding encoding = new ASCIIEncoding();
			encoding.GetBytes(line, 0, line.Length, buffer, 0);
			int totalBytesRead = 0;

			Trace.WriteLine("");
			Trace.WriteLine(now + ": SENT");
			Trace.WriteLine("------------------");
			Trace.WriteLine(MaskSecrets(line));

			try
			{
				this.tcpSession.Write(buffer, 0, line.Length);

				Trace.WriteLine("Sending ...\n " + buffer + "\n");
				Trace.WriteLine("Waiting for Read()");
				int numberOfBytesRead = -1;
				int num_iterations = 0;
				do
				{
					numberOfBytesRead = this.tcpSession.Read(buffer, 0, buffer.Length);
					++num_iterations;

					Decoder utf8Decoder = Encoding.UTF8.GetDecoder();
					Char[] chars = new Char[utf8Decoder.GetCharCount(buffer, 0, numberOfBytesRead)];
					utf8Decoder.GetChars(buffer, 0, numberOfBytesRead, chars, 0);
					myCompleteMessage.Append(chars);
					totalBytesRead += numberOfBytesRead;

					inStr = myCompleteMessage.ToString();

					// Bad Request or Not Implemented found anywhere after the first character ends
					// the read early.
					if ((inStr.IndexOf("Bad Request") > 0) || (inStr.IndexOf("Not Implemented") > 0) )
					{
						break;
					}
					if (num_iterations > 200) {//probably in infinite loop
						Trace.WriteLine("Probably got into infinite loop. " + ipAddress + " Message : " + inStr);
						num_iterations = 0;
						break;
					}
				} while (inStr.IndexOf("</RIBCL>") == -1 && inStr.IndexOf("<END_RIBCL/>") == -1);

				Trace.WriteLine(now + ": RECEIVED (" + totalBytesRead + " bytes)");
				Trace.WriteLine("----------------------");
				Trace.Write(inStr);
				Trace.WriteLine("");

				// The status is compared in upper case, so 0x000a and 0X000A both match. When
				// loginName or password is empty, any non-zero status counts as a bad login. The
				// code ranges are 0x0001–0x000A for login, 0x0016–0x0017 for the image,
				// 0x0022–0x0029 for permission, and 0x005B for the TPM case.
				String status = GetXmlValue("STATUS", inStr).ToUpper();
				if (!status.Equals("0X0000"))
				{
					if (this.password == "" || this.loginName == "" || status.Equals("0X0001") || status.Equals("0X0002") || status.Equals("0X0003") || status.Equals("0X0004") || status.Equals("0X0005") || status.Equals("0X0006") || status.Equals("0X0007") || status.Equals("0X0008") || status.Equals("0X0009") || status.Equals("0X000A"))
					{
						//Invalid password or login
						throw new Exception("Bad login.");
					}
					else if (status.Equals("0X0016") || status.Equals("0X0017"))
					{
						throw new Exception("Corrupt image file.");
					}
					else if (status.Equals("0X0022") || status.Equals("0X0023") || status.Equals("0X0024") || status.Equals("0X0025") || status.Equals("0X0026") || status.Equals("0X0027") || status.Equals("0X0028") || status.Equals("0X0029"))
					{
						throw new Exception("Permission denied.");
					}
					else if (status.Equals("0X005B"))
					{
						throw new Exception("TPM Enabled. Firmware flash can't continue.");
					}
					else 
					{
						// The request goes through MaskSecrets, so its password values do not
						// appear in the exception text.
						throw new Exception("Error " + status + " sending " + MaskSecrets(line));
					}
				}

			}
			catch (Exception ex)
			{
				Trace.WriteLine("Exception:");
				Trace.Write(ex.Message);
				Trace.WriteLine("");
				throw;
			}

			return inStr;
		}

		/// <summary>
		/// Returns the double-quoted value that follows name and an equals sign, with spaces
		/// allowed around the sign, from the first match in buffer; otherwise it returns null. name
		/// is placed into the pattern unescaped and the match ignores case. A space in name must
		/// therefore appear in the text, and a leading &lt; ties the match to the start of an
		/// element. The match is also unanchored, so "STATUS" matches the end of a longer name such
		/// as TPM_STATUS. Example: the text STATUS = "0x0005" gives 0x0005.
		/// </summary>
		private String GetXmlValue(String name, string buffer)
		{
			String ret = null;
			Regex regex = new Regex(name + "\\s*=\\s*" + "(?:\"(?<1>[^\"]*)\")", RegexOptions.IgnoreCase | RegexOptions.Compiled);
			Match m = regex.Match(buffer);
			if (m.Success)
			{
				ret = m.Groups[1].ToString();
			}
			return ret;
		}

		/// <summary>
		/// Counterpart of GetXmlValue for single-quoted values written right after name= with no
		/// spaces, as in MESSAGE='...'. sendiLOHeader uses it to spot the IPv6 refusal message.
		/// </summary>
		private String GetResponseValue(String name, string buffer)
		{
			String ret = null;
			Regex regex = new Regex(name + "=" + "(?:\'(?<1>[^\"]*)\')", RegexOptions.IgnoreCase | RegexOptions.Compiled);
			Match m = regex.Match(buffer);
			if (m.Success)
			{
				ret = m.Groups[1].ToString();
			}
			return ret;
		}

		/// <summary>
		/// Closes any previous socket and stream, connects to ipAddress:mpSSLPort and performs the
		/// TLS client handshake. A connection failure throws to the caller. A failed handshake is
		/// only written to the console and the socket is closed, so the method returns normally
		/// with an unauthenticated tcpSession, and the caller's first Write or Read on it throws.
		/// </summary>
		public void OpenTCPSession()
		{
			if (tcpClient != null)
			{
				tcpClient.Close();
			}
			if (tcpSession != null)
			{
				tcpSession.Close();
			}
			tcpClient = new TcpClient(ipAddress, mpSSLPort);
			tcpClient.SendTimeout = txTimeout;
			tcpClient.ReceiveTimeout = rxTimeout;
			tcpSession = new SslStream(tcpClient.GetStream(), false, new RemoteCertificateValidationCallback(ValidateServerCertificate), null);
			try
			{
				tcpSession.AuthenticateAsClient(ipAddress, null, SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12, false);
			}
			catch (AuthenticationException e)
			{
				Console.WriteLine("Exception: {0}", e.Message);
				if (e.InnerException != null)
				{
					Console.WriteLine("Inner exception: {0}", e.InnerException.Message);
				}
				Console.WriteLine("Authentication failed - closing the connection.");
				tcpClient.Close();
			}
		}

		/// <summary>
		/// Builds a multipart boundary of the form --------hpiLO3m&lt;number&gt;k that does not
		/// occur in buff, drawing new numbers until checkForPattern finds no match. The generator
		/// is seeded with a constant, so the sequence of candidates is the same on every call.
		/// </summary>
		private String GetRandomBoundary(ref Byte[] buff)
		{
			Random randomboundary = new Random(1000000);
			String aBoundry = "--------hpiLO3m";
			int value = randomboundary.Next();
			aBoundry += value.ToString();
			aBoundry += "k";
			Byte[] searchBoundary = new byte[aBoundry.Length];
			ASCIIEncoding encoding = new ASCIIEncoding();
			encoding.GetBytes(aBoundry, 0, aBoundry.Length, searchBoundary, 0);
			while (checkForPattern(ref buff, searchBoundary) != -1)
			{
				aBoundry = "--------hpiLO3m";
				value = randomboundary.Next();
				aBoundry += value.ToString();
				aBoundry += "k";
				searchBoundary = new byte[aBoundry.Length];
				encoding.GetBytes(aBoundry, 0, aBoundry.Length, searchBoundary, 0);
			}
			return aBoundry;
		}

		/// <summary>
		/// Tries each start offset below arrayToSearchThrough.Length - patternToFind.Length and
		/// returns the first one at which every pattern byte matches, stopping at the first
		/// mismatch. It returns -1 otherwise, and also when the pattern is longer than the array.
		/// </summary>
		private int checkForPattern(ref Byte[] arrayToSearchThrough, Byte[] patternToFind)
		{
			if (patternToFind.Length > arrayToSearchThrough.Length)
			{
				return -1;
			}
			for (int i = 0; i < (arrayToSearchThrough.Length - patternToFind.Length); i++)
			{
				bool found = true;
				for (int j = 0; j < patternToFind.Length; j++)
				{
					if (arrayToSearchThrough[i + j] != patternToFind[j])
					{
						found = false;
						break;
					}
				}
				if (found)
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Builds the firmware RIBCL script from the image path and its byte length, then hands it
		/// to FlashiLO. TPMStatus 0 sends TPM_ENABLED No; any other value sends Yes. For an MP
		/// string other than the three listed, the script stays empty. A missing image makes
		/// fwInfo.Length throw before the try, straight to the caller. Exceptions from FlashiLO are
		/// shown in a message box and become -1; all other results pass through unchanged.
		/// </summary>
		public int UpdateiLOFirmware(String fwPath, int maxTime, int TPMStatus, String MP)
		{
			string tempScript = "";
			FileInfo fwInfo = new FileInfo(fwPath);
			long lengthOfFirmwareFile = fwInfo.Length;
			int resultValue = 0;
			if (MP == "iLO 3" || MP == "iLO 4" || MP == "iLO 5")
			{
				if (TPMStatus == 0)
				{
					tempScript = "<RIBCL VERSION=\"2.22\">" +
		  					"<LOGIN USER_LOGIN=\"" + this.loginName + "\" PASSWORD=\"" + this.password + "\">" +
			  					"<RIB_INFO MODE=\"write\">" +
				  					"<TPM_ENABLED VALUE=\"No\"/>" +
				  					"<UPDATE_RIB_FIRMWARE IMAGE_LOCATION=\"" + fwPath + "\" IMAGE_LENGTH=\"" + lengthOfFirmwareFile + "\"/>" +
			  					"</RIB_INFO>" +
		  					"</LOGIN>" +
		  					"</RIBCL>";
				}
				else // THere is TPM found and that the user wants to update image with TPM enabled.
				{
					tempScript = "<RIBCL VERSION=\"2.22\">" +
		  					"<LOGIN USER_LOGIN=\"" + this.loginName + "\" PASSWORD=\"" + this.password + "\">" +
			  					"<RIB_INFO MODE=\"write\">" +
				  					"<TPM_ENABLED VALUE=\"Yes\"/>" +
				  					"<UPDATE_RIB_FIRMWARE IMAGE_LOCATION=\"" + fwPath + "\" IMAGE_LENGTH=\"" + lengthOfFirmwareFile + "\"/>" +
			  					"</RIB_INFO>" +
		  					"</LOGIN>" +
		  					"</RIBCL>";

				}
			}
			try
			{
				resultValue = FlashiLO(fwPath, this.ipAddress, this.mpSSLPort, tempScript, TPMStatus, maxTime);
			}
			catch (Exception ex)
			{
				MessageBox.Show("Exception: " + ex.Message + " " + ex.Data + " " + ex.StackTrace);
				resultValue = -1;
			}

			return resultValue;
		}

		//This function is used to flash the iLO Firmware component.
		private int FlashiLO(String filePath, String iLOIP, int port, String tempScript, int tpmstat, int maxTime)
		{
			//Perform SSL Authentication with the iLO
			HPSSLConnection.Connection fileConnection = new HPSSLConnection.Connection();
			// Uploads the image as multipart form data on one connection, reads the reply until a
			// RibclFlash cookie appears, then posts the RIBCL script with that cookie through
			// iLOMultipleSend. The answer text maps to a code: -1 for an upload or receive
			// failure, -8 for a failed login, -6 for a missing privilege, 1 for the TPM caution,
			// -2 for anything else. On success it returns the result of WaitForReset, which is 0,
			// -9 or -10.
			String hostName = System.Net.Dns.GetHostName();
			long scriptLength = tempScript.Length;

			//Create a Binary Reader to read the image file.
			BinaryReader br = new BinaryReader(File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read));
			// The whole image is held in memory, and its length, cast to int, is the image share
			// of the Content-Length computed below.
			int bufferSize = (int)br.BaseStream.Length;
			Byte[] imageData = new Byte[bufferSize];
			br.Read(imageData, 0, bufferSize);
			br.Close();

			String boundary = "------hpiLO3t";

			Random boundaryRand = new Random();
			// Next(10) yields a single digit, so the boundary is ------hpiLO3t, then a digit from
			// 0 to 9, then z: 15 characters, for example ------hpiLO3t7z.
			String newBoundary = boundaryRand.Next(10).ToString();
			boundary += newBoundary + "z";
			// The fileType part ends with its blank line, and the next part opens with a CRLF, so
			// this form field is sent with an empty value.
			String fileType = "--" + boundary + "\r\nContent-Disposition: form-data; name=\"fileType\"\r\n\r\n";
			String fwImgTag = "\r\n--" + boundary + "\r\nContent-Disposition: form-data; name=\"fwimgfile\";filename=\"" + filePath + "\"\r\nContent-Type: application/octet-stream\r\n\r\n"; // This tag indicates the presence of a flash file. This has to appear before the actual file is sent.
			// The boundary.Length + 8 term covers the closing tag sent after the image: CRLF, two
			// dashes, the boundary, two dashes, CRLF, i.e. 2+2+boundary+2+2. With a 15-character
			// boundary and a 1,000,000-byte image, Content-Length equals both part headers'
			// lengths plus 1,000,000 plus 23.
			int length = fileType.Length + fwImgTag.Length + bufferSize + ((boundary.Length * 1) + 8);
			String header = "POST /cgi-bin/uploadRibclFiles HTTP/1.1" + "\r\n" + "HOST: " + hostName + "\r\n" + "TE: chunked" + "\r\n" + "Connection: close" + "\r\n" + "Content-Length: " + length + "\r\n" + "Content-Type: multipart/form-data; boundary=" + boundary + "\r\n\r\n";

			System.Diagnostics.Trace.WriteLine("\nFirmware image is being sent ...\n");
			try
			{
				fileConnection.Connect(iLOIP, port);
				fileConnection.iLOSingleSend(header);
				fileConnection.iLOSingleSend(fileType);
				length = length - fileType.Length;
				fileConnection.iLOSingleSend(fwImgTag);
				length = length - fwImgTag.Length;
			}
			catch
			{
				fileConnection.DisConnect();
				return -1;
			}
			
			System.Diagnostics.Trace.WriteLine("HPQLOCFG.exe Sending(" + header.Length + ")");
			System.Diagnostics.Trace.WriteLine(header);
			System.Diagnostics.Trace.WriteLine("HPQLOCFG.exe Sending(" + fileType.Length + ")");
			System.Diagnostics.Trace.WriteLine(fileType);
			System.Diagnostics.Trace.WriteLine("HPQLOCFG.exe Sending(" + fwImgTag.Length + ")");
			System.Diagnostics.Trace.WriteLine(fwImgTag);
			System.Diagnostics.Trace.WriteLine("Sending image of size:" + imageData.Length);
			try
			{
				int FW_ret = 0;
				// FW_ret equal to 1 from SendFWilo4 aborts with -1 before the closing boundary is
				// sent.
				fileConnection.SendFWilo4(imageData, ref FW_ret);
				if (FW_ret == 1)
				{
					fileConnection.DisConnect();
					return -1;
				}
				String boundaryTag = "\r\n--" + boundary + "--\r\n";
				fileConnection.iLOSingleSend(boundaryTag);
			}
			catch
			{
				fileConnection.DisConnect();
				return -1;
			}

			String[] scriptCommand = new String[1];
			scriptCommand[0] = tempScript;

			int bytesReceived = 0;
			char[] receiveBuffer = new char[20480];
			String cookie = string.Empty;
			bool receiving = true;

			//Receive the Cookie from the FW
			while (receiving)
			{
				// Keeps reading until a reply contains the cookie header or a read returns 0
				// bytes, and a negative count aborts with -1. The search runs over the whole
				// 20480-character buffer, not only the bytesReceived characters of the last read.
				fileConnection.ReceiveFW(ref bytesReceived, ref receiveBuffer);

				if (bytesReceived == 0)
					receiving = false;

				if (bytesReceived < 0)
				{
					fileConnection.DisConnect();
					return -1;
				}

				String tempCookie = new String(receiveBuffer);
				System.Diagnostics.Trace.WriteLine("TempCookie:" + tempCookie);
				String cookieBlock = "Set-Cookie: RibclFlash=";
				if (tempCookie.Contains(cookieBlock))
				{
					int indexVal = tempCookie.IndexOf(cookieBlock);
					// Skipping 4 characters drops the "Set-" prefix, so the response header
					// becomes a request header: "Set-Cookie: RibclFlash=abc..." turns into
					// "Cookie: RibclFlash=abc...". It is then cut to 70 characters and ended with
					// a CRLF. With fewer than 70 characters after that point, Substring throws,
					// and UpdateiLOFirmware turns the exception into -1.
					cookie = tempCookie.Substring(indexVal + 4);
					cookie = cookie.Substring(0, 70);
					cookie += "\r\n";
					System.Diagnostics.Trace.WriteLine(cookie);
					receiving = false;
				}
			}

			//Close the SSL Session
			fileConnection.DisConnect();

			String[] response = null;
			// Both header variants declare scriptLength, the character count of the script, as
			// Content-length; they differ only in whether the cookie line is present.
			if (cookie.Length == 0)
			{
				//If the MP does not respond back with a cookie. Use the default information.
				response = new String[3] { "POST /ribcl HTTP/1.1\r\nHOST: " + hostName + "\r\nTE: chunked\r\n",
                                             "Connection: Close\r\n",
                                             "Content-length: " + scriptLength + "\r\n\r\n" };
				System.Diagnostics.Trace.WriteLine("\nUnable to receive the cookie sent by the firmware\n");
			}
			else
			{
				//Use the cookie received from the MP
				response = new String[4] { "POST /ribcl HTTP/1.1\r\nHOST: " + hostName + "\r\nTE: chunked\r\n",
                                             cookie,
                                             "Connection: Close\r\n",
                                             "Content-length: " + scriptLength + "\r\n\r\n" };
				System.Diagnostics.Trace.WriteLine("\nReceived the Cookie:\n {0}\n\n", cookie);
			}

			//Send the script using the cookie
			String receivedString = fileConnection.iLOMultipleSend(scriptCommand, response, iLOIP, port.ToString(), true);
			System.Diagnostics.Trace.WriteLine(receivedString);

			// These tests run in this order on the raw reply text, so a reply that contains both
			// "Login failed" and the success text gives -8.
			if (receivedString.Contains("Login failed"))
				return -8;
			else if (receivedString.Contains("User does NOT have correct privilege for action. CONFIG_ILO_PRIV required"))
				return -6;
			else if (receivedString.Contains("Firmware flash completed successfully"))
				return WaitForReset(maxTime);
			else if (receivedString.Contains("CAUTION: A Trusted Platform Module"))
			{
				// Before returning 1 for the TPM caution, the method closes this instance's own
				// socket pair and pauses 10 s.
				Dispose();
				Thread.Sleep(10000);
				return 1;
			}
			else
				return -2;
		} //FlashiLO(String filePath, String iLOIP, int port)

		//This function is used to Write the Directory Services Parameters
		public int WriteiLODirectorySettings(string mpType, String mpFWVer)
		{
			// Builds one MOD_DIR_CONFIG script from the stored settings, posts it on a fresh
			// session, reads until the device closes the connection and maps the reply to a
			// Constants code. There are three paths: Kerberos when Settings was called;
			// directory-server settings when dirAccounts is true; otherwise only the
			// authentication and local-account flags. mpType and mpFWVer choose the keytab cipher
			// and decide whether the generic LDAP element is written.
			int retVal = 0;
			List<string> myPackage = new List<string>();
			myPackage.Add("<RIBCL VERSION=\"2.20\">\r\n");
			myPackage.Add("<LOGIN USER_LOGIN=\"" + this.loginName + "\" PASSWORD=\"" + this.password + "\">\r\n");
			myPackage.Add("<DIR_INFO MODE = \"write\">\r\n");
			myPackage.Add("<MOD_DIR_CONFIG>\r\n");

			if (this.dirAccounts == true)
			{
				myPackage.Add("<DIR_AUTHENTICATION_ENABLED value= \"Yes\"/>\r\n");
			}
			else
			{
				myPackage.Add("<DIR_AUTHENTICATION_ENABLED value= \"No\"/>\r\n");
			}
			if (this.localAccounts == true)
			{
				myPackage.Add("<DIR_LOCAL_USER_ACCT value= \"Yes\"/>\r\n");
			}
			else
			{
				myPackage.Add("<DIR_LOCAL_USER_ACCT value= \"No\"/>\r\n");
			}
			if (this.kerberosDisabled)
			{
				myPackage.Add("<DIR_KERBEROS_ENABLED value= \"No\"/>\r\n");
			}
			if (this.KerberosSettingRequired)
			{
				// A null keytab means the external program failed or could not run. The whole
				// write is then abandoned with an exception before any network traffic.
				string keytabString = createKeytab_base64(this.kerberosRealmValue, this.domainName, mpType);
				if (keytabString == null)
				{
					throw new Exception("ktpass Failed");
				}

				//Remove any definition of the directory service from the script.
				myPackage.Remove("<DIR_AUTHENTICATION_ENABLED value= \"No\"/>\r\n");
				// Remove drops the first equal string, and exactly one of these two lines was
				// added above, so the Kerberos script carries no DIR_AUTHENTICATION_ENABLED
				// element.
				myPackage.Remove("<DIR_AUTHENTICATION_ENABLED value= \"Yes\"/>\r\n");

				//Enable Kerberos in the ribcl
				myPackage.Add("<DIR_KERBEROS_ENABLED value= \"Yes\"/>\r\n");
				myPackage.Add("<DIR_KERBEROS_REALM value=\"" + this.kerberosRealmValue + "\"/>\r\n");
				myPackage.Add("<DIR_KERBEROS_KDC_ADDRESS value=\"" + this.kdcAddressValue + "\"/>\r\n");
				myPackage.Add("<DIR_KERBEROS_KDC_PORT value=\"" + this.kdcPortValue + "\"/>\r\n");
				// The base64 keytab travels between BEGIN and END KEYTAB lines inside a single
				// chunk. Chunks are encoded into the 4096-byte send buffer, so this chunk has to
				// fit there.
				myPackage.Add("<DIR_KERBEROS_KEYTAB>\r\n-----BEGIN KEYTAB-----\r\n" + keytabString + "\r\n-----END KEYTAB-----\r\n");
				myPackage.Add("</DIR_KERBEROS_KEYTAB>\r\n");
				myPackage.Add("<DIR_ENABLE_GRP_ACCT value= \"Yes\"/>\r\n");
				string[] filterStrings = new string[1];
				TextBox filter = null;
				new Directories(this.dirAddress, this.objectDN, this.dirLoginName, this.dirPassword, filterStrings, ref filter);
				// Slots 0 to 5 become group accounts 1 to 6. An empty dn skips the slot, a null
				// SidArray entry leaves out the SID, and an empty lgnpriv leaves out the privilege
				// element.
				if (this.gs[0].dn.Length > 0)
				{
					myPackage.Add("<DIR_GRPACCT1_NAME value= \"" + this.gs[0].dn + "\"/>\r\n");
					if (this.SidArray[0] != null)
					{
						myPackage.Add("<DIR_GRPACCT1_SID value= \"" + this.SidArray[0] + "\"/>\r\n");
					}
					if (this.gs[0].lgnpriv.Length > 0)
					{
						myPackage.Add("<DIR_GRPACCT1_PRIV value= \"" + this.gs[0].lgnpriv + "\"/>\r\n");
					}
				}
				if (this.gs[1].dn.Length > 0)
				{
					myPackage.Add("<DIR_GRPACCT2_NAME value= \"" + this.gs[1].dn + "\"/>\r\n");
					if (this.SidArray[1] != null)
					{
						myPackage.Add("<DIR_GRPACCT2_SID value= \"" + this.SidArray[1] + "\"/>\r\n");
					}
					if (this.gs[1].lgnpriv.Length > 0)
					{
						myPackage.Add("<DIR_GRPACCT2_PRIV value= \"" + this.gs[1].lgnpriv + "\"/>\r\n");
					}
				}
				if (this.gs[2].dn.Length > 0)
				{
					myPackage.Add("<DIR_GRPACCT3_NAME value= \"" + this.gs[2].dn + "\"/>\r\n");
					if (this.SidArray[2] != null)
					{
						myPackage.Add("<DIR_GRPACCT3_SID value= \"" + this.SidArray[2] + "\"/>\r\n");
					}
					if (this.gs[2].lgnpriv.Length > 0)
					{
						myPackage.Add("<DIR_GRPACCT3_PRIV value= \"" + this.gs[2].lgnpriv + "\"/>\r\n");
					}
				}
				if (this.gs[3].dn.Length > 0)
				{
					myPackage.Add("<DIR_GRPACCT4_NAME value= \"" + this.gs[3].dn + "\"/>\r\n");
					if (this.SidArray[3] != null )
					{
						myPackage.Add("<DIR_GRPACCT4_SID value= \"" + this.SidArray[3] + "\"/>\r\n");
					}
					if (this.gs[3].lgnpriv.Length > 0)
					{
						myPackage.Add("<DIR_GRPACCT4_PRIV value= \"" + this.gs[3].lgnpriv + "\"/>\r\n");
					}
				}
				if (this.gs[4].dn.Length > 0)
				{
					myPackage.Add("<DIR_GRPACCT5_NAME value= \"" + this.gs[4].dn + "\"/>\r\n");
					if (this.SidArray[4] != null )
					{
						myPackage.Add("<DIR_GRPACCT5_SID value= \"" + this.SidArray[4] + "\"/>\r\n");
					}
					if (this.gs[4].lgnpriv.Length > 0)
					{
						myPackage.Add("<DIR_GRPACCT5_PRIV value= \"" + this.gs[4].lgnpriv + "\"/>\r\n");
					}
				}
				if (this.gs[5].dn.Length > 0)
				{
					myPackage.Add("<DIR_GRPACCT6_NAME value= \"" + this.gs[5].dn + "\"/>\r\n");
					if (this.SidArray[5] != null)
					{
						myPackage.Add("<DIR_GRPACCT6_SID value= \"" + this.SidArray[5] + "\"/>\r\n");
					}
					if (this.gs[5].lgnpriv.Length > 0)
					{
						myPackage.Add("<DIR_GRPACCT6_PRIV value= \"" + this.gs[5].lgnpriv + "\"/>\r\n");
					}
				}
			}
			else if (this.dirAccounts == true)
			{
				// This path applies when Kerberos is not configured and directory accounts are on.
				// Server address and port are always written, followed by all fifteen user
				// contexts.
				myPackage.Add("<DIR_SERVER_ADDRESS value= \"" + this.dirAddress + "\"/>\r\n");
				myPackage.Add("<DIR_SERVER_PORT value= \"" + this.dirPort + "\"/>\r\n");
				// Without schemaless, the object DN and its password are written and group
				// accounts are switched off. With schemaless, group accounts are switched on and
				// each configured slot gets a name, a SID and a privilege element.
				if (this.schemaless == false)
				{
					myPackage.Add("<DIR_OBJECT_DN value= \"" + this.objectDN + "\"/>\r\n");
					myPackage.Add("<DIR_OBJECT_PASSWORD value= \"" + this.ribPassword + "\"/>\r\n");
				}
				myPackage.Add("<DIR_USER_CONTEXT_1 value= \"" + this.context1 + "\"/>\r\n");
				myPackage.Add("<DIR_USER_CONTEXT_2 value= \"" + this.context2 + "\"/>\r\n");
				myPackage.Add("<DIR_USER_CONTEXT_3 value= \"" + this.context3 + "\"/>\r\n");
				myPackage.Add("<DIR_USER_CONTEXT_4 value= \"" + this.context4 + "\"/>\r\n");
				myPackage.Add("<DIR_USER_CONTEXT_5 value= \"" + this.context5 + "\"/>\r\n");
				myPackage.Add("<DIR_USER_CONTEXT_6 value= \"" + this.context6 + "\"/>\r\n");
				myPackage.Add("<DIR_USER_CONTEXT_7 value= \"" + this.context7 + "\"/>\r\n");
				myPackage.Add("<DIR_USER_CONTEXT_8 value= \"" + this.context8 + "\"/>\r\n");
				myPackage.Add("<DIR_USER_CONTEXT_9 value= \"" + this.context9 + "\"/>\r\n");
				myPackage.Add("<DIR_USER_CONTEXT_10 value= \"" + this.context10 + "\"/>\r\n");
				myPackage.Add("<DIR_USER_CONTEXT_11 value= \"" + this.context11 + "\"/>\r\n");
				myPackage.Add("<DIR_USER_CONTEXT_12 value= \"" + this.context12 + "\"/>\r\n");
				myPackage.Add("<DIR_USER_CONTEXT_13 value= \"" + this.context13 + "\"/>\r\n");
				myPackage.Add("<DIR_USER_CONTEXT_14 value= \"" + this.context14 + "\"/>\r\n");
				myPackage.Add("<DIR_USER_CONTEXT_15 value= \"" + this.context15 + "\"/>\r\n");
				if (this.schemaless == false)
				{
					myPackage.Add("<DIR_ENABLE_GRP_ACCT value= \"No\"/>\r\n");
				}
				else
				{
					myPackage.Add("<DIR_ENABLE_GRP_ACCT value= \"Yes\"/>\r\n");
					if (this.genericLDAPEnabled)
					{
						// && binds tighter than ||, so float.Parse runs only for mpType iLO 4.
						// mpFWVer 2.55 adds the element and 2.50 does not; iLO 5 always gets it,
						// and other types never do.
						if ((mpType == "iLO 4" && float.Parse(mpFWVer, CultureInfo.InvariantCulture) >= 2.53f) || mpType == "iLO 5")
						{
							myPackage.Add("<DIR_GENERIC_LDAP_ENABLED value= \"Yes\"/>\r\n");
						}
					}
					else
					{
						if ((mpType == "iLO 4" && float.Parse(mpFWVer, CultureInfo.InvariantCulture) >= 2.53f) || mpType == "iLO 5")
						{
							myPackage.Add("<DIR_GENERIC_LDAP_ENABLED value= \"No\"/>\r\n");
						}
					}
					string[] filterStrings = new string[1];
					TextBox filter = null;
					// Each configured slot asks rootLdapServer.GetSidOfGroup for its SID. Unlike
					// the Kerberos path, the SID and privilege elements are written even when
					// their values are empty.
					Directories rootLdapServer = new Directories(this.dirAddress, this.objectDN, this.dirLoginName, this.dirPassword, filterStrings, ref filter);
					if (this.gs[0].dn.Length > 0)
					{
						myPackage.Add("<DIR_GRPACCT1_NAME value= \"" + this.gs[0].dn + "\"/>\r\n");
						myPackage.Add("<DIR_GRPACCT1_SID value= \"" + rootLdapServer.GetSidOfGroup(this.gs[0].dn) + "\"/>\r\n");
						myPackage.Add("<DIR_GRPACCT1_PRIV value= \"" + this.gs[0].lgnpriv + "\"/>\r\n");
					}
					if (this.gs[1].dn.Length > 0)
					{
						myPackage.Add("<DIR_GRPACCT2_NAME value= \"" + this.gs[1].dn + "\"/>\r\n");
						myPackage.Add("<DIR_GRPACCT2_SID value= \"" + rootLdapServer.GetSidOfGroup(this.gs[1].dn) + "\"/>\r\n");
						myPackage.Add("<DIR_GRPACCT2_PRIV value= \"" + this.gs[1].lgnpriv + "\"/>\r\n");
					}
					if (this.gs[2].dn.Length > 0)
					{
						myPackage.Add("<DIR_GRPACCT3_NAME value= \"" + this.gs[2].dn + "\"/>\r\n");
						myPackage.Add("<DIR_GRPACCT3_SID value= \"" + rootLdapServer.GetSidOfGroup(this.gs[2].dn) + "\"/>\r\n");
						myPackage.Add("<DIR_GRPACCT3_PRIV value= \"" + this.gs[2].lgnpriv + "\"/>\r\n");
					}
					if (this.gs[3].dn.Length > 0)
					{
						myPackage.Add("<DIR_GRPACCT4_NAME value= \"" + this.gs[3].dn + "\"/>\r\n");
						myPackage.Add("<DIR_GRPACCT4_SID value= \"" + rootLdapServer.GetSidOfGroup(this.gs[3].dn) + "\"/>\r\n");
						myPackage.Add("<DIR_GRPACCT4_PRIV value= \"" + this.gs[3].lgnpriv + "\"/>\r\n");
					}
					if (this.gs[4].dn.Length > 0)
					{
						myPackage.Add("<DIR_GRPACCT5_NAME value= \"" + this.gs[4].dn + "\"/>\r\n");
						myPackage.Add("<DIR_GRPACCT5_SID value= \"" + rootLdapServer.GetSidOfGroup(this.gs[4].dn) + "\"/>\r\n");
						myPackage.Add("<DIR_GRPACCT5_PRIV value= \"" + this.gs[4].lgnpriv + "\"/>\r\n");
					}
					if (this.gs[5].dn.Length > 0)
					{
						myPackage.Add("<DIR_GRPACCT6_NAME value= \"" + this.gs[5].dn + "\"/>\r\n");
						myPackage.Add("<DIR_GRPACCT6_SID value= \"" + rootLdapServer.GetSidOfGroup(this.gs[5].dn) + "\"/>\r\n");
						myPackage.Add("<DIR_GRPACCT6_PRIV value= \"" + this.gs[5].lgnpriv + "\"/>\r\n");
					}
				}
			}
			myPackage.Add("</MOD_DIR_CONFIG>\r\n");
			myPackage.Add("</DIR_INFO>\r\n");
			myPackage.Add("</LOGIN>\r\n");
			myPackage.Add("</RIBCL>\r\n");
			// Content-length is the sum of the chunks' character counts, which equals their ASCII
			// byte count.
			int myPackageLength = 0;
			foreach (string line in myPackage)
			{
				myPackageLength += line.Length;
			}
			String[] strarrayReq = 
				{	"POST /ribcl HTTP/1.1\r\n" ,
					"HOST: " + "localhost.localdomain" + "\r\n",
					"Transfer_Encoding: chunked\r\n",
					"Content-length: " + myPackageLength.ToString() + "\r\n" ,
					"Connection: Close\r\n",
					"\r\n"};
			// The session opens only after the script is built, so a keytab failure above never
			// reaches the network.
			OpenTCPSession();

			Byte[] buffer = new Byte[4096];
			try
			{
				// Every header line and chunk is encoded into the same 4096-byte buffer at offset
				// 0 and written by its own length.
				foreach (String line in strarrayReq)
				{
					ASCIIEncoding encoding = new ASCIIEncoding();
					encoding.GetBytes(line, 0, line.Length, buffer, 0);
					tcpSession.Write(buffer, 0, line.Length);
					Trace.WriteLine("Sending ...\n " + Encoding.UTF8.GetString(buffer) + "\n");
				}
				foreach (String chunk in myPackage)
				{
					ASCIIEncoding encoding = new ASCIIEncoding();
					encoding.GetBytes(chunk, 0, chunk.Length, buffer, 0);
					tcpSession.Write(buffer, 0, chunk.Length);
					Trace.WriteLine("Sending ...\n " + MaskSecrets(chunk) + "\n");
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine("Exception: " + e.Message + " " + e.Data + " " + e.StackTrace + System.Environment.NewLine);
				throw;
			}
			int bytesReceived = -1;
			string res = "";
			StringBuilder myCompleteMessage = new StringBuilder();
			Decoder utf8Decoder;
			Char[] chars;
			// Reads until Read returns 0, which happens after the device closes the connection; a
			// stall longer than rxTimeout makes Read throw instead.
			do
			{
				Array.Clear(buffer, 0, buffer.Length);
				bytesReceived = tcpSession.Read(buffer, 0, buffer.Length);
				utf8Decoder = Encoding.UTF8.GetDecoder();
				chars = new Char[utf8Decoder.GetCharCount(buffer, 0, bytesReceived)];
				utf8Decoder.GetChars(buffer, 0, bytesReceived, chars, 0);
				myCompleteMessage.Append(chars);
				res = myCompleteMessage.ToString();
			}
			while (bytesReceived != 0);
			Trace.WriteLine(res);
			// Each status is matched case-sensitively, with exactly the quoting shown, and tested
			// in this order. The first hit decides, and a reply that contains none of them returns
			// SUCCESS.
			if (res.Contains("STATUS=\"0x0026\""))
			{
				retVal = Constants.INSUFFICIENT_PIR;
			}
			else if (res.Contains("STATUS=\"0x0055\""))
			{
				retVal = Constants.DUPLICATE_GROUP;
			}
			else if (res.Contains("STATUS=\"0x00AA\""))
			{
				retVal = Constants.INVALID_GROUPNAME;
			}
			else if (res.Contains("STATUS=\"0x0034\""))
			{
				retVal = Constants.CANNOT_DISABLE_BOTH_LDAP_AND_LOCAL;
			}
			else if (res.Contains("STATUS=\"0x005F\""))
			{
				retVal = Constants.LOGIN_FAILED;
			}
			else
			{
				retVal = Constants.SUCCESS;
			}

			return retVal;
		}
		
		//This function is used to disable Kerberos in the Directory Services Parameters
		public int WriteKerberosDisabled()
		{
			// Uses the same send-and-read pattern as WriteiLODirectorySettings, but the script
			// only sets the local-account flag and switches Kerberos off. Only the
			// insufficient-privilege and cannot-disable-both statuses are recognised; every other
			// reply returns SUCCESS.
			int retVal = 0;
			List<string> myPackage = new List<string>();
			myPackage.Add("<RIBCL VERSION=\"2.20\">\r\n");
			myPackage.Add("<LOGIN USER_LOGIN=\"" + this.loginName + "\" PASSWORD=\"" + this.password + "\">\r\n");
			myPackage.Add("<DIR_INFO MODE = \"write\">\r\n");
			myPackage.Add("<MOD_DIR_CONFIG>\r\n");
			if (this.localAccounts == true)
			{
				myPackage.Add("<DIR_LOCAL_USER_ACCT value= \"Yes\"/>\r\n");
			}
			else
			{
				myPackage.Add("<DIR_LOCAL_USER_ACCT value= \"No\"/>\r\n");
			}
			myPackage.Add("<DIR_KERBEROS_ENABLED value= \"No\"/>\r\n");
			myPackage.Add("</MOD_DIR_CONFIG>\r\n");
			myPackage.Add("</DIR_INFO>\r\n");
			myPackage.Add("</LOGIN>\r\n");
			myPackage.Add("</RIBCL>\r\n");
			int myPackageLength = 0;
			foreach (string line in myPackage)
			{
				myPackageLength += line.Length;
			}
			String[] strarrayReq = 
				{	"POST /ribcl HTTP/1.1\r\n" ,
					"HOST: " + "localhost.localdomain" + "\r\n",
					"Transfer_Encoding: chunked\r\n",
					"Content-length: " + myPackageLength.ToString() + "\r\n" ,
					"Connection: Close\r\n",
					"\r\n"};
			OpenTCPSession();
			Byte[] buffer = new Byte[4096];
			try
			{
				foreach (String line in strarrayReq)
				{
					ASCIIEncoding encoding = new ASCIIEncoding();
					encoding.GetBytes(line, 0, line.Length, buffer, 0);
					tcpSession.Write(buffer, 0, line.Length);
					Trace.WriteLine("Sending ...\n " + Encoding.UTF8.GetString(buffer) + "\n");
				}
				foreach (String chunk in myPackage)
				{
					ASCIIEncoding encoding = new ASCIIEncoding();
					encoding.GetBytes(chunk, 0, chunk.Length, buffer, 0);
					tcpSession.Write(buffer, 0, chunk.Length);
					Trace.WriteLine("Sending ...\n " + MaskSecrets(chunk) + "\n");
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine("Exception: " + e.Message + " " + e.Data + " " + e.StackTrace + System.Environment.NewLine);
				throw;
			}
			int bytesReceived = -1;
			string res = "";
			StringBuilder myCompleteMessage = new StringBuilder();
			Decoder utf8Decoder;
			Char[] chars;
			do
			{
				Array.Clear(buffer, 0, buffer.Length);
				bytesReceived = tcpSession.Read(buffer, 0, buffer.Length);
				utf8Decoder = Encoding.UTF8.GetDecoder();
				chars = new Char[utf8Decoder.GetCharCount(buffer, 0, bytesReceived)];
				utf8Decoder.GetChars(buffer, 0, bytesReceived, chars, 0);
				myCompleteMessage.Append(chars);
				res = myCompleteMessage.ToString();
			}
			while (bytesReceived != 0);
			Trace.WriteLine("Recieving ...\n " + res + "\n");
			if (res.Contains("STATUS=\"0x0026\""))
			{
				retVal = Constants.INSUFFICIENT_PIR;
			}
			else if (res.Contains("STATUS=\"0x0034\""))
			{
				retVal = Constants.CANNOT_DISABLE_BOTH_LDAP_AND_LOCAL;
			}
			else
			{
				retVal = Constants.SUCCESS;
			}
			return retVal;
		}

		//This function is used to import the CA certificate of the directory server (PEM text)
		public void ImportLDAPCACertificate(string pemCertificate)
		{
			// Trim removes surrounding whitespace from the whole PEM, and TrimEnd strips a
			// trailing CR from each line, so both LF and CRLF input leave every line ending in
			// exactly one CRLF. SendDirInfo adds the login wrapper and throws on a non-zero
			// status.
			List<string> myPackage = new List<string>();
			myPackage.Add("<DIR_INFO MODE=\"write\">\r\n");
			myPackage.Add("<IMPORT_LDAP_CA_CERTIFICATE>\r\n");
			foreach (string line in pemCertificate.Trim().Split('\n'))
			{
				myPackage.Add(line.TrimEnd('\r') + "\r\n");
			}
			myPackage.Add("</IMPORT_LDAP_CA_CERTIFICATE>\r\n");
			myPackage.Add("</DIR_INFO>\r\n");
			SendDirInfo(myPackage);
		}

		//This function is used to start the directory tests of the management processor
		public void StartDirectoryTests(string adminDN, string adminPassword, string testUser, string testPassword)
		{
			// SecurityElement.Escape replaces XML-special characters with entities, so a password
			// such as a"b&c travels as a&quot;b&amp;c inside the attribute. The results are
			// fetched later through GetDirectoryTestResults.
			List<string> myPackage = new List<string>();
			myPackage.Add("<DIR_INFO MODE=\"write\">\r\n");
			myPackage.Add("<START_DIR_TEST>\r\n");
			myPackage.Add("<DIR_ADMIN_DISTINGUISHED_NAME VALUE=\"" + System.Security.SecurityElement.Escape(adminDN) + "\"/>\r\n");
			myPackage.Add("<DIR_ADMIN_PASSWORD VALUE=\"" + System.Security.SecurityElement.Escape(adminPassword) + "\"/>\r\n");
			myPackage.Add("<TEST_USER_NAME VALUE=\"" + System.Security.SecurityElement.Escape(testUser) + "\"/>\r\n");
			myPackage.Add("<TEST_USER_PASSWORD VALUE=\"" + System.Security.SecurityElement.Escape(testPassword) + "\"/>\r\n");
			myPackage.Add("</START_DIR_TEST>\r\n");
			myPackage.Add("</DIR_INFO>\r\n");
			SendDirInfo(myPackage);
		}

		//Returns name, result and notes of each directory test, or null while the tests are still running
		public List<string[]> GetDirectoryTestResults()
		{
			// Callers poll this method until it stops returning null. Singleline lets . cross line
			// breaks, and the lazy .*? stops at the first closing tag, so each DIR_TEST block is
			// read on its own. The leading < in each lookup ties it to an element start.
			// HtmlDecode reverses the entity escaping, and a missing NOTES value becomes an empty
			// string.
			List<string> myPackage = new List<string>();
			myPackage.Add("<DIR_INFO MODE=\"read\">\r\n");
			myPackage.Add("<GET_DIR_TEST_RESULTS/>\r\n");
			myPackage.Add("</DIR_INFO>\r\n");
			string res = SendDirInfo(myPackage);
			if ("Yes".Equals(GetXmlValue("IN_PROGRESS VALUE", res), StringComparison.OrdinalIgnoreCase))
			{
				return null;
			}
			List<string[]> tests = new List<string[]>();
			foreach (Match m in Regex.Matches(res, "<DIR_TEST>(?<1>.*?)</DIR_TEST>", RegexOptions.Singleline))
			{
				string test = m.Groups[1].Value;
				tests.Add(new string[] { WebUtility.HtmlDecode(GetXmlValue("<NAME VALUE", test)), WebUtility.HtmlDecode(GetXmlValue("<RESULT VALUE", test)), WebUtility.HtmlDecode(GetXmlValue("<NOTES VALUE", test) ?? "") });
			}
			return tests;
		}

		//Sends the DIR_INFO lines inside a login and returns the answer. A non-zero status throws with the device's message.
		private string SendDirInfo(List<string> myPackage)
		{
			// Inserts the RIBCL and LOGIN openings at the front of the caller's list and appends
			// the closings, so that list is changed, then sends everything on a fresh session.
			// Each line gets its own GetBytes array, so no 4096-byte limit applies here. One
			// decoder serves all reads, so a character split across two reads still decodes.
			myPackage.Insert(0, "<RIBCL VERSION=\"2.20\">\r\n");
			myPackage.Insert(1, "<LOGIN USER_LOGIN=\"" + this.loginName + "\" PASSWORD=\"" + this.password + "\">\r\n");
			myPackage.Add("</LOGIN>\r\n");
			myPackage.Add("</RIBCL>\r\n");
			int myPackageLength = 0;
			foreach (string line in myPackage)
			{
				myPackageLength += line.Length;
			}
			String[] strarrayReq = 
				{	"POST /ribcl HTTP/1.1\r\n" ,
					"HOST: " + "localhost.localdomain" + "\r\n",
					"Transfer_Encoding: chunked\r\n",
					"Content-length: " + myPackageLength.ToString() + "\r\n" ,
					"Connection: Close\r\n",
					"\r\n"};
			OpenTCPSession();
			ASCIIEncoding encoding = new ASCIIEncoding();
			foreach (String line in strarrayReq)
			{
				tcpSession.Write(encoding.GetBytes(line), 0, line.Length);
			}
			foreach (String chunk in myPackage)
			{
				tcpSession.Write(encoding.GetBytes(chunk), 0, chunk.Length);
				Trace.WriteLine("Sending ...\n " + MaskSecrets(chunk) + "\n");
			}
			Byte[] buffer = new Byte[4096];
			int bytesReceived;
			StringBuilder myCompleteMessage = new StringBuilder();
			Decoder utf8Decoder = Encoding.UTF8.GetDecoder();
			while ((bytesReceived = tcpSession.Read(buffer, 0, buffer.Length)) != 0)
			{
				Char[] chars = new Char[utf8Decoder.GetCharCount(buffer, 0, bytesReceived)];
				utf8Decoder.GetChars(buffer, 0, bytesReceived, chars, 0);
				myCompleteMessage.Append(chars);
			}
			string res = myCompleteMessage.ToString();
			Trace.WriteLine("Recieving ...\n " + res + "\n");
			// A reply with no STATUS at all throws. Every STATUS that is followed by a
			// single-quoted MESSAGE is checked, and the first non-zero one throws as "MESSAGE
			// (STATUS)", for example "X (0x0005)".
			if (GetXmlValue("STATUS", res) == null)
			{
				throw new Exception("No RIBCL answer from " + ipAddress + ".");
			}
			foreach (Match m in Regex.Matches(res, "STATUS\\s*=\\s*\"(?<1>[^\"]*)\"\\s*MESSAGE\\s*=\\s*'(?<2>[^']*)'"))
			{
				if (!m.Groups[1].Value.Equals("0x0000", StringComparison.OrdinalIgnoreCase))
				{
					throw new Exception(m.Groups[2].Value + " (" + m.Groups[1].Value + ")");
				}
			}
			return res;
		}

		/// <summary>
		/// Returns 325 plus the login and password lengths; for example, 5 and 8 characters give
		/// 338. GetVersion passes the result to sendiLOHeader, which declares it as the
		/// Content-length of its read script.
		/// </summary>
		private int getLengthVersionScript(String login, String pass)
		{
			int basicLength = 325;
			basicLength = basicLength + login.Length + pass.Length; //Length = Login name length + Password length
			return basicLength;
		}

		/// <summary>
		/// Sends one read script on a fresh session, asking for firmware version, network settings,
		/// licenses, FIPS state, directory configuration and TPM status. It gathers the reply until
		/// the device closes and parses it into the out strings. For type iLO 4 at firmware 2.53 or
		/// later, and for iLO 5, a second session asks for the LDAP CA certificate status. Parse
		/// errors and errors in the second request are swallowed, leaving the out values as far as
		/// they were filled.
		/// </summary>
		public void sendiLOHeader(int length, out string type, out string version, out string name, out string ldapSetup, out string domainName, out string kerSetup, out string tpmstatus, out string licenseType, out string ldap_ca_cert_status, out string fips_status)
		{
			type = "";
			version = "";
			name = "";
			ldapSetup = "";
			kerSetup = "";
			domainName = "";
			tpmstatus = "";
			licenseType = "";
			ldap_ca_cert_status = "N/A";
			fips_status = "N/A";

			String hostName = "Unknown";
			bool kerberosEnabled = false;
			String version_ilo3 = "1.20";
			String message = "";

			// A failed host-name lookup or connection is only written to the console. The failure
			// then surfaces at the first Write below, which the catch traces and rethrows.
			try
			{
				hostName = System.Net.Dns.GetHostName();
				OpenTCPSession();
			}
			catch
			{
				System.Console.WriteLine("Caught Exception");				
			}

			//Construct the header and Reponse CLP from the iLO
			String str = "";
			String[] strarrayReq = {"POST /ribcl HTTP/1.1\r\n" , 
										"HOST: " + hostName + "\r\n",
										"Transfer_Encoding: chunked\r\n",
										"Content-length: " + length + "\r\n",
										"Connection: Close\r\n\r\n"};
			String[] script = {"<RIBCL VERSION=\"2.20\">\r\n",
								"<LOGIN USER_LOGIN=\"" + this.loginName + "\" PASSWORD=\"" + this.password + "\">\r\n",
									"<RIB_INFO MODE=\"read\">\r\n",
										"<GET_FW_VERSION />\r\n",
										"<GET_NETWORK_SETTINGS />\r\n",
										"<GET_ALL_LICENSES />\r\n",
										"<GET_FIPS_STATUS />\r\n",
									"</RIB_INFO>\r\n",
									"<DIR_INFO MODE=\"read\">\r\n",
										"<GET_DIR_CONFIG/>\r\n",
									"</DIR_INFO>\r\n",
									"<SERVER_INFO MODE=\"read\">\r\n",
										"<GET_TPM_STATUS />\r\n",
									"</SERVER_INFO>\r\n",
								"</LOGIN>\r\n",
								"</RIBCL>\r\n\r\n"};
			
			//Declare and initialize the transmit and receive buffers.
			Byte[] buffer = new byte[4096];
			int bytesReceived = 0;

			try
			{
				//Send the request to the iLO and wait for response back.
				for (int i = 0; i < strarrayReq.Length; i++)
				{
					String data = strarrayReq[i];
					ASCIIEncoding encoder = new ASCIIEncoding();
					int byteCountTx = encoder.GetBytes(data, 0, data.Length, buffer, 0);
					tcpSession.Write(buffer, 0, byteCountTx);
					Trace.WriteLine("sendiLOHeader: Sending iLO header...\n " + Encoding.UTF8.GetString(buffer) + "\n");
				}
				for (int i = 0; i < script.Length; i++)
				{
					String data = script[i];
					ASCIIEncoding encoder = new ASCIIEncoding();
					int byteCountTx = encoder.GetBytes(data, 0, data.Length, buffer, 0);
					tcpSession.Write(buffer, 0, byteCountTx);
					Trace.WriteLine("sendiLOHeader: Sending script ...\n " + MaskSecrets(data) + "\n");
				}
				Trace.WriteLine("sendiLOHeader: Waiting for Read()");
				// Incoming message may be larger than the buffer size.

				int numberOfBytesRead = 0;
				String currentCompleteMessage = "";

				Decoder utf8Decoder = Encoding.UTF8.GetDecoder();
				// Each read is decoded on its own. When a read is longer than 7 characters, ends
				// in CRLF and has CR and LF at positions 3 and 4, its first 5 and last 2
				// characters are dropped. For example, a read of 1f4, CRLF, <RIBCL ...>, CRLF
				// loses the chunk-size line and the trailing CRLF. Reads of any other shape are
				// appended whole.
				do
				{
					StringBuilder myCompleteMessage = new StringBuilder();
					int headerLengthToRemove = 5; //"\n\r\n0\r\n"
					int footerLengthToRemove = 2; //"\r\n"
					Array.Clear(buffer, 0, buffer.Length);
					numberOfBytesRead = tcpSession.Read(buffer, 0, buffer.Length);
					if (numberOfBytesRead != 0)
					{
						//Offset the response header and local 2 character echoes from printing.
						int charLen = utf8Decoder.GetCharCount(buffer, 0, numberOfBytesRead);
						Char[] decodedChars = new Char[charLen];
						utf8Decoder.GetChars(buffer, 0, numberOfBytesRead, decodedChars, 0);
						myCompleteMessage.Append(decodedChars);
						Trace.WriteLine("sendiLOHeader: (Chunk response) length:" + charLen + "\n");
						Trace.WriteLine("sendiLOHeader: (Chunk response) Data:" + myCompleteMessage.ToString() + "\n");
						bytesReceived = bytesReceived + charLen;

						if ((charLen > (headerLengthToRemove+footerLengthToRemove)) && 
							(decodedChars[charLen - footerLengthToRemove] == '\r') && 
							(decodedChars[charLen - footerLengthToRemove + 1] == '\n') &&
							(decodedChars[headerLengthToRemove - 1] == '\n') &&
							(decodedChars[headerLengthToRemove - 2] == '\r'))
						{
							myCompleteMessage.Remove(charLen - footerLengthToRemove, footerLengthToRemove);
							myCompleteMessage.Remove(0, headerLengthToRemove);
							bytesReceived = bytesReceived - (headerLengthToRemove + footerLengthToRemove);
						}
						currentCompleteMessage = myCompleteMessage.ToString();
						str += currentCompleteMessage;
					}
				} while (numberOfBytesRead != 0);

			}
			catch (Exception ex)
			{
				Trace.WriteLine(str);
				Trace.WriteLine("sendiLOHeader: Send/Receive caught an exception ...\n");
				throw ex;
			}
			try
			{
				// If the first MESSAGE is the IPv6 refusal, version detection is skipped and that
				// text becomes the type. Parsing then continues with the remaining fields, while
				// version stays empty.
				message = GetResponseValue("MESSAGE", str);
				if (message != "RIBCL via IPv6 is not supported.")
				{
					version = GetXmlValue("FIRMWARE_VERSION", str);
					if (version == null) //Synergy has issues with XML Parsing, this is a work around
					{
						version = GetXmlValue("FIRMWARE VERSION", str);
					}
					Trace.WriteLine("sendiLOHeader: Version is " + version + ".");
					if (version != null)
					{
						// MANAGEMENT_PROCESSOR values iLO3, iLO4 and iLO5 are rewritten with a
						// space, the form the rest of the class compares against; any other value
						// becomes Unknown.
						type = GetXmlValue("MANAGEMENT_PROCESSOR", str);
						if (type == "iLO3")
						{
							type = "iLO 3";
						}
						else if (type == "iLO4")
						{
							type = "iLO 4";
						}
						else if (type == "iLO5")
						{
							type = "iLO 5";
						}
						else
						{
							type = "Unknown";
						}
					}
					else
					{
						// Without a firmware version the query was refused. Status 0x00FC reports
						// RIBCL Disabled and anything else reports Invalid Login. The method then
						// returns early, leaving the remaining out values as initialised.
						type = "Unknown";
						if (str.Contains("STATUS=\"0x00FC\""))
						{
							version = "RIBCL Disabled";
						}
						else
						{
							version = "Invalid Login";
						}
						kerSetup = "";
						return;
					}
				}
				else
				{
					type = "RIBCL via IPv6 is not supported";
				}
				Trace.WriteLine("sendiLOHeader: Type is " + type + ".");
				// DNS_NAME VALUE is tried first, then the bare name, and an empty string is used
				// when both are missing. The domain lookups start with <, so they match the
				// element rather than another attribute that ends in DOMAIN_NAME.
				name = GetXmlValue("DNS_NAME VALUE", str);
				if (name == null)
				{
					name = GetXmlValue("DNS_NAME", str);
					if (name == null)
					{
						name = "";
					}
				}
				domainName = GetXmlValue("<DOMAIN_NAME", str);
				
				//Synergy workaround for <domain_Name
				if (domainName == null)
				{
					domainName = GetXmlValue("<DOMAIN_NAME VALUE", str);
					if (domainName == null)
					{
						domainName = "";
					}
				}
				Trace.WriteLine("sendiLOHeader: DNS name is " + name + ".");

				//Synergy TPM workaround
				tpmstatus = GetXmlValue("<TPM_STATUS VALUE", str);
				// Without a TPM_STATUS value, the status comes from TPM_PRESENT and TPM_ENABLED:
				// Yes/Yes gives Present:Enabled, Yes/No gives Present:Disabled, and TPM_PRESENT No
				// gives Not Present. Any other combination gives Unknown.
				if (tpmstatus == null)
				{
					if (GetXmlValue("<TPM_PRESENT VALUE", str) == "Yes")
					{
						if (GetXmlValue("<TPM_ENABLED VALUE", str) == "Yes")
						{
							tpmstatus = "Present:Enabled";
						}
						else if (GetXmlValue("<TPM_ENABLED VALUE", str) == "No")
						{
							tpmstatus = "Present:Disabled";
						}
					}
					else if (GetXmlValue("<TPM_PRESENT VALUE", str) == "No")
					{
						tpmstatus = "Not Present";
					}

					if (tpmstatus == null)
					{
						tpmstatus = "Unknown";
					}
				}
				Trace.WriteLine("sendiLOHeader: TPM status " + tpmstatus + ".");

				try
				{
					// GetXmlValue returns null for a missing attribute instead of throwing, so in
					// that case fips_status and licenseType end up null.
					fips_status = GetXmlValue("FIPS_MODE VALUE", str);
				}
				catch (Exception)
				{
					fips_status = "Unknown";
				}
				Trace.WriteLine("FIPS_MODE " + fips_status + ".");

				try
				{
					licenseType = GetXmlValue("LICENSE_TYPE", str);
				}
				catch (Exception)
				{
					licenseType = "Unknown";
				}
				Trace.WriteLine("License Type " + licenseType + ".");

				// Authentication off gives LDAP Disabled. Authentication on gives the schema
				// label, which becomes Default Schema when DIR_ENABLE_GRP_ACCT is Y or Yes. No
				// attribute at all gives Unknown.
				String authEnabled = GetXmlValue("DIR_AUTHENTICATION_ENABLED VALUE", str);
				//Synergy re-try without VALUE
				if (authEnabled == null)
				{
					authEnabled = GetXmlValue("DIR_AUTHENTICATION_ENABLED", str);
				}
				if (authEnabled == null)
				{
					ldapSetup = "Unknown";
				}
				else if ((authEnabled.ToUpper() == "Y") || (authEnabled.ToUpper() == "YES"))
				{
					ldapSetup = "HPE Schema";
					String localaccount = GetXmlValue("DIR_ENABLE_GRP_ACCT VALUE", str);
					if ((localaccount != null) && ((localaccount.ToUpper() == "Y") || (localaccount.ToUpper() == "YES")))
					{
						ldapSetup = "Default Schema";
					}
				}
				else
				{
					ldapSetup = "LDAP Disabled";
				}

				Trace.WriteLine("sendiLOHeader: ldapSetup is " + ldapSetup + ".");

				if (version != "")
				{
					// Kerberos state is read for firmware 1.20 or later, or for types iLO 4 and
					// iLO 5. For example, type iLO 3 at version 1.10 gives Kerberos Unsupported.
					if (((Convert.ToSingle(version) >= Convert.ToSingle(version_ilo3)) || (type.Equals("iLO 4")) || (type.Equals("iLO 5"))))
					{
						String kerbEnabled = GetXmlValue("DIR_KERBEROS_ENABLED VALUE", str);
						if (kerbEnabled == null)
						{
							kerSetup = "Unknown";
						}
						else if ((kerbEnabled.ToUpper() == "Y") || (kerbEnabled.ToUpper() == "YES"))
						{
							kerSetup = "Kerberos Enabled";
						}
						else
						{
							kerSetup = "Kerberos Disabled";
						}
					}
					else
					{
						kerSetup = "Kerberos Unsupported";
					}
				}
				else
				{
					kerSetup = "Unknown";
				}

				str = String.Empty;

				// The CA-certificate query needs type iLO 4 with a version of at least 2.53,
				// parsed with the invariant culture, or type iLO 5. str was emptied just before,
				// so it collects only this reply.
				if (type != "Unknown")
				{
					if ((type == "iLO 4" && (float.Parse(version, CultureInfo.InvariantCulture) >= 2.53f)) || type == "iLO 5")
					{
						OpenTCPSession();
						List<String> ldapGetCaCertRequest = new List<String>();
						ldapGetCaCertRequest.Add("<RIBCL VERSION=\"2.0\">\r\n");
						ldapGetCaCertRequest.Add("<LOGIN USER_LOGIN=\"" + this.loginName + "\" PASSWORD=\"" + this.password + "\">\r\n");
						ldapGetCaCertRequest.Add("<DIR_INFO MODE=\"read\">\r\n");
						ldapGetCaCertRequest.Add("<GET_LDAP_CA_CERTIFICATE_STATUS/>\r\n");
						ldapGetCaCertRequest.Add("</DIR_INFO>\r\n");
						ldapGetCaCertRequest.Add("</LOGIN>\r\n");
						ldapGetCaCertRequest.Add("</RIBCL>\r\n\r\n");

						int myPackageLength = 0;

						foreach (string line in ldapGetCaCertRequest)
						{
							myPackageLength += line.Length;
						}
						// Here Content-length is computed from the request lines themselves,
						// unlike the first request, which uses the caller's length.
						String[] ldapCertHeader = 
							{	"POST /ribcl HTTP/1.1\r\n" ,
								"HOST: " + hostName + "\r\n",
								"Transfer_Encoding: chunked\r\n",
								"Content-length: " + myPackageLength.ToString() + "\r\n" ,
								"Connection: Close\r\n\r\n"};

						//Declare and initialize the transmit and receive buffers.
						buffer = new byte[4096];
						bytesReceived = 0;

						try
						{
							//Send the request to the iLO and wait for response back.
							for (int i = 0; i < ldapCertHeader.Length; i++)
							{
								String data = ldapCertHeader[i];
								ASCIIEncoding encoder = new ASCIIEncoding();
								int byteCountTx = encoder.GetBytes(data, 0, data.Length, buffer, 0);
								tcpSession.Write(buffer, 0, byteCountTx);
								Trace.WriteLine("Sending GET_LDAP_CA_CERTIFICATE_STATUS header...\n " + buffer + "\n");
							}

							for (int i = 0; i < ldapGetCaCertRequest.Count; i++)
							{
								String data = ldapGetCaCertRequest[i];
								ASCIIEncoding encoder = new ASCIIEncoding();
								int byteCountTx = encoder.GetBytes(data, 0, data.Length, buffer, 0);
								tcpSession.Write(buffer, 0, byteCountTx);
								Trace.WriteLine("Sending GET_LDAP_CA_CERTIFICATE_STATUS script ...\n " + buffer + "\n");
							}

							Trace.WriteLine("Waiting for Read - GET_LDAP_CA_CERTIFICATE_STATUS ()");
							// Incoming message may be larger than the buffer size.

							int numberOfBytesRead = 0;
							String currentCompleteMessage = "";

							Decoder utf8Decoder = Encoding.UTF8.GetDecoder();
							do
							{
								StringBuilder myCompleteMessage = new StringBuilder();
								int headerLengthToRemove = 5; //"\n\r\n0\r\n"
								int footerLengthToRemove = 2; //"\r\n"
								Array.Clear(buffer, 0, buffer.Length);
								numberOfBytesRead = tcpSession.Read(buffer, 0, buffer.Length);
								if (numberOfBytesRead != 0)
								{
									//Offset the response header and local 2 character echoes from printing.
									int charLen = utf8Decoder.GetCharCount(buffer, 0, numberOfBytesRead);
									Char[] decodedChars = new Char[charLen];
									utf8Decoder.GetChars(buffer, 0, numberOfBytesRead, decodedChars, 0);
									myCompleteMessage.Append(decodedChars);
									Trace.WriteLine("RunTestsOnIndividualiLO: (Chunk response) Length:" + charLen + "\n");
									Trace.WriteLine("RunTestsOnIndividualiLO: (Chunk response) Data  :" + myCompleteMessage.ToString() + "\n");

									bytesReceived = bytesReceived + charLen;

									if ((charLen > (headerLengthToRemove + footerLengthToRemove)) &&
										(decodedChars[charLen - footerLengthToRemove] == '\r') &&
										(decodedChars[charLen - footerLengthToRemove + 1] == '\n') &&
										(decodedChars[headerLengthToRemove - 1] == '\n') &&
										(decodedChars[headerLengthToRemove - 2] == '\r'))
									{
										myCompleteMessage.Remove(charLen - footerLengthToRemove, footerLengthToRemove);
										myCompleteMessage.Remove(0, headerLengthToRemove);
										bytesReceived = bytesReceived - (headerLengthToRemove + footerLengthToRemove);
									}

									currentCompleteMessage = myCompleteMessage.ToString();
									str += currentCompleteMessage;
								}
							} while (numberOfBytesRead != 0);

							// The socket closes once the reply is complete, and finally closes
							// both objects again whatever happened. An exception in this block is
							// only traced, so ldap_ca_cert_status keeps N/A or the value it had
							// already been given.
							tcpClient.Close();

							//Parse the received LDAP_CA_CERTIFICATE_STATUS string
							ldap_ca_cert_status = GetXmlValue("LDAP_CA_CERTIFICATE_STATUS VALUE", str);
							Trace.WriteLine("LDAP_CA_CERTIFICATE_STATUS VALUE = " + ldap_ca_cert_status);
						}
						catch (Exception ex)
						{
							Trace.WriteLine(str);
							Trace.WriteLine(ex.Message);
							Trace.WriteLine(ex.StackTrace);
						}
						finally
						{
							if (tcpClient != null)
							{
								tcpClient.Close();
							}
							if (tcpSession != null)
							{
								tcpSession.Close();
							}
						}
					}
				}
			}
			catch {}


			Trace.WriteLine("sendiLOHeader: Kerberos Support: " + kerberosEnabled);

		} //sendiLOHeader()

		/// <summary>
		/// Computes the script length and runs sendiLOHeader only when the constructor's probe
		/// succeeded. Otherwise every out value keeps the defaults set here, including licenseType
		/// N/A, whereas sendiLOHeader starts licenseType as an empty string.
		/// </summary>
		public void GetVersion(out string type, out string version, out string name, out string ldapSetup, out string domainName, out string kerSetup, out string tpmstatus, out string licenseType, out string ldap_ca_cert_status, out string fips_status)
		{
			type = "";
			version = "";
			name = "";
			ldapSetup = "";
			kerSetup = "";
			domainName = "";
			tpmstatus = "";
			licenseType = "N/A";
			ldap_ca_cert_status = "N/A";
			fips_status = "N/A";

			int scriptLength = this.getLengthVersionScript(this.loginName, this.password);
			//Query the device only if it answered as an iLO
			if (this.iLODevice)
			{
				sendiLOHeader(scriptLength, out type, out version, out name, out ldapSetup, out domainName, out kerSetup, out tpmstatus, out licenseType, out ldap_ca_cert_status, out fips_status);
			}
		}

		private string createKeytab_base64(string realm, string hostAndDomain, string mpType)
		{
			string ktpassLocation = "";
			// The program is looked up first in the system directory, then under Support Tools in
			// Program Files, then in Program Files (x86). The temporary keytab is also written to
			// the system directory and deleted after it is read.
			string outputKeytab = System.Environment.SystemDirectory + "\\tmp.keytab";
			if (System.IO.File.Exists(System.Environment.SystemDirectory + "\\ktpass.exe"))
			{
				ktpassLocation = System.Environment.SystemDirectory + "\\ktpass.exe";
			}
			else if (System.IO.File.Exists(System.Environment.GetEnvironmentVariable("ProgramFiles") + "\\Support Tools\\ktpass.exe"))
			{
				ktpassLocation = System.Environment.GetEnvironmentVariable("ProgramFiles") + "\\Support Tools\\ktpass.exe";
			}
			else if (System.IO.File.Exists(System.Environment.GetEnvironmentVariable("ProgramFiles(x86)") + "\\Support Tools\\ktpass.exe"))
			{
				ktpassLocation = System.Environment.GetEnvironmentVariable("ProgramFiles(x86)") + "\\Support Tools\\ktpass.exe";
			}

			try
			{
				int separator = hostAndDomain.IndexOf(";");
				string domain = hostAndDomain.Substring(separator + 1);
				string hostStr = hostAndDomain.Substring(0, separator);
				string encryptionType;
				// AES256-SHA1 is chosen for type iLO 5, or when fips_status equals enabled in any
				// letter case; otherwise RC4-HMAC-NT is used.
				if (((mpType == "iLO 5")) || (fips_status != null && fips_status.ToLower() == "enabled"))
				{
					encryptionType = " -crypto AES256-SHA1 ";
				}
				else
				{
					encryptionType = " -crypto RC4-HMAC-NT ";
				}
                string ktpassCommand = " -out " + outputKeytab +
                    " -ptype KRB5_NT_SRV_HST "+
                    " -mapuser " + this.ObjectName + "$@" + domain + encryptionType +
                    " -princ HTTP/" + hostStr.ToLower() + "@" + realm + 
                    " +rndpass +answer";

				ProcessStartInfo psi = new ProcessStartInfo(ktpassLocation, ktpassCommand)
				{
					RedirectStandardOutput = true,
					RedirectStandardError = true,
					UseShellExecute = false,
					CreateNoWindow = true,
				};
				Process proc = new Process();
				proc.StartInfo = psi;
				proc.Start();
				// Both output streams are read only after the process exits and their text is
				// discarded; only ExitCode decides success.
				proc.WaitForExit();
				proc.StandardOutput.ReadToEnd();
				proc.StandardError.ReadToEnd();

				if (proc.ExitCode == 0)
				{
					FileStream fs = new FileStream(outputKeytab, FileMode.Open, FileAccess.Read);
					byte[] keytabBytes = new byte[fs.Length];
					fs.Read(keytabBytes, 0, Convert.ToInt32(fs.Length));
					fs.Close();
					string keytab_base64 = System.Convert.ToBase64String(
						  keytabBytes , 0, keytabBytes.Length, Base64FormattingOptions.None);

					if (File.Exists(outputKeytab))
					{
						try
						{
							// A failed delete is only printed, and the keytab text is still
							// returned.
							File.Delete(outputKeytab);
						}
						catch (System.IO.IOException e)
						{
							System.Console.WriteLine(e.Message);
						}
					}
					return keytab_base64;
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine("Failed to run Ktpass " + System.Environment.NewLine + e.Message);
			}
			return null;
		}
	}
}
