/*
 * Records audit events: each event becomes an AuditLogItem stamped with UTC time, type, optional
 * text and the caller's remote address, and is handed to an IAuditStorageProvider resolved from
 * the Unity container. The static Log and LogFormat overloads build and store one item at once. An
 * Audit instance instead queues items through CachedLog and writes them later through Commit,
 * either one at a time or as a batch. Both paths consult CanLog, which reads the global
 * AuditEnabled switch and AuditFilter. Information texts hold several values joined with
 * SeparatorChar, which FormatInformation splits back into format arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Principal;
using System.Web;

using EvneNo.Console.Config;
using EvneNo.Console.Data;
using EvneNo.Console.Security;

using EvneNo.Data;
using EvneNo.Data.SqlBuilder;

using EvneNo.Unity;

namespace EvneNo.Console.Auditing
{
  #region Audit
  public sealed class Audit : IDisposable
  {
    #region DummyAuditLogItem
    /// <summary>
    /// Returned by CachedLog when the type cannot be logged, so callers can still call Commit on
    /// it. It reports itself committed, its Commit does nothing, and it is never queued or given a
    /// Parent.
    /// </summary>
    private class DummyAuditLogItem : AuditLogItem
    {
      public override bool Committed
      {
        get
        {
          return true;
        }
        set
        {
        }
      }

      public override void Commit()
      {
      }
    }
    #endregion //DummyAuditLogItem

    #region member data
    /// <summary>
    /// Joins the separate values of an Information text; AuditInfoArgs.ToString writes it and
    /// FormatInformation splits on it.
    /// </summary>
    public static readonly char SeparatorChar = '¶';

    /// <summary>
    /// Captured once in the constructor, or null when noCurrentUser was set. It is used only to
    /// fill items that have no User of their own.
    /// </summary>
    private readonly string userName;
    
    private IDb db;
    /// <summary>
    /// True only when the Db property opened the connection itself, so Dispose never closes a
    /// connection the caller passed in.
    /// </summary>
    private bool disposeDb;

    /// <summary>
    /// Items queued by CachedLog until Commit; committed items stay in the list but are skipped by
    /// later commits.
    /// </summary>
    private readonly List<AuditLogItem> items = new List<AuditLogItem>();
		#endregion //member data

		#region constructor
		public Audit( IDb db = null, bool noCurrentUser = false )
    {
      this.db = db;
      this.userName = noCurrentUser ? null : Audit.GetUserName();
    }
    #endregion //constructor

    #region properties
    /// <summary>
    /// Lazily creates and opens a connection on first use when none was given to the constructor.
    /// </summary>
    private IDb Db
    {
      get
      {
        if ( this.db == null )
        {
          this.db = DbHelper.Create();
          this.db.OpenConnection();
          this.disposeDb = true;
        }

        return this.db;
      }
    }
    #endregion //properties

    #region methods
    #region static methods
    /// <summary>
    /// Turns a stored Information value back into readable text by splitting on SeparatorChar and
    /// passing the parts to string.Format. For example, information "a¶b" with format "{1} by {0}"
    /// gives "b by a". If the format refers to a missing index such as "{2}", the FormatException
    /// is caught and the parts are joined with a comma, giving "a, b". Empty information gives
    /// null, and an empty format returns the raw text.
    /// </summary>
    public static string FormatInformation( string information, string format )
    {
      if ( information.IsNullOrEmpty() )
        return null;

      if ( format.IsNullOrEmpty() )
        return information;

      var args = information.Split( Audit.SeparatorChar );

      try
      {
        return string.Format( format, args );
      }
      catch ( FormatException )
      {
        return args.Join( ", " );
      }
    }

    /// <summary>
    /// Reads the AuditTypeDescriptorAttribute from every AuditType enum field through reflection.
    /// An enum member without the attribute makes the whole call throw rather than return a partial
    /// map.
    /// </summary>
    public static Dictionary<AuditType, AuditTypeDescriptorAttribute> GetDescriptorsMap()
    {
      var result = new Dictionary<AuditType, AuditTypeDescriptorAttribute>();

      foreach ( AuditType item in Enum.GetValues( typeof( AuditType ) ) )
      {
        string name = item.ToString( );
        var type = item.GetType( );
        var field = type.GetField( name );
        var descriptor = field.GetCustomAttribute<AuditTypeDescriptorAttribute>();

        if ( descriptor == null )
          throw new ApplicationException( string.Format( "The code has not been defined on {0} type.", item ) );

        result[ item ] = descriptor;
      }

      return result;
    }
    #endregion //static methods
    
    #region commit methods
    /// <summary>
    /// Stores one cached item immediately through the Db property, opening a connection if needed.
    /// An already committed item is left alone, so a second call does nothing; CanLog is not
    /// re-checked here.
    /// </summary>
    public void Commit( AuditLogItem item )
    {
      if ( item == null )
        throw new ArgumentNullException( "item" );

      if ( item.Committed )
        return;

      if ( item.User.IsNullOrEmpty() )
        item.User = this.userName;

      Audit.StoreLogItem( this.Db, item );
      item.Committed = true;
    }

    /// <summary>
    /// Batch-stores the queued items that are not yet committed. Items are marked committed only
    /// after Store returns, so a throwing store leaves them uncommitted for a later call. Returns
    /// early when auditing is off globally or nothing is pending.
    /// </summary>
    public void Commit()
    {
      if ( !GlobalSettings.Current.General.AuditEnabled )
        return;

      // The filter is re-read at commit time, so a type dropped from AuditFilter after it was
      // queued is not written.
      var items =
      (
        from item in this.items
        where Audit.IsActive( item.Type ) && !item.Committed
        select item
      ).ToList();

      if ( items.Count == 0 )
        return;

      foreach ( var item in items )
        if ( item.User.IsNullOrEmpty() )
          item.User = this.userName;

      UnityContainerProvider.Resolve<IAuditStorageProvider>().Store( this.db, items );

      foreach ( var item in items )
        item.Committed = true;
    }

    private static void StoreLogItem( IDb db, AuditLogItem item )
    {
      UnityContainerProvider.Resolve<IAuditStorageProvider>( ).Store( db, item ); 
    }

    /// <summary>
    /// Both conditions come from GlobalSettings.Current at call time, so settings changes apply to
    /// later calls.
    /// </summary>
    public static bool CanLog( AuditType type )
    {
      return GlobalSettings.Current.General.AuditEnabled && Audit.IsActive( type );
    }

    /// <summary>
    /// Builds the item immediately, which runs delayedInformation and captures the timestamp and
    /// address now; only the store is deferred to Commit. Parent is set to this instance, so
    /// item.Commit routes back to Commit(AuditLogItem).
    /// </summary>
    public AuditLogItem CachedLog( AuditType type, Func<string> delayedInformation = null )
    {
      if ( !Audit.CanLog( type ) )
        return new Audit.DummyAuditLogItem();

      var item = new AuditLogItem( type, delayedInformation ) { Parent = this };
      this.items.Add( item );

      return item;
    }

    public AuditLogItem CachedLogFormat( AuditType type, Action<AuditInfoArgs> delayedInformation )
    {
      return this.CachedLog( type, Audit.GetDelayedArgsInformation( delayedInformation ) );
    }

    /// <summary>
    /// The format and args are applied when CachedLog constructs the item, not at commit time.
    /// </summary>
    public AuditLogItem CachedLog( AuditType type, string information = null, params string[] args )
    {
      return this.CachedLog( type, Audit.GetDelayedFormattedInformation( information, args ) );
    }

    /// <summary>
    /// Core of the static Log overloads. The information delegate runs only after CanLog passes, so
    /// text for disabled types is never built. The user is looked up on each call unless
    /// noCurrentUser is set, and the item is stored right away with the given db.
    /// </summary>
    public static void Log( IDb db, AuditType type, Func<string> delayedInformation = null, bool noCurrentUser = false )
    {
      if ( !Audit.CanLog( type ) )
        return;

      var item = new AuditLogItem( type, delayedInformation );

      if ( !noCurrentUser )
        item.User = Audit.GetUserName();

      Audit.StoreLogItem( db, item );
    }

    /// <summary>
    /// A null filter makes every type active; otherwise only the listed types are active.
    /// </summary>
    private static bool IsActive( AuditType type )
    {
      var filter = GlobalSettings.Current.General.AuditFilter.Value;

      return filter == null || filter.Contains( type );
    }

    /// <summary>
    /// Returns the name of the user reported by the system users service, or null when the service
    /// or the user is unavailable.
    /// </summary>
    private static string GetUserName()
    {
      string result = null;

      var user = MembershipHelper.GetSystemUsersService( true )?.GetUser( null );

      if ( user != null )
        result = user.Name;

      return result;
    }

		public static void LogFormat( AuditType type, Action<AuditInfoArgs> delayedInformation, bool noCurrentUser = false )
		{
			LogFormat( null, type, delayedInformation, noCurrentUser );
		}

    public static void LogFormat( IDb db, AuditType type, Action<AuditInfoArgs> delayedInformation, bool noCurrentUser = false )
    {
	    Log( db, type, Audit.GetDelayedArgsInformation( delayedInformation ), noCurrentUser );
	  }

    /// <summary>
    /// Wraps the callback so it fills a fresh AuditInfoArgs and yields its separator-joined text;
    /// for example, adding "x" and "y" produces "x¶y". A null callback gives null, so the item gets
    /// no Information.
    /// </summary>
    private static Func<string> GetDelayedArgsInformation( Action<AuditInfoArgs> delayedInformation )
    {
      if ( delayedInformation == null )
        return null;

      return
        ( ) =>
        {
          var args = new AuditInfoArgs();

          delayedInformation.Invoke( args );

          return args.ToString();
        };
    }

    public static void Log( AuditType type, Func<string> delayedInformation, bool noCurrentUser = false )
    {
      Log( null, type, delayedInformation, noCurrentUser );
    }

    public static void Log( IDb db, AuditType type, string information = null, bool noCurrentUser = false )
    {
      Log( db, type, ( ) => information, noCurrentUser );
    }

    public static void Log( AuditType type, string information = null, bool noCurrentUser = false )
    {
      Log( null, type, information, noCurrentUser );
    }

    public static void Log( AuditType type, string information, params string[] args )
    {
      Log( null, type, information, args );
    }

    public static void Log( IDb db, AuditType type, string information = null, params string[] args )
    {
	    Log( db, type, Audit.GetDelayedFormattedInformation( information, args ) );
    }

    /// <summary>
    /// The format runs only when both the text and args are non-empty, so text containing literal
    /// braces is kept as is when there are no args. For example, "{0} deleted" with args
    /// ["Report1"] becomes "Report1 deleted".
    /// </summary>
    private static Func<string> GetDelayedFormattedInformation( string information, string[] args )
    {
      return
        ( ) =>
        {
          return information.IsNullOrEmpty() || args.IsEmpty() ? information : string.Format( information, args );
        };
    }

    /// <summary>
    /// Disposes only a connection that this instance opened through Db, then clears it so a later
    /// Db access opens a new one.
    /// </summary>
    public void Dispose()
    {
      if ( this.db == null || !this.disposeDb )
        return;

      this.db.Dispose();
      this.db = null;
    }
    #endregion //commit methods
    #endregion //methods
  }
  #endregion //Audit

  #region AuditFilterInfoProvider
  /// <summary>
  /// Describes the audit log columns that reports can filter on, and maps each filter ID to its
  /// AuditLog column.
  /// </summary>
  public class AuditFilterInfoProvider : DataFiltering.IFilterInfoProvider
	{
    #region enum FilterId
    private enum FilterId
		{
			Timestamp,
			Type,
			User,
			Host,
			Information,
			IPAddress
		}
    #endregion //enum FilterId

    #region static data
    #region filter config
    /// <summary>
    /// Shared by all instances. Each entry's ID is a FilterId member, which GetFilterInfo parses
    /// back by name.
    /// </summary>
    private static readonly List<DataFiltering.FilterConfigInfo> filterConfig =
			new List<DataFiltering.FilterConfigInfo>
			{
				new DataFiltering.FilterConfigInfo( new Reports.Filtering.FilterItem( Reports.Filtering.FilterItemType.Date, FilterId.Timestamp, "Date / Time" ), destination: DataFiltering.FilterDestination.All ),
				DataFiltering.FilterConfigInfo.FromEnum<AuditType>( FilterId.Type, "Type", null, DataFiltering.FilterDestination.All, null ),
				new DataFiltering.FilterConfigInfo( new Reports.Filtering.FilterItem( Reports.Filtering.FilterItemType.String, FilterId.User, "User" ), destination: DataFiltering.FilterDestination.All ),
				new DataFiltering.FilterConfigInfo( new Reports.Filtering.FilterItem( Reports.Filtering.FilterItemType.String, FilterId.Host, "Host" ), destination: DataFiltering.FilterDestination.All ),
				new DataFiltering.FilterConfigInfo( new Reports.Filtering.FilterItem( Reports.Filtering.FilterItemType.String, FilterId.Information, "Information" ), destination: DataFiltering.FilterDestination.All ),
				new DataFiltering.FilterConfigInfo( new Reports.Filtering.FilterItem( Reports.Filtering.FilterItemType.String, FilterId.IPAddress, "IP Address" ), destination: DataFiltering.FilterDestination.All )
			};
		#endregion //filter config
    #endregion //static data

    #region properties
    #region IFilterInfoProvider
    public List<DataFiltering.FilterConfigInfo> FilterConfig => AuditFilterInfoProvider.filterConfig;
    #endregion //IFilterInfoProvider
		#endregion //properties

    #region methods
    #region IFilterInfoProvider
    /// <summary>
    /// Parses the string id as a FilterId; the default branch throws for any value that is not one
    /// of the six members.
    /// </summary>
    public SqlFieldName GetFilterInfo( string id )
		{
			switch ( EnumUtility.Parse<FilterId>( id ) )
			{
				case FilterId.Timestamp:
					return DbSchema.AuditLog.Timestamp;

				case FilterId.Type:
					return DbSchema.AuditLog.Type;

				case FilterId.User:
					return DbSchema.AuditLog.User;

				case FilterId.Host:
					return DbSchema.AuditLog.Host;

				case FilterId.Information:
					return DbSchema.AuditLog.Information;

				case FilterId.IPAddress:
					return DbSchema.AuditLog.IPAddress;

				default:
					throw new ApplicationException( "The filter ID value is invalid." );
			}
		}

    /// <summary>
    /// Rewrites only the Information condition, applying the comparison to the result of a database
    /// function called with the row's Type and the field instead of the raw stored text. Any other
    /// condition returns the clause unchanged with a null field.
    /// </summary>
    public Pair<ISqlWhereClause, SqlFieldName> ProcessFilterSql( Reports.Filtering.IFilterCondition condition, ISqlWhereClause clause, SqlStatementCollection statements )
		{
			if ( condition == null )
				throw new ArgumentNullException( "condition" );

			if ( condition.Name == FilterId.Information.ToString() )
			{
				Func<SqlCondition, ISqlWhereClause> convert = cond =>
				{
					var sqlCondition = new SqlCondition( new SqlFuncCall( "dbo.func_Console_FormatAuditLogInformation", ValueMode.Field, values: new object[] { DbSchema.AuditLog.Type, cond.Field } ).ToString(), cond.ComparisonOperator, string.Empty );
					// Cleared before copying, so only the original condition's values remain on
					// the rewritten condition.
					sqlCondition.Values.Clear();

					if ( !cond.Values.IsEmpty() )
						sqlCondition.Values.AddRange( cond.Values );

					return sqlCondition;
				};

				return DataFiltering.FilterInfoProviderHelper.ProcessFilterClauseWithConvert( condition.Name, clause, convert );
			}
			else
				return new Pair<ISqlWhereClause, SqlFieldName>( clause, null );
		}
		
		/// <summary>
		/// Consists of the audit log table alone, keyed on Timestamp.
		/// </summary>
		public Endpoints.SqlTableInfoHierarchy CreateTablesHierarchy()
		{
			return new Endpoints.SqlTableInfoHierarchy
			(
				DbSchema.AuditLog,
				new Endpoints.SqlTableInfo( DbSchema.AuditLog.Timestamp )
			);
		}
    #endregion //IFilterInfoProvider
    #endregion //methods
  }
  #endregion //AuditFilterInfoProvider

  #region AuditInfoArgs
  /// <summary>
  /// Collects the values of one Information text in order; ToString joins them with
  /// Audit.SeparatorChar.
  /// </summary>
  [System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix" )]
	public class AuditInfoArgs : List<string>
	{
    #region methods
    #region static methods
    /// <summary>
    /// Null entries become empty strings so each value keeps its position; for example, ["a", null,
    /// "c"] gives "a¶¶c". A null sequence gives null.
    /// </summary>
    public static string JoinStrings( IEnumerable<string> strings )
    {
      if ( strings == null )
        return null;

      return strings.Select( s => s ?? string.Empty ).Join( Audit.SeparatorChar.ToString() );
    }
    #endregion //static methods

    #region public methods
    /// <summary>
    /// Formats only when both text and args are non-empty; otherwise it adds the text as given,
    /// including null.
    /// </summary>
    public void AddFormat( string text, params object[] args )
    {
      if ( !text.IsNullOrEmpty() && !args.IsEmpty() )
        text = string.Format( text, args );

      this.Add( text );
    }

    /// <summary>
    /// Adds the Windows account the current code runs as, or an empty string when there is no
    /// identity.
    /// </summary>
    public void AddWindowsUser( )
    {
      var identity = WindowsIdentity.GetCurrent();
      this.Add( identity != null ? identity.Name : string.Empty );
    }

    public void AddEmpty()
    {
      this.Add( string.Empty );
    }

    /// <summary>
    /// A null object becomes an empty entry so later values keep their indexes for
    /// FormatInformation.
    /// </summary>
    public void AddObject( object obj )
    {
      if ( obj != null )
      {
        this.Add( obj.ToString() );
        return;
      }

      this.AddEmpty();
    }
    #endregion //public methods
    #endregion //methods

    #region object override methods
    public override string ToString()
    {
      return AuditInfoArgs.JoinStrings( this );
    }
    #endregion //object override methods
  }
  #endregion //AuditInfoArgs

  #region AuditLogItem
  /// <summary>
  /// One audit record. Only the DataMember properties are serialized; Parent and Committed stay
  /// local.
  /// </summary>
  [DataContract( Namespace = "http://www.product-vendor.example" )]
  public class AuditLogItem
  {
    #region data members
    [DataMember]
    public DateTime Timestamp { get; set; }

    [DataMember]
    public AuditType Type { get; set; }

    [DataMember]
    public string User { get; set; }

    [DataMember]
    public string Host { get; set; }

    [DataMember]
    public string IPAddress { get; set; }

    [DataMember]
    public string Information { get; set; }
    #endregion //data members

    #region methods
    #region static methods
    /// <summary>
    /// Performs a DNS lookup and returns the host name paired with the first IPv4 address found,
    /// keeping the input address when none is IPv4. Any exception from the lookup yields null.
    /// </summary>
    public static NameStringValuePair ResolveHostAndAddress( string ipAddress )
    {
      NameStringValuePair result = null;

      try
      {
        var entry = System.Net.Dns.GetHostEntry( ipAddress );

        if ( entry != null )
        {
          var host = entry.HostName;
          var address = entry.AddressList.FirstOrDefault( a => a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork );

          if ( address != null )
            ipAddress = address.ToString();

          result = new NameStringValuePair( host, ipAddress );
        }
      }
      catch
      {
        // swallow exceptions...
      }
      
      return result;
    }
    #endregion //static methods

    #region public methods
    /// <summary>
    /// Overwrites Host and IPAddress only when the lookup succeeded.
    /// </summary>
    public NameStringValuePair ResolveHostAndAddress()
    {
      var addr = AuditLogItem.ResolveHostAndAddress( this.IPAddress );

      if ( addr != null )
      {
        this.Host = addr.Name;
        this.IPAddress = addr.Value;
      }

      return addr;
    }
    #endregion //public methods
    #endregion //methods

    #region constructor
    /// <summary>
    /// Leaves every property at its default, with no timestamp or address.
    /// </summary>
    public AuditLogItem()
    {
    }

    /// <summary>
    /// Sets the timestamp in UTC and evaluates the information callback at once. Inside an ASP.NET
    /// request the address comes from REMOTE_ADDR, falling back to REMOTE_HOST when that is empty;
    /// outside a request it stays null.
    /// </summary>
    public AuditLogItem( AuditType type, Func<string> delayedInformation = null )
    {
      this.Timestamp = DateTime.UtcNow;
      this.Information = delayedInformation != null ? delayedInformation() : null;
      this.Type = type;

      var context = HttpContext.Current;

      if ( context?.Request != null )
      {
        this.IPAddress = context.Request.ServerVariables[ "REMOTE_ADDR" ];

        if ( this.IPAddress.IsNullOrEmpty() )
          this.IPAddress = context.Request.ServerVariables[ "REMOTE_HOST" ];
      }
    }
    #endregion //constructor

    #region properties
    #region public properties
    /// <summary>
    /// Set only by Audit.CachedLog, and required by Commit.
    /// </summary>
    public Audit Parent { get; internal set; }

    /// <summary>
    /// Virtual so the dummy item can always report true.
    /// </summary>
    public virtual bool Committed { get; set; }
    #endregion //public properties
    #endregion //properties

    #region methods
    #region public methods
    /// <summary>
    /// Throws for items not created through CachedLog, because they have no Audit to store them.
    /// </summary>
    public virtual void Commit()
    {
      if ( this.Parent == null )
        throw new InvalidOperationException();

      this.Parent.Commit( this );      
    }
    #endregion //public methods
    #endregion //methods
  }
  #endregion //AuditLogItem
}
