using System.ComponentModel;

namespace ALLATO.Core
{
    /// <summary>
    /// Interface to allow code to set settings without worrying about
    /// which object the settings actually appear in.
    /// </summary>
    public interface ISettingsProvider<T> : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets or sets the stored value.
        /// </summary>
        /// <value>The value.</value>
        T Value { get; set; }
    }
}
