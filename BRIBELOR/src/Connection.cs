using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace HPSSLConnection
{
	/// <summary>
	/// TLS connection to a management processor's web server, used to upload a firmware image
	/// and to send the RIBCL script that flashes it. Text goes out as ASCII, one byte per
	/// character, so the lengths the caller puts in its headers hold.
	/// </summary>
	public class Connection
	{
		private const int txTimeout = 35000;		// transmit timeout in millisec
		private const int rxTimeout = 300000;		// receive timeout in millisec, flashing holds the answer back

		private TcpClient tcpClient = null;
		private SslStream sslStream = null;
		private StringBuilder answer = new StringBuilder();
		private Decoder decoder = Encoding.UTF8.GetDecoder();

		/// <summary>
		/// Opens a TCP connection to ip:port and negotiates TLS 1.0 to 1.2. Throws when either fails.
		/// </summary>
		public void Connect(string ip, int port)
		{
			DisConnect();
			answer.Length = 0;
			decoder = Encoding.UTF8.GetDecoder();
			try
			{
				tcpClient = new TcpClient(ip, port);
				tcpClient.SendTimeout = txTimeout;
				tcpClient.ReceiveTimeout = rxTimeout;
				sslStream = new SslStream(tcpClient.GetStream(), false, new RemoteCertificateValidationCallback(AcceptCertificate), null);
				sslStream.AuthenticateAsClient(ip, null, SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12, false);
			}
			catch
			{
				DisConnect();
				throw;
			}
		}

		/// <summary>
		/// Sends one piece of text on the open connection.
		/// </summary>
		public void iLOSingleSend(string text)
		{
			if (sslStream == null)
			{
				throw new InvalidOperationException("Not connected.");
			}
			byte[] bytes = Encoding.ASCII.GetBytes(text);
			sslStream.Write(bytes, 0, bytes.Length);
			sslStream.Flush();
		}

		/// <summary>
		/// Sends the firmware image on the open connection. ret is 0 when it went out, 1 when not.
		/// </summary>
		public void SendFWilo4(byte[] data, ref int ret)
		{
			try
			{
				sslStream.Write(data, 0, data.Length);
				sslStream.Flush();
				ret = 0;
			}
			catch (Exception e)
			{
				System.Diagnostics.Trace.WriteLine("SendFWilo4: " + e.Message);
				ret = 1;
			}
		}

		/// <summary>
		/// Reads the device's answer on the open connection, on until its header block is whole.
		/// buffer gets all of the answer read so far (as much as fits); bytesReceived is the
		/// number of bytes this call read, 0 once the device has closed, -1 on an error.
		/// </summary>
		public void ReceiveFW(ref int bytesReceived, ref char[] buffer)
		{
			bytesReceived = 0;
			try
			{
				byte[] bytes = new byte[4096];
				int read;
				do
				{
					read = sslStream.Read(bytes, 0, bytes.Length);
					if (read > 0)
					{
						char[] chars = new char[decoder.GetCharCount(bytes, 0, read)];
						decoder.GetChars(bytes, 0, read, chars, 0);
						answer.Append(chars);
						bytesReceived += read;
					}
				} while (read > 0 && answer.ToString().IndexOf("\r\n\r\n") < 0);

				answer.CopyTo(0, buffer, 0, Math.Min(answer.Length, buffer.Length));
			}
			catch (Exception e)
			{
				System.Diagnostics.Trace.WriteLine("ReceiveFW: " + e.Message);
				bytesReceived = -1;
			}
		}

		/// <summary>
		/// Closes the connection. Safe to call when it is already closed.
		/// </summary>
		public void DisConnect()
		{
			if (sslStream != null)
			{
				sslStream.Close();
				sslStream = null;
			}
			if (tcpClient != null)
			{
				tcpClient.Close();
				tcpClient = null;
			}
		}

		/// <summary>
		/// Opens a new connection to ip:port, sends the header lines and then the script lines and,
		/// when waitForAnswer is set, returns all the device answers until it closes the connection
		/// (what arrived before an error, "" when the connection fails). The connection is closed after.
		/// </summary>
		public string iLOMultipleSend(string[] script, string[] header, string ip, string port, bool waitForAnswer)
		{
			MemoryStream received = new MemoryStream();
			try
			{
				Connect(ip, Convert.ToInt32(port));
				foreach (string line in header)
				{
					iLOSingleSend(line);
				}
				foreach (string line in script)
				{
					iLOSingleSend(line);
				}

				byte[] bytes = new byte[4096];
				int read;
				while (waitForAnswer && (read = sslStream.Read(bytes, 0, bytes.Length)) > 0)
				{
					received.Write(bytes, 0, read);
				}
			}
			catch (Exception e)
			{
				System.Diagnostics.Trace.WriteLine("iLOMultipleSend " + ip + ": " + e.Message);
			}
			finally
			{
				DisConnect();
			}
			return Encoding.UTF8.GetString(received.ToArray());
		}

		// Management processors present self-signed certificates; every certificate is accepted.
		private static bool AcceptCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			return true;
		}
	}
}
