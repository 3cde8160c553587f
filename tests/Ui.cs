using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
	/// <summary>
	/// Drives the wizards' forms from a test: reaches their private controls, pumps the message
	/// loop until a condition holds, and answers the message boxes the code shows.
	/// </summary>
	public static class Ui
	{
		/// <summary>Texts of the message boxes shown so far.</summary>
		public static readonly List<string> Messages = new List<string>();

		/// <summary>The button pressed on a message box offering it; "Yes" or "OK" otherwise.</summary>
		public static string Answer = "Yes";

		static readonly System.Threading.Timer closer = new System.Threading.Timer(_ => CloseMessageBoxes(), null, 200, 200);

		public static string Root
		{
			get
			{
				string dir = AppDomain.CurrentDomain.BaseDirectory;
				while (!File.Exists(Path.Combine(dir, "Security.slnx")))
					dir = Path.GetDirectoryName(dir);
				return dir;
			}
		}

		public static T Get<T>(object owner, string field)
		{
			return (T)owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);
		}

		public static object Call(object owner, string method, params object[] args)
		{
			return owner.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(owner, args);
		}

		public static void Click(object owner, string button)
		{
			Get<Button>(owner, button).PerformClick();
			Pump(() => true, 1);
		}

		/// <summary>Runs the message loop until the condition holds; fails after the timeout.</summary>
		public static void Pump(Func<bool> until, int seconds)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!until())
			{
				Assert.True(watch.Elapsed.TotalSeconds < seconds, "timed out; messages: " + string.Join(" | ", Messages));
				Application.DoEvents();
				Thread.Sleep(20);
			}
			Application.DoEvents();
		}

		/// <summary>Welcome -> Find: scans the addresses with the stand-ins' login and waits for the result.</summary>
		public static BRIBELOR.Scan Find(BRIBELOR.Wizard wizard, string addresses)
		{
			Click(wizard, "nextButton");
			var scan = Get<BRIBELOR.Scan>(wizard, "scan");
			Get<TextBox>(scan, "addressBox").Text = addresses;
			Get<TextBox>(scan, "loginName").Text = "Administrator";
			Get<TextBox>(scan, "password").Text = "Passw0rd";
			Click(scan, "startButton");
			Pump(() => Get<Button>(scan, "startButton").Text == "Verify", 60);
			return scan;
		}

		public static TForm Show<TForm>(TForm form) where TForm : Form
		{
			Messages.Clear();
			Answer = "Yes";
			form.Show();
			Pump(() => form.IsHandleCreated, 10);
			return form;
		}

		static void CloseMessageBoxes()
		{
			try
			{
				foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
				{
					if (form.GetType().Name != "MessageBoxForm" || !form.IsHandleCreated)
						continue;
					Button[] buttons = Get<Button[]>(form, "buttons");
					Button button = buttons.FirstOrDefault(b => b != null && b.Text.Replace("&", "") == Answer)
						?? buttons.FirstOrDefault(b => b != null && (b.Text.Replace("&", "") == "Yes" || b.Text.Replace("&", "") == "OK"));
					if (button == null || form.Tag != null)
						continue;
					form.Tag = "answered";
					lock (Messages)
						Messages.Add(Get<string>(form, "msgbox_text"));
					form.BeginInvoke(new MethodInvoker(button.PerformClick));
				}
			}
			catch (InvalidOperationException)
			{
				// the list of open forms changed while it was read; the next tick looks again
			}
		}
	}

	/// <summary>
	/// Runs the management processor stand-in (stubs/DeviceStub) with the devices a test gives,
	/// each line as devices.txt describes it. Its addresses are the test's own.
	/// </summary>
	public sealed class Devices : IDisposable
	{
		readonly Process process;

		public Devices(params string[] lines)
		{
			string dll = Path.Combine(Ui.Root, "stubs", "DeviceStub", "bin", "Debug", "net10.0", "DeviceStub.dll");
			ProcessStartInfo psi = new ProcessStartInfo("dotnet", "\"" + dll + "\" " + string.Join(" ", lines.Select(l => "\"" + l + "\"")))
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
			};
			process = Process.Start(psi);
			process.OutputDataReceived += (s, e) => { };
			process.BeginOutputReadLine();
			foreach (string line in lines)
			{
				string address = line.Split(';')[0];
				Ui.Pump(() => Answers(address), 20);
			}
		}

		static bool Answers(string address)
		{
			try
			{
				using (TcpClient client = new TcpClient(address, 443))
					return true;
			}
			catch (SocketException)
			{
				return false;
			}
		}

		public void Dispose()
		{
			try { process.Kill(); } catch (InvalidOperationException) { }
			process.WaitForExit(5000);
		}
	}
}
