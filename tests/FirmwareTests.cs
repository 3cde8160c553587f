using System.IO;
using System.Windows.Forms;
using BRIBELOR;
using Xunit;

namespace Security.Tests
{
	public class FirmwareTests
	{
		// WaitForReset waits 120 s for a reset that loopback never shows, so one processor is
		// flashed; the other has a TPM enabled and is declined at the question.
		[Fact]
		public void UpdateFlashesTheImageAndVerifyReadsTheNewVersion()
		{
			string image = Path.GetTempFileName();
			File.WriteAllText(image, "firmware image VERSION=2.62");
			using (new Devices("127.0.2.2;Administrator;Passw0rd;iLO 4;2.55;ilo-fw2;security.test;absent;iLO Advanced;Disabled",
				"127.0.2.3;Administrator;Passw0rd;iLO 5;1.40;ilo-fw3;security.test;enabled;iLO Advanced;Disabled"))
			using (Wizard wizard = Ui.Show(new Wizard()))
			{
				Ui.Click(wizard, "nextButton");
				SetupDirTests.Find(wizard, "127.0.2.2;127.0.2.3");
				Ui.Click(wizard, "nextButton");
				Firmware firmware = Ui.Get<Firmware>(wizard, "firmware");
				// The ".none" suffix names a file that does not exist, so Update must refuse it
				// with one message.
				SetupDirTests.Type(firmware, "imageFile=" + image + ".none");
				Ui.Click(firmware, "updateButton");
				Assert.Equal(new[] { "Please choose an existing firmware image file." }, Ui.Messages);

				SetupDirTests.Type(firmware, "imageFile=" + image);
				Ui.Answer = "No";
				SetupDirTests.Run(firmware, "updateButton", 200);
				// Index 1, because the refusal above is still the first message recorded since
				// Show cleared the list.
				Assert.StartsWith("127.0.2.3: a Trusted Platform Module is enabled", Ui.Messages[1]);
				var rows = SetupDirTests.Rows(firmware.firmwareView);
				Assert.Equal(new[] { "2.62", "Updated" }, new[] { rows["127.0.2.2"][2], rows["127.0.2.2"][4] });
				Assert.Equal(new[] { "1.40", "Skipped: TPM enabled." }, new[] { rows["127.0.2.3"][2], rows["127.0.2.3"][4] });

				// An image that another program still holds open for writing cannot be read.
				using (new FileStream(image, FileMode.Open, FileAccess.Write, FileShare.None))
					SetupDirTests.Run(firmware, "updateButton", 60);
				rows = SetupDirTests.Rows(firmware.firmwareView);
				Assert.Equal(new[] { "2.62", "Image transfer failed." }, new[] { rows["127.0.2.2"][2], rows["127.0.2.2"][4] });

				// Going back checks that the scan page now lists 2.62 for the flashed processor.
				Ui.Click(wizard, "backButton");
				var found = SetupDirTests.Find(wizard);
				Assert.Equal("2.62", found["127.0.2.2"][2]);
				Assert.Equal("1.40", found["127.0.2.3"][2]);
			}
			File.Delete(image);
		}
	}
}
