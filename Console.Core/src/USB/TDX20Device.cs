/*
 * RAPI-based device type whose only addition is marking itself wireless after base construction.
 */
using MediaDevices;
using System;
using Console.Core.WinCE;

namespace Console.Core.USB
{
    // RAPI devices: TDX20
    internal class TDX20Device : RapiDevice
    {

        public TDX20Device(MediaDevice m) : base(m)
        {
            IsWireless = true;
        }
    }
}
