/*
 * Walks the schema-extender wizard forward to its directory setup page and back to the first page,
 * checking each page on the way. The preview reflects the files checked on the first page: the
 * default schema.xml yields rows including cynotroTarget and cynotroTargetMembership, and
 * unchecking it leaves the preview empty. Pages are fetched by control name before any click.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Security.Tests
{
	public class SchemaExtenderWizardTests
	{
		[Fact]
		public void NextWalksToSetupPreviewingTheChosenFileAndBackWalksBack()
		{
			using (var wizard = Ui.Show(new SchemaExtender.Wizard()))
			{
				var welcome = Ui.Get<SchemaExtender.Welcome>(wizard, "wl");
				var check = Ui.Get<SchemaExtender.CheckDirectory>(wizard, "cd");
				var preview = Ui.Get<SchemaExtender.SchemaPreview>(wizard, "sp");
				var setup = Ui.Get<SchemaExtender.DirectorySetup>(wizard, "ds");
				// The first page starts with schema.xml as the only selected file.
				Assert.Equal(new[] { "schema.xml" }, welcome.GetSelectedFiles().Select(Path.GetFileName));

				Ui.Click(wizard, "nextButton");
				Assert.True(check.Visible);
				Ui.Click(wizard, "nextButton");
				Assert.True(preview.Visible);
				var names = Ui.Get<ListView>(preview, "schemaList").Items.Cast<ListViewItem>().Select(i => i.Text).ToList();
				Assert.Contains("cynotroTarget", names);
				Assert.Contains("cynotroTargetMembership", names);
				Ui.Click(wizard, "nextButton");
				Assert.True(setup.Visible);

				Ui.Click(wizard, "backButton");
				Assert.True(preview.Visible);
				Ui.Click(wizard, "backButton");
				Assert.True(check.Visible);
				Ui.Click(wizard, "backButton");
				Assert.True(welcome.Visible);

				// an unchecked file is not previewed
				Ui.Get<CheckedListBox>(welcome, "fileList").SetItemChecked(0, false);
				Ui.Click(wizard, "nextButton");
				Ui.Click(wizard, "nextButton");
				Assert.Empty(Ui.Get<ListView>(preview, "schemaList").Items);
			}
		}
	}
}
