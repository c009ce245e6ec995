/*
 * Checks that MessageForm's check box state can still be read once the form has closed, and how
 * Helpers.FormatDetailsAndMessage splits exception text.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Console.MessageForm.Tests
{
	public class MessageFormTests
	{
		[Fact]
		public void DontShowAgainBoxIsReadAfterTheFormCloses()
		{
			// Show blocks on its own message loop, so this timer closes the form from inside it:
			// it finds the last open form, checks its only check box and clicks its only button.
			var timer = new Timer { Interval = 200 };
			timer.Tick += (s, e) =>
			{
				var form = Application.OpenForms.Cast<Form>().LastOrDefault();
				if (form == null) return;
				timer.Stop();
				form.Controls.OfType<CheckBox>().Single().Checked = true;
				form.Controls.OfType<Button>().Single().PerformClick();
			};
			timer.Start();

			var result = MessageForm.Create("Set the device's USB mode to MTP.", MessageBoxIcon.Warning)
				.AddCheckBox("Don't show this again").Show();

			Assert.True(result.Checked);
		}

		[Fact]
		public void ExceptionTextGoesToTheDetailsOnlyWhenAMessageIsGiven()
		{
			var e = new System.Exception("disk full", new System.Exception("inner"));
			string text = null;
			// With no message given, the exception's message becomes the text. With a message, the
			// details hold the exception and its inner exception.
			Helpers.FormatDetailsAndMessage(e, ref text);
			Assert.Equal("disk full", text);

			text = "Cannot save.";
			string details = Helpers.FormatDetailsAndMessage(e, ref text);
			Assert.StartsWith("Exception:\r\ndisk full", details);
			Assert.Contains("Inner Exception:\r\ninner", details);
		}
	}
}
