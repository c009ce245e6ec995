/*
 * A focus field built from radio-button values, field info and a handler, with a settable index.
 */
using System;
using Console.Model;

namespace Console.Common.DashUI
{
    public interface IRBtnGroupBox : IFocusField
    {
        int SelectedIndex { set; }
        void SetRadioButtons(string[] rbtnValues, FieldInfo f, EventHandler e);
        bool NeedData();
    }
}
