using System;
using System.Collections.ObjectModel;

namespace Console.Controls
{
  /// <summary>
  /// A network device as the device list shows it; DeviceID is the device's MAC.
  /// </summary>
  public class Device : NotifyPropertyChangedAbs
  {
    private long _deviceID;
    private string _ipAddr;
    private int _statusCode;

    public Device()
    {
      Report = new ObservableCollection<DeviceReport>();
    }

    public Device(string serialNum, string ipAddr, long mac)
      : this()
    {
      SerialNum = serialNum;
      IpAddr = ipAddr;
      DeviceID = mac;
      LastConnected = DtNow();
    }

    public long DeviceID { get { return _deviceID; } set { _deviceID = value; OnPropertyChanged("DeviceID"); } }
    public string SerialNum { get; set; }
    public string IpAddr { get { return _ipAddr; } set { _ipAddr = value; OnPropertyChanged("IpAddr"); } }
    public int StatusCode { get { return _statusCode; } set { _statusCode = value; OnPropertyChanged("StatusCode"); } }
    public string LastConnected { get; set; }
    /// <summary>
    /// Newest report first.
    /// </summary>
    public ObservableCollection<DeviceReport> Report { get; private set; }

    /// <summary>
    /// Now, in the form SQLite's datetime() reads.
    /// </summary>
    public static string DtNow()
    {
      return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
    }
  }
}
