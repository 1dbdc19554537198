/*
 * Keeps a process-wide registry of live objects for test access, keyed by runtime type and each
 * object's hash code and held through weak references, with an optional mapping from tool names to
 * those hash codes. Initialize must run before use; until then Register and Unregister silently do
 * nothing, while the IsRegistered and resolve methods throw NullReferenceException. A thread can
 * wait for an object: WaitForRegistration subscribes an AutoResetEvent that Register sets,
 * provided the type's locatable attribute enables notification. Dispose drops all state and swaps
 * in fresh lazy dictionaries, so a later Initialize starts empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using ALLATO.Common;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Framework.TestFrameworkServiceLocator
{
    public sealed class TestFrameworkServiceLocator
    {
        /// <summary>
        /// Maps runtime type to hash code to weak reference. Lookups use typeof(T) as the key, so T
        /// must be the exact runtime type an instance was registered with; a base class or
        /// interface finds nothing.
        /// </summary>
        private static Dictionary<Type, Dictionary<int, WeakReference>> s_container;

        /// <summary>
        /// Maps a tool name to the hash codes registered under it, in registration order; the list
        /// carries no type, so the type is supplied at lookup.
        /// </summary>
        private static Dictionary<string, List<int>> s_toolToHashCode;

        /// <summary>
        /// Initialize reads the values of these lazy holders and Dispose replaces them, so each
        /// Initialize after a Dispose gets new empty dictionaries.
        /// </summary>
        private static Lazy<Dictionary<Type, Dictionary<int, WeakReference>>> s_lazyContainer = new Lazy<Dictionary<Type, Dictionary<int, WeakReference>>>();

        private static Lazy<Dictionary<string, List<int>>> s_lazyToolToHashCode = new Lazy<Dictionary<string, List<int>>>();

        private static Lazy<Dictionary<Type, AutoResetEvent>> s_registrationEventsLazy = new Lazy<Dictionary<Type, AutoResetEvent>>();
        /// <summary>
        /// Non-null before the first Initialize, but set to null by Dispose until Initialize runs
        /// again.
        /// </summary>
        private static Dictionary<Type, AutoResetEvent> s_registrationEvents = new Dictionary<Type, AutoResetEvent>();

        private static Lazy<Dictionary<(Type, string), AutoResetEvent>> s_toolSpecificRegistrationEventsLazy = new Lazy<Dictionary<(Type, string), AutoResetEvent>>();
        private static Dictionary<(Type, string), AutoResetEvent> s_toolSpecificRegistrationEvents = new Dictionary<(Type, string), AutoResetEvent>();

        /// <summary>
        /// Strong references to instances of types that request registration notification, so they
        /// are not collected while only the container's weak references point at them; Unregister
        /// and Dispose release them.
        /// </summary>
        private static HashSet<object> s_registrationAnchoredInstances = new HashSet<object>();

        /// <summary>
        /// Guards the registry and registration-event dictionaries between registering and waiting threads.
        /// </summary>
        private static readonly object s_syncRoot = new object();

        internal static void Initialize()
        {
            s_container = s_lazyContainer.Value;
            s_toolToHashCode = s_lazyToolToHashCode.Value;

            s_registrationEvents = s_registrationEventsLazy.Value;
            s_toolSpecificRegistrationEvents = s_toolSpecificRegistrationEventsLazy.Value;
        }

        public static bool IsInitialized => !(s_container is null);

        private TestFrameworkServiceLocator()
        {
        }

        /// <summary>
        /// Registers an instance under its type only. The call silently does nothing when the
        /// locator is uninitialized, the instance is null, its type lacks the locatable attribute,
        /// or the attribute disallows auto-registration.
        /// </summary>
        public static void Register([NotNull] object argInstance)
        {
            if (!CanRegister(argInstance) || !CanAutoRegister(argInstance))
            {
                return;
            }

            lock (s_syncRoot)
            {
                RegisterInstanceAndGetHashCode(argInstance);
                // Signalled inside the lock after the container entry exists, so a woken waiter's
                // recheck finds the instance.
                NotifyRegistration(argInstance.GetType());
            }
        }

        /// <summary>
        /// Registers an instance and records its hash code under a tool name; unlike the
        /// single-argument overload, it ignores the auto-registration flag. One name can collect
        /// several hash codes.
        /// </summary>
        public static void Register([NotNull] object argInstance, [NotNull] string argToolName)
        {
            if (!CanRegister(argInstance))
            {
                return;
            }

            // The tool name is validated only after the instance passes CanRegister, so an
            // unusable instance with a blank name returns silently.
            NullHelper.ThrowIfNull(argToolName);
            argToolName.ThrowIfEmptyOrWhitespace();

            lock (s_syncRoot)
            {
                if (!s_toolToHashCode.ContainsKey(argToolName))
                {
                    s_toolToHashCode[argToolName] = new List<int>();
                }

                s_toolToHashCode[argToolName].Add(RegisterInstanceAndGetHashCode(argInstance));

                NotifyRegistration(argInstance.GetType(), argToolName);
            }
        }

        /// <summary>
        /// Checks only that the type key exists, and its entries may point at collected targets. It
        /// takes no lock itself; the wait methods call it inside s_syncRoot.
        /// </summary>
        internal static bool IsRegistered<T>() where T : class
        {
            s_container.ThrowIfNull();

            return s_container.ContainsKey(typeof(T));
        }

        internal static bool IsRegistered(Type argType, int argHashCode)
        {
            s_container.ThrowIfNull();

            return s_container.ContainsKey(argType) && s_container[argType].ContainsKey(argHashCode);
        }

        /// <summary>
        /// True when any hash code listed for the tool is also an entry under T, as found by
        /// GetHashCode.
        /// </summary>
        internal static bool IsRegistered<T>(string argToolName)
        {
            s_container.ThrowIfNull();

            Type typeOfT = typeof(T);

            if (!s_toolToHashCode.ContainsKey(argToolName) || !s_container.ContainsKey(typeOfT))
            {
                return false;
            }

            int? hashCode = GetHashCode(argToolName, typeOfT);
            if (!hashCode.HasValue)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns one shared event per type, creating it on first use. A new subscription resets
        /// it, so a signal from an earlier registration nobody waited for cannot release the new
        /// waiter at once. As an AutoResetEvent, one Set releases a single waiter. Throws
        /// ServiceRegistrationNotificationException when the attribute disables notification.
        /// </summary>
        internal static AutoResetEvent SubscribeForRegistrationEvent<T>() where T : class
        {
            Type typeOfT = typeof(T);
            typeOfT.ThrowIfMustNofifyUponRegistrationIsDisabled();

            lock (s_syncRoot)
            {
                if (!s_registrationEvents.ContainsKey(typeOfT))
                {
                    s_registrationEvents[typeOfT] = new AutoResetEvent(false);
                }
                else
                {
                    s_registrationEvents[typeOfT].Reset();
                }

                return s_registrationEvents[typeOfT];
            }
        }

        /// <summary>
        /// Same as the type-only overload, with one event per type and tool-name pair.
        /// </summary>
        internal static AutoResetEvent SubscribeForRegistrationEvent<T>(string argToolName) where T : class
        {
            Type typeOfT = typeof(T);
            typeOfT.ThrowIfMustNofifyUponRegistrationIsDisabled();

            lock (s_syncRoot)
            {
                if (!s_toolSpecificRegistrationEvents.ContainsKey((typeOfT, argToolName)))
                {
                    s_toolSpecificRegistrationEvents[(typeOfT, argToolName)] = new AutoResetEvent(false);
                }
                else
                {
                    s_toolSpecificRegistrationEvents[(typeOfT, argToolName)].Reset();
                }

                return s_toolSpecificRegistrationEvents[(typeOfT, argToolName)];
            }
        }

        /// <summary>
        /// Removes the instance from its type's entries, from the anchor set and from the first
        /// tool list holding its hash code. It then drops the type key once its last entry is gone,
        /// so IsRegistered&lt;T&gt; turns false. Null, an uninitialized locator or an unregistered
        /// instance make it return without effect.
        /// </summary>
        public static void Unregister([CanBeNull] object argInstance)
        {
            lock (s_syncRoot)
            {
                if (s_container is null || argInstance is null)
                {
                    return;
                }

                Type type = argInstance.GetType();
                int hashCode = argInstance.GetHashCode();

                if (!IsRegistered(type, hashCode))
                {
                    return;
                }

                if (!s_container[type].Remove(hashCode))
                {
                    throw new ServiceRemovalException(type);
                }

                s_registrationAnchoredInstances.Remove(argInstance);

                RemoveToolToHashCodeEntry(hashCode);

                if (s_container[type].Count == 0)
                {
                    s_container.Remove(type);
                }
            }
        }

        /// <summary>
        /// Which instance comes first follows the inner dictionary's enumeration, not an order the
        /// locator sets.
        /// </summary>
        internal static T Resolve<T>() where T : class => ResolveAll<T>().First();

        /// <summary>
        /// Builds the list under the lock, so callers can enumerate it afterwards. Throws
        /// ServiceTypeNotRegisteredException when T has no entries, and ServiceNotAliveException as
        /// soon as one weak reference has lost its target, even if others are alive.
        /// </summary>
        internal static IEnumerable<T> ResolveAll<T>() where T : class
        {
            lock (s_syncRoot)
            {
                s_container.ThrowIfNull();

                Type typeOfT = typeof(T);
                s_container.ThrowIfTypeNotRegistered(typeOfT);

                Dictionary<int, WeakReference> allInstancesOfThisType = s_container[typeOfT];

                List<T> instances = new List<T>();

                foreach (int hashCode in allInstancesOfThisType.Keys)
                {
                    T temp = allInstancesOfThisType[hashCode].Target as T;

                    if (!(temp is T))
                    {
                        throw new ServiceNotAliveException(typeOfT);
                    }

                    instances.Add(temp);
                }

                return instances;
            }
        }

        /// <summary>
        /// Tolerant counterpart of ResolveAll: collected targets are skipped, and false means no
        /// instance of T is alive. The out value is an empty list, not null, whenever false is
        /// returned.
        /// </summary>
        internal static bool TryResolveAll<T>(out IEnumerable<T> argInstances) where T : class
        {
            lock (s_syncRoot)
            {
                s_container.ThrowIfNull();

                Type typeOfT = typeof(T);

                List<T> instances = new List<T>();
                argInstances = instances;

                if (!s_container.IsTypeRegistered(typeOfT))
                {
                    return false;
                }

                Dictionary<int, WeakReference> allInstancesOfThisType = s_container[typeOfT];

                foreach (int hashCode in allInstancesOfThisType.Keys)
                {
                    T temp = allInstancesOfThisType[hashCode].Target as T;

                    if (temp is T)
                    {
                        instances.Add(temp);
                    }
                }

                return instances.Count > 0;
            }
        }

        /// <summary>
        /// Resolves the most recently added instance of T under the tool name (see GetHashCode).
        /// Throws ServiceTypeNotRegisteredException or ServiceForToolNotRegisteredException when
        /// the name is unknown or none of its codes belong to T. Throws ServiceNotAliveException
        /// when the chosen target was collected.
        /// </summary>
        internal static T Resolve<T>(string argToolName) where T : class
        {
            lock (s_syncRoot)
            {
                s_container.ThrowIfNull();

                Type typeOfT = typeof(T);
                s_container.ThrowIfTypeNotRegistered(typeOfT);

                s_toolToHashCode.ThrowIfInstanceForToolNotRegistered(argToolName);
                int? hashCode = GetHashCode(argToolName, typeOfT);

                Dictionary<int, WeakReference> allInstancesOfThisType = s_container[typeOfT];
                allInstancesOfThisType.ThrowIfInstanceForToolAndTypeNotRegistered(argToolName, hashCode);

                T instance = allInstancesOfThisType[hashCode.Value].Target as T;

                if (!(instance is T))
                {
                    throw new ServiceNotAliveException(typeOfT);
                }

                return instance;
            }
        }

        /// <summary>
        /// Blocks until an instance of T is registered or the timeout passes, then throws
        /// ServiceTypeNotRegisteredException if there is still none; a timeout surfaces as that
        /// exception, not as a return value.
        /// </summary>
        internal static void WaitForRegistration<T>(int argMillisecondsTimeout = 5000) where T : class
        {
            AutoResetEvent registrationEvent;
            // The check and the subscription share one lock hold, and Register signals under the
            // same lock, so a registration cannot fall between them unseen.
            // SubscribeForRegistrationEvent re-enters the lock, which Monitor allows on the same
            // thread.
            lock (s_syncRoot)
            {
                if (IsRegistered<T>())
                {
                    return;
                }

                registrationEvent = SubscribeForRegistrationEvent<T>();
            }

            // Waits outside the lock so Register can take it and set the event; on timeout the
            // check below decides.
            registrationEvent.WaitOne(argMillisecondsTimeout);

            Type typeOfT = typeof(T);
            lock (s_syncRoot)
            {
                s_container.ThrowIfTypeNotRegistered(typeOfT);
            }
        }

        /// <summary>
        /// The final check requires both the type and an entry under the tool name that belongs to
        /// T, otherwise it throws the matching exception.
        /// </summary>
        internal static void WaitForRegistration<T>(string argToolName, int argMillisecondsTimeout = 5000)
            where T : class
        {
            AutoResetEvent registrationEvent;
            lock (s_syncRoot)
            {
                if (IsRegistered<T>(argToolName))
                {
                    return;
                }

                registrationEvent = SubscribeForRegistrationEvent<T>(argToolName);
            }

            registrationEvent.WaitOne(argMillisecondsTimeout);

            Type typeOfT = typeof(T);
            lock (s_syncRoot)
            {
                s_container.ThrowIfTypeNotRegistered(typeOfT);

                s_toolToHashCode.ThrowIfInstanceForToolNotRegistered(argToolName);

                Dictionary<int, WeakReference> allInstancesOfThisType = s_container[typeOfT];
                int? hashCode = GetHashCode(argToolName, typeOfT);
                allInstancesOfThisType.ThrowIfInstanceForToolAndTypeNotRegistered(argToolName, hashCode);
            }
        }

        /// <summary>
        /// Releases anchored instances and drops all registrations, so IsInitialized is false until
        /// Initialize runs again. SubscribeForRegistrationEvent must not be called before that,
        /// since its event dictionaries are null meanwhile.
        /// </summary>
        internal static void Dispose()
        {
            DisposeRegistrationEvents();

            s_registrationAnchoredInstances.Clear();
            s_container = null;
            s_toolToHashCode = null;

            s_lazyContainer = new Lazy<Dictionary<Type, Dictionary<int, WeakReference>>>();
            s_lazyToolToHashCode = new Lazy<Dictionary<string, List<int>>>();

            s_registrationEvents = null;
            s_registrationEventsLazy = new Lazy<Dictionary<Type, AutoResetEvent>>();

            s_toolSpecificRegistrationEvents = null;
            s_toolSpecificRegistrationEventsLazy = new Lazy<Dictionary<(Type, string), AutoResetEvent>>();
        }

        /// <summary>
        /// Removes one occurrence of the hash code from the first tool list found to contain it;
        /// other lists keep it, and a tool whose list empties keeps its key. If no tool lists it,
        /// nothing happens.
        /// </summary>
        private static void RemoveToolToHashCodeEntry(int argHashCode)
        {
            KeyValuePair<string, List<int>> found = s_toolToHashCode.FirstOrDefault(argTool => argTool.Value.Contains(argHashCode));
            string toolName = found.Key;

            if (!(toolName is null) && !(s_toolToHashCode[toolName].Remove(argHashCode)))
            {
                throw new ServiceRemovalException(argHashCode);
            }
        }

        /// <summary>
        /// Walks a reversed copy of the tool's list, so the most recently added code that is also
        /// registered under the type wins. For example, a list [h1, h2] with both under T yields
        /// h2, and with only h1 under T yields h1. Returns null when none match. The caller must
        /// first ensure the tool name and type key exist, since both are indexed directly.
        /// </summary>
        private static int? GetHashCode(string argToolName, Type argTypeOfT)
        {
            List<int> hashedInstancesAndTypesOfTool = new List<int>(s_toolToHashCode[argToolName]);
            hashedInstancesAndTypesOfTool.Reverse();

            foreach (int hashCode in hashedInstancesAndTypesOfTool)
            {
                if (s_container[argTypeOfT].ContainsKey(hashCode))
                {
                    return hashCode;
                }
            }

            return null;
        }

        /// <summary>
        /// Adds a weak entry and returns its key. Two distinct instances of one type with equal
        /// GetHashCode values count as one registration, so the second throws
        /// ServiceAlreadyRegisteredException.
        /// </summary>
        private static int RegisterInstanceAndGetHashCode([NotNull] object argInstance)
        {
            s_container.ThrowIfSameInstanceAlreadyRegistered(argInstance);

            Type type = argInstance.GetType();
            int hashCode = argInstance.GetHashCode();

            if (!s_container.ContainsKey(type) || s_container[type] is null)
            {
                s_container[type] = new Dictionary<int, WeakReference>();
            }

            // A short weak reference without resurrection tracking, so the container alone does
            // not keep the instance alive.
            s_container[type][hashCode] = new WeakReference(argInstance, false);

            if (type.MustNotifyUponRegistration())
            {
                s_registrationAnchoredInstances.Add(argInstance);
            }

            return hashCode;
        }

        /// <summary>
        /// The null check must precede the attribute lookup, which calls GetType on the instance.
        /// </summary>
        private static bool CanRegister(object argInstance) => !(s_container is null) &&
                                                               !(argInstance is null) &&
                                                               TestFrameworkServiceLocatorHelper.HasServiceLocatableAttribute(argInstance);

        /// <summary>
        /// Sets the event only if a thread has subscribed for the type; otherwise the registration
        /// is not remembered, which is why waiters check IsRegistered before subscribing.
        /// </summary>
        private static void NotifyRegistration(Type argType)
        {
            if (!argType.MustNotifyUponRegistration())
            {
                return;
            }
            if (s_registrationEvents.ContainsKey(argType))
            {
                s_registrationEvents[argType].Set();
            }
        }

        private static void NotifyRegistration(Type argType, string argToolName)
        {
            if (!argType.MustNotifyUponRegistration())
            {
                return;
            }
            if (s_toolSpecificRegistrationEvents.ContainsKey((argType, argToolName)))
            {
                s_toolSpecificRegistrationEvents[(argType, argToolName)].Set();
            }
        }

        private static bool CanAutoRegister(object argInstance) => argInstance.GetType().AllowAutoRegistration();

        private static void DisposeRegistrationEvents()
        {
            if (s_registrationEvents is null)
            {
                return;
            }

            foreach (KeyValuePair<Type, AutoResetEvent> typeAndEvent in s_registrationEvents)
            {
                typeAndEvent.Value.Dispose();
            }
        }
    }

    /// <summary>
    /// Base of the locator's own exceptions; each subclass only builds a message from a type, hash
    /// code or tool name.
    /// </summary>
    internal class TestFrameworkServiceLocatorException : Exception
    {
        public TestFrameworkServiceLocatorException(string argMsg)
         : base(argMsg)
        {
        }
    }

    internal class ServiceAlreadyRegisteredException : TestFrameworkServiceLocatorException
    {
        public ServiceAlreadyRegisteredException(Type argType)
            : base(string.Format("The instance of type {0} could not be registered, because it has already been registered.", argType))
        {
        }
    }

    internal class ServiceTypeNotRegisteredException : TestFrameworkServiceLocatorException
    {
        public ServiceTypeNotRegisteredException(Type argType)
            : base(string.Format("The instance of type {0} could not be unregistered, because there are not any instances of this type registered.", argType))
        {
        }
    }

    internal class ServiceInstanceNotRegisteredException : TestFrameworkServiceLocatorException
    {
        public ServiceInstanceNotRegisteredException(Type argType)
            : base(string.Format("The instance of type {0} could not be unregistered, because the specific instance was not registered.", argType))
        {
        }
    }

    internal class ServiceNotAliveException : TestFrameworkServiceLocatorException
    {
        public ServiceNotAliveException(Type argType)
            : base(string.Format("The instance of type {0} could not be resolved. It is not possible to retrieve a strong reference from the weak reference of this type.", argType))
        {
        }
    }

    internal class ServiceRemovalException : TestFrameworkServiceLocatorException
    {
        public ServiceRemovalException(Type argType)
            : base(string.Format("The instance of type {0} could not be unregistered.", argType))
        {
        }

        public ServiceRemovalException(int argHashCode)
            : base(string.Format("The instance of hash code {0} could not be unregistered.", argHashCode))
        {
        }
    }

    internal class ServiceRegistrationNotificationException : TestFrameworkServiceLocatorException
    {
        public ServiceRegistrationNotificationException(Type argType)
            : base(string.Format("The notification of registration of type {0} is disabled.", argType))
        {
        }
    }

    internal class ServiceForToolNotRegisteredException : TestFrameworkServiceLocatorException
    {
        public ServiceForToolNotRegisteredException(string argToolName)
            : base(string.Format("The hashcode of toolname {0} could not be retrieved, because there are not any instances of this toolname registered.", argToolName))
        {
        }
    }

    internal class ToolNotContainedInInspectorToolException : TestFrameworkServiceLocatorException
    {
        public ToolNotContainedInInspectorToolException(string argToolName)
            : base(string.Format("The tool with toolname {0} could not be retrieved from the inspector tool, because there are not any instances of this toolname registered.", argToolName))
        {
        }
    }

    internal static class TestFrameworkServiceLocatorHelper
    {
        /// <summary>
        /// Reports an uninitialized locator; the IsRegistered and resolve methods call this first.
        /// </summary>
        internal static void ThrowIfNull(this Dictionary<Type, Dictionary<int, WeakReference>> argContainer)
        {
            if (argContainer is null)
            {
                throw new NullReferenceException();
            }
        }

        /// <summary>
        /// Rejects empty and whitespace-only names such as "  " with ArgumentException.
        /// </summary>
        internal static void ThrowIfEmptyOrWhitespace(this string argStringToValidate)
        {
            if (string.IsNullOrEmpty(argStringToValidate) || string.IsNullOrWhiteSpace(argStringToValidate))
            {
                throw new ArgumentException("String " + argStringToValidate + " cannot be empty or a whitespace");
            }
        }

        internal static void ThrowIfSameInstanceAlreadyRegistered(this Dictionary<Type, Dictionary<int, WeakReference>> argContainer, object argInstance)
        {
            Type type = argInstance.GetType();

            if (argContainer.ContainsKey(type) && argContainer[type].ContainsKey(argInstance.GetHashCode()))
            {
                throw new ServiceAlreadyRegisteredException(type);
            }
        }

        /// <summary>
        /// A type key with an empty inner dictionary counts as unregistered here, unlike in
        /// IsRegistered&lt;T&gt;.
        /// </summary>
        internal static bool IsTypeRegistered(this Dictionary<Type, Dictionary<int, WeakReference>> argContainer, Type argType) => argContainer.ContainsKey(argType) && argContainer[argType].Count > 0;

        internal static void ThrowIfTypeNotRegistered(this Dictionary<Type, Dictionary<int, WeakReference>> argContainer, Type argType)
        {
            if (!argContainer.IsTypeRegistered(argType))
            {
                throw new ServiceTypeNotRegisteredException(argType);
            }
        }

        internal static void ThrowIfInstanceForToolNotRegistered(this Dictionary<string, List<int>> argToolToHashCode, string argToolName)
        {
            if (!argToolToHashCode.ContainsKey(argToolName))
            {
                throw new ServiceForToolNotRegisteredException(argToolName);
            }
        }

        /// <summary>
        /// Also throws when the tool exists but none of its hash codes belongs to the type, which
        /// GetHashCode reports as null.
        /// </summary>
        internal static void ThrowIfInstanceForToolAndTypeNotRegistered(this Dictionary<int, WeakReference> argAllInstancesOfThisType, string argToolName,
                                                                        [CanBeNull] int? argHashCode)
        {
            if (!argHashCode.HasValue || !argAllInstancesOfThisType.ContainsKey(argHashCode.Value))
            {
                throw new ServiceForToolNotRegisteredException(argToolName);
            }
        }

        internal static bool HasServiceLocatableAttribute(this object argInstance) => argInstance.GetType().IsDefined(typeof(TestFrameworkServiceLocatableAttribute));

        /// <summary>
        /// Reads the notification flag from the type's locatable attribute. On a type without the
        /// attribute, the as-cast yields null and reading the field throws NullReferenceException;
        /// Register reaches this only after CanRegister confirmed the attribute.
        /// </summary>
        internal static bool MustNotifyUponRegistration(this Type argType) => (argType.GetCustomAttribute(typeof(TestFrameworkServiceLocatableAttribute))
                                                                            as TestFrameworkServiceLocatableAttribute).m_notifyUponRegistration;

        internal static void ThrowIfMustNofifyUponRegistrationIsDisabled(this Type argType)
        {
            if (!argType.MustNotifyUponRegistration())
            {
                throw new ServiceRegistrationNotificationException(argType);
            }
        }

        /// <summary>
        /// Same attribute lookup for the auto-registration flag, with the same requirement that the
        /// attribute is present.
        /// </summary>
        internal static bool AllowAutoRegistration(this Type argType) => (argType.GetCustomAttribute(typeof(TestFrameworkServiceLocatableAttribute))
                                                                          as TestFrameworkServiceLocatableAttribute).m_allowAutoRegistration;
    }
}
