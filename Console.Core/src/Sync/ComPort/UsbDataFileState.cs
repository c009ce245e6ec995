namespace Console.Core.Sync.ComPort
{
    /// <summary>
    /// Where a device data file is: listed on the device, copied to PC storage, or saved in its
    /// converted form.
    /// </summary>
    internal enum UsbDataFileState
    {
        OnDevice,
        InPCStorage,
        SavedOnPC,
    }
}
