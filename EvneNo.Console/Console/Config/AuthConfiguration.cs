namespace EvneNo.Console.Config
{
	using System;
	using EvneNo.Config;
	using EvneNo.Console.Security;
	using EvneNo.Security;

	/// <summary>
	/// Represents basic configuration.
	/// </summary>
	public class AuthConfiguration : SettingsSection, IAuthConfiguration
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="AuthConfiguration"/> class.
		/// </summary>
		public AuthConfiguration(ISectionsAggregate aggregate)
			: base(aggregate, false)
		{
			// Default admin account name; the password is created with the second argument set to
			// true and defaults to an empty string.
			this.AdminUserName = new SettingValue<string>("admin");
			this.AdminUserPassword = new SettingValue<string>(string.Empty, true);
			// By default users are handled by the database user service; the key comes from its
			// type.
			this.UsersService = new SettingValue<string>(MembershipHelper.GetSystemUsersServiceKey<DbSystemUsersService>());
			// Five failed sign-ins in a row lock the account.
			this.FailedLogOnCount = new SettingValue<int>(5);
			this.PasswordStrength = new SettingValue<PasswordStrength>(EvneNo.Config.PasswordStrength.None);
		}

		/// <summary>
		/// Gets the value specifying the name of the initial/reset Admin account user.
		/// </summary>
		public SettingValue<string> AdminUserName { get; private set; }

		/// <summary>
		/// Gets the value specifying the password of the initial/reset Admin account user.
		/// </summary>
		public SettingValue<string> AdminUserPassword { get; private set; }

		/// <summary>
		/// Gets the value specifying the authentication mode.
		/// </summary>
		public SettingValue<string> UsersService { get; private set; }

		/// <summary>
		/// Gets the value indicating how many consecutive failed logons are needed for account to become locked.
		/// </summary>
		public SettingValue<int> FailedLogOnCount { get; private set; }

		/// <summary>
		/// Gets or sets the password strength.
		/// </summary>
		public SettingValue<PasswordStrength> PasswordStrength { get; set; }

		/// <summary>
		/// Gets a value indicating whether this instance is ad auth.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is ad auth; otherwise, <c>false</c>.
		/// </value>
		public bool IsAdAuth
		{
			// Case is ignored when the stored key is compared with the AD service key; any other
			// value counts as not AD.
			get
			{
				return StringUtility.EqualsIgnoreCase(
					this.UsersService.Value, MembershipHelper.GetSystemUsersServiceKey<ADSystemUsersService>());
			}
		}

		/// <summary>
		/// The interface members return the plain values held by the settings.
		/// </summary>
		string IAuthConfiguration.AdminUserName
		{
			get { return this.AdminUserName; }
		}

		string IAuthConfiguration.AdminUserPassword
		{
			get { return this.AdminUserPassword; }
		}

		string IAuthConfiguration.UsersService
		{
			get { return this.UsersService; }
		}

		int IAuthConfiguration.FailedLogOnCount
		{
			get { return this.FailedLogOnCount; }
		}

		EvneNo.Config.PasswordStrength IAuthConfiguration.PasswordStrength
		{
			get { return this.PasswordStrength; }
		}
	}
}
