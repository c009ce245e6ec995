/*
 * Builds the SYNC tab set. A fetch view is always added, and a network view is added only when the
 * configuration reports uplink support.
 */
using System;
using System.Windows.Forms;
using Console.Common;
using Console.Controls;
using Console.Core.Database2;
using Console.Core.Properties;
using Console.Core.Sync;
using Console.Core.Sync.ComPort;
using Console.Core.Sync.SyncOps;
using Console.Core.Sync.Tools;
using Console.Core.Sync.View;
using Console.Core.USB;
using Console.Model;


namespace Console.Core.Sync
{
    class MainSyncView : CntrlTabHandler
    {
        public MainSyncView()
            : base("SYNC", 6)
        {
            Add(new CntrlFetchView(new CntrlFetchPalette()));

			if (DC.Cfg.SupportDCUplink())
				Add(new CntrlNetworkView(new CntrlNetworkPalette()));
		}
    }
}
