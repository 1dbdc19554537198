/*
 * Extends PropertyChangedEventArgs with the property's old and new values, set at construction;
 * subclasses may override or reassign them.
 */
using System.ComponentModel;

namespace ALLATO.Core
{
    public class NotifyPropertyChangedEventArgs : PropertyChangedEventArgs
    {
        public NotifyPropertyChangedEventArgs(string propertyName, object oldValue, object newValue)
            : base(propertyName)
        {
            NewValue = newValue;
            OldValue = oldValue;
        }

        public virtual object OldValue { get; protected set; }

        public virtual object NewValue { get; protected set; }
    }
}
