using System.Collections.ObjectModel;

namespace Console.Controls
{
  /// <summary>
  /// The device list's data context; newest connection first.
  /// </summary>
  public class DeviceCollection
  {
    public ObservableCollection<Device> Devices { get; } = new ObservableCollection<Device>();
  }
}
