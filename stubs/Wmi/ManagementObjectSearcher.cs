// Stands in for the WMI device queries of System.Management (Mono throws NotImplementedException
// there). It answers Win32_USBHub and Win32_PnPEntity queries with the devices attached now: the
// stand-in MediaDevices device on a USB port, in the device class of its kind (an Android device is
// a portable device, a WinCE device a Windows CE USB device, a Serial device a COM port).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using MediaDevices;

namespace Wmi
{
    public class ManagementObjectSearcher : IDisposable
    {
        private static readonly Dictionary<string, string> CLASS_GUIDS = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "Android", "{eec5ad98-8080-425f-922a-dabf3de3f69a}" },
            { "WinCE", "{25dbce51-6c8f-4a72-8a6d-b54c2b4fc835}" },
            { "Serial", "{4d36e978-e325-11ce-bfc1-08002be10318}" },
        };
        private readonly string _query;

        public ManagementObjectSearcher(string query)
        {
            _query = query;
        }

        public ManagementObjectCollection Get()
        {
            Match from = Regex.Match(_query, @"from\s+(\w+)", RegexOptions.IgnoreCase);
            Match guid = Regex.Match(_query, @"ClassGuid\s*=\s*'([^']*)'", RegexOptions.IgnoreCase);
            var list = new List<ManagementObject>();
            MediaDevice md = MediaDevice.Attached();
            string classGuid;
            if (md != null && CLASS_GUIDS.TryGetValue(md.Kind, out classGuid))
            {
                var o = new ManagementObject();
                o.Properties["DeviceID"] = md.DeviceId;
                o.Properties["Description"] = md.Description;
                o.Properties["Name"] = md.FriendlyName;
                o.Properties["ClassGuid"] = classGuid;
                string cls = from.Groups[1].Value;
                if (cls.Equals("Win32_USBHub", StringComparison.OrdinalIgnoreCase) ||
                    cls.Equals("Win32_PnPEntity", StringComparison.OrdinalIgnoreCase) &&
                    (!guid.Success || guid.Groups[1].Value.Equals(classGuid, StringComparison.OrdinalIgnoreCase)))
                    list.Add(o);
            }
            return new ManagementObjectCollection(list);
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable<ManagementObject>, IDisposable
    {
        private readonly List<ManagementObject> _items;

        internal ManagementObjectCollection(List<ManagementObject> items)
        {
            _items = items;
        }

        public IEnumerator<ManagementObject> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();

        public void Dispose()
        {
        }
    }

    public class ManagementObject
    {
        internal readonly Dictionary<string, object> Properties = new Dictionary<string, object>();

        public object GetPropertyValue(string propertyName)
        {
            object v;
            return Properties.TryGetValue(propertyName, out v) ? v : null;
        }
    }
}
