using EvneNo.ClientSettings.Common.Masking;
using System.Diagnostics.CodeAnalysis;

namespace EvneNo.Console.Endpoints {
  /// <summary>
  /// All known identity types.
  /// </summary>
  public enum IdentityType {
    /// <summary>
    /// An identity's values can't be determined.
    /// </summary>
    [IdentityTypeId(269484032)]
    [IdentityTypeId(11023)]
    [IdentityTypeConfig("88AC9F33-EC7F-46D2-AF4C-9EFB43F979C8", MaskType.All, null)]
    [EnumDisplay(false)]
    Unknown = 0,

    /// <summary>
    /// Social Security Number identity.
    /// </summary>
    [IdentityTypeId(268435460)]
    [IdentityTypeId(268566528)]
    [IdentityTypeId(10001)]
    [IdentityTypeId(11021)]
    [IdentityTypeConfig("8108CF4B-8288-4344-BCFA-00BAB1A6FE41", MaskType.LeaveLastFour, "SSN", IsAnyFind = true)]
    SocialSecurityNumber = 1,

    /// <summary>
    /// Credit Card Number identity.
    /// </summary>
    [IdentityTypeId(268435464)]
    [IdentityTypeId(10002)]
    [IdentityTypeConfig("F7AA2C7F-AC7B-458E-AE6F-D6D816AB8E29", MaskType.LeaveLastFour, "CCN", IsAnyFind = true)]
    CreditCardNumber = 2,

    /// <summary>
    /// Password Identity.
    /// </summary>
    [IdentityTypeId(268435520)]
    [IdentityTypeId(268435584)]
    [IdentityTypeId(402653184)]
    [IdentityTypeId(10003)]
    [IdentityTypeId(11018)]
    [IdentityTypeId(11026)]
    [IdentityTypeConfig(
      "E63D803B-8F19-46BF-AC3A-A6AC9A4B80F4",
      MaskType.All,
      "PASS",
      IsAnyFind = true)]
    Password = 3,

    /// <summary>
    /// Bank Account Identity.
    /// </summary>
    [IdentityTypeId(268435472)]
    [IdentityTypeId(268435488)]
    [IdentityTypeId(335544320)]
    [IdentityTypeId(10004)]
    [IdentityTypeId(11017)]
    [IdentityTypeId(11025)]
    [IdentityTypeConfig(
      "035B962F-64B4-4A1D-AAA7-5B03E84D0649",
      MaskType.LeaveLastFour,
      "ACCT",
      IsAnyFind = true)]
    BankAccountNumber = 4,

    /// <summary>
    /// Driver's License Identity identity.
    /// </summary>
    [IdentityTypeId(268468224)]
    [IdentityTypeId(268500992)]
    [IdentityTypeId(268697600)]
    [IdentityTypeId(268959744)]
    [IdentityTypeId(10005)]
    [IdentityTypeId(11020)]
    [IdentityTypeId(11022)]
    [IdentityTypeConfig(
      "EA419093-1DAD-472F-BEBC-A2D46908A01E",
      MaskType.All,
      "DL",
      IsAnyFind = true)]
    DriversLicense = 5,

    /// <summary>
    /// Date of Birth identity.
    /// </summary>
    [IdentityTypeId(268435968)]
    [IdentityTypeId(301989888)]
    [IdentityTypeId(10006)]
    [IdentityTypeId(11024)]
    [IdentityTypeId(11027)]
    [IdentityTypeConfig(
      "A2505EE5-3125-452D-A892-9782269C957B",
      MaskType.All,
      "DOB",
      IsAnyFind = true)]
    [EnumDisplay("Date of Birth", true)]
    DateOfBirth = 6,

    /// <summary>
    /// US/Canada Telephone Number identity.
    /// </summary>
    [IdentityTypeId(268451840)]
    [IdentityTypeId(536870914)]
    [IdentityTypeId(10007)]
    [IdentityTypeId(11028)]
    [IdentityTypeConfig(
      "D51C1EED-689C-4D55-B931-B01AC4527006",
      MaskType.LeaveLastFour,
      "PHONE",
      IsAnyFind = true)]
    TelephoneNumber = 7,

    /// <summary>
    /// E-Mail Address identity.
    /// </summary>
    [IdentityTypeId(536870916)]
    [IdentityTypeId(536870920)]
    [IdentityTypeId(10008)]
    [IdentityTypeId(11029)]
    [IdentityTypeConfig(
      "18C50F64-9CA4-4D46-8FCA-FFFF885A0A16",
      MaskType.All,
      "EMAIL",
      IsAnyFind = true)]
    [EnumDisplay("E-Mail Address", true)]
    EmailAddress = 8,

    /// <summary>
    /// Personal Address Identity.
    /// </summary>
    [IdentityTypeId(268437504)]
    [IdentityTypeId(268443648)]
    [IdentityTypeId(10009)]
    [IdentityTypeId(11019)]
    [IdentityTypeConfig(
      "63FEFEF2-7EB8-4641-BDD4-7809DF6C0E51",
      MaskType.All,
      "ADDRESS",
      IsAnyFind = true)]
    PersonalAddress = 9,

    /// <summary>
    /// Passport Number identity.
    /// </summary>
    [IdentityTypeId(268435712)]
    [IdentityTypeId(10010)]
    [IdentityTypeConfig(
      "B22F2FAB-E3FA-49BB-8821-1771A905C028",
      MaskType.LeaveLastFour,
      "PASSPORT",
      IsAnyFind = true)]
    PassportNumber = 10,

