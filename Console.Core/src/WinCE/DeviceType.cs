namespace Console.Core.WinCE
{
    /// <summary>
    /// Device models; 0 is an unidentified device.
    /// </summary>
    public enum DeviceType
    {
        UNKNOWN = 0,
        Phoenix,
        TDX20,
        LDX10,
        KDT900,
        KDT3,
        M7225,
        Scepter,
    }
}
