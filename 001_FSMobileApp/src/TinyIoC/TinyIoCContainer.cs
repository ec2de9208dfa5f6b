using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace TinyIoC
{
    /// <summary>
    /// A registered type resolves to its registered instance, to one shared instance
    /// (AsSingleton) or to a new instance on each Resolve. An unregistered concrete class is built
    /// on each Resolve through its public constructor with the most parameters, each parameter
    /// resolved in turn; any other unregistered type throws.
    /// </summary>
    public sealed class TinyIoCContainer
    {
        private readonly Dictionary<Type, RegisterOptions> _registrations = new Dictionary<Type, RegisterOptions>();
        private readonly object _syncRoot = new object();

        public RegisterOptions Register<RegisterType, RegisterImplementation>()
            where RegisterType : class
            where RegisterImplementation : class, RegisterType
        {
            return AddRegistration(typeof(RegisterType), new RegisterOptions(this, typeof(RegisterImplementation), null));
        }

        public RegisterOptions Register<RegisterType>(RegisterType instance) where RegisterType : class
        {
            if (instance == null)
                throw new ArgumentNullException(nameof(instance));
            return AddRegistration(typeof(RegisterType), new RegisterOptions(this, instance.GetType(), instance));
        }

        public ResolveType Resolve<ResolveType>()
        {
            return (ResolveType)Resolve(typeof(ResolveType));
        }

        public object Resolve(Type resolveType)
        {
            RegisterOptions registration;
            lock (_syncRoot)
            {
                _registrations.TryGetValue(resolveType, out registration);
            }
            if (registration != null)
                return registration.GetInstance();
            if (resolveType.IsClass && !resolveType.IsAbstract && !resolveType.ContainsGenericParameters)
                return Construct(resolveType);
            throw new InvalidOperationException($"TinyIoCContainer: {resolveType} is not registered and cannot be built.");
        }

        private RegisterOptions AddRegistration(Type registerType, RegisterOptions registration)
        {
            lock (_syncRoot)
            {
                _registrations[registerType] = registration;
            }
            return registration;
        }

        private object Construct(Type implementationType)
        {
            var constructor = implementationType.GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault();
            if (constructor == null)
                throw new InvalidOperationException($"TinyIoCContainer: {implementationType} has no public constructor.");

            var arguments = constructor.GetParameters().Select(parameter => Resolve(parameter.ParameterType)).ToArray();
            try
            {
                return constructor.Invoke(arguments);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                // Rethrows what the constructor threw, with its own stack trace.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        public sealed class RegisterOptions
        {
            private readonly TinyIoCContainer _container;
            private readonly Type _implementationType;
            private object _instance;
            private bool _isSingleton;

            internal RegisterOptions(TinyIoCContainer container, Type implementationType, object instance)
            {
                _container = container;
                _implementationType = implementationType;
                _instance = instance;
                _isSingleton = instance != null;
            }

            public RegisterOptions AsSingleton()
            {
                _isSingleton = true;
                return this;
            }

            /// <summary>
            /// The shared instance is built on first use, under the container's lock, so two
            /// threads get the same one. The lock is re-entrant: a constructor that resolves other
            /// services on the same thread goes on.
            /// </summary>
            internal object GetInstance()
            {
                if (!_isSingleton)
                    return _container.Construct(_implementationType);

                lock (_container._syncRoot)
                {
                    if (_instance == null)
                        _instance = _container.Construct(_implementationType);
                    return _instance;
                }
            }
        }
    }
}