    /// <summary>
    /// Mother's maiden name identity.
    /// </summary>
    [IdentityTypeId(268436480)]
    [IdentityTypeId(10011)]
    [IdentityTypeConfig(
      "D2978561-9EE2-4348-AB67-676840C6BA22",
      MaskType.All,
      "MAINDEN")]
    [EnumDisplay("Mother's Maiden Name", true)]
    MothersMaidenName = 11,

    /// <summary>
    /// Canadian Social Insurance Number identity.
    /// </summary>
    [IdentityTypeId(270532608)]
    [IdentityTypeId(10012)]
    [IdentityTypeConfig(
      "5BCD3FB8-61EA-4B2A-BBFE-500FEF9B0ED5",
      MaskType.All,
      "CANADASIN",
      IsAnyFind = true)]
    [EnumDisplay("Canada: SIN", true)]
    CanadaSin = 12,

    /// <summary>
    /// United Kingdom National Insurance Number (NINO) identity.
    /// </summary>
    [IdentityTypeId(272629760)]
    [IdentityTypeId(10013)]
    [IdentityTypeConfig(
      "67B49945-D840-4F19-8DFC-B778998F84AB",
      MaskType.All,
      "UKNINO",
      IsAnyFind = true)]
    [EnumDisplay("United Kingdom: NINO", true)]
    UnitedKingdomNino = 13,

    /// <summary>
    /// United Kingdom National Health Service Number (NHS) identity.
    /// </summary>
    [IdentityTypeId(276824064)]
    [IdentityTypeId(10014)]
    [IdentityTypeConfig(
      "888BF794-8679-447E-B8C9-2BC81C153C9A",
      MaskType.All,
      "UKNHS",
      IsAnyFind = true)]
    [EnumDisplay("United Kingdom: NHS", true)]
    [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Nhs")]
    UnitedKingdomNhs = 14,

    /// <summary>
    /// Australian Tax File Number identity.
    /// </summary>
    [IdentityTypeId(285212672)]
    [IdentityTypeId(10015)]
    [IdentityTypeConfig(
      "4311A870-F97C-4045-B7D7-A32F1447BB78",
      MaskType.All,
      "AUTFN",
      IsAnyFind = true)]
    [EnumDisplay("Australia: TFN", true)]
    [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Tfn")]
    AustraliaTfn = 15,

    /// <summary>
    /// Custom Regex identity
    /// </summary>
    [IdentityTypeId(268439552)]
    [IdentityTypeId(10016)]
    [IdentityTypeConfig(
      "FEFBAEAD-94E7-498D-B138-0F009B7CE06A",
      MaskType.All,
      "CUSTOMREGEX")]
    [EnumDisplay("Regular Expression", true)]
    CustomRegex = 16,

    /// <summary>
    /// Custom Keyword identity.
    /// </summary>
    [IdentityTypeId(10017)]
    [IdentityTypeConfig(
      "E1AB66F9-63E0-4D0F-A5BD-DCC44C73BF7F",
      MaskType.All,
      "CUSTOMKEYWORD")]
    [EnumDisplay("Keyword", true)]
    CustomKeyword = 17,

    /// <summary>
    /// Custom Dictionary identity.
    /// </summary>
    [IdentityTypeId(10018)]
    [IdentityTypeConfig(
      "CAF836C2-B943-4473-BAC4-771556CBD491",
      MaskType.All,
      "CUSTOMDICTIONARY")]
    [EnumDisplay("Dictionary", true)]
    CustomDictionary = 18,

    /// <summary>
    /// Custom Name identity.
    /// </summary>
    [IdentityTypeId(10019)]
    [IdentityTypeConfig(
      "5FD4AEC6-C4A1-4E1B-A2E0-C979D9B59F05",
      MaskType.All,
      "CUSTOMNAME")]
    [EnumDisplay(false)]
    CustomName = 19,

    /// <summary>
    /// NPI Number identity.
    /// </summary>
    [IdentityTypeId(10020)]
    [IdentityTypeConfig(
      "0CA787BB-55BE-462B-83C4-E8CBEE13AE73",
      MaskType.All,
      "NPINUMBER")]
    [EnumDisplay(false)]
    NpiNumber = 20,

    /// <summary>
    /// DEA Number identity.
    /// </summary>
    [IdentityTypeId(10021)]
    [IdentityTypeConfig(
      "05B287C5-EC85-4C63-83C8-E75D8E86BFB7",
      MaskType.All,
      "DEANUMBER")]
    [EnumDisplay(false)]
    DeaNumber = 21,

    /// <summary>
    /// Health Information identity.
    /// </summary>
    [IdentityTypeId(10022)]
    [IdentityTypeConfig(
      "885F9ADB-8F00-46B6-B1CD-03541D13147F", 
      MaskType.All, 
      "HEALTHINFO",
      IsAnyFind = true)]
    HealthInformation = 22,

    /// <summary>
    /// File Hash identity.
    /// </summary>
    [IdentityTypeId(10023)]
    [IdentityTypeConfig(
      "B1A8ADB4-798B-4000-8233-9C792A7F2A13",
      MaskType.Nothing,
      "FILEHASH")]
    FileHash = 23,

    /// <summary>
    /// Multi-format identity.
    /// </summary>
    [IdentityTypeId(536870928)]
    [IdentityTypeId(11030)]
    [IdentityTypeConfig(
      "47C94BC0-07E2-47AE-9C8C-F0F63018AB58",
      MaskType.All,
      null)]
    [EnumDisplay("MultiFind", false)]
    [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Multi")]
    MultiFind = 24,

    /// <summary>
    /// Custom type identity.
    /// </summary>
    [IdentityTypeId(12000)]
    [IdentityTypeConfig(
      "69A269D5-0918-46F0-966B-9F07389A6BD0",
      MaskType.All,
      null)]
    [EnumDisplay(false)]
    CustomType = 25
  }
}
