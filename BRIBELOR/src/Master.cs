namespace BRIBELOR
{
	using System;
	using System.Net;
	using System.Windows.Forms;
	using System.Diagnostics;

	/// <summary>
	/// Application entry point.
	/// </summary>
	internal class Master
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		private static void Main(string[] args)
		{
			try
			{
				try
				{
					// Allows TLS 1.0 through 1.2 for outgoing connections.
					ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
				}
				catch (System.NotSupportedException)
				{
					// On runtimes that reject TLS 1.1/1.2 the default protocols stay in use and
					// the wizard still starts.
					Trace.WriteLine("TLS 1.1/1.2 not supported");

				}
				Application.Run(new Wizard());
			}
			catch (Exception e)
			{
				// Any exception that escapes the wizard is shown to the user instead of ending the
				// process unreported.
				MessageBox.Show(e.Message);
			}
		}
	}
}
