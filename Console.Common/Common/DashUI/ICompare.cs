/*
 * A view that takes good-scan and bad-scan callbacks, switches data capture, and verifies or
 * resets affirmation.
 */
using System;
using Console.Common.Common;
using Console.Model;

namespace Console.Common.DashUI
{
    public interface ICompare : IAppView
    {     
        Action GoodScanAction { set; }
        Action BadScanAction { set; }

        bool CaptureData { get; set; }

        void Init();

        void ResetAffirmation();
        bool Verify2();
    }
}
