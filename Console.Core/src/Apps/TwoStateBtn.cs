namespace Console.Core.Apps
{
    /// <summary>
    /// The buttons that swap an up and a down image (ButtonImages); UNKNOWN has no images.
    /// </summary>
    public enum TwoStateBtn
    {
        UNKNOWN,
        NewSuite,
        OpenSuite,
        SaveSuite,
        SaveSuiteAs,
        NewApp,
        DeleteApp,
        CopyApp,
        CopyAppTo,
        SuiteToDevice,
        LoadPredefined,
        LoadDevice,
        LoadFile,
        LoadBlank,
        LoaderClose
    }
}
