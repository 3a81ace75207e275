// Stand-in for MvvmCross 6.x (MvvmCross, MvvmCross.IoC, MvvmCross.Exceptions): the static IoC container `Mvx`
// that really constructs types, resolving constructor parameters from its registrations.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MvvmCross.Exceptions;

namespace MvvmCross
{
    public static class Mvx
    {
        private static readonly object _lock = new object();
        private static readonly Dictionary<Type, Func<object>> _resolvers = new Dictionary<Type, Func<object>>();

        public static void RegisterType<TFrom, TTo>() where TFrom : class where TTo : class, TFrom
        {
            RegisterType(typeof(TFrom), typeof(TTo));
        }

        public static void RegisterType(Type tFrom, Type tTo)
        {
            Register(tFrom, () => IoCConstruct(tTo));
        }

        public static void RegisterSingleton<TInterface>(TInterface instance) where TInterface : class
        {
            Register(typeof(TInterface), () => instance);
        }

        public static void RegisterSingleton<TInterface>(Func<TInterface> constructor) where TInterface : class
        {
            var lazy = new Lazy<TInterface>(constructor);
            Register(typeof(TInterface), () => lazy.Value);
        }

        public static void ConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface
        {
            RegisterSingleton<TInterface>((TInterface)IoCConstruct(typeof(TType)));
        }

        public static void LazyConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface
        {
            RegisterSingleton<TInterface>(() => (TInterface)IoCConstruct(typeof(TType)));
        }

        internal static void Register(Type serviceType, Func<object> resolver)
        {
            lock (_lock)
                _resolvers[serviceType] = resolver;
        }

        public static bool CanResolve<T>() => CanResolve(typeof(T));

        public static bool CanResolve(Type type)
        {
            lock (_lock)
                return _resolvers.ContainsKey(type);
        }

        public static T Resolve<T>() where T : class => (T)Resolve(typeof(T));

        public static object Resolve(Type type)
        {
            Func<object> resolver;
            lock (_lock)
                _resolvers.TryGetValue(type, out resolver);
            if (resolver == null)
                throw new MvxIoCResolveException("Failed to resolve type " + type.FullName);
            return resolver();
        }

        public static bool TryResolve<T>(out T resolved) where T : class
        {
            resolved = CanResolve<T>() ? Resolve<T>() : null;
            return resolved != null;
        }

        public static T IoCConstruct<T>() where T : class => (T)IoCConstruct(typeof(T));

        // Uses the public constructor with the most parameters that can all be resolved (or have defaults).
        public static object IoCConstruct(Type type)
        {
            var ctors = type.GetConstructors(BindingFlags.Public | BindingFlags.Instance)
                .OrderByDescending(c => c.GetParameters().Length);
            foreach (var ctor in ctors)
            {
                var parameters = ctor.GetParameters();
                if (!parameters.All(p => CanResolve(p.ParameterType) || p.HasDefaultValue))
                    continue;
                // Types that need each other, directly or through others, recurse here until the
                // stack overflows, while the MvvmCross container by default detects such circular
                // references and fails the resolve instead.
                var args = parameters.Select(p => CanResolve(p.ParameterType) ? Resolve(p.ParameterType) : p.DefaultValue).ToArray();
                try
                {
                    return ctor.Invoke(args);
                }
                catch (TargetInvocationException ex)
                {
                    throw new MvxIoCResolveException("Failed to construct " + type.FullName + ": " + ex.InnerException?.Message, ex.InnerException);
                }
            }
            var missing = type.GetConstructors().SelectMany(c => c.GetParameters())
                .Where(p => !CanResolve(p.ParameterType) && !p.HasDefaultValue).Select(p => p.ParameterType.Name).Distinct();
            throw new MvxIoCResolveException("Failed to construct " + type.FullName + "; unresolved: " + string.Join(", ", missing));
        }

        // Empties the container (tests and a fresh app start).
        public static void ClearAll()
        {
            lock (_lock)
                _resolvers.Clear();
        }
    }
}

namespace MvvmCross.IoC
{
    public static class MvxTypeExtensions
    {
        public class ServiceTypeAndImplementationTypePair
        {
            public ServiceTypeAndImplementationTypePair(List<Type> serviceTypes, Type implementationType)
            {
                ServiceTypes = serviceTypes;
                ImplementationType = implementationType;
            }

            public List<Type> ServiceTypes { get; }
            public Type ImplementationType { get; }
        }

        public static IEnumerable<Type> EndingWith(this IEnumerable<Type> types, string endingWith)
        {
            return types.Where(t => t.Name.EndsWith(endingWith, StringComparison.Ordinal));
        }

        public static IEnumerable<ServiceTypeAndImplementationTypePair> AsInterfaces(this IEnumerable<Type> types)
        {
            return types.Select(t => new ServiceTypeAndImplementationTypePair(t.GetInterfaces().ToList(), t));
        }

        // One lazily built instance per implementation, shared by all its service types.
        public static void RegisterAsLazySingleton(this IEnumerable<ServiceTypeAndImplementationTypePair> pairs)
        {
            foreach (var pair in pairs.Where(p => p.ImplementationType.IsClass && !p.ImplementationType.IsAbstract))
            {
                var implementation = pair.ImplementationType;
                var lazy = new Lazy<object>(() => Mvx.IoCConstruct(implementation));
                foreach (var serviceType in pair.ServiceTypes)
                    Mvx.Register(serviceType, () => lazy.Value);
            }
        }
    }
}

namespace MvvmCross.Exceptions
{
    public class MvxException : Exception
    {
        public MvxException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }

    public class MvxIoCResolveException : MvxException
    {
        public MvxIoCResolveException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }
}
