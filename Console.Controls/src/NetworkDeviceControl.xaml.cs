/*
 * Shows the devices of a DeviceCollection in deviceListView and the selected device's reports in
 * reportListView. AddDevice merges a device by DeviceID or inserts it at the top, and AddReport
 * adds reports on the UI thread.
 */
using System;
using System.Windows.Controls;
using System.Windows;

namespace Console.Controls
{
  public partial class NetworkDeviceControl : UserControl
  {
    /// <summary>
    /// Holds the most recently constructed instance; _ClearAll acts only on that one and does
    /// nothing before any instance exists.
    /// </summary>
    private static NetworkDeviceControl _this = null;

    private DeviceCollection _deviceView;

    public static void _ClearAll()
    {
      if (_this != null)
      {
        _this.ClearAll();
      }
    }

    public NetworkDeviceControl()
    {
      // Required to initialize variables
      InitializeComponent();
      _deviceView = new DeviceCollection();
      DataContext = _deviceView;
      _this = this;
    }

    public void SetDeviceCollection(DeviceCollection deviceView)
    {
      _deviceView = deviceView;
      DataContext = _deviceView;
      if (_deviceView.Devices.Count > 0)
      {
        deviceListView.SelectedIndex = 0;
      }
    }

    private void ListView_SelectionChanged(object sender,
        SelectionChangedEventArgs e)
    {
      ListView deviceListView = sender as ListView;
      int index = deviceListView.SelectedIndex;
      var items = deviceListView.Items;
      if (index >= 0 && index < items.Count)
      {
        reportListView.DataContext = items[index] as Device;
      }
    }

    private void reportListView_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      if (e.WidthChanged)
      {
        // The message column takes the width left after fnColumn, tsColumn and a 27-pixel
        // allowance, so 500 wide with columns of 100 and 150 gives 223; a non-positive result
        // leaves it unchanged.
        const double borderPad = 27;
        double avgWidth = reportListView.ActualWidth - borderPad;
        avgWidth -= fnColumn.Width + tsColumn.Width;
        if (avgWidth > 0)
        {
          msgColumn.Width = avgWidth;
        }
      }
    }

    private void TextBlock_DataContextChanged(object sender,
        DependencyPropertyChangedEventArgs e)
    {
    }

    private void ClearAll()
    {
      _deviceView.Devices.Clear();
      reportListView.DataContext = null;
    }

    public void AddDevice(ref Device device)
    {
      var newCollection = _deviceView.Devices;
      Device forSync = null;
      long devId = device.DeviceID;
      string serNum = device.SerialNum;
      string ipAddr = device.IpAddr;
      foreach (var dev in newCollection)
      {
        if (dev.DeviceID == devId)
        {
          forSync = dev;
          break;
        }
      }
      if (forSync != null)
      {
        forSync.DeviceID = devId;
        forSync.IpAddr = ipAddr;
        forSync.StatusCode = device.StatusCode;
        // Redirects the caller's reference to the entry already listed, so later AddReport calls
        // update the object the UI shows.
        device = forSync;
      }
      else
      {
        newCollection.Insert(0, device);
      }

      // If no device's reports are shown yet, selecting row 0 triggers ListView_SelectionChanged,
      // which binds the report list.
      if (reportListView.DataContext as Device == null)
      {
        deviceListView.SelectedIndex = 0;
      }
    }

    public void AddReport(Device device, DeviceReport report)
    {
      // Invoke runs the insert synchronously on the UI thread, so reports can come from background
      // threads; the newest report goes first.
      Dispatcher.Invoke(new Action(() =>
      {
        device.Report.Insert(0, report);
      }));
    }
  }
}
