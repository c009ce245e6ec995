using System;
using EvneNo.Unity;
using Unity;
using Unity.Events;
using Unity.Extension;

namespace EvneNo.Config
{
    /// <summary>
    /// Watches the Unity container of the process for a registration of <typeparamref name="T"/>
    /// (a type or an instance, unnamed). Then, and at once when one is already there, it hands a
    /// lazy instance resolved from the container to the setter, so the current settings become
    /// the registered ones.
    /// </summary>
    public class SectionsAggregateUnityRegistrationDetector<T>
    {
        readonly Action<Lazy<T>> setInstance;

        public SectionsAggregateUnityRegistrationDetector(Lazy<T> instance, Action<Lazy<T>> setInstance)
        {
            this.setInstance = setInstance;
            var container = UnityContainerProvider.Instance;
            container.AddExtension(new Watcher(this));
            if (container.IsRegistered<T>())
            {
                Registered(container);
            }
        }

        void Registered(IUnityContainer container) => setInstance(new Lazy<T>(() => container.Resolve<T>()));

        sealed class Watcher : UnityContainerExtension
        {
            readonly SectionsAggregateUnityRegistrationDetector<T> detector;

            public Watcher(SectionsAggregateUnityRegistrationDetector<T> detector)
            {
                this.detector = detector;
            }

            protected override void Initialize()
            {
                Context.Registering += (sender, e) => Check(e.TypeFrom ?? e.TypeTo, e.Name);
                Context.RegisteringInstance += (sender, e) => Check(e.RegisteredType, e.Name);
            }

            void Check(Type type, string name)
            {
                if (type == typeof(T) && name == null)
                {
                    detector.Registered(Container);
                }
            }
        }
    }
}
