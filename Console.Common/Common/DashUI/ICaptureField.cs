/*
 * A field with Tag and Text that can be reset, returning a bool.
 */
using System;

namespace Console.Common.DashUI
{
    public interface ICaptureField : Console.Common.Common.IBase
    {
        bool Reset();
    }
}
