/*
 * Exposes the public properties of a wrapped object to data binding and to C# dynamic access, and
 * raises PropertyChanged when a property is set through the wrapper. GetCustomType returns a
 * CustomWrapperType, a Type that mostly forwards to the wrapped type but hands out a
 * CustomPropertyInfo for each property. Those property infos read and write the object behind the
 * wrapper, and each write calls OnPropertyChanged with the property name. TryGetMember and
 * TrySetMember go through the same custom type, so dynamic writes notify too. Writes made directly
 * on the wrapped object, or via InvokeMember, raise nothing.
 */
using System;
using System.ComponentModel;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using ALLATO.Framework.Collections;
using GARTARO.ResharperAnnotations;


namespace ALLATO.Core.PropertyChangedNotificationWrapper
{
    public class PropertyChangedNotificationWrapper<T> : DynamicObject, ICustomTypeProvider, INotifyPropertyChanged
        where T : class
    {
        /// <summary>
        /// The wrapped instance that every property read and write through the custom type finally
        /// reaches.
        /// </summary>
        public T Object { get; }

        /// <summary>
        /// Builds a new CustomWrapperType on every call, and TryGetMember and TrySetMember call it
        /// on each dynamic access.
        /// </summary>
        public Type GetCustomType()
        {
            return new CustomWrapperType<T>(this);
        }


        public PropertyChangedNotificationWrapper(T argWrappedObject)
        {
            Object = argWrappedObject;
        }


        /// <summary>
        /// Stands in for one property of T. Metadata is forwarded to the real property, but
        /// GetValue and SetValue expect the wrapper as their target and redirect to its Object.
        /// </summary>
        private class CustomPropertyInfo : PropertyInfo
        {
            private readonly PropertyInfo m_wrappedProperty;


            public CustomPropertyInfo(PropertyInfo argWrappedProperty)
            {
                m_wrappedProperty = argWrappedProperty;
            }


            public override object[] GetCustomAttributes(bool inherit)
            {
                return m_wrappedProperty.GetCustomAttributes(inherit);
            }
            public override bool IsDefined(Type attributeType, bool inherit)
            {
                return m_wrappedProperty.IsDefined(attributeType, inherit);
            }
            public override object GetValue(object obj, BindingFlags invokeAttr, Binder binder, object[] index, CultureInfo culture)
            {
                // Precondition: obj must be this wrapper type. Any other target makes the as-cast
                // give null, and the next line then throws a NullReferenceException.
                var wrapper = obj as PropertyChangedNotificationWrapper<T>;

                return m_wrappedProperty.GetValue(wrapper.Object, invokeAttr, binder, index, culture);
            }
            public override void SetValue(object obj, object value, BindingFlags invokeAttr, Binder binder, object[] index, CultureInfo culture)
            {
                var wrapper = obj as PropertyChangedNotificationWrapper<T>;
                m_wrappedProperty.SetValue(wrapper.Object, value, invokeAttr, binder, index, culture);
                // Raised after the wrapped setter returns, so listeners read the new value. It
                // fires even when the value did not change.
                wrapper.OnPropertyChanged(Name);
            }
            public override MethodInfo[] GetAccessors(bool nonPublic)
            {
                throw new NotSupportedException();
            }
            public override MethodInfo GetGetMethod(bool nonPublic)
            {
                // If the calling code wants non-public methods, the specified name won’t be found, so we’re safe: call it the way we are generally supposed to:
                return GetType().GetMethod("GetValue", BindingFlags.Instance | BindingFlags.Public, null, CallingConventions.Any, new[] { typeof(object), typeof(BindingFlags), typeof(Binder), typeof(object[]), typeof(CultureInfo) }, null);
            }
            /// <summary>
            /// Looks up this class's own SetValue overload by its exact parameter types, so a
            /// change to that signature makes this return null.
            /// </summary>
            public override MethodInfo GetSetMethod(bool nonPublic)
            {
                return GetType().GetMethod("SetValue", BindingFlags.Instance | BindingFlags.Public, null, CallingConventions.Any, new[] { typeof(object), typeof(object), typeof(BindingFlags), typeof(Binder), typeof(object[]), typeof(CultureInfo) }, null);
            }
            public override ParameterInfo[] GetIndexParameters()
            {
                return m_wrappedProperty.GetIndexParameters();
            }

            public override string Name => m_wrappedProperty.Name;
            /// <summary>
            /// Reports the wrapper as declaring type, while ReflectedType still reports the wrapped
            /// property's.
            /// </summary>
            public override Type DeclaringType { get { return typeof(PropertyChangedNotificationWrapper<T>); } }
            public override Type ReflectedType => m_wrappedProperty.ReflectedType;
            public override Type PropertyType => m_wrappedProperty.PropertyType;
            public override PropertyAttributes Attributes => m_wrappedProperty.Attributes;
            public override bool CanRead => m_wrappedProperty.CanRead;
            public override bool CanWrite => m_wrappedProperty.CanWrite;
            public override object[] GetCustomAttributes(Type attributeType, bool inherit)
            {
                return m_wrappedProperty.GetCustomAttributes(attributeType, inherit);
            }
        }

        /// <summary>
        /// Type facade for the wrapped type U. Identity, attributes, methods, fields and nested
        /// types come from U, properties are wrapped, and interfaces and events merge U's with the
        /// wrapper's. Queries such as IsArray, IsPrimitive or GetConstructor throw
        /// NotSupportedException.
        /// </summary>
        private class CustomWrapperType<U> : Type where U : class
        {
            private PropertyChangedNotificationWrapper<U> m_exposed;

            public CustomWrapperType(PropertyChangedNotificationWrapper<U> argExposed)
            {
                m_exposed = argExposed;
            }


            public override RuntimeTypeHandle TypeHandle => typeof(U).TypeHandle;
            public override object[] GetCustomAttributes(bool inherit)
            {
                return typeof(U).GetCustomAttributes(inherit);
            }
            public override bool IsDefined(Type attributeType, bool inherit)
            {
                return typeof(U).IsDefined(attributeType, inherit);
            }
            public override ConstructorInfo[] GetConstructors(BindingFlags bindingAttr)
            {
                return typeof(U).GetConstructors(bindingAttr);
            }
            public override Type GetInterface(string name, bool ignoreCase)
            {
                // Compares the simple Name only, not the namespace; ordinal, and case-insensitive
                // only when asked.
                return GetInterfaces().Find(prop => string.Compare(prop.Name, name, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal) == 0);
            }
            public override Type[] GetInterfaces()
            {
                // The wrapper's own interfaces, such as INotifyPropertyChanged and
                // ICustomTypeProvider, are added, so the type reports them even if U implements
                // none.
                return typeof(U).GetInterfaces().Concat(typeof(PropertyChangedNotificationWrapper<U>).GetInterfaces()).ToArray();
            }
            public override EventInfo GetEvent(string name, BindingFlags bindingAttr)
            {
                return GetEvents(bindingAttr).Find(prop => prop.Name == name);
            }
            public override EventInfo[] GetEvents(BindingFlags bindingAttr)
            {
                // The wrapper's PropertyChanged event joins U's events, so a lookup by name finds
                // it even when U declares no such event.
                return typeof(U).GetEvents(bindingAttr).Concat(typeof(PropertyChangedNotificationWrapper<U>).GetEvents(bindingAttr)).ToArray();
            }
            public override Type[] GetNestedTypes(BindingFlags bindingAttr)
            {
                return typeof(U).GetNestedTypes(bindingAttr);
            }
            public override Type GetNestedType(string name, BindingFlags bindingAttr)
            {
                return typeof(U).GetNestedType(name, bindingAttr);
            }
            public override Type GetElementType()
            {
                return typeof(U).GetElementType();
            }
            protected override bool HasElementTypeImpl()
            {
                throw new NotSupportedException();
            }
            /// <summary>
            /// Only the name is matched; binder, return type and parameter types are ignored.
            /// </summary>
            protected override PropertyInfo GetPropertyImpl(string name, BindingFlags bindingAttr, Binder binder, Type returnType, Type[] types, ParameterModifier[] modifiers)
            {
                return GetProperties(bindingAttr).Find(prop => prop.Name == name);
            }
            public override PropertyInfo[] GetProperties(BindingFlags bindingAttr)
            {
                // Each call wraps U's properties in fresh CustomPropertyInfo objects, which are
                // what make reflection-based sets raise PropertyChanged.
                return typeof(U).GetProperties(bindingAttr).Select(prop => new CustomPropertyInfo(prop)).ToArray<PropertyInfo>();
            }
            protected override MethodInfo GetMethodImpl(string name, BindingFlags bindingAttr, Binder binder, CallingConventions callConvention, Type[] types, ParameterModifier[] modifiers)
            {
                // Matches by name alone, so for an overloaded method the requested parameter types
                // play no part in which overload comes back.
                return typeof(U).GetMethods(bindingAttr).Find(method => method.Name == name);
            }
            public override MethodInfo[] GetMethods(BindingFlags bindingAttr)
            {
                return typeof(U).GetMethods(bindingAttr);
            }
            public override FieldInfo GetField(string name, BindingFlags bindingAttr)
            {
                return typeof(U).GetField(name, bindingAttr);
            }
            public override FieldInfo[] GetFields(BindingFlags bindingAttr)
            {
                return typeof(U).GetFields(bindingAttr);
            }
            public override MemberInfo[] GetMembers(BindingFlags bindingAttr)
            {
                return typeof(U).GetMembers(bindingAttr);
            }
            protected override TypeAttributes GetAttributeFlagsImpl()
            {
                throw new NotSupportedException();
            }
            protected override bool IsArrayImpl()
            {
                throw new NotSupportedException();
            }
            protected override bool IsByRefImpl()
            {
                throw new NotSupportedException();
            }
            protected override bool IsPointerImpl()
            {
                throw new NotSupportedException();
            }
            protected override bool IsPrimitiveImpl()
            {
                throw new NotSupportedException();
            }
            protected override bool IsCOMObjectImpl()
            {
                throw new NotSupportedException();
            }
            /// <summary>
            /// Accepts only the wrapper this type was built for as target, then invokes on the
            /// wrapped object directly, so a property set this way raises no PropertyChanged.
            /// </summary>
            public override object InvokeMember(string name, BindingFlags invokeAttr, Binder binder, object target, object[] args, ParameterModifier[] modifiers, CultureInfo culture, string[] namedParameters)
            {
                if (target != m_exposed) throw new InvalidOperationException();
                return typeof(U).InvokeMember(name, invokeAttr, binder, m_exposed.Object, args, modifiers, culture, namedParameters);
            }

            /// <summary>
            /// UnderlyingSystemType and TypeHandle both report U, so runtime type comparisons see U
            /// and not the wrapper.
            /// </summary>
            public override Type UnderlyingSystemType => typeof(U).UnderlyingSystemType;
            protected override ConstructorInfo GetConstructorImpl(BindingFlags bindingAttr, Binder binder, CallingConventions callConvention, Type[] types, ParameterModifier[] modifiers)
            {
                throw new NotSupportedException();
            }

            public override string Name => typeof(U).Name;
            public override Guid GUID => typeof(U).GUID;

            public override Module Module => typeof(U).Module;
            public override Assembly Assembly => typeof(U).Assembly;
            public override string FullName => typeof(U).FullName;
            public override string Namespace => typeof(U).Namespace;
            public override string AssemblyQualifiedName => typeof(U).AssemblyQualifiedName;
            public override Type BaseType => typeof(U).BaseType;
            public override object[] GetCustomAttributes(Type attributeType, bool inherit)
            {
                return typeof(U).GetCustomAttributes(attributeType, inherit);
            }
        }

        /// <summary>
        /// CallerMemberName fills the name only when none is passed; CustomPropertyInfo.SetValue
        /// always passes the wrapped property's name.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        internal void OnPropertyChanged([CallerMemberName] string argPropertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(argPropertyName));
        }

        /// <summary>
        /// Success is reported only for a known property whose value is not null, so a null value
        /// is treated like a missing member.
        /// </summary>
        public override bool TryGetMember(GetMemberBinder binder, out object argResult)
        {
            PropertyInfo prop = GetCustomType().GetProperty(binder.Name);

            argResult = prop?.GetValue(this);
            return argResult != null;
        }

        /// <summary>
        /// Returns false only for an unknown name. Otherwise CustomPropertyInfo.SetValue writes the
        /// wrapped object and raises PropertyChanged; a wrong value type throws from the reflection
        /// setter and is not caught here.
        /// </summary>
        public override bool TrySetMember(SetMemberBinder binder, object argValue)
        {
            PropertyInfo prop = GetCustomType().GetProperty(binder.Name);
            if (prop == null) return false;

            prop.SetValue(this, argValue);
            return true;
        }


        public event PropertyChangedEventHandler PropertyChanged; // public syntax to allow bindings (else it's explicit interface)
    }
}
