using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace EvneNo.Console.Security
{
    /// <summary>
    /// MELVIZA Clients Modules.
    /// </summary>
    [Flags]
    [DataContract(Namespace = "http://www.evneno.com")]
    [GenerateTypeScript("LicenseEnumsAuto", "Admin\\License")]
    public enum ClientModules
    {
        /// <summary>
        /// None of MELVIZA Clients Modules.
        /// </summary>
        [EnumMember]
        None = 0,

        /// <summary>
        /// ConsoleMgmt.
        /// </summary>
        [EnumMember]
        [EnumDisplay("Console", true)]
        [LicenseModuleInfo("IDFMC", LicenseEditions.None, LicenseModuleInfoGroupType.None)]
        Console = 0x1,

        /// <summary>
        /// MELVIZA ClientWindows.
        /// </summary>
        [EnumMember]
        [EnumDisplay("Windows Desktop Endpoints", true)]
        [LicenseModuleInfo("MELVIZAFeatures", LicenseEditions.None, LicenseModuleInfoGroupType.None, IsSection = true)]
        WinClient = 0x2,

        /// <summary>
        /// MELVIZA ClientMac.
        /// </summary>
        [EnumMember]
        [EnumDisplay("Mac Desktop Endpoints", true)]
        [LicenseModuleInfo("MELVIZAMacFeatures", LicenseEditions.None, LicenseModuleInfoGroupType.None, IsSection = true)]
        MacClient = 0x4,

        /// <summary>
        /// ClientLinux.
        /// </summary>
        [EnumMember]
        [EnumDisplay("Linux Endpoints", true)]
        [LicenseModuleInfo("MELVIZALinuxFeatures", LicenseEditions.None, LicenseModuleInfoGroupType.None, IsSection = true)]
        LinuxClient = 0x8,

        /// <summary>
        /// DatabaseSearch.
        /// </summary>
        [EnumMember]
        [EnumDisplay("Database Servers", true)]
        [LicenseModuleInfo("DBS", LicenseEditions.None, LicenseModuleInfoGroupType.None)]
        Database = 0x10,

        /// <summary>
        /// Exchange.
        /// </summary>
        [EnumMember]
        [EnumDisplay("Exchange Servers", true)]
        [LicenseModuleInfo("EXCHANGESERVER", LicenseEditions.None, LicenseModuleInfoGroupType.None)]
        Exchange = 0x20,

        /// <summary>
        /// WEBCRAWLER.
        /// </summary>
        [EnumMember]
        [LicenseModuleInfo("WEBCRAWLER", LicenseEditions.None, LicenseModuleInfoGroupType.None)]
        Websites = 0x40,

        /// <summary>
        /// SharePoint.
        /// </summary>
        [EnumMember]
        [EnumDisplay("SharePoint Sites", true)]
        SharePoint = 0x80,

        /// <summary>
        /// OcrSearch.
        /// </summary>
        [EnumMember]
        [EnumDisplay("Image Searching (OCR)", true)]
        [LicenseModuleInfo("OCRSEARCH", LicenseEditions.None, LicenseModuleInfoGroupType.None)]
        Ocr = 0x100,

        /// <summary>
        /// NetworkSearch.
        /// </summary>
        [EnumMember]
        [EnumDisplay("Network Searching", true)]
        [LicenseModuleInfo("NETSEARCH", LicenseEditions.Enterprise | LicenseEditions.Mac | LicenseEditions.Linux | LicenseEditions.All, LicenseModuleInfoGroupType.None)]
        Network = 0x200,

        /// <summary>
        /// Server Installs.
        /// </summary>
        [EnumMember]
        [LicenseModuleInfo("SERVERINSTALL", LicenseEditions.Enterprise | LicenseEditions.All, LicenseModuleInfoGroupType.None)]
        ServerInstalls = 0x400,

        /// <summary>
        /// MultiFindSearch.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Multi")]
        [EnumMember]
        [EnumDisplay("MultiFind Searching", true)]
        [LicenseModuleInfo("MULTIFIND", LicenseEditions.Professional | LicenseEditions.Enterprise | LicenseEditions.All, LicenseModuleInfoGroupType.None)]
        MultiFind = 0x800,

        /// <summary>
        /// RegexCustomSearch.
        /// </summary>
        [EnumMember]
        [EnumDisplay("Custom Searching", true)]
        [LicenseModuleInfo("UDTREGEX", LicenseEditions.Professional | LicenseEditions.Enterprise | LicenseEditions.Mac | LicenseEditions.Linux | LicenseEditions.All, LicenseModuleInfoGroupType.None)]
        RegexSearch = 0x1000,

        /// <summary>
        /// PSTModule.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Pst")]
        [EnumMember]
        [EnumDisplay("Outlook PST Searching", true)]
        [LicenseModuleInfo("PST", LicenseEditions.Professional | LicenseEditions.Enterprise | LicenseEditions.All, LicenseModuleInfoGroupType.None)]
        OutlookPst = 0x2000,

        /// <summary>
        /// RemoteExchangeSearch.
        /// </summary>
        [EnumMember]
        [EnumDisplay("Outlook Exchange Profile Searching", true)]
        [LicenseModuleInfo("REMOTEEXCHANGE", LicenseEditions.Enterprise | LicenseEditions.All, LicenseModuleInfoGroupType.None)]
        OutlookExchange = 0x4000,

        /// <summary>
        /// LotusNotes Search Module.
        /// </summary>
        [EnumMember]
        [EnumDisplay("Lotus Notes Searching", true)]
        [LicenseModuleInfo("LOTUSNOTES", LicenseEditions.None, LicenseModuleInfoGroupType.None)]
        LotusNotes = 0x8000,

        /// <summary>
        /// ClassificationModule.
        /// </summary>
        [EnumMember]
        [LicenseModuleInfo("CLASSIFICATION", LicenseEditions.None, LicenseModuleInfoGroupType.None)]
        Classification = 0x10000,

        /// <summary>
        /// CloudModule - DropBox.
        /// </summary>
        [EnumMember]
        [LicenseModuleInfo("CLOUDDISCOVERY_DROPBOX", LicenseEditions.None, LicenseModuleInfoGroupType.RemoteCloudSearching)]
        CloudDiscoveryDropbox = 0x20000,

        /// <summary>
        /// CloudModule - Box.
        /// </summary>
        [EnumMember]
        [LicenseModuleInfo("CLOUDDISCOVERY_BOX", LicenseEditions.None, LicenseModuleInfoGroupType.RemoteCloudSearching)]
        CloudDiscoveryBox = 0x40000,
    }
}
