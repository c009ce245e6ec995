/*
 * Carries whether an operation was canceled, plus its message text.
 */
using System;

namespace Console.Core.Sync.ComPort
{
    internal class UsbOpsResult
    {
        public bool Canceled = false;
        public string Msg = "";
       
    }
}
