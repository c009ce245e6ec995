/*
 * Tests the dashboard's page manager and the field-entry rules of ControlLogic against real
 * WinForms controls. The page test cannot see a move finish inside MoveToPage, so it pumps the
 * message loop until the page reaches its resting top of 20. The field tests build an AppInfo with
 * numbered fields and let VALBERIOApp create controls for them. They must call Start with that
 * view before any focus, barcode or key call.
 */
using Console.Common.Dashboard;
using Console.Common.DashUI;
using Console.Model;
using Xunit;

public class ControlLogicTests
{
    static void WaitForPage(IPanelEx page)
    {
        // The three-second limit keeps a page that never arrives from hanging the test; the
        // caller's assertion then fails instead.
        var end = System.DateTime.Now.AddSeconds(3);
        while (page.Location.Y != 20 && System.DateTime.Now < end)
            System.Windows.Forms.Application.DoEvents();
    }

    [Fact]
    public void PagesCanBeVisitedAgainAfterTheyAreReset()
    {
        var pm = new PanelManager(12, 216);
        var parent = new PanelEx();
        pm.GetPanel(parent, 1);
        // The second panel taken from the same parent is the page the test moves to and watches.
        var second = pm.GetPanel(parent, 1);
        pm.MoveToPage(1);
        WaitForPage(second);

        // EnablePages(true) moves the page off 20, so the second MoveToPage checks that a reset
        // page can be reached again.
        pm.EnablePages(true);
        Assert.NotEqual(20, second.Location.Y);
        pm.MoveToPage(1);
        WaitForPage(second);
        Assert.Equal(20, second.Location.Y);
    }

    static FieldInfo Field(byte order, AllowedCharType chars, AllowedInputType input, byte min, byte max)
    {
        // Each field is a Number control named F plus its order, so DisplayName shows which field
        // has focus.
        return new FieldInfo
        {
            DisplayName = "F" + order, DisplayOrder = order, CntrlType = ControlType.Number,
            AllowedChars = chars, AllowedInput = input, MinLength = min, MaxLength = max,
        };
    }

    [Fact]
    public void ScannedValuesFollowFieldRules()
    {
        var app = new AppInfo();
        app.Fields7.Add(Field(1, AllowedCharType.Digit, AllowedInputType.KeyboardAndScanner, 2, 4));
        app.Fields7.Add(Field(2, AllowedCharType.Alpha, AllowedInputType.KeyboardOnly, 0, 10));
        using (var view = new VALBERIOApp())
        {
            view.CreateNewControls(app);
            var logic = new ControlLogic { AppInfo = app };
            Assert.True(logic.Start(view));

            // The first field is required (MinLength 2), so focus goes back to it.
            Assert.True(logic.FocusOnNextField(1));
            // "1a" breaks the Digit rule, "12345" is over MaxLength 4, and "12" fits both 2 to 4
            // and digits only.
            Assert.False(logic.SetBarcodeToFocusField("1a", true));
            Assert.False(logic.SetBarcodeToFocusField("12345", true));
            Assert.True(logic.SetBarcodeToFocusField("12", true));
            // Once the required field holds a valid value, the same call no longer sends focus
            // back to it.
            Assert.False(logic.FocusOnNextField(1));

            logic.SetFocusIndex(1);
            // Field 2 is KeyboardOnly, so a scanned value is refused even though "ab" fits its
            // Alpha rule and its length.
            Assert.False(logic.SetBarcodeToFocusField("ab", true));
        }
    }

    [Fact]
    public void BackKeyOnTheFirstFieldKeepsTheFirstField()
    {
        var app = new AppInfo();
        app.Fields7.Add(Field(1, AllowedCharType.Digit, AllowedInputType.KeyboardAndScanner, 0, 4));
        app.Fields7.Add(Field(2, AllowedCharType.Digit, AllowedInputType.KeyboardAndScanner, 0, 4));
        using (var view = new VALBERIOApp())
        {
            view.CreateNewControls(app);
            var logic = new ControlLogic { AppInfo = app };
            Assert.True(logic.Start(view));

            Assert.False(logic.KeyPressed_ReturnTrueIfReady((char)24));
            // On the first field the key does not complete entry, and focus stays on F1 instead of
            // moving.
            Assert.Equal("F1", logic.LastFocusedFieldInfo.DisplayName);
        }
    }
}
