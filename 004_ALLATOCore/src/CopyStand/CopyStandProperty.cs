using ALLATO.Core.CopyStand.Interfaces;

namespace ALLATO.Core.CopyStand
{
    /// <summary>
    /// Represents a property of the copy stand.
    /// </summary>
    /// <typeparam name="T">Type of the property.</typeparam>
    [System.Serializable]
    public class CopyStandProperty<T> : ICopyStandBasicProperty<T>
    {
        /// <summary>
        /// Value of the property.
        /// </summary>
        public T Value { get; set; }

        /// <summary>
        /// If the property is enabled or not.
        /// </summary>
        public bool Enabled { get; set; }
    }
}
