/*
 * A capture field that is also a control, with a focus index and an unlock check.
 */
using System;

namespace Console.Common.DashUI
{
    public interface IFocusField : Console.Common.Common.IControl, IDisposable, ICaptureField
    {
        int FocusIndex { get; set; }        
        bool Unlocked();
        void FieldFocus();
    }
}
