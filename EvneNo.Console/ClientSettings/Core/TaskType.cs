namespace EvneNo.ClientSettings.Core
{
    /// <summary>The tasks a console sends to an endpoint's client.</summary>
    public enum TaskType
    {
        None,
        SearchNow,
        HostName,
        GatherData,
        ResetPassword,
        DeleteSearchHistory,
        TAG_HUNTER,
        STORAGE_ENCRYPT,
        STORAGE_UNENCRYPT,
        STORAGE_SECURE,
    }
}
