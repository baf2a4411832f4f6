using System.Windows.Forms;
using JALRINEX.DraviVexSuite.ClientUI;
using Xunit;

namespace DraviVexSuite.Tests.ClientUI
{
	/// <summary>
	/// TextQueryForm: OK returns the typed text, Cancel returns Cancel.
	/// </summary>
	public class TextQueryFormTests
	{
		private static DialogResult Answer(TextQueryForm form, string typed, bool ok)
		{
			form.Shown += delegate
			{
				form.Controls["m_textUserText"].Text = typed;
				((Button)(ok ? form.AcceptButton : form.CancelButton)).PerformClick();
			};
			return form.ShowDialog();
		}

		[Fact]
		public void Query_ReturnsTheTypedText_OnOk_AndCancelsOnCancel()
		{
			using (TextQueryForm form = new TextQueryForm("Name", "Enter a name"))
			{
				form.UserText = "old";
				Assert.Equal(DialogResult.OK, Answer(form, "Gate camera", true));
				Assert.Equal("Gate camera", form.UserText);
				Assert.Equal("Name", form.Text);
				Assert.Equal("Enter a name", form.Controls["m_labelPrompt"].Text);
			}
			using (TextQueryForm form = new TextQueryForm("Name", "Enter a name"))
				Assert.Equal(DialogResult.Cancel, Answer(form, "ignored", false));
		}
	}
}
