/*
 * Kinds of places where found data was located: files, mail messages and their attachments,
 * browser data, the registry, databases, web pages, SharePoint and cloud storage. Each member has
 * an explicit number, and most carry a display name.
 */
using System.Diagnostics.CodeAnalysis;

namespace EvneNo.Console.Endpoints {
  /// <summary>
  /// Data source types<para>Values: None, File, WinMail, WinMailAttach, OutlookMail, OutlookMailAttach,
  /// Reg, PS, Firefox, ArchiveFile, RecMoved, Dbs, MdbFile, WebUrl, ThunderbirdMail, ThunderbirdMailAttach,
  /// MboxMail, MboxMailAttach, LotusMail, LotusMailAttach, ExchangeMail, ExchangeMailAttach, ShadowFile,
  /// SharePoint, CloudStorage
  /// </para>.
  /// </summary>
  [GenerateTypeScript("EndpointsClassesAuto", "Endpoints", null, false)]
  public enum InternalLocationType {
    /// <summary>
    /// Numbers are explicit, so reordering members keeps each value; None is the zero default and
    /// File is 9.
    /// </summary>
    None = 0,

    /// <summary>
    /// Each mail source uses a number n for the message and n + 1 for its attachment, for example
    /// OutlookMail = 3 and OutlookMailAttach = 4, up to ExchangeMail = 20 and ExchangeMailAttach =
    /// 21.
    /// </summary>
    [EnumDisplay("Windows Mail or Outlook Express E-Mail Message", true)]
    WinMail = 1,

    [EnumDisplay("Windows Mail or Outlook Express Attachment", true)]
    WinMailAttach = 2,

    [EnumDisplay("Outlook E-Mail Message", true)]
    OutlookMail = 3,

    [EnumDisplay("Outlook Attachment", true)]
    OutlookMailAttach = 4,

    [EnumDisplay("Internet Explorer Browser Data", true)]
    PS = 5,

    [EnumDisplay("Firefox Browser Data", true)]
    Firefox = 6,

    [EnumDisplay("Windows Registry", true)]
    Reg = 7,

    [EnumDisplay("Compressed File", true)]
    ArchiveFile = 8,
    /// <summary>
    /// File, RecMoved, MdbFile, ShadowFile and CloudStorage carry no display attribute.
    /// </summary>
    File = 9,
    RecMoved = 10,
    MdbFile = 11,

    [EnumDisplay("Web Page", true)]
    WebUrl = 12,

    [EnumDisplay("Database Table", true)]
    [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Dbs")]
    Dbs = 13,

    [EnumDisplay("Thunderbird E-Mail Message", true)]
    ThunderbirdMail = 14,

    [EnumDisplay("Thunderbird Attachment", true)]
    ThunderbirdMailAttach = 15,

    [EnumDisplay("MBOX File E-Mail Message", true)]
    MboxMail = 16,

    [EnumDisplay("MBOX Attachment", true)]
    MboxMailAttach = 17,

    [EnumDisplay("Lotus Notes E-Mail Message", true)]
    LotusMail = 18,

    [EnumDisplay("Lotus Notes Attachment", true)]
    LotusMailAttach = 19,

    [EnumDisplay("Microsoft Exchange E-Mail Message", true)]
    ExchangeMail = 20,

    [EnumDisplay("Microsoft Exchange Attachment", true)]
    ExchangeMailAttach = 21,
    ShadowFile = 22,

    [EnumDisplay("SharePoint", true)]
    SharePoint = 23,
    CloudStorage = 24
  }
}
