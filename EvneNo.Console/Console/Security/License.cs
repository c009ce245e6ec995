/*
 * Reads, checks and writes a license stored as INI-style text made of bracketed sections and
 * Key=Value lines. ParseLicense splits the text with ParseConfigFile. It reads values through
 * small lambdas that share one current-section variable, converts each value with the Parse
 * helpers and returns null on the first malformed value. It then derives client module flags from
 * edition defaults and per-platform sections, and console module flags from the Console section.
 * Validate checks existence, evaluation state, version range, modules and expiry in a fixed order,
 * UpdateCodePermissions uses that result to strip permissions, and ToString writes the license
 * back through LicenseBuilder, emitting only client modules that differ from the edition defaults.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using EvneNo.Client.Common;

namespace EvneNo.Console.Security
{
    /// <summary>
    /// License info.
    /// </summary>
    [DataContract( Namespace = "http://contracts.example" )]
    [GenerateTypeScript( "LicenseClassesAuto", "Admin\\License", null, false )]
    public class License
    {
        /// <summary>
        /// Exact pattern for the Expire and ExpWarning values and for the written Date option;
        /// ParseDateTime rejects any text of another shape, such as one with separators.
        /// </summary>
        private const string DateFormat = "yyyyMMdd";

        /// <summary>
        /// Required section: ParseLicense returns null when it is absent, and ToString writes it
        /// first without a preceding blank line.
        /// </summary>
        private const string LicenseSectionName = "MELVIZALicense";

        private const string NameKeyName = "Name";

        private const string VersionKeyName = "DCVER";

        /// <summary>
        /// Either version bound may be absent, but ParseLicense rejects text that yields neither,
        /// and Validate reports InvalidVersion for an instance with neither.
        /// </summary>
        private const string MinVersionKeyName = "DCVER_MIN";

        private const string MaxVersionKeyName = "DCVER_MAX";

        private const string ExpireKeyName = "Expire";

        private const string MaintenanceExpirationKeyName = "ExpWarning";

        private const string EmployeesKeyName = "EmployeeQty";

        private const string DevicesKeyName = "DeviceQty";

        private const string DesktopsKeyName = "DesktopQty";

        private const string ServersKeyName = "ServerQty";

        private const string ShowWarningKeyName = "ConsoleLicenseWarning";

        private const string EditionKeyName = "Edition";

        private const string CopiesKeyName = "Copies";

        /// <summary>
        /// Copies value that marks a manual evaluation license; it fails quantity parsing, is then
        /// accepted as a special case, and ToString writes it back for EvaluationMode.Manual.
        /// </summary>
        private const string EvaluationCopiesString = "EVALUATION ONLY";

        private const string MelvizaFeaturesAdminSectionName = "MELVIZAFeatureAdmin";

        /// <summary>
        /// When this option is Yes in the admin section, every client module is enabled and the
        /// per-platform sections are not read at all.
        /// </summary>
        private const string AllfeaturesKeyName = "ALLFEATURES";

        /// <summary>
        /// Per-platform client module sections are read in Win, Mac, Linux order, so a later
        /// section can clear a module that an earlier one set; ToString writes only the one that
        /// matches the edition.
        /// </summary>
        private const string WinClientSectionName = "MELVIZAFeatures";
        private const string MacClientSectionName = "MELVIZAMacFeatures";
        private const string LinuxClientSectionName = "MELVIZALinuxFeatures";
        /// <summary>
        /// Lists console modules to switch off; when parsing, only No values have any effect.
        /// </summary>
        private const string ConsoleSectionName = "Console";

        /// <summary>
        /// Written for an absent quantity and read back as null; ParseQuantity rejects values below
        /// it.
        /// </summary>
        private const int QuantityUnspecified = -1;

        /// <summary>
        /// UpdateCodePermissions removes these permissions when the key module is missing from
        /// ConsoleModules; console modules not listed here never cause any permission to be
        /// removed.
        /// </summary>
        private static readonly Dictionary<ConsoleModules, Permission[]> modulesPermissions =
            new Dictionary<ConsoleModules, Permission[]>
                {
                    {
                        ConsoleModules.Reports, new[]
                            {
                                Permission.Results,
                                Permission.Reports
                            }
                        },
                        {ConsoleModules.Remediation, new[] {Permission.Remediation}},
                        {ConsoleModules.Policies, new[] {Permission.ManagePolicies}},
                        {
                            ConsoleModules.Classification, new[]
                            {
                                Permission.Classify,
                                Permission.ClassificationMatchesColumn
                            }
                        },
                        {
                            ConsoleModules.Workflow, new[]
                            {
                                Permission.ManageWorkflow,
                                Permission.WorkflowStatusMatchesColumn,
                                Permission.AssigneeMatchesColumn
                            }
                        }
                };

        /// <summary>
        /// ORs each module flag into the running value; seeded with ClientModules.None, it yields
        /// the union of every module in a sequence, and both ParseLicense and
        /// GetDefaultClientModules use it.
        /// </summary>
        private static readonly Func<ClientModules, Pair<ClientModules, LicenseModuleInfoAttribute>, ClientModules> clientModuleAggregator =
            ( current, p ) => current | p.First;

        /// <summary>
        /// ParseLicense and InvalidLicense build instances through this constructor, so they start
        /// as existing with the warning shown.
        /// </summary>
        public License()
        {
            Existing = true;
            ShowWarning = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="License" /> class.
        /// </summary>
        /// <param name="existing">Whether license exists.</param>
        /// <param name="evaluationState">The state of the evaluation.</param>
        public License( bool existing, EvaluationState evaluationState = EvaluationState.None )
        {
            // Unlike the parameterless constructor, this leaves ShowWarning false; with no version
            // bounds set, Validate cannot return Valid for such an instance.
            Existing = existing;
            EvaluationState = evaluationState;
        }

        /// <summary>
        /// Gets the edition.
        /// </summary>
        /// <value>The edition.</value>
        [DataMember]
        public LicenseEditions Edition { get; internal set; }

        /// <summary>
        /// Gets the modules.
        /// </summary>
        /// <value>The modules.</value>
        [DataMember]
        public ConsoleModules ConsoleModules { get; internal set; }

        /// <summary>
        /// Client module flags as ParseLicense builds them; the Console flag among them decides
        /// whether ParseLicense licenses any console module.
        /// </summary>
        [DataMember]
        public ClientModules ClientModules { get; internal set; }

        /// <summary>
        /// Gets the expiration.
        /// </summary>
        /// <value>The expiration.</value>
        [DataMember]
        public DateTime? Expiration { get; internal set; }

        /// <summary>
        /// Gets or sets the maintenance expiration.
        /// </summary>
        /// <value>The maintenance expiration.</value>
        [DataMember]
        public DateTime? MaintenanceExpiration { get; internal set; }

        /// <summary>
        /// Gets or sets the min version.
        /// </summary>
        /// <value>The min version.</value>
        [DataMember]
        public SystemVersion MinVersion { get; set; }

        /// <summary>
        /// Gets or sets the max version.
        /// </summary>
        /// <value>The max version.</value>
        [DataMember]
        public SystemVersion MaxVersion { get; set; }

        /// <summary>
        /// Gets the licensee name.
        /// </summary>
        /// <value>The name.</value>
        [DataMember]
        public string Name { get; internal set; }

        /// <summary>
        /// Gets the number of copies where machines are counted.
        /// </summary>
        /// <value>The number of copies.</value>
        [DataMember]
        public int? Copies { get; internal set; }

        /// <summary>
        /// Gets the number of employees.
        /// </summary>
        /// <value>The number of employees.</value>
        [DataMember]
        public int? Employees { get; internal set; }

        /// <summary>
        /// Gets the number of devices.
        /// </summary>
        /// <value>The number of devices.</value>
        [DataMember]
        public int? Devices { get; internal set; }

        /// <summary>
        /// Gets the number of desktop devices.
        /// </summary>
        /// <value>The number of desktop devices.</value>
        [DataMember]
        public int? Desktops { get; internal set; }

        /// <summary>
        /// Gets number of server devices.
        /// </summary>
        /// <value>The number of server devices.</value>
        [DataMember]
        public int? Servers { get; internal set; }

        /// <summary>
        /// Gets whether license exists.
        /// </summary>
        /// <value>Whether license exists.</value>
        [DataMember]
        public bool Existing { get; internal set; }

        /// <summary>
        /// Gets whether show warning.
        /// </summary>
        /// <value>Whether show warning.</value>
        [DataMember]
        public bool ShowWarning { get; internal set; }

        /// <summary>
        /// Gets the state of the evaluation.
        /// </summary>
        /// <value>The state of the evaluation.</value>
        [DataMember]
        public EvaluationState EvaluationState { get; internal set; }

        /// <summary>
        /// Gets the evaluation mode.
        /// </summary>
        /// <value>The evaluation mode.</value>
        [DataMember]
        public EvaluationMode EvaluationMode { get; internal set; }

        /// <summary>
        /// Validates the license.
        /// </summary>
        /// <returns></returns>
        public LicenseValidationResult Validate()
        {
            // no license
            if ( !Existing )
            {
                // Checked first, so a missing license reports Missing whatever its other fields
                // hold.
                return LicenseValidationResult.Missing;
            }

            // not a valid evaluation license
            if ( EvaluationMode == EvaluationMode.Auto && EvaluationState != EvaluationState.Started )
            {
                // ParseLicense sets Auto for an Evaluation edition with a numeric or empty Copies
                // value; such a license is valid only once EvaluationState is Started, while
                // Manual evaluation licenses skip this check.
                return LicenseValidationResult.Invalid;
            }

            // no version at all in license
            if ( MinVersion == null && MaxVersion == null )
            {
                // InvalidLicense relies on this check to produce a license that never validates.
                return LicenseValidationResult.InvalidVersion;
            }

            // current version
            Version version = VersionHelper.GetCurrentVersion( false );

            // greater than min version
            if ( MinVersion != null )
            {
                // The lower bound compares major, then minor, then build, going one part deeper
                // only while the earlier parts are equal, and a negative Minor or Build in the
                // bound skips that part. Example: MinVersion 7.2 with no build passes for 7.2.5
                // and 8.0.0 and fails for 7.1.9. Revision is never compared.
                if ( version.Major < MinVersion.Major )
                {
                    return LicenseValidationResult.InvalidVersion;
                }

                if ( version.Major == MinVersion.Major && MinVersion.Minor >= 0 )
                {
                    if ( version.Minor < MinVersion.Minor )
                    {
                        return LicenseValidationResult.InvalidVersion;
                    }

                    if ( version.Minor == MinVersion.Minor && MinVersion.Build >= 0 )
                    {
                        if ( version.Build < MinVersion.Build )
                        {
                            return LicenseValidationResult.InvalidVersion;
                        }
                    }
                }
            }

            // less than max version
            if ( MaxVersion != null )
            {
                // The upper bound mirrors the lower one. Example: MaxVersion 7 with a negative
                // minor accepts 7.9.3 because only the majors are compared, while 8.0 fails.
                if ( version.Major > MaxVersion.Major )
                {
                    return LicenseValidationResult.InvalidVersion;
                }

                if ( version.Major == MaxVersion.Major && MaxVersion.Minor >= 0 )
                {
                    if ( version.Minor > MaxVersion.Minor )
                    {
                        return LicenseValidationResult.InvalidVersion;
                    }

                    if ( version.Minor == MaxVersion.Minor && MaxVersion.Build >= 0 )
                    {
                        if ( version.Build > MaxVersion.Build )
                        {
                            return LicenseValidationResult.InvalidVersion;
                        }
                    }
                }
            }

            // is any module is allowed
            if ( ConsoleModules == 0 )
            {
                // Reached, for example, when ParseLicense found no Console client module, since it
                // fills ConsoleModules only in that case, or when the Console section switched
                // every console module off.
                return LicenseValidationResult.Disallowed;
            }

            // whether license has been expired
            if ( Expiration.HasValue )
            {
                // check date
                if ( Expiration.Value.Date <= DateTime.Today )
                {
                    // The comparison is by whole days and inclusive, so a license whose expiration
                    // day is today already reports Expired; a null Expiration never expires.
                    return LicenseValidationResult.Expired;
                }
            }

            // valid
            return LicenseValidationResult.Valid;
        }

        public string ExpirationAsString
        {
            get
            {
                // Auto evaluation licenses always show the fixed evaluation text; other licenses
                // show the expiration date in the current culture's short format, or Perpetual
                // when there is no date.
                return ( EvaluationMode == EvaluationMode.Auto ? "Evaluation Only. Not for commercial use." : Expiration?.ToShortDateString() ) ?? "Perpetual";
            }
        }

        /// <summary>
        /// Returns an invalid license.
        /// </summary>
        public static License InvalidLicense()
        {
            // make license invalid by setting invalid versions
            return new License
                       {
                           MinVersion = null,
                           MaxVersion = null
                       };
        }

        /// <summary>
        /// Updates application permissions according to the license.
        /// </summary>
        /// <param name="permissions">The permissions to be updated.</param>
        public void UpdateCodePermissions( PermissionInfoCollection permissions )
        {
            if ( permissions == null )
            {
                throw new ArgumentNullException( "permissions" );
            }

            // Any result other than Valid removes every permission, not only the ones tied to
            // modules.
            if ( Validate() != LicenseValidationResult.Valid || ConsoleModules == 0 )
            {
                permissions.Clear();
                return;
            }

            // removes permissions for disallowed modules
            foreach ( KeyValuePair<ConsoleModules, Permission[]> pair in modulesPermissions )
            {
                // Only modules with no bit set in ConsoleModules lose their permissions. For
                // example, without Workflow, ManageWorkflow, WorkflowStatusMatchesColumn and
                // AssigneeMatchesColumn are removed while the Reports permissions stay.
                if ( ( ConsoleModules & pair.Key ) == 0 )
                {
                    foreach ( Permission permission in pair.Value )
                    {
                        // A permission that is not in the collection is skipped.
                        PermissionInfo<int> value = permissions.FindPermission( permission );
                        if ( value != null )
                        {
                            permissions.Remove( value );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Parses license from the string.
        /// </summary>
        /// <param name="data">The string with data.</param>
        /// <returns>Instance of License or <c>null</c> if parse error occurred.</returns>
        public static License ParseLicense( string data )
        {
            // parse INI data
            Dictionary<string, Dictionary<string, string>> config = ParseConfigFile( data );

            // current INI section
            Dictionary<string, string> section = null;

            // selects section by name
            var setCurrentSection = new Action<string>( name => config.TryGetValue( name, out section ) );

            // gets value from the current section
            var getValue = new Func<string, string>(
                name =>
                    {
                        // Reads from whatever section setCurrentSection last selected; callers
                        // check section for null before calling it, and a missing key yields null.
                        string value;
                        section.TryGetValue( name, out value );
                        return value;
                    } );

            // checks if option is set
            var isSet = new Func<string, bool?>(
                name =>
                    {
                        // Returns null for empty or unrecognized values, which the module loops
                        // below treat as leaving the flag unchanged; ParseOption, by contrast,
                        // rejects unrecognized text.
                        string value = getValue( name );

                        if ( StringUtility.IsNullOrEmpty( value ) )
                        {
                            return null;
                        }

                        if ( StringUtility.EqualsIgnoreCase( value, LicenseBuilder.YesKeyword ) )
                        {
                            return true;
                        }

                        if ( StringUtility.EqualsIgnoreCase( value, LicenseBuilder.NoKeyword ) )
                        {
                            return false;
                        }

                        return null;
                    } );

            // setCurrentSection uses TryGetValue, which sets section to null when the name is
            // missing; every later null check on section relies on that.
            setCurrentSection( LicenseSectionName );

            if ( section == null )
            {
                return null;
            }

            // parse version restrictions
            SystemVersion minVersion = ParseVersion( getValue( MinVersionKeyName ) );
            // An unparsable version becomes null just like an absent one, so the license is
            // rejected only when both bounds are missing or malformed; a single bad bound just
            // drops that limit.
            SystemVersion maxVersion = ParseVersion( getValue( MaxVersionKeyName ) );
            if ( minVersion == null && maxVersion == null )
            {
                return null;
            }

            string editionString = getValue( EditionKeyName );

            // A known edition name is used as is. An empty or absent value gives the enum default,
            // and any other text for which TryParse yields null, such as Edition=Foo, falls back
            // to Evaluation.
            var license = new License
                              {
                                  MinVersion = minVersion,
                                  MaxVersion = maxVersion,
                                  Edition = EnumUtility.TryParse<LicenseEditions>( editionString ) ?? ( StringUtility.IsNullOrEmpty( editionString ) ? default( LicenseEditions ) : LicenseEditions.Evaluation ),
                                  Name = getValue( NameKeyName )
                              };

            // parse expiration date
            DateTime? dateTime;
            // An absent date is accepted as null, meaning no expiry, but text that does not match
            // DateFormat rejects the whole license.
            if ( !ParseDateTime( getValue( ExpireKeyName ), out dateTime ) )
            {
                return null;
            }
            license.Expiration = dateTime;

            // parse maintenance expiration date
            if ( !ParseDateTime( getValue( MaintenanceExpirationKeyName ), out dateTime ) )
            {
                return null;
            }
            license.MaintenanceExpiration = dateTime;

            // parse copies count
            int? quantity;
            string copiesString = getValue( CopiesKeyName );
            // A Copies value that is not a quantity is accepted only as the evaluation keyword,
            // which makes a Manual evaluation license; a numeric or empty value on an Evaluation
            // edition makes an Auto evaluation license instead.
            if ( !ParseQuantity( copiesString, out quantity ) )
            {
                if ( !StringUtility.EqualsIgnoreCase( copiesString, EvaluationCopiesString ) )
                {
                    return null;
                }

                license.EvaluationMode = EvaluationMode.Manual;
            }
            else if ( license.Edition == LicenseEditions.Evaluation )
            {
                license.EvaluationMode = EvaluationMode.Auto;
            }
            // quantity is null when parsing failed, so the evaluation keyword leaves Copies empty.
            license.Copies = quantity;

            // parse employees count
            if ( !ParseQuantity( getValue( EmployeesKeyName ), out quantity ) )
            {
                // Each count accepts empty text or -1 as unspecified; any other text or a value
                // below -1 rejects the license.
                return null;
            }
            license.Employees = quantity;

            // parse devices count
            if ( !ParseQuantity( getValue( DevicesKeyName ), out quantity ) )
            {
                return null;
            }
            license.Devices = quantity;

            // parse desktops count
            if ( !ParseQuantity( getValue( DesktopsKeyName ), out quantity ) )
            {
                return null;
            }
            license.Desktops = quantity;

            // parse servers count
            if ( !ParseQuantity( getValue( ServersKeyName ), out quantity ) )
            {
                return null;
            }
            license.Servers = quantity;

            // parse "show warning" option
            bool? showWarning;
            if ( !ParseOption( getValue( ShowWarningKeyName ), out showWarning ) )
            {
                return null;
            }
            // An absent option defaults to showing the warning; Yes or No sets it, and any other
            // text has already rejected the license above.
            license.ShowWarning = showWarning ?? true;

            // Both lists hold only enum values that carry LicenseModuleInfoAttribute, each with a
            // Code that defaults to its name; this Code is the key read from the sections below.
            List<Pair<ConsoleModules, LicenseModuleInfoAttribute>> consoleModules = GetModulesData<ConsoleModules>();
            List<Pair<ClientModules, LicenseModuleInfoAttribute>> clientModules = GetModulesData<ClientModules>();

            setCurrentSection( MelvizaFeaturesAdminSectionName );
            // section is checked first because isSet reads it without a null check.
            if ( section != null && isSet( AllfeaturesKeyName ) == true )
            {
                // Every client module in the list is ORed together; edition defaults and the
                // platform sections are ignored in this case.
                license.ClientModules = clientModules.Aggregate( ClientModules.None, clientModuleAggregator );
            }
            else
            {
                // Edition defaults are the starting set; for the zero edition, ClientModules keeps
                // its default value and only the platform sections add modules.
                if ( license.Edition != 0 )
                {
                    license.ClientModules = GetDefaultClientModules( license, clientModules );
                }

                // Applies one platform section. First the matching section module, an attribute
                // with IsSection whose Code equals the section name, is switched on. Then each
                // non-section module is switched on for Yes and off for No, while absent or
                // unrecognized entries keep the current flag.
                var parseSection = new Action<string>(
                    name =>
                        {
                            setCurrentSection( name );
                            if ( section == null )
                            {
                                return;
                            }

                            // add section module
                            Pair<ClientModules, LicenseModuleInfoAttribute> sectionModulePair =
                                clientModules.FirstOrDefault( m => m.Second.IsSection && StringUtility.EqualsIgnoreCase( m.Second.Code, name ) );
                            if ( sectionModulePair != null )
                            {
                                license.ClientModules |= sectionModulePair.First;
                            }

                            // parse and add or remove each module
                            var setModules = new List<ClientModules>();
                            // setModules is local to one section, so it only stops a No from
                            // clearing a flag that an earlier entry with the same value in this
                            // section switched on; a No in a later platform section still clears a
                            // Yes from an earlier one.
                            foreach ( Pair<ClientModules, LicenseModuleInfoAttribute> pair in clientModules.Where( m => !m.Second.IsSection ) )
                            {
                                bool? modeState = isSet( pair.Second.Code );
                                ClientModules module = pair.First;

                                if ( modeState == true )
                                {
                                    setModules.Add( module );
                                    license.ClientModules |= module;
                                }
                                else if ( modeState == false && !setModules.Contains( module ) )
                                {
                                    license.ClientModules &= ~module;
                                }
                            }
                        } );

                // Order matters: entries in the Mac section override Win, and entries in the Linux
                // section override both, because each section changes the running flags.
                parseSection( WinClientSectionName );
                parseSection( MacClientSectionName );
                parseSection( LinuxClientSectionName );
            }

            // Websites always implies SharePoint, however Websites was enabled.
            if ( license.ClientModules.HasFlag( ClientModules.Websites ) )
            {
                license.ClientModules |= ClientModules.SharePoint;
            }

            // Console modules are licensed only when the Console client module is set; otherwise
            // ConsoleModules keeps its zero default and Validate can at best report Disallowed.
            if ( license.ClientModules.HasFlag( ClientModules.Console ) )
            {
                // Starts from every console module in the list and only subtracts: a No in the
                // Console section clears a module, while Yes or unrecognized values change
                // nothing.
                license.ConsoleModules = consoleModules.Aggregate( ConsoleModules.None, ( current, p ) => current | p.First );

                setCurrentSection( ConsoleSectionName );
                if ( section != null )
                {
                    foreach ( Pair<ConsoleModules, LicenseModuleInfoAttribute> pair in consoleModules )
                    {
                        bool? modeState = isSet( pair.Second.Code );

                        if ( modeState == false )
                        {
                            license.ConsoleModules &= ~pair.First;
                        }
                    }
                }
            }

            return license;
        }

        /// <summary>
        /// Returns the license text.
        /// </summary>
        /// <returns>The license text.</returns>
        public override string ToString()
        {
            var builder = new LicenseBuilder();
            // The main section goes first with no leading blank line; ParseLicense needs it, plus
            // at least one version bound, to accept the text.
            builder.WriteSection( LicenseSectionName, false );

            if ( !StringUtility.IsNullOrEmpty( Name ) )
            {
                builder.WriteOption( NameKeyName, Name );
            }

            // Records the UTC day of writing; ParseLicense reads neither this option nor the fixed
            // DCVER value below.
            builder.WriteOption( "Date", DateTime.UtcNow.ToString( DateFormat ) );
            builder.WriteOption( VersionKeyName, "7.0.0" );

            if ( MinVersion != null )
            {
                builder.WriteOption( MinVersionKeyName, MinVersion.ToString() );
            }

            if ( MaxVersion != null )
            {
                builder.WriteOption( MaxVersionKeyName, MaxVersion.ToString() );
            }

            if ( Expiration.HasValue )
            {
                builder.WriteOption( ExpireKeyName, Expiration.Value.ToString( DateFormat ) );
            }

            if ( MaintenanceExpiration.HasValue )
            {
                builder.WriteOption( MaintenanceExpirationKeyName, MaintenanceExpiration.Value.ToString( DateFormat ) );
            }

            // copies count
            if ( EvaluationMode == EvaluationMode.Manual )
            {
                // Manual evaluation is written as the keyword so that ParseLicense restores
                // EvaluationMode.Manual; Auto mode is not written and is derived again from an
                // Evaluation edition.
                builder.WriteOption( CopiesKeyName, EvaluationCopiesString );
            }
            else if ( Copies.HasValue )
            {
                builder.WriteOption( CopiesKeyName, Copies.Value );
            }

            // Null quantities are written as -1, which ParseQuantity reads back as null.
            builder.WriteOption( EmployeesKeyName, Employees ?? QuantityUnspecified );
            builder.WriteOption( DevicesKeyName, Devices ?? QuantityUnspecified );
            builder.WriteOption( DesktopsKeyName, Desktops ?? QuantityUnspecified );
            builder.WriteOption( ServersKeyName, Servers ?? QuantityUnspecified );
            // Written as Yes or No using LicenseBuilder's keywords, the same ones ParseOption
            // accepts.
            builder.WriteOption( ShowWarningKeyName, ShowWarning );
            builder.WriteOption( EditionKeyName, Edition.ToString() );

            // write client modules which differ from the edition defaults
            List<Pair<ClientModules, LicenseModuleInfoAttribute>> clientModules = GetModulesData<ClientModules>();
            // Only differences from these defaults are written, so a module that matches its
            // edition default produces no line.
            ClientModules defaultModules = GetDefaultClientModules( this, clientModules );

            // Only one platform section is written, chosen by edition; the Windows section is used
            // for every edition other than Mac and Linux.
            builder.WriteSection( Edition == LicenseEditions.Mac ? MacClientSectionName : Edition == LicenseEditions.Linux ? LinuxClientSectionName : WinClientSectionName );
            foreach ( Pair<ClientModules, LicenseModuleInfoAttribute> pair in clientModules )
            {
                bool isDefault = defaultModules.HasFlag( pair.First );
                bool isSet = ClientModules.HasFlag( pair.First );

                if ( isSet != isDefault )
                {
                    // The module's Code is written, which is the key parseSection looks up.
                    builder.WriteOption( pair.Second.Code, isSet );
                }
            }

            // write disallowed console modules
            builder.WriteSection( ConsoleSectionName );
            // Every console module outside ConsoleModules is written as No, keyed by its enum
            // name; ConsoleModules.None is never written because HasFlag with zero always returns
            // true.
            foreach ( ConsoleModules module in EnumUtility.GetValues<ConsoleModules>() )
            {
                if ( !ConsoleModules.HasFlag( module ) )
                {
                    builder.WriteOption( module.ToString(), false );
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Parses version string.
        /// </summary>
        /// <param name="value">The string.</param>
        /// <returns>The version.</returns>
        private static SystemVersion ParseVersion( string value )
        {
            // Empty and unparsable input both give null, so the caller cannot tell a missing bound
            // from a malformed one.
            if ( StringUtility.IsNullOrEmpty( value ) )
            {
                return null;
            }

            SystemVersion result;
            return SystemVersion.TryParse( value, out result ) ? result : null;
        }

        /// <summary>
        /// Parses date.
        /// </summary>
        /// <param name="value">The string to parse.</param>
        /// <param name="result">The result.</param>
        /// <returns>Whether the method parses the date successfully.</returns>
        private static bool ParseDateTime( string value, out DateTime? result )
        {
            // Empty text means no date and counts as success; only non-empty text that fails the
            // exact pattern fails.
            if ( StringUtility.IsNullOrEmpty( value ) )
            {
                result = null;
                return true;
            }

            DateTime r;
            // A null format provider uses the current culture, and the parsed date is treated as
            // local time.
            if ( !DateTime.TryParseExact( value, DateFormat, null, System.Globalization.DateTimeStyles.AssumeLocal, out r ) )
            {
                result = null;
                return false;
            }

            result = r;
            return true;
        }

        /// <summary>
        /// Parse quantity.
        /// </summary>
        /// <param name="value">The string with value to parse.</param>
        /// <param name="result">The parsed value.</param>
        /// <returns>Whether the method parses the string.</returns>
        private static bool ParseQuantity( string value, out int? result )
        {
            // empty value
            if ( StringUtility.IsNullOrEmpty( value ) )
            {
                result = null;
                return true;
            }

            // Examples: empty gives null and success, -1 gives null, 5 gives 5, while -2 or
            // non-numeric text fails.
            int r;

            // invalid number
            if ( !Int32.TryParse( value, out r ) || r < QuantityUnspecified )
            {
                result = null;
                return false;
            }

            // -1 is an explicit unspecified marker and maps to null rather than a count.
            result = r == QuantityUnspecified ? ( int? )null : r;
            return true;
        }

        /// <summary>
        /// Parses boolean option.
        /// </summary>
        /// <param name="value">The option value string.</param>
        /// <param name="result">The parsed value.</param>
        /// <returns>Whether the method pareses successfully.</returns>
        private static bool ParseOption( string value, out bool? result )
        {
            // empty value
            if ( StringUtility.IsNullOrEmpty( value ) )
            {
                result = null;
                return true;
            }

            // The value is trimmed and compared case-insensitively, so yes, YES and no all parse;
            // any other text fails and makes ParseLicense return null.
            value = value.Trim();
            if ( StringUtility.EqualsIgnoreCase( value, LicenseBuilder.YesKeyword ) )
            {
                result = true;
            }
            else if ( StringUtility.EqualsIgnoreCase( value, LicenseBuilder.NoKeyword ) )
            {
                result = false;
            }
            else
            {
                result = null;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets default client modules for an edition.
        /// </summary>
        /// <param name="license">The license.</param>
        /// <param name="clientModules">The client modules.</param>
        private static ClientModules GetDefaultClientModules( License license, IEnumerable<Pair<ClientModules, LicenseModuleInfoAttribute>> clientModules )
        {
            // Keeps the modules whose attribute Editions include the license edition and ORs them
            // into one set; an edition value of zero matches every module because HasFlag with
            // zero is true.
            return clientModules.Where( p => p.Second.Editions.HasFlag( license.Edition ) ).Aggregate( ClientModules.None, clientModuleAggregator );
        }

        /// <summary>
        /// Gets modules with their license info.
        /// </summary>
        /// <typeparam name="T">The modules enumeration.</typeparam>
        /// <returns>The modules with license info.</returns>
        private static List<Pair<T, LicenseModuleInfoAttribute>> GetModulesData<T>() where T : struct
        {
            // Enum values without LicenseModuleInfoAttribute are dropped, so they can never be set
            // from or written to license text.
            List<Pair<T, LicenseModuleInfoAttribute>> modules = EnumUtility.GetValues<T>()
                .Select( m => new Pair<T, LicenseModuleInfoAttribute>( m, EnumUtility.GetAttribute<LicenseModuleInfoAttribute>( ( Enum )( object )m ) ) )
                .Where( p => p.Second != null )
                .ToList();

            // module name is the default code
            foreach ( Pair<T, LicenseModuleInfoAttribute> pair in modules.Where( p => StringUtility.IsNullOrEmpty( p.Second.Code ) ) )
            {
                // An empty Code is filled in with the enum name on the attribute object that
                // EnumUtility.GetAttribute returned; that Code is the key read and written for the
                // module.
                pair.Second.Code = pair.First.ToString();
            }

            return modules;
        }

        /// <summary>
        /// Parses INI data into sections of options.
        /// </summary>
        /// <param name="data">The string with data.</param>
        /// <returns>The sections by name.</returns>
        private static Dictionary<string, Dictionary<string, string>> ParseConfigFile( string data )
        {
            // Section names and keys both compare case-insensitively using the current culture.
            var config = new Dictionary<string, Dictionary<string, string>>( StringComparer.CurrentCultureIgnoreCase );

            if ( StringUtility.IsNullOrEmpty( data ) )
            {
                return config;
            }

            using ( var reader = new StringReader( data ) )
            {
                Dictionary<string, string> section = null;
                string line;

                // Blank lines and option lines that come before the first valid header are
                // ignored.
                while ( ( line = reader.ReadLine() ) != null )
                {
                    line = line.Trim();
                    if ( line.Length == 0 )
                    {
                        continue;
                    }

                    if ( line.StartsWith( "[" ) && line.EndsWith( "]" ) )
                    {
                        // section header
                        string name = line.Substring( 1, line.Length - 2 ).Trim();
                        if ( name.Length == 0 )
                        {
                            // An empty header stops option collection until the next valid header.
                            section = null;
                        }
                        else
                        {
                            section = new Dictionary<string, string>( StringComparer.CurrentCultureIgnoreCase );
                            // A repeated section name replaces the earlier section entirely, so
                            // only the last block with that name is kept; within one section, a
                            // repeated key keeps its last value.
                            config[name] = section;
                        }
                    }
                    else if ( section != null )
                    {
                        // option
                        int index = line.IndexOf( '=' );
                        // index > 0 skips lines with no '=' and lines that start with '=';
                        // everything after the first '=' is the value, so a value may itself
                        // contain '='.
                        if ( index > 0 )
                        {
                            string key = line.Substring( 0, index ).Trim();
                            if ( key.Length != 0 )
                            {
                                section[key] = line.Substring( index + 1 ).Trim();
                            }
                        }
                    }
                }
            }

            return config;
        }
    }
}
