using System.Security.Principal;
using System.ServiceProcess;
using EvneNo.Data;

namespace EvneNo.Console.Replication
{
    /// <summary>
    /// Provides the access to the replication agent security settings.
    /// </summary>
    public interface IAgentSecurity
    {
        /// <summary>
        /// Gets processing security settings.
        /// </summary>
        ///<value>
        /// The security.
        /// </value>
        IConnectionInfo ProcessSecurity { get; }

        /// <summary>
        /// Gets connection security settings.
        /// </summary>
        IConnectionInfo ConnectionSecurity { get;  }
    }

    /// <summary>
    /// Info to access security above for remote servers
    /// </summary>
    public interface IConnectionInfo
    {
        /// <summary>
        /// Determines whether the Windows integrated authentication of a process security account is used to access the instance of SQL Server (TRUE), or an instance of the Database Engine requests a Windows username
        /// </summary>
        bool UseProcessSecurity { get; } 

        /// <summary>
        /// Gets user name. Optional only is ProcessSecurityAccount is used
        /// </summary>
        /// <value>
        /// The user name.
        /// </value>
        string User { get; }

        /// <summary>
        /// Gets password. Optional only is ProcessSecurityAccount is used
        /// </summary>
        /// <value>
        /// The password.
        /// </value>
        string Password { get; }
    }
}
