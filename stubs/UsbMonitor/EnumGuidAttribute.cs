// Stands in for the UsbMonitor package: the attribute that ties an enum value to a device class GUID.
using System;

namespace UsbMonitor
{
    [AttributeUsage(AttributeTargets.Field)]
    public class EnumGuidAttribute : Attribute
    {
        public EnumGuidAttribute(string guid)
        {
            Guid = new Guid(guid);
        }

        public Guid Guid { get; }
    }
}
