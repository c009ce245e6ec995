namespace EvneNo.ClientSettings.Core
{
    /// <summary>The operating systems a client runs on.</summary>
    public enum Platform
    {
        Windows,
        MacOsX,
        EndpointLinux,
    }

    /// <summary>The kind of value a setting holds.</summary>
    public enum SettingType
    {
        Text,
        Report,
    }

    /// <summary>What the settings of a policy container are for; 0 is a container of plain settings.</summary>
    public enum ContainerTypes
    {
        Settings,
        Tasks,
    }

    /// <summary>How a task's search is spread over a discovery team.</summary>
    public enum DistributedSearchType : byte
    {
        Normal,
    }

    /// <summary>The kinds of file a policy carries to its endpoints as an attachment.</summary>
    public enum PolicyAttachmentType
    {
        CustomDictionaries = 1,
    }

    /// <summary>The state of a policy attachment.</summary>
    public enum PolicyAttachmentState
    {
        AttachedTemporarily,
        Modified,
    }
}
