// Stands for MvvmCross's IoC container (Mvx.IoCProvider, IMvxIoCProvider and the CreatableTypes registration helpers).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MvvmCross.IoC;

namespace MvvmCross
{
    /// <summary>Process-wide container. Created on first use; tests may replace it.</summary>
    public static class Mvx
    {
        static IMvxIoCProvider _ioCProvider;
        static readonly object Gate = new object();

        public static IMvxIoCProvider IoCProvider
        {
            // In this stub the first read, or any read after null has been assigned, creates an
            // empty MvxIoCContainer, so callers never see a null provider. In MvvmCross the
            // provider is created when setup initializes it.
            get { lock (Gate) { return _ioCProvider ??= new MvxIoCContainer(); } }
            set { lock (Gate) { _ioCProvider = value; } }
        }
    }
}

namespace MvvmCross.IoC
{
    public interface IMvxIoCProvider
    {
        bool CanResolve<T>();
        bool CanResolve(Type type);
        T Resolve<T>();
        object Resolve(Type type);
        bool TryResolve<T>(out T resolved);
        bool TryResolve(Type type, out object resolved);
        T GetSingleton<T>();
        void RegisterSingleton<T>(T instance);
        void RegisterSingleton<T>(Func<T> constructor);
        void RegisterSingleton(Type type, object instance);
        void RegisterType<TFrom, TTo>() where TTo : TFrom;
        void RegisterType<T>(Func<T> constructor);
        void RegisterType(Type from, Type to);
        void LazyConstructAndRegisterSingleton<TInterface, TType>() where TType : TInterface;
        void LazyConstructAndRegisterSingleton(Type type, Type implementation);
        T IoCConstruct<T>();
        object IoCConstruct(Type type);
    }

    /// <summary>
    /// Maps a service type to a factory. Singletons are built once (thread-safe, lazily); types are built
    /// on each resolve. Constructor injection takes the public constructor with the most parameters
    /// that can all be satisfied.
    /// </summary>
    public class MvxIoCContainer : IMvxIoCProvider
    {
        readonly Dictionary<Type, Func<object>> _factories = new Dictionary<Type, Func<object>>();

        public bool CanResolve<T>() => CanResolve(typeof(T));

        public bool CanResolve(Type type)
        {
            lock (_factories) { return _factories.ContainsKey(type); }
        }

        public T Resolve<T>() => (T)Resolve(typeof(T));

        public object Resolve(Type type)
        {
            if (TryGetFactory(type, out var factory)) return factory();
            // This stub signals failure with InvalidOperationException. MvvmCross's container
            // throws its own MvxIoCResolveException, so code that catches that type would not
            // catch this.
            throw new InvalidOperationException($"IoC: nothing registered for {type.FullName}");
        }

        public bool TryResolve<T>(out T resolved)
        {
            var ok = TryResolve(typeof(T), out var value);
            resolved = ok ? (T)value : default;
            return ok;
        }

        public bool TryResolve(Type type, out object resolved)
        {
            resolved = null;
            if (!TryGetFactory(type, out var factory)) return false;
            resolved = factory();
            return true;
        }

        /// <summary>
        /// Here any registration answers, including types built anew on each resolve. MvvmCross's
        /// GetSingleton resolves only singleton registrations and throws for a type registered to
        /// be built per resolve.
        /// </summary>
        public T GetSingleton<T>() => Resolve<T>();

        public void RegisterSingleton<T>(T instance) => RegisterSingleton(typeof(T), instance);

        public void RegisterSingleton<T>(Func<T> constructor) => Set(typeof(T), Shared(() => constructor()));

        public void RegisterSingleton(Type type, object instance)
        {
            if (instance == null) throw new ArgumentNullException(nameof(instance));
            Set(type, () => instance);
        }

        public void RegisterType<TFrom, TTo>() where TTo : TFrom => RegisterType(typeof(TFrom), typeof(TTo));

        public void RegisterType<T>(Func<T> constructor) => Set(typeof(T), () => constructor());

        public void RegisterType(Type from, Type to) => Set(from, () => IoCConstruct(to));

        public void LazyConstructAndRegisterSingleton<TInterface, TType>() where TType : TInterface
            => LazyConstructAndRegisterSingleton(typeof(TInterface), typeof(TType));

        public void LazyConstructAndRegisterSingleton(Type type, Type implementation)
            => Set(type, Shared(() => IoCConstruct(implementation)));

        /// <summary>Registers one lazily built instance of implementation under every given service type.</summary>
        public void LazyConstructAndRegisterSingleton(IEnumerable<Type> types, Type implementation)
        {
            var shared = Shared(() => IoCConstruct(implementation));
            foreach (var type in types) Set(type, shared);
        }

        public T IoCConstruct<T>() => (T)IoCConstruct(typeof(T));

        public object IoCConstruct(Type type)
        {
            var constructor = type.GetConstructors()
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault(c => c.GetParameters().All(CanSupply));
            if (type.IsAbstract || constructor == null)
                throw new InvalidOperationException($"IoC: no public constructor of {type.FullName} whose parameters can all be resolved");
            var arguments = constructor.GetParameters().Select(Supply).ToArray();
            return constructor.Invoke(arguments);
        }

        bool CanSupply(ParameterInfo p) => CanResolve(p.ParameterType) || p.HasDefaultValue || IsConstructable(p.ParameterType);

        object Supply(ParameterInfo p)
        {
            if (TryResolve(p.ParameterType, out var value)) return value;
            if (p.HasDefaultValue) return p.DefaultValue;
            return IoCConstruct(p.ParameterType);
        }

        static bool IsConstructable(Type t) =>
            t.IsClass && !t.IsAbstract && t != typeof(string) && !typeof(Delegate).IsAssignableFrom(t) && t.GetConstructors().Length > 0;

        static Func<object> Shared(Func<object> create)
        {
            var lazy = new Lazy<object>(create, System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);
            return () => lazy.Value;
        }

        void Set(Type type, Func<object> factory)
        {
            lock (_factories) { _factories[type] = factory; }
        }

        bool TryGetFactory(Type type, out Func<object> factory)
        {
            lock (_factories) { return _factories.TryGetValue(type, out factory); }
        }
    }

    /// <summary>A concrete type and the service types it is to be registered under.</summary>
    public class MvxTypeRegistration
    {
        public Type ImplementationType { get; set; }
        public IList<Type> ServiceTypes { get; set; }
    }

    public static class MvxTypeExtensions
    {
        public static IEnumerable<Type> EndingWith(this IEnumerable<Type> types, string suffix) =>
            types.Where(t => t.Name.EndsWith(suffix, StringComparison.Ordinal));

        public static IEnumerable<MvxTypeRegistration> AsInterfaces(this IEnumerable<Type> types) =>
            types.Select(t => new MvxTypeRegistration { ImplementationType = t, ServiceTypes = t.GetInterfaces() });

        /// <summary>Each type gets one lazily built instance, shared by all its interfaces.</summary>
        public static void RegisterAsLazySingleton(this IEnumerable<MvxTypeRegistration> registrations)
        {
            foreach (var r in registrations.ToList())
            {
                if (r.ServiceTypes.Count == 0) continue;
                if (Mvx.IoCProvider is MvxIoCContainer container)
                {
                    container.LazyConstructAndRegisterSingleton(r.ServiceTypes, r.ImplementationType);
                }
                else
                {
                    foreach (var s in r.ServiceTypes) Mvx.IoCProvider.LazyConstructAndRegisterSingleton(s, r.ImplementationType);
                }
            }
        }
    }
}
