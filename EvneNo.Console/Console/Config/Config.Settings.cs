/*
 * Declares the console's settings aggregates. GlobalSettings holds the application-wide sections
 * and is reached as a lazily created shared instance; UserSettings holds per-user sections keyed
 * by a user ID. Each constructor creates its sections, passing itself in so they attach to the
 * aggregate, and calls Initialize only after every section exists. ADConfiguration is the Active
 * Directory section, holding the configured forests along with the search and synchronization
 * options and their defaults.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Web;

using Unity;

using EvneNo.Config;
using EvneNo.Data;
using EvneNo.Ldap;
using EvneNo.Security;
using EvneNo.Unity;

namespace EvneNo.Console.Config
{
	#region ADConfiguration
	public class ADConfiguration : SettingsSection, IActiveDirectoryConfiguration
	{
    #region member data
    #region config values
    /// <summary>
    /// The forest list is kept in an encryptable setting value.
    /// </summary>
    public EncryptableClassSettingValue<ObservableCollection<Ldap.Forest>> Forests { get; }
		public SettingValue<bool> AllowLdapTags { get; }
    public SettingValue<bool> SynchronizeGroupsInTags { get; set; }
    public SettingValue<bool> AllowAutoRoles { get; }
		public SettingValue<int> SearchTimeout { get; }
		public SettingValue<int> UsersSyncBatchSize { get; }
		public SettingValue<bool> SyncGroups { get; }
#endregion //config values
    #endregion //member data

    #region constructor
    /// <summary>
    /// Defaults are LDAP tags allowed, group tag sync on, auto roles off, a search timeout of 60,
    /// user sync batches of 50, and group sync on. Change notifications are not subscribed.
    /// </summary>
    public ADConfiguration( ISectionsAggregate aggregate ) : base( aggregate, subscribeChanges: false )
		{
			this.Forests = new EncryptableClassSettingValue<ObservableCollection<Forest>>();
			this.AllowLdapTags = new SettingValue<bool>( true );
      this.SynchronizeGroupsInTags = new SettingValue<bool>( true );
			this.AllowAutoRoles = new SettingValue<bool>( false );
			this.SearchTimeout = new SettingValue<int>( 60 );
			this.UsersSyncBatchSize = new SettingValue<int>( 50 );
			this.SyncGroups = new SettingValue<bool>( true );
		}
    #endregion //constructor

    #region methods
    #region list pair building methods
    /// <summary>
    /// Lists the name and server of every valid, enabled forest. When roots are given, only forests
    /// whose servers match some root's forest are kept; a null or empty root list applies no
    /// restriction.
    /// </summary>
    public List<NameStringValuePair> GetValidForestPairs( List<Console.Security.RoleADRoot> roots = null )
		{
			bool hasRoots = !roots.IsEmpty();

			return
			(
				from forest in this.Forests.Value
				where forest.IsValid &&
					  forest.IsEnabled &&
					  ( !hasRoots || roots.Any( r => forest.AreServersEqual( r.Forest ) ) )
				select new NameStringValuePair( forest.Name, forest.Server )
			).ToList();
		}
    #endregion //list pair building methods
    #endregion //methods

    #region properties
    #region public properties
    /// <summary>
    /// Valid once at least one forest has its Active flag set, which is a separate check from the
    /// IsValid and IsEnabled tests used by GetValidForestPairs.
    /// </summary>
    public bool IsValid { get { return this.ActiveForests.Any(); } }
		public IEnumerable<Forest> ActiveForests => from f in this.Forests.Value where f.Active select f;
    #endregion //public properties
    #region IActiveDirectoryConfiguration
    /// <summary>
    /// These explicit members hand the interface plain values, relying on the setting wrappers
    /// converting to their values.
    /// </summary>
    ObservableCollection<Forest> IActiveDirectoryConfiguration.Forests => this.Forests;

    int IActiveDirectoryConfiguration.SearchTimeout => this.SearchTimeout;
    #endregion //IActiveDirectoryConfiguration
    #endregion //properties
    
  }
  #endregion //ADConfiguration
  
	#region GlobalSettings
	/// <summary>
	/// Global settings class used to access the application configuration repository.
	/// </summary>
	public class GlobalSettings : SectionsAggregate
	{
    #region member data
    /// <summary>
    /// Not readonly, because the detector below can replace it with a new Lazy, after which Current
    /// resolves through the replacement.
    /// </summary>
    private static Lazy<GlobalSettings> instance = new Lazy<GlobalSettings>( );
		
		/// <summary>
		/// Kept in a static field so it stays alive. It is given the current Lazy and a callback
		/// that swaps it.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields", Justification = "We're keeping the reference." )]
		private static readonly SectionsAggregateUnityRegistrationDetector<GlobalSettings> detector = new SectionsAggregateUnityRegistrationDetector<GlobalSettings>( instance, value => instance = value );
    #endregion //member data

    #region properties
    /// <summary>
    /// Creates the settings on first access through the parameterless constructor, which passes no
    /// repository.
    /// </summary>
    public static GlobalSettings Current => GlobalSettings.instance.Value;

    #region config values
    public SetupConfiguration Setup { get; }
    public GeneralConfiguration General { get; }
    public AuthConfiguration Auth { get; }
    public ADConfiguration AD { get; }
    public SmtpConfiguration Smtp { get; }
    public EndpointsConfiguration Endpoints { get; }
    public ImportConfiguration Import { get; }
    public ServerServiceConfiguration ServerService { get; }
    public WebServicesConfiguration WebServices { get; }
    public ConsoleConfiguration Console { get; }
    public ExportConfiguration Export { get; }
    public ReportsConfiguration Reports { get; }
    public WorkflowConfiguration Workflow { get; }
    public DiscoveryTeamsConfiguration DiscoveryTeams { get; }
    public GatherDataConfiguration GatherData { get; }
		#endregion //config values
    #endregion //properties

    #region constructor
    public GlobalSettings() : this( null )
		{
		}

		/// <summary>
		/// All sections must exist before Initialize, which runs last.
		/// </summary>
		public GlobalSettings( SettingsRepository repository ) : base( null, repository )
		{
			this.Setup = new SetupConfiguration( this );
			this.General = new GeneralConfiguration( this );
			this.Auth = new AuthConfiguration( this );
			this.AD = new ADConfiguration( this );

			this.Smtp = new SmtpConfiguration( this );
			this.Endpoints = new EndpointsConfiguration( this );
			this.Import = new ImportConfiguration( this );
			this.ServerService = new ServerServiceConfiguration( this );
			this.WebServices = new WebServicesConfiguration( this );
			this.Console = new ConsoleConfiguration( this );
			this.Export = new ExportConfiguration( this );
			this.Reports = new ReportsConfiguration( this );
      this.Workflow = new WorkflowConfiguration( this );
      this.DiscoveryTeams = new DiscoveryTeamsConfiguration( this );
      this.GatherData = new GatherDataConfiguration( this );
			this.Initialize();
		}
    #endregion //constructor
  }
  #endregion //GlobalSettings

	#region UserSettings
	public class UserSettings : SectionsAggregate
	{
    #region constructor
    /// <summary>
    /// Builds the settings for the current system user's ID.
    /// </summary>
    [InjectionConstructor]
		public UserSettings() : this( SystemUser.CurrentUserId )
		{
		}

		/// <summary>
		/// Passes the user ID and no repository to the base; Initialize runs after every section is
		/// created.
		/// </summary>
		public UserSettings( Guid? userId ) : base( userId, null )
		{
			this.Results = new ResultsSettings( this );
			this.Reports = new ReportsSettings( this );
			this.Policies = new PoliciesSettings( this );
			this.Endpoints = new EndpointsSettings( this );
			this.Dashboard = new DashboardSettings( this );
			this.Workflow = new WorkflowSettings( this );
			this.Data = new DataSettings( this );
			this.UI = new UISettings( this );
			this.Initialize();
		}
    #endregion //constructor

    #region properties
    #region config values
    public ResultsSettings Results { get; }
    public ReportsSettings Reports { get; }
    public PoliciesSettings Policies { get; }
    public EndpointsSettings Endpoints { get; }
    public DashboardSettings Dashboard { get; }
    public WorkflowSettings Workflow { get; }
    public DataSettings Data { get; }
    public UISettings UI { get; }
		#endregion //config values
    #endregion //properties
  }
  #endregion //UserSettings
}
