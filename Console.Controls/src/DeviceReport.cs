/*
 * Holds one file or message report of a device. FileName, Message and TimeStamp raise change
 * notifications, so a bound list updates when they change; ReportID and DeviceID do not.
 */
namespace Console.Controls
{
  /// <summary>
  /// One file or message a device sent.
  /// </summary>
  public class DeviceReport : NotifyPropertyChangedAbs
  {
    private string _fileName;
    private string _message;
    private string _timeStamp;

    public DeviceReport()
    {
    }

    public DeviceReport(long deviceID, string fileName, string message)
    {
      DeviceID = deviceID;
      FileName = fileName;
      Message = message;
      // Stamped when the report is made, in the same text format Device uses for LastConnected.
      TimeStamp = Device.DtNow();
    }

    public int ReportID { get; set; }
    public long DeviceID { get; set; }
    public string FileName { get { return _fileName; } set { _fileName = value; OnPropertyChanged("FileName"); } }
    public string Message { get { return _message; } set { _message = value; OnPropertyChanged("Message"); } }
    public string TimeStamp { get { return _timeStamp; } set { _timeStamp = value; OnPropertyChanged("TimeStamp"); } }
  }
}
