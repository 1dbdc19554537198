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
        private readonly IBriviVelDocument m_document;

        protected BriviVelObjectBase(IBriviVelDocument argDocument)
        {
            m_document = argDocument;
        }

        /// <summary>
        /// The document this object belongs to; null for an object made outside any document and
        /// once the object is disposed.
        /// </summary>
        public IBriviVelDocument Document => IsDisposed ? null : m_document;

        /// <summary>
        /// The document the object was made in, also after the object is disposed (for identity
        /// checks only).
        /// </summary>
        internal IBriviVelDocument Document_dontUseMe => m_document;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            PropertyChanged?.Invoke(this, args);
        }

        protected void OnPropertyChanged(string argPropertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(argPropertyName));
        }
    }
}
