/*
 * Round-trip and validation tests for the suite model. Each test builds apps through NewApp, which
 * gives every app two keyboard-and-scanner text boxes. A test then either saves the apps to a
 * temporary folder and loads them back, or calls Validate and checks what it accepts or throws.
 * The constructor creates the folder and Dispose deletes it, and xUnit makes a new instance for
 * each test, so every test starts with its own empty directory.
 */
using System;
using System.IO;
using Console.Model;
using Xunit;

namespace Console.Model.Tests
{
	public class SuiteFileTests : IDisposable
	{
		/// <summary>
		/// A random name joined to the temp path gives each test instance a folder of its own;
		/// nothing exists there until the constructor runs.
		/// </summary>
		private readonly string _dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

		public SuiteFileTests() { Directory.CreateDirectory(_dir); }
		/// <summary>
		/// The recursive delete also removes whatever the test saved into the folder.
		/// </summary>
		public void Dispose() { Directory.Delete(_dir, true); }

		/// <summary>
		/// Capture order and display order get the same byte, so NewApp's two fields are ordered 1
		/// and 2 on both axes; the default stays Disabled unless a test changes it.
		/// </summary>
		private static FieldInfo TextBox(string name, string column, byte order)
		{
			return new FieldInfo { DisplayName = name, CaptureName = column, CaptureOrder = order, DisplayOrder = order,
				CntrlType = ControlType.TextBox, AllowedInput = AllowedInputType.KeyboardAndScanner, DefaultValType = DefaultValType.Disabled };
		}

		/// <summary>
		/// Two apps made here differ only in the name passed in, and both start with AppOrder 1.
		/// </summary>
		private static AppInfo NewApp(string name)
		{
			var app = new AppInfo { FriendlyName = name, AppType = AppType.Standard, AppOrder = 1, RGBMain = AppInfo.DefaultRGBMain, RGBSecond = AppInfo.DefaultRGBMain, RGBSelect = AppInfo.DefaultRGBSelect };
			app.Fields7.Add(TextBox("Item", "ITEM", 1));
			app.Fields7.Add(TextBox("Qty", "QTY", 2));
			return app;
		}

		[Fact]
		public void SuiteSavedToAFileReadsBackTheSame()
		{
			var suite = new DCSuiteXML();
			var app = NewApp("Stock Count");
			// The lookup resolves its real file name from the app's name before it is attached to
			// the app.
			var lookup = new LookupFileEx(app) { OrigFileName = "items.csv", Columns = "Code|Name", Flags = LookupFlags.Header_Equals_1st_Row };
			lookup.ResolveRealFileName(app.AppName);
			app.AddLookupFile(lookup);
			// Field 0 takes its default from the lookup's Code column, which is what lets
			// GetMatchField find it after the reload.
			app.Fields7[0].DefaultValType = DefaultValType.LookupKeyField;
			app.Fields7[0].DefaultValue = "Code";
			suite.Apps.Add(app);
			suite.SuiteInfo.AppsPerPage = 4;
			suite.SuiteInfo.SettingsBtns.Add(new SettingsBtn("Help") { Link = "help.htm" });

			suite.SaveToPath(_dir, true);
			var read = DCSuiteXML.LoadFromPath(_dir);

			Assert.Single(read.Apps);
			// Same compares the reloaded objects with the originals, so any property that is not
			// written and read back fails one of these checks.
			Assert.True(read.Apps[0].Same(app));
			Assert.True(read.SuiteInfo.Same(suite.SuiteInfo));
			read.Apps[0].Validate();
			// Assert.Same requires the very field instance held in Fields7, not just an equal
			// copy.
			Assert.Same(read.Apps[0].Fields7[0], read.Apps[0].GetMatchField());
		}

		[Fact]
		public void DataFileListIsFoundByNameWhateverItsCase()
		{
			var list = new DataFileXML();
			list.Files.Add(new DataFile { Filename = "Stock.App.db", Rows = 3 });
			// The list is written under DataFileXML.FILENAME, the name that LoadFromPath reads
			// from this folder.
			SerializeHelp.Serialize(Path.Combine(_dir, DataFileXML.FILENAME), list, true);

			var read = DataFileXML.LoadFromPath(_dir);

			// The name is asked for in a different case from the one stored, so getFile must match
			// without regard to case; Rows 3 shows the right entry came back.
			Assert.Equal(3, read.getFile("stock.app.DB").Rows);
			// A folder that doesn't exist gives null rather than an exception.
			Assert.Null(DataFileXML.LoadFromPath(Path.Combine(_dir, "none")));
		}

		[Fact]
		public void OnlyTextBoxesMayTakeInput()
		{
			var app = NewApp("Check");
			app.Validate();

			// The scan box still allows keyboard and scanner input from NewApp, and that
			// combination makes Validate throw.
			app.Fields7[1].CntrlType = ControlType.ScanBox;
			var e = Assert.Throws<ApplicationException>(() => app.Validate());
			Assert.Contains("cannot allow input", e.Message);
		}

		[Fact]
		public void LabelsWithoutAColumnValidate()
		{
			var app = NewApp("Labels");
			// Neither label sets a CaptureName or a CaptureOrder, yet Validate passes with them
			// beside the two captured text boxes.
			app.Fields7.Add(new FieldInfo { DisplayName = "Note", DisplayOrder = 3, CntrlType = ControlType.TextOnly, DefaultValType = DefaultValType.Text, DefaultValue = "Count all" });
			app.Fields7.Add(new FieldInfo { DisplayName = "Tip", DisplayOrder = 4, CntrlType = ControlType.TextOnly, DefaultValType = DefaultValType.Text, DefaultValue = "Scan first" });

			app.Validate();
		}

		[Fact]
		public void CustomFormatTakesDigitsWhereItHasHashes()
		{
			// Each hash takes one digit and the dash stays in place; letters fail, and a fifth
			// digit makes the value longer than the mask, so it fails as well.
			Assert.True(FieldInfo.IsAllowableFormat("##-##", "12-34"));
			Assert.False(FieldInfo.IsAllowableFormat("##-##", "ab-cd"));
			Assert.False(FieldInfo.IsAllowableFormat("##-##", "12-345"));
		}

		[Fact]
		public void DuplicateAppNamesAreDroppedWhenASuiteLoads()
		{
			var suite = new DCSuiteXML();
			suite.Apps.Add(NewApp("Same"));
			// Both apps named Same are dropped on load, not just the second one, so Other is the
			// only app left.
			suite.Apps.Add(NewApp("Same"));
			suite.Apps.Add(NewApp("Other"));
			suite.SaveToPath(_dir);

			var read = DCSuiteXML.LoadFromPath(_dir);

			Assert.Equal("Other", Assert.Single(read.Apps).AppName);
			Assert.Equal(1, read.Apps[0].AppOrder);
		}
	}
}
