using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using ALLATO.Core.ModelEntities;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core
{
    /// <summary>
    /// Simple wrapper class to put an application setting into an object
    /// less brittle than binding directly to the application setting over and over again.
    /// </summary>
    /// <typeparam name="T">type</typeparam>
    public class AppSettingsProvider<T> : ISettingsProvider<T>, IDisposable
    {
        #region fields

        private readonly IAppSetting m_applicationSetting;

        private readonly string m_propertyName;

        #endregion

        #region constructors

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="argSetting">The instance of application settings class.</param>
        /// <param name="argPropertyName">The property name to expose</param>
        public AppSettingsProvider(IAppSetting argSetting, string argPropertyName)
        {
            m_applicationSetting = argSetting;
            m_propertyName = argPropertyName;
            // The weak event manager lets this provider be collected without Dispose. It forwards
            // only changes to the named property. The cast throws if the setting does not
            // implement INotifyPropertyChanged.
            PropertyChangedEventManager.AddHandler((INotifyPropertyChanged)m_applicationSetting, ApplicationSettingsOnPropertyChanged, m_propertyName);
        }

        private void ApplicationSettingsOnPropertyChanged(object argSender, PropertyChangedEventArgs argPropertyChangedEventArgs)
        {
            // Any change of the watched property is raised again as a change of Value, so bindings
            // to Value refresh.
            OnPropertyChanged(nameof(Value));
        }

        #endregion

        #region IDisposable Members

        /// <inheritdoc />
        public void Dispose()
        {
            // Must pass the same source, handler and property name as the constructor, or nothing
            // is removed.
            PropertyChangedEventManager.RemoveHandler((INotifyPropertyChanged)m_applicationSetting, ApplicationSettingsOnPropertyChanged, m_propertyName);
        }

        #endregion

        #region ISettingsProvider Members

        /// <inheritdoc />
        public T Value
        {
            get
            {
                // Looked up by name through reflection on every read. An unknown name yields null
                // here.
                object value = m_applicationSetting.GetType().GetProperty(m_propertyName)?.GetValue(m_applicationSetting);
                // Null, a missing property or a value of another type all return default(T).
                if (value is T typedValue)
                {
                    return typedValue;
                }
                return default(T);
            }
            // An unknown property name makes this do nothing. A value of the wrong type makes
            // SetValue throw.
            set { m_applicationSetting.GetType().GetProperty(m_propertyName)?.SetValue(m_applicationSetting, value); }
        }

        #endregion

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region protected methods

        ///<summary>
        /// Called when the property has changed.
        ///</summary>
        ///<param name="argPropertyName"></param>
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string argPropertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(argPropertyName));
        }

        #endregion
    }
}
