// Stand-in for the TinyIoC container (not served by NuGet): only the members that
// Peak.Tools.Logger, PilgrimFramework and ParkFramework call, with constructor injection.
using System.Collections.Concurrent;
using System.Reflection;

namespace TinyIoC
{
    public sealed class TinyIoCContainer
    {
        private readonly ConcurrentDictionary<(Type, string), RegisterOptions> registrations = new();

        public RegisterOptions Register<TInterface, TImplementation>()
            where TImplementation : TInterface
        {
            return Register<TInterface, TImplementation>(string.Empty);
        }

        public RegisterOptions Register<TInterface, TImplementation>(string name)
            where TImplementation : TInterface
        {
            var options = new RegisterOptions(this, typeof(TImplementation));
            registrations[(typeof(TInterface), name ?? string.Empty)] = options;
            return options;
        }

        public RegisterOptions Register<TInterface>(TInterface instance)
        {
            var options = new RegisterOptions(this, instance.GetType()) { Instance = instance };
            registrations[(typeof(TInterface), string.Empty)] = options;
            return options;
        }

        public T Resolve<T>()
        {
            return (T)Resolve(typeof(T), string.Empty);
        }

        public T Resolve<T>(string name)
        {
            return (T)Resolve(typeof(T), name);
        }

        private object Resolve(Type type, string name)
        {
            if (registrations.TryGetValue((type, name ?? string.Empty), out var options))
            {
                return options.GetInstance();
            }

            if (!type.IsAbstract && !type.IsInterface)
            {
                return Construct(type);
            }

            throw new InvalidOperationException($"Unable to resolve type: {type.FullName}{(string.IsNullOrEmpty(name) ? string.Empty : $" named '{name}'")}");
        }

        private object Construct(Type type)
        {
            var constructor = type.GetConstructors(BindingFlags.Public | BindingFlags.Instance)
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault(c => c.GetParameters().All(p => CanResolve(p.ParameterType)))
                ?? throw new InvalidOperationException($"No usable constructor for {type.FullName}");

            var arguments = constructor.GetParameters().Select(p => Resolve(p.ParameterType, string.Empty)).ToArray();
            return constructor.Invoke(arguments);
        }

        private bool CanResolve(Type type)
        {
            return registrations.ContainsKey((type, string.Empty)) || (!type.IsAbstract && !type.IsInterface && !type.IsPrimitive && type != typeof(string));
        }

        public sealed class RegisterOptions
        {
            private readonly TinyIoCContainer container;
            private readonly Type implementation;
            private readonly object sync = new();
            private bool singleton;

            internal RegisterOptions(TinyIoCContainer container, Type implementation)
            {
                this.container = container;
                this.implementation = implementation;
            }

            internal object Instance { get; set; }

            public RegisterOptions AsSingleton()
            {
                singleton = true;
                return this;
            }

            public RegisterOptions AsMultiInstance()
            {
                singleton = false;
                Instance = null;
                return this;
            }

            internal object GetInstance()
            {
                if (Instance != null)
                {
                    return Instance;
                }

                if (!singleton)
                {
                    return container.Construct(implementation);
                }

                lock (sync)
                {
                    return Instance ??= container.Construct(implementation);
                }
            }
        }
    }
}
