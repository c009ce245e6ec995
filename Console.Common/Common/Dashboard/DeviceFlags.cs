/*
 * Device feature bits. Each value is a single bit, so they combine with bitwise OR.
 */
using System;
using System.Data.SQLite;
using System.Windows.Forms;

namespace Console.Common.Dashboard
{
    [Flags]
    public enum DeviceFlags
    {
        None = 0,
        Animation = 1,
        HasWireless = 2,
        HasDCUplinkLicense = 8,
    };


}
