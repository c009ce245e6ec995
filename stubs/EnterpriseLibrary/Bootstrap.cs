// Stands in for Enterprise Library's configuration source and exception-policy bootstrap: the
// host's configuration file as a source of sections, and the process-wide exception manager.
using System;
using System.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;

namespace Microsoft.Practices.EnterpriseLibrary.Common.Configuration
{
    public interface IConfigurationSource : IDisposable
    {
        ConfigurationSection GetSection(string sectionName);
    }

    /// <summary>The sections of the application's configuration file.</summary>
    public class SystemConfigurationSource : IConfigurationSource
    {
        public ConfigurationSection GetSection(string sectionName) => ConfigurationManager.GetSection(sectionName) as ConfigurationSection;

        public void Dispose()
        {
        }
    }

    public static class ConfigurationSourceFactory
    {
        public static IConfigurationSource Create() => new SystemConfigurationSource();
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.ExceptionHandling
{
    /// <summary>The exception policies of a configuration source.</summary>
    public class ExceptionManager
    {
        public ExceptionManager(IConfigurationSource source)
        {
            Source = source;
        }

        public IConfigurationSource Source { get; }
    }

    public class ExceptionPolicyFactory
    {
        readonly IConfigurationSource source;

        public ExceptionPolicyFactory(IConfigurationSource source)
        {
            this.source = source;
        }

        public ExceptionManager CreateManager() => new ExceptionManager(source);
    }

    /// <summary>The process-wide exception manager.</summary>
    public static class ExceptionPolicy
    {
        static ExceptionManager manager;

        public static ExceptionManager Manager => manager ?? throw new InvalidOperationException("No exception manager has been set.");

        public static void SetExceptionManager(ExceptionManager exceptionManager, bool throwIfSet = true)
        {
            if (throwIfSet && manager != null)
                throw new InvalidOperationException("The exception manager is already set.");
            manager = exceptionManager;
        }
    }
}
