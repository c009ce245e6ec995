/*
 * A lockable control linked to a text box, raising MouseUpAct.
 */
using System;

namespace Console.Common.DashUI
{
    public interface IPictureBoxPlus : Console.Common.Common.IControl
    {
        event EventHandler MouseUpAct;
        ITextBoxPlus TbxIndex { get; set; }

        void Lock(bool yes);
    }
}
