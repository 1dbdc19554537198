/*
 * Supplies a fixed value through the settings-provider interface where no changeable setting
 * exists.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ALLATO.Framework.Settings
{
    public class ConstSettingsProvider<T> : ISettingsProvider<T>
    {
        private readonly T m_internalValue;

        public T Value
        {
            get => m_internalValue;
            // Assigning always throws, so consumers cannot change the value, and nothing in this
            // class raises PropertyChanged.
            set => throw new InvalidOperationException();
        }

        public ConstSettingsProvider(T argValue)
        {
            m_internalValue = argValue;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string argPropertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(argPropertyName));
        }
    }
}
