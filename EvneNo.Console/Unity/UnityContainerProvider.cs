using System;
using Unity;

namespace EvneNo.Unity
{
    /// <summary>The one container of the process, where the host registers the services.</summary>
    public static class UnityContainerProvider
    {
        static readonly Lazy<IUnityContainer> instance = new Lazy<IUnityContainer>(() => new UnityContainer());

        public static IUnityContainer Instance => instance.Value;

        public static T Resolve<T>() => Instance.Resolve<T>();

        /// <summary>The registered object, or the default when nothing is registered under the name.</summary>
        public static T TryResolve<T>(this IUnityContainer container, string name = null) =>
            container.IsRegistered<T>(name) ? container.Resolve<T>(name) : default(T);
    }
}
