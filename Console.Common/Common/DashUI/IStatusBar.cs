/*
 * A status bar that Init sets up from a name and a closed handler. It shows time, battery,
 * network, a debug number and a loading state, with ShowSip, focus and loading-done callbacks.
 */
using System;

namespace Console.Common.DashUI
{
    public interface IStatusBar : Console.Common.Common.IControl, IDisposable
    {
        Action ShowSip { get; set; }
        Action StatusBarFocused { get; set; }
        Action LoadingDone { get; set; }

        void Destroy();
        void Init(string acnm, EventHandler closed);
        void LoadState(bool loading);
        void RefreshStatus(DateTime time);
        bool SetBatteryStatus(int status);
        bool SetNetworkStatus(int status);
        bool SetDebugNum(int n);
    }
}
