using System.ComponentModel;
using ALLATO.Framework;
using ALLATO.ModelEntities;

namespace ALLATO.Core.ModelEntities.Internals
{
    /// <summary>
    /// Base of the objects a document holds (its images and variants): it keeps the document the
    /// object belongs to, raises the object's property changes and releases its resources once.
    /// </summary>
    internal abstract class BriviVelObjectBase : Disposable, INotifyPropertyChanged
    {
        protected BriviVelObjectBase(IBriviVelDocument argDocument)
        {
            Document = argDocument;
        }

        /// <summary>
        /// The document this object belongs to; null for an object made outside any document.
        /// </summary>
        public IBriviVelDocument Document { get; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            PropertyChanged?.Invoke(this, args);
        }
    }
}
