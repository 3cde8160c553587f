// Stand-in for the management processors (iLO 3, 4 and 5) that this project's wizard talks to, for its tests only.
// One process serves every device of a device file (format: see devices.txt) on the device's own address, port 443,
// over TLS with a self-signed certificate made at start. Each device answers RIBCL from its own state (firmware,
// network names, TPM, licence, FIPS, directory and Kerberos settings, LDAP CA certificate, directory tests), takes
// firmware uploads and logs each request to stdout.
// Start: dotnet run --project stubs/DeviceStub -- stubs/DeviceStub/devices.txt   (arguments: device files or device lines)
using System.Globalization;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

// Reads device lines from each argument, or from devices.txt beside the program when there are
// none: an argument holding a semicolon is itself a device line, and blank lines and lines
// starting with # are skipped. One RSA key and certificate serve every listener; each device gets
// its own thread that accepts connections on its address and hands each one to Device.Serve on the
// thread pool. Serve reads one HTTP request and answers it with Connection: close, so a client
// needs a new connection per request. State that a later request depends on, such as the uploaded
// image with its cookie token for the flash command, or the running directory tests, is kept per
// device and set under a lock on the device.
var devices = new List<Device>();
foreach (var arg in args.Length > 0 ? args : new[] { Path.Combine(AppContext.BaseDirectory, "devices.txt") })
	foreach (var line in arg.Contains(';') ? new[] { arg } : File.ReadAllLines(arg))
		if (line.Trim().Length > 0 && !line.TrimStart().StartsWith('#'))
			devices.Add(new Device(line.Split(';').Select(f => f.Trim()).ToArray()));

using var rsa = RSA.Create(2048);
var cert = new CertificateRequest("CN=Management processor stand-in", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
	.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));

foreach (var d in devices)
{
	var listener = new TcpListener(IPAddress.Parse(d.Address), 443);
	listener.Start();
	Console.WriteLine($"{d.Address}: {d.Type} {d.Firmware} {d.DnsName}.{d.Domain}, login {d.Login}");
	new Thread(() => { while (true) { var c = listener.AcceptTcpClient(); ThreadPool.QueueUserWorkItem(_ => d.Serve(c, cert)); } }).Start();
}

class Device
{
	public string Address, Login, Password, Type, Firmware, DnsName, Domain, Tpm, Licence, Fips;
	Dictionary<string, string> dir = new();		// DIR_* settings as last written
	X509Certificate2 caCert;
	string flashToken;
	byte[] flashImage;
	bool tpmAck;
	DateTime testStart;
	Task<List<string[]>> tests;
	static readonly string[] TestNames = { "Directory Authentication", "Directory Server DNS Name", "Connect to Directory Server",
		"Connect using SSL", "Certificate of Directory Server", "Directory Administrator Login", "User Authentication" };
	static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

	public Device(string[] f)
	{
		(Address, Login, Password, Type, Firmware, DnsName, Domain, Tpm, Licence, Fips) = (f[0], f[1], f[2], f[3], f[4], f[5], f[6], f[7].ToLowerInvariant(), f[8], f[9]);
		var defaults = "AUTHENTICATION_ENABLED=No LOCAL_USER_ACCT=Yes SERVER_ADDRESS= SERVER_PORT=636 OBJECT_DN= ENABLE_GRP_ACCT=No"
			+ (AtLeast(2.53) ? " GENERIC_LDAP_ENABLED=No" : "") + " KERBEROS_ENABLED=No KERBEROS_REALM= KERBEROS_KDC_ADDRESS= KERBEROS_KDC_PORT=88";
		foreach (var kv in defaults.Split(' ').Concat(Enumerable.Range(1, 15).Select(i => $"USER_CONTEXT_{i}="))
			.Concat(Enumerable.Range(1, 6).SelectMany(i => new[] { $"GRPACCT{i}_NAME=", $"GRPACCT{i}_PRIV=", $"GRPACCT{i}_SID=" })))
			dir["DIR_" + kv.Split('=')[0]] = kv.Split('=')[1];
		foreach (var kv in f.Skip(10))
			dir[kv.Split('=', 2)[0].ToUpperInvariant()] = kv.Split('=', 2)[1];
	}

