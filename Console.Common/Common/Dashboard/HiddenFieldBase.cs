/*
 * Non-visual capture fields that hold text without a control. HiddenFieldBase keeps Text in
 * m_text, and its Reset leaves the text alone and returns true. HiddenTSField adds a format string
 * and passes Text through. HiddenLookupField clears the text on Reset. Dashboard holds static
 * stubs and tests flags against a fixed set.
 */
using Console.Common.DashUI;
using System;

namespace Console.Common.Dashboard
{
    public class HiddenFieldBase : ICaptureField
    {
        public object Tag { get; set; }

        public virtual string Text
        {
            get { return m_text; }
            set { m_text = value; }
        }

        public virtual bool Reset()
        {
            // The base Reset keeps the value, so a hidden field keeps its text across resets
            // unless it overrides Reset, as HiddenLookupField does.
            return true;
        }

        #region Protected Members
        protected string m_text = "";
        #endregion Protected Members
    }
    public class HiddenTSField : HiddenFieldBase
    {
        #region Public Properties
        public string TSFormat { get; set; }

        #endregion Public Properties

        public override string Text
        {
            get { return base.Text; }
            set { base.Text = value; }
        }
    }
    /// <summary>
    /// This class implements the requirements of the Lookup field type.
    /// It extends the HiddenFieldBase and implements ICaptureField.
    /// </summary>
    public class HiddenLookupField : HiddenFieldBase
    {
        public override bool Reset()
        {
            m_text = "";
            return true;
        }
    }
    public static class Dashboard
    {
        public static void TestNextLine() { }

        internal static string Acronym()
        {
            return Model.RootConst.ACRONYM;
        }

        internal static string Company()
        {
            return Model.RootConst.COMPANY;
        }
        
        public static void ShowJourneysMessage(string message) { }
        public static void ShowJourneysMessage(string message,
            string button1Text, string button2Text, Action<DashUI.PopupResult> ret) { }

        public static void ShowMessage(string message) { }

        static DeviceFlags mFlags = DeviceFlags.Animation;
        public static bool HasFlags(DeviceFlags flags)
        {
            // Every requested bit must be set. With mFlags equal to Animation, HasFlags(Animation)
            // is true and Animation|HasWireless is false. None is always true, because 0 & mFlags
            // is 0.
            return (mFlags & flags) == flags;
        }
    }
}
