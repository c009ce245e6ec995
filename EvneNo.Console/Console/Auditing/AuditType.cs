
namespace EvneNo.Console.Auditing {
  /// <summary>
  /// Type of audit log item.
  /// </summary>
  [GenerateTypeScript("CommonEnumsAuto", "~\\Core", null, false)]
  public enum AuditType {
    #region User Actions
    /// <summary>
    /// User logged into system.
    /// </summary>
    [EnumDisplay("User Login", true)]
    [AuditTypeDescriptor]
    UserLogOn = 0,

    /// <summary>
    /// User login failed.
    /// </summary>
    [EnumDisplay("User Login Failed", true)]
    [AuditTypeDescriptor]
    UserLogOnFailed = 1,

    /// <summary>
    /// User login change<para>Format: Windows user: {0}. Old login: {1}, new login: {2}</para>.
    /// </summary>
    [AuditTypeDescriptor("Windows user: {0}. Old login: {1}, new login: {2}")]
    AdminUserChange = 2,

    /// <summary>
    /// Windows user password change<para>Format: Windows user: {0}</para>.
    /// </summary>
    [AuditTypeDescriptor("Windows user: {0}")]
    AdminPasswordChange = 3,

    /// <summary>
    /// User password change<para>Format: User name: {0}</para>.
    /// </summary>
    [AuditTypeDescriptor("User name: {0}")]
    UserPasswordChange = 4,

    /// <summary>
    /// Unlock windows user<para>Format: Windows user: {0}. Login: {1}</para>.
    /// </summary>
    [AuditTypeDescriptor("Windows user: {0}. Login: {1}")]
    AdminUserUnlock = 5,

    /// <summary>
    /// Lock windows user<para>Format: {0} '{1}' user</para>.
    /// </summary>
    [AuditTypeDescriptor("{0} '{1}' user")]
    UserLock = 6,

    /// <summary>
    /// User created<para>Format: User name: {0}</para>.
    /// </summary>
    [AuditTypeDescriptor("User name: {0}")]
    UserCreate = 7,

    /// <summary>
    /// User deleted<para>Format: User name: {0}</para>.
    /// </summary>
    [AuditTypeDescriptor("User name: {0}")]
    UserDelete = 8,
    #endregion

    #region Client Actions
    /// <summary>
    /// New client uploaded<para>Format: {0}, version: {1}</para>.
    /// </summary>
    [AuditTypeDescriptor("{0}, version: {1}")]
    ClientItemUploaded = 9,

    /// <summary>
    /// Client item removed.
    /// </summary>
    [AuditTypeDescriptor]
    ClientItemRemoved = 10,

    /// <summary>
    /// Remote result action scheduled<para>Format: {0}, {2}: {1}</para>.
    /// </summary>
    [AuditTypeDescriptor("{0}, {2}: {1}")]
    RemoteResultActionScheduled = 11,

    /// <summary>
    /// Remote result action cleared <para>Format: {0}, {2}: {1}</para>.
    /// </summary>
    [AuditTypeDescriptor("{0}, {2}: {1}")]
    RemoteResultActionCleared = 12,
    #endregion

    #region Tags
    /// <summary>
    /// Tag creation<para>Format: Id: {0}, Name: {1}, Type: {2}, Query: {3}</para>.
    /// </summary>
    [AuditTypeDescriptor("Id: {0}, Name: {1}, Type: {2}, Query: {3}")]
    TagCreate = 13,

    /// <summary>
    /// Tag change<para>Format: Id: {0}, Name: {1}, Type: {2}, Query: {3}</para>.
    /// </summary>
    [AuditTypeDescriptor("Id: {0}, Name: {1}, Type: {2}, Query: {3}")]
    TagChange = 14,

    /// <summary>
    /// Tag deleted<para>Format: Id: {0}, Name: {1}</para>.
    /// </summary>
    [AuditTypeDescriptor("Id: {0}, Name: {1}")]
    TagDelete = 15,
    #endregion Tags

    #region Policies

    /// <summary>
    /// Policy was created<para>Format: {0}, Name: {1}, Type: {2}</para>.
    /// </summary>
    [AuditTypeDescriptor("{0}, Name: {1}, Type: {2}")]
    PolicyCreate = 16,

    /// <summary>
    /// Policy was changed<para>Format: Name: {0}, {1}</para>.
    /// </summary>
    [AuditTypeDescriptor("Name: {0}, {1}")]
    PolicyChange = 17,

    /// <summary>
    /// Policy was deleted<para>Format: {0}</para>.
    /// </summary>
    [AuditTypeDescriptor("{0}")]
    PolicyDelete = 18,
    #endregion Policies

    /// <summary>
    /// Endpoints were merged<para>Format: Target: {0}, Source {1}, Mode: {2}, All modes: {3}</para>.
    /// </summary>
    [AuditTypeDescriptor("Target: {0}, Source {1}, Mode: {2}, All modes: {3}")]
    EndpointsMerge = 19,

    #region Workflow

    /// <summary>
    /// Manual Classification was changed<para>Format: {0} {1}, Endpoint: {2}, Location: {3}</para>.
    /// </summary>
    [AuditTypeDescriptor("{0} {1}, Endpoint: {2}, Location: {3}")]
    ClassificationManualChange = 20,

    /// <summary>
    /// Automatic Classification was changed<para>Format: {0} {1}, Endpoint: {2}, Location: {3}, Rule: {4}</para>.
    /// </summary>
    [AuditTypeDescriptor("{0} {1}, Endpoint: {2}, Location: {3}, Rule: {4}")]
    ClassificationAutoChange = 21,
    #endregion Workflow

    #region Schedule Commands

    /// <summary>
    /// Schedule was created<para>Format: {0}, Information: {1}, Id: {2}</para>.
    /// </summary>
    [AuditTypeDescriptor("{0}, Information: {1}, Id: {2}")]
    ScheduleCreate = 22,

    /// <summary>
    /// Schedule was changed<para>Format: {0}, Information: {1}, Id: {2}</para>.
    /// </summary>
    [AuditTypeDescriptor("{0}, Information: {1}, Id: {2}")]
    ScheduleChange = 23,

    /// <summary>
    /// Schedule was deleted<para>Format: {0}, Information: {1}, Id: {2}</para>.
    /// </summary>
    [AuditTypeDescriptor("{0}, Information: {1}, Id: {2}")]
    ScheduleDelete = 24,
    #endregion Schedule Commands

    /// <summary>
    /// Endpoint was pruned.
    /// </summary>
    [AuditTypeDescriptor]
    EndpointPruned = 25
  }
}
