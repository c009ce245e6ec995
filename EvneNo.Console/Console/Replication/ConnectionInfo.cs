/*
 * Holds a user name and password for replication connections and sets UseProcessSecurity whenever
 * the user name is null or empty, even if a password is given.
 */
using System;

namespace EvneNo.Console.Replication
{
    public class ConnectionInfo : IConnectionInfo
    {
        public ConnectionInfo(string user = null, string password = null)
        {
            UseProcessSecurity = user.IsNullOrEmpty();
            User = user;
            Password = password;
        }

        public bool UseProcessSecurity { get; }
        public string User { get; }
        public string Password { get; }
    }
}
