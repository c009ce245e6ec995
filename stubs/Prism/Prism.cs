// Stands in for Prism (Microsoft.Practices.Prism), which is not served: only the two interfaces
// the library names. The library resolves IEventAggregator from its container and marks its
// replication module with IModule; it calls no member of either.
namespace Microsoft.Practices.Prism.Events
{
    /// <summary>Publishes events between loosely coupled parts; a host registers its implementation.</summary>
    public interface IEventAggregator
    {
    }
}

namespace Microsoft.Practices.Prism.Modularity
{
    /// <summary>A module that a host loads.</summary>
    public interface IModule
    {
    }
}
