/*
 * Exposes one named property of a settings object that raises PropertyChanged as a typed Value. It
 * reads and writes that property by reflection and re-raises change notifications for it as
 * changes of Value.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Framework.Settings
{
    public class AppSettingsProvider<T> : ISettingsProvider<T>, IDisposable
    {
        private readonly INotifyPropertyChanged m_applicationSetting;
        private readonly string                 m_propertyName;

        public AppSettingsProvider(INotifyPropertyChanged argSetting,
                                   string                 argPropertyName)
        {
            m_applicationSetting = argSetting;
            m_propertyName       = argPropertyName;

            // The weak event manager is filtered on the property name, so only changes to that
            // property reach the handler, and the subscription does not by itself keep this
            // provider alive; Dispose removes it with the same arguments.
            PropertyChangedEventManager.AddHandler(m_applicationSetting,
                                                   ApplicationSettingsOnPropertyChanged,
                                                   m_propertyName);
        }

        private void ApplicationSettingsOnPropertyChanged(object                     argSender,
                                                          PropertyChangedEventArgs argPropertyChangedEventArgs)
        {
            OnPropertyChanged(nameof(Value));
        }

        public void Dispose()
        {
            PropertyChangedEventManager.RemoveHandler(m_applicationSetting,
                                                      ApplicationSettingsOnPropertyChanged,
                                                      m_propertyName);
        }

        public T Value
        {
            // Yields default(T) when the settings object has no such property or its value is not
            // a T, for example when it is null or of a different type.
            get => m_applicationSetting.GetType().GetProperty(m_propertyName)?.GetValue(m_applicationSetting) is T property ? property : default;
            // Does nothing if the property is missing.
            set => m_applicationSetting.GetType().GetProperty(m_propertyName)?.SetValue(m_applicationSetting, value);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string argPropertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(argPropertyName));
        }
    }
}
