/*
 * Builds the APPS tab, which uses the left panel and holds four views sharing one palette
 * instance. Leaving the tab is refused while the app is modified; otherwise changes are reverted
 * and the left frame is refreshed first.
 */
using System;
using Console.Common;
using Console.Core.Apps.AppView;
using Console.Core.Apps.AppView.CaptureField;
using Console.Core.Apps.AppView.DisplayField;
using Console.Core.Apps.AppView.LookupFile;
using Console.Model;
using System.Windows.Forms;

namespace Console.Core.Apps
{
  class MainAppView : CntrlTabHandler
  {
    public override bool UseLeftPanel
    {
      get
      {
        return true;
      }
    }

    public MainAppView() : base("APPS", (int)ETabPageId.View_App)
    {
      var palette = CntrlAppPalette2._GetInstance();
      Add(new CntrlMainView(palette));
      Add(new CntrlScreenView(palette));
      Add(new CntrlCaptureView(palette));
      Add(new CntrlLookupView(palette));
    }

    public override bool OkToLeaveTab()
    {
      if (!Manager.AppIsNotModified())
      {
        return false;
      }
      Manager.RevertChanges();
      CntrlLeftFrame._Refresh();
      return true;
    }
 }
}
