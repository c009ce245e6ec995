namespace EvneNo.Console.Config
{
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using EvneNo.Config;
	using EvneNo.Console.Auditing;
	using EvneNo.Console.Policies;

	/// <summary>
	/// Represents the general settings for this application.
	/// </summary>
	[SuppressMessage("Microsoft.Design", "CA1053:StaticHolderTypesShouldNotHaveConstructors", Justification = "It's only to have common SL code.")]
	public class GeneralConfiguration : SettingsSection, IEncryptionConfiguration
	{
		/// <summary>
		/// 5 * 1024 * 1024 = 5,242,880 bytes per transfer chunk.
		/// </summary>
		public const int DefaultTransferChunkSize = 5 * 1024 * 1024;

		public GeneralConfiguration(ISectionsAggregate aggregate)
			: base(aggregate, false)
		{
			// 10 * 60 = 600 seconds, a ten-minute database timeout.
			this.DbTimeout = new SettingValue<int>(10 * 60);
			// Unsigned, so a negative batch size cannot be stored.
			this.DbBatchSize = new SettingValue<uint>(500);
			this.CompanyName = new SettingValue<string>("EvneNo");
			// The private key is the one value here created with the second argument set to true;
			// its default is an empty string.
			this.RsaPrivateKey = new SettingValue<string>(string.Empty, true);
			this.RsaPublicKey = new SettingValue<string>(string.Empty);
			// Permissions are refreshed every 30 minutes.
			this.PermissionsRefresh = new SettingValue<int>(30);
			this.DefinitionsUpdateUrl = new SettingValue<string>("http://www.evneno.com/software/policydefinitions.xml");
			this.VersionInfoUrl = new SettingValue<string>("http://www.evneno.com/version7.info");
			this.HelpUrl = new SettingValue<string>("http://www.evneno.com/Help/EnterpriseConsole/");
			this.HelpFeatures = new SettingValue<string>("popup");
			this.DefaultIgnoreListHashType = new SettingValue<DataHashType>(DataHashType.MD5);
			// 8 * 1024 = 8,192 data rows at most before icons are not used.
			this.MaxIconDisplaySize = new SettingValue<int>(8 * 1024);
			this.AuditEnabled = new SettingValue<bool>();
			// Created with null where the other class values here get false.
			this.AuditFilter = new ClassSettingValue<List<AuditType>>(null);
			this.TransferChunkSize = new SettingValue<int>(DefaultTransferChunkSize);
			this.License = new SettingValue<byte[]>();
			// FIPS-compliant AES providers are the default.
			this.AesFipsCompliant = new SettingValue<bool>(true);
		}

		/// <summary>
		/// Gets the timeout value indicating the execution time of database operations in seconds.
		/// </summary>
		public SettingValue<int> DbTimeout { get; private set; }

		/// <summary>
		/// Gets the value specifying the maximum number of items to transfer to or from database at once.
		/// </summary>
		public SettingValue<uint> DbBatchSize { get; private set; }

		/// <summary>
		/// Gets the value indicating whether audit is enabled.
		/// </summary>
		public SettingValue<bool> AuditEnabled { get; private set; }

		/// <summary>
		/// Gets the value specifying the filter for the audit operations.
		/// </summary>
		public ClassSettingValue<List<AuditType>> AuditFilter { get; private set; }

		/// <summary>
		/// Gets the value specifying the default hash type used for the ignore list.
		/// </summary>
		public SettingValue<DataHashType> DefaultIgnoreListHashType { get; private set; }

		/// <summary>
		/// Gets the value that specifies the company name to use for generation of encryption key pair.
		/// </summary>
		public SettingValue<string> CompanyName { get; private set; }

		/// <summary>
		/// Gets the value that specifies the private key of RSA key pair.
		/// </summary>
		public SettingValue<string> RsaPrivateKey { get; private set; }

		/// <summary>
		/// Gets the value that specifies the public key of RSA key pair.
		/// </summary>
		public SettingValue<string> RsaPublicKey { get; private set; }

		/// <summary>
		/// Gets the value that specifies the permissions refresh period in minutes.
		/// </summary>
		public SettingValue<int> PermissionsRefresh { get; private set; }

		/// <summary>
		/// Gets the value, specifying the URL to get definition file updates from.
		/// </summary>
		public SettingValue<string> DefinitionsUpdateUrl { get; private set; }

		/// <summary>
		/// Gets the value, specifying the URL to check for the latest Console version.
		/// </summary>
		public SettingValue<string> VersionInfoUrl { get; private set; }

		/// <summary>
		/// Gets the value specifying the URL to help page.
		/// </summary>
		public SettingValue<string> HelpUrl { get; private set; }

		/// <summary>
		/// Gets the value specifying features to use with help URL.
		/// </summary>
		public SettingValue<string> HelpFeatures { get; private set; }

		/// <summary>
		/// Gets the value indicating the chunk size to transfer when file downloading and uploading
		/// </summary>
		public SettingValue<int> TransferChunkSize { get; private set; }

		/// <summary>
		/// Gets the value specifying the license.
		/// </summary>
		public SettingValue<byte[]> License { get; private set; }

		/// <summary>
		/// Gets the value indicating whether to use FIPS 140-2 compliant AES providers across the system.
		/// </summary>
		public SettingValue<bool> AesFipsCompliant { get; private set; }

		/// <summary>
		/// The interface gets a plain bool taken from the stored setting.
		/// </summary>
		bool IEncryptionConfiguration.AesFipsCompliant
		{
			get { return this.AesFipsCompliant; }
		}

		/// <summary>
		/// Gets the value specifying the maximum count of data rows used to display data icons.
		/// </summary>
		public SettingValue<int> MaxIconDisplaySize { get; private set; }
	}
}