	double Fw => double.Parse(Firmware, Inv);
	bool AtLeast(double ilo4) => Type == "iLO 5" || Type == "iLO 4" && Fw >= ilo4;
	static bool Yes(string v) => v.Equals("Y", StringComparison.OrdinalIgnoreCase) || v.Equals("Yes", StringComparison.OrdinalIgnoreCase);
	static string X(string s) => SecurityElement.Escape(s);
	static string Attr(XElement e, string name) => e.Attributes().FirstOrDefault(a => a.Name.LocalName.Equals(name, StringComparison.OrdinalIgnoreCase))?.Value;

	public void Serve(TcpClient client, X509Certificate2 cert)
	{
		string reqLine = "(TLS)";
		try
		{
			using var c = client;
			c.ReceiveTimeout = c.SendTimeout = 30000;
			using var s = new SslStream(c.GetStream());
			s.AuthenticateAsServer(cert);
			var m = new MemoryStream();
			string Text() => Encoding.Latin1.GetString(m.GetBuffer(), 0, (int)m.Length);
			while (!Text().Contains("\r\n\r\n") && More(s, m)) ;
			string head = Text();
			int he = head.IndexOf("\r\n\r\n") + 4;
			head = head[..he];
			reqLine = head[..head.IndexOf('\r')];
			string Header(string n) => Regex.Match(head, "^" + n + @":[ \t]*(.*?)\r?$", RegexOptions.Multiline | RegexOptions.IgnoreCase).Groups[1].Value;
			if (reqLine.StartsWith("POST /ribcl"))
			{
				while (!Text().Contains("</RIBCL>") && More(s, m)) ;
				var (answer, summary) = Ribcl(Text()[he..], Header("Cookie"));
				Console.WriteLine($"{DateTime.Now:HH:mm:ss} {Address} {reqLine}: {summary}");
				Reply(s, "200 OK", "text/xml", "", answer);
			}
			else if (reqLine.StartsWith("POST /cgi-bin/uploadRibclFiles"))
			{
				int.TryParse(Header("Content-Length"), out int len);
				string end = "\r\n--" + Regex.Match(Header("Content-Type"), "boundary=\"?([^\";]+)").Groups[1].Value;
				string Tail() => Encoding.Latin1.GetString(m.GetBuffer(), (int)Math.Max(he, m.Length - 256), (int)Math.Min(256, m.Length - he));
				while (m.Length < he + len && !Tail().Contains(end + "--") && More(s, m)) ;
				string t = Text();
				int a = t.IndexOf("name=\"fwimgfile\"", he), b = a < 0 ? -1 : t.IndexOf("\r\n\r\n", a) + 4, e = t.LastIndexOf(end);
				Console.WriteLine($"{DateTime.Now:HH:mm:ss} {Address} {reqLine}: {(b > 0 && e >= b ? e - b : 0)} bytes of image");
				if (a < 0 || b < 4 || e < b)
				{
					Reply(s, "400 Bad Request", "text/html", "", "<html><body>No firmware image in the upload.</body></html>\r\n");
					return;
				}
				string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(33));
				lock (this)
					(flashImage, flashToken) = (m.GetBuffer()[b..e], token);
				Reply(s, "200 OK", "text/html", $"Set-Cookie: RibclFlash={token}; path=/\r\n", "<html><body>Upload complete.</body></html>\r\n");
			}
			else if (reqLine.StartsWith("GET "))
			{
				Console.WriteLine($"{DateTime.Now:HH:mm:ss} {Address} {reqLine}");
				// Every GET path gets this one summary page built from the device line, whereas a
				// real management processor serves its web interface there.
				Reply(s, "200 OK", "text/html", "", $"<html><head><title>{Type} {X(DnsName)}</title></head><body><h1>{Type} {X(DnsName)}.{X(Domain)}</h1>"
					+ $"<p>Firmware {Firmware}, licence {X(Licence)}, TPM {Tpm}, FIPS {Fips}</p></body></html>\r\n");
			}
			else
			{
				Console.WriteLine($"{DateTime.Now:HH:mm:ss} {Address} {reqLine}: not implemented");
				Reply(s, "501 Not Implemented", "text/html", "", "<html><body>Not Implemented</body></html>\r\n");
			}
		}
		catch (Exception e) when (e is not IOException)
		{
			Console.WriteLine($"{DateTime.Now:HH:mm:ss} {Address} {reqLine}: {e.GetBaseException().Message}");
		}
		catch (IOException)
		{
		}
	}

	static bool More(Stream s, MemoryStream m)
	{
		var b = new byte[65536];
		int n = s.Read(b);
		m.Write(b, 0, n);
		return n > 0;
	}

	// Chunked answer. Each chunk (at most 4000 bytes, cut after a line end, size in three hex digits) goes out in a
	// record of its own, so a reader gets a whole chunk per read and can strip its size line and closing CRLF.
	static void Reply(SslStream s, string status, string type, string extra, string body)
	{
		s.Write(Encoding.Latin1.GetBytes($"HTTP/1.1 {status}\r\n{extra}Content-Type: {type}\r\nTransfer-Encoding: chunked\r\nConnection: close\r\n\r\n"));
		for (int i = 0, n; i < body.Length; i += n)
		{
			n = body.Length - i <= 4000 ? body.Length - i : body.LastIndexOf('\n', i + 3999, 4000) - i + 1;
			if (n <= 0)
				n = 4000;
			s.Write(Encoding.Latin1.GetBytes($"{n:x3}\r\n{body.Substring(i, n)}\r\n"));
		}
		s.Write("0\r\n\r\n"u8);
		s.ShutdownAsync().GetAwaiter().GetResult();
	}

	static string Doc(string status, string message, string data) =>
		$"<?xml version=\"1.0\"?>\r\n<RIBCL VERSION=\"2.23\">\r\n<RESPONSE\r\n    STATUS=\"{status}\"\r\n    MESSAGE='{X(message)}'\r\n     />\r\n{data}</RIBCL>\r\n";

	(string answer, string summary) Ribcl(string body, string cookie)
	{
		XElement root;
		try
		{
			body = body[body.IndexOf('<')..(body.IndexOf("</RIBCL>") + 8)];
			root = XElement.Parse(Regex.Replace(body, @"&(?!(amp|lt|gt|quot|apos|#\d+);)", "&amp;"));
		}
		catch (Exception e)
		{
			return (Doc("0x0001", "Syntax error: " + e.Message, ""), "syntax error");
		}
		var login = root.Elements().FirstOrDefault(e => e.Name.LocalName == "LOGIN");
		if (login == null)
			return (Doc("0x0000", "No error", ""), "no login");
		if (Attr(login, "USER_LOGIN") != Login || Attr(login, "PASSWORD") != Password)
			return (Doc("0x005F", "Login failed.", ""), $"login {Attr(login, "USER_LOGIN")} failed");
		var answer = new StringBuilder();
		var summary = new List<string>();
		lock (this)
		{
			tpmAck = false;
			foreach (var block in login.Elements())
				foreach (var cmd in block.Elements())
				{
					var (status, message, data) = Command(block.Name.LocalName + "/" + cmd.Name.LocalName, "write".Equals(Attr(block, "MODE"), StringComparison.OrdinalIgnoreCase), cmd, cookie);
					answer.Append(Doc(status, message, data == "" ? "" : data + "\r\n"));
					summary.Add(cmd.Name.LocalName + (status == "0x0000" ? "" : $" {status} {message}"));
					if (status != "0x0000")		// a device stops at the first failing command
						return (answer.ToString(), string.Join(", ", summary));
				}
		}
		return (answer.Length > 0 ? answer.ToString() : Doc("0x0000", "No error", ""), string.Join(", ", summary));
	}

	(string, string, string) Command(string name, bool write, XElement c, string cookie)
	{
		(string, string, string) Ok(string data) => ("0x0000", "No error", data);
		var unsupported = ("0x003C", $"{c.Name.LocalName} is not supported on {Type} firmware {Firmware}.", "");
		if (!write && Regex.IsMatch(name, "/(MOD_DIR_CONFIG|IMPORT_LDAP_CA_CERTIFICATE|START_DIR_TEST|TPM_ENABLED|UPDATE_RIB_FIRMWARE)$"))
			return ("0x003C", $"{c.Name.LocalName} needs MODE=\"write\".", "");
		switch (name)
		{
			case "RIB_INFO/GET_FW_VERSION":
				return Ok($"<GET_FW_VERSION FIRMWARE_VERSION=\"{Firmware}\" MANAGEMENT_PROCESSOR=\"{Type.Replace(" ", "")}\" LICENSE_TYPE=\"{X(Licence)}\"/>");
			case "RIB_INFO/GET_NETWORK_SETTINGS":
				return Ok($"<GET_NETWORK_SETTINGS>\r\n<IP_ADDRESS VALUE=\"{Address}\"/>\r\n<DNS_NAME VALUE=\"{X(DnsName)}\"/>\r\n<DOMAIN_NAME VALUE=\"{X(Domain)}\"/>\r\n</GET_NETWORK_SETTINGS>");
			case "RIB_INFO/GET_ALL_LICENSES":
				return Ok($"<GET_ALL_LICENSES>\r\n<LICENSE>\r\n<LICENSE_TYPE VALUE=\"{X(Licence)}\"/>\r\n</LICENSE>\r\n</GET_ALL_LICENSES>");
			case "RIB_INFO/GET_FIPS_STATUS":
				return Ok($"<GET_FIPS_STATUS>\r\n<FIPS_MODE VALUE=\"{X(Fips)}\"/>\r\n</GET_FIPS_STATUS>");
			case "SERVER_INFO/GET_TPM_STATUS":
				return Ok($"<TPM_STATUS>\r\n<TPM_SUPPORT VALUE=\"Yes\"/>\r\n<TPM_PRESENT VALUE=\"{(Tpm == "absent" ? "No" : "Yes")}\"/>\r\n<TPM_ENABLED VALUE=\"{(Tpm == "enabled" ? "Yes" : "No")}\"/>\r\n</TPM_STATUS>");
			case "RIB_INFO/TPM_ENABLED":
				tpmAck = Yes(Attr(c, "VALUE") ?? "");
				return Ok("");
			case "RIB_INFO/UPDATE_RIB_FIRMWARE":
				// the client sends back the first 51 characters of the cookie value (it cuts its Cookie line to 70)
				string token = Regex.Match(cookie, "RibclFlash=(\\w+)").Groups[1].Value;
				if (flashImage == null || token.Length < 32 || !flashToken.StartsWith(token, StringComparison.Ordinal))
					return ("0x0016", "No firmware image has been uploaded in this session.", "");
				if (Attr(c, "IMAGE_LENGTH") != flashImage.Length.ToString())
					return ("0x0017", $"IMAGE_LENGTH {Attr(c, "IMAGE_LENGTH")} does not match the uploaded image ({flashImage.Length} bytes).", "");
				// The image is only searched as text for a TYPE= and a VERSION= mark, and nothing
				// is flashed: without a VERSION mark the firmware number just rises by 0.01 (2.53
				// becomes 2.54), and the stub goes on answering at once, whereas a real processor
				// checks the image, writes it and restarts.
				string image = Encoding.Latin1.GetString(flashImage);
				var imageType = Regex.Match(image, @"TYPE=(iLO \d)");
				if (imageType.Success && imageType.Groups[1].Value != Type)
					return ("0x0017", $"The image is for {imageType.Groups[1].Value}, this is {Type}.", "");
				if (Tpm == "enabled" && !tpmAck)
					return ("0x005B", "CAUTION: A Trusted Platform Module is installed and enabled in this system. Updating the firmware"
						+ " may need the TPM recovery key at the next boot. Set TPM_ENABLED to Yes to flash anyway.", "");
				var version = Regex.Match(image, @"VERSION=(\d+\.\d+)");
				Firmware = version.Success ? version.Groups[1].Value : (Fw + 0.01).ToString("0.00", Inv);
				flashImage = null;
				flashToken = null;
				return ("0x0000", $"Firmware flash completed successfully. Firmware is now {Firmware}; the processor resets.", "");
			case "DIR_INFO/GET_DIR_CONFIG":
				return Ok("<GET_DIR_CONFIG>\r\n" + string.Concat(dir.Where(k => !k.Key.Contains("PASSWORD") && !k.Key.Contains("KEYTAB"))
					.Select(k => $"<{k.Key} VALUE=\"{X(k.Value)}\"/>\r\n")) + "</GET_DIR_CONFIG>");
			case "DIR_INFO/MOD_DIR_CONFIG":
				var next = new Dictionary<string, string>(dir);
				var groups = new List<string>();
				foreach (var e in c.Elements())
				{
					string k = e.Name.LocalName.ToUpperInvariant();
					if (!k.StartsWith("DIR_"))
						return ("0x003C", $"{k} is not a directory setting.", "");
					if (k == "DIR_GENERIC_LDAP_ENABLED" && !AtLeast(2.53) || k.StartsWith("DIR_KERBEROS") && Type == "iLO 3" && Fw < 1.20)
						return ("0x003C", $"{k} is not supported on {Type} firmware {Firmware}.", "");
					next[k] = Attr(e, "VALUE") ?? "";
					if (k == "DIR_KERBEROS_KEYTAB")
					{
						next[k] = Regex.Replace(e.Value, @"-----[A-Z ]+-----|\s", "");
						byte[] keytab = null;
						try { keytab = Convert.FromBase64String(next[k]); } catch (FormatException) { }
						if (keytab == null || keytab.Length < 2 || keytab[0] != 5)
							return ("0x0040", "The keytab is not valid.", "");
					}
					if (Regex.IsMatch(k, "^DIR_GRPACCT\\d_NAME$") && next[k] != "")
						groups.Add(next[k].ToUpperInvariant());
				}
				if (groups.Distinct().Count() < groups.Count)
					return ("0x0055", "Duplicate group name.", "");
				if (!Yes(next["DIR_LOCAL_USER_ACCT"]) && !Yes(next["DIR_AUTHENTICATION_ENABLED"]) && !Yes(next["DIR_KERBEROS_ENABLED"]))
					return ("0x0034", "Local user accounts cannot be disabled while directory and Kerberos log-in are disabled.", "");
				dir = next;
				return Ok("");
			case "DIR_INFO/GET_LDAP_CA_CERTIFICATE_STATUS":
				if (!AtLeast(2.53))
					return unsupported;
				return Ok($"<LDAP_CA_CERTIFICATE_STATUS VALUE=\"{(caCert == null ? "Not Installed" : "Installed")}\"/>"
					+ (caCert == null ? "" : $"\r\n<LDAP_CA_CERTIFICATE_SUBJECT VALUE=\"{X(caCert.Subject)}\"/>\r\n<LDAP_CA_CERTIFICATE_VALID_UNTIL VALUE=\"{caCert.NotAfter:yyyy-MM-dd}\"/>"));
			case "DIR_INFO/IMPORT_LDAP_CA_CERTIFICATE":
				if (!AtLeast(2.53))
					return unsupported;
				try
				{
					caCert = X509Certificate2.CreateFromPem(c.Value.Trim());
				}
				catch (Exception e)
				{
					return ("0x0040", "The certificate is not valid: " + e.Message, "");
				}
				return Ok("");
			case "DIR_INFO/START_DIR_TEST":
				if (!AtLeast(2.40))
					return unsupported;
				if (tests != null && !tests.IsCompleted)
					return ("0x0040", "The directory tests are already running.", "");
				var p = c.Elements().ToDictionary(e => e.Name.LocalName.ToUpperInvariant(), e => Attr(e, "VALUE") ?? "");
				var (settings, ca) = (dir, caCert);
				testStart = DateTime.Now;
				tests = Task.Run(() => RunTests(settings, ca, p.GetValueOrDefault("DIR_ADMIN_DISTINGUISHED_NAME", ""), p.GetValueOrDefault("DIR_ADMIN_PASSWORD", ""),
					p.GetValueOrDefault("TEST_USER_NAME", ""), p.GetValueOrDefault("TEST_USER_PASSWORD", "")));
				return Ok("");
			case "DIR_INFO/GET_DIR_TEST_RESULTS":
				if (!AtLeast(2.40))
					return unsupported;
				if (tests != null && (!tests.IsCompleted || DateTime.Now - testStart < TimeSpan.FromSeconds(1)))
					return Ok("<GET_DIR_TEST_RESULTS>\r\n<IN_PROGRESS VALUE=\"Yes\"/>\r\n</GET_DIR_TEST_RESULTS>");
				return Ok("<GET_DIR_TEST_RESULTS>\r\n" + string.Concat((tests?.Result ?? TestNames.Select(n => new[] { n, "Not Run", "The tests have not been started." }).ToList())
					.Select(t => $"<DIR_TEST>\r\n<NAME VALUE=\"{X(t[0])}\"/>\r\n<RESULT VALUE=\"{t[1]}\"/>\r\n<NOTES VALUE=\"{X(t[2])}\"/>\r\n</DIR_TEST>\r\n")) + "</GET_DIR_TEST_RESULTS>");
			// Only the commands above are known here; any other RIBCL command fails with 0x003C,
			// while real firmware supports many more.
			default:
				return ("0x003C", $"{c.Name.LocalName} is not supported in {name.Split('/')[0]} on this device.", "");
		}
	}

	// Directory tests from the settings when they were started: each test runs only if the one before passed.
	static List<string[]> RunTests(Dictionary<string, string> d, X509Certificate2 ca, string adminDn, string adminPassword, string user, string userPassword)
	{
		var r = new List<string[]>();
		void Add(string result, string notes) => r.Add(new[] { TestNames[r.Count], result, notes });
		Add(Yes(d["DIR_AUTHENTICATION_ENABLED"]) ? "Passed" : "Warning", "Directory authentication is " + (Yes(d["DIR_AUTHENTICATION_ENABLED"]) ? "enabled." : "disabled."));
		string host = d["DIR_SERVER_ADDRESS"];
		int.TryParse(d["DIR_SERVER_PORT"], out int port);
		try
		{
			if (host == "")
				throw new Exception("No directory server address is set.");
			Add("Passed", host + " is " + string.Join(", ", Dns.GetHostAddresses(host).Select(a => a.ToString())) + ".");
			using var tcp = new TcpClient { ReceiveTimeout = 3000, SendTimeout = 3000 };
			if (!tcp.ConnectAsync(host, port).Wait(2000))
				throw new Exception($"No answer from {host}:{port}.");
			Add("Passed", $"Connected to {host}:{port}.");
			X509Certificate2 server = null;
			using var ssl = new SslStream(tcp.GetStream(), false, (_, sc, _, _) => { server = new X509Certificate2(sc); return true; });
			ssl.AuthenticateAsClient(host);
			Add("Passed", $"{ssl.SslProtocol} to {host}:{port}, server certificate {server.Subject}.");
			if (ca == null)
				Add("Warning", "No LDAP CA certificate is imported; the server certificate was not checked.");
			else
			{
				using var chain = new X509Chain();
				chain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
				chain.ChainPolicy.CustomTrustStore.Add(ca);
				chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
				if (!chain.Build(server))
					throw new Exception($"{server.Subject} does not chain to {ca.Subject}: " + string.Join(" ", chain.ChainStatus.Select(s => s.StatusInformation.Trim())));
				Add("Passed", $"{server.Subject} is issued under {ca.Subject}.");
			}
			foreach (var (dn, password) in new[] { (adminDn, adminPassword), (user, userPassword) })
			{
				int code = dn == "" ? -1 : Bind(ssl, r.Count, dn, password);
				Add(code == 0 ? "Passed" : dn == "" ? "Not Run" : "Failed", code == 0 ? $"{dn} logged in." : dn == "" ? "No name given." : $"{dn} could not log in (LDAP result {code}).");
			}
		}
		catch (Exception e)
		{
			Add("Failed", e.GetBaseException().Message);
		}
		while (r.Count < TestNames.Length)
			Add("Not Run", "An earlier test failed.");
		return r;
	}

	// LDAP simple bind; returns the result code (0 = success).
	static int Bind(Stream s, int id, string dn, string password)
	{
		static byte[] T(int tag, byte[] v) => [(byte)tag, .. v.Length < 128 ? [(byte)v.Length] : new byte[] { 0x82, (byte)(v.Length >> 8), (byte)v.Length }, .. v];
		s.Write(T(0x30, [2, 1, (byte)id, .. T(0x60, [2, 1, 3, .. T(4, Encoding.UTF8.GetBytes(dn)), .. T(0x80, Encoding.UTF8.GetBytes(password))])]));
		var b = new byte[4096];
		s.ReadAtLeast(b, 14, false);
		int p = 1;
		int Skip() => b[p] < 0x80 ? p + 1 : p + 1 + (b[p] & 0x7f);
		p = Skip();				// message id
		p += 2 + b[p + 1];		// bind response
		p++;
		p = Skip();				// result code
		return b[p] == 0x0a ? b[p + 2] : -1;
	}
}
