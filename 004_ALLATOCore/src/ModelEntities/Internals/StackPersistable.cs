namespace ALLATO.Core.ModelEntities.Internals
{
    using System.ComponentModel;
using GARTARO.ResharperAnnotations;
using ALLATO.Core.ModelEntities.Persistency;


    /// <summary>
    /// Stack that tracks whether it needs saving and remembers its database row id.
    /// </summary>
    internal sealed class StackPersistable : StackThatHidesTrashedImage, IPersistencyStack
    {
        /// <summary>
        /// -1 until an id comes from stored data or from UpdateDatabaseId.
        /// </summary>
        private long m_databaseId = -1;


        /// <param name="argOwner">Reference to collection to which the properties apply.</param>
        /// <param name="argImage">Reference to image for which to store the properties. May be <see cref="ModelEntities.Internals.BriviVelImage"/> but
        ///    may potentially also be an <see cref="ModelEntities.Internals.Variants.IVariant"/></param>
        /// <param name="argData">Optional reference to database entry of stack.</param>
        /// <param name="argImageCollectionProperties"><see cref="ModelEntities.Internals.ImageCollectionProperties"/></param>
        public StackPersistable(ICollection argOwner, [NotNull] IInternalImage argImage, [CanBeNull] IStackDatabaseData argData = null, [CanBeNull] ImageCollectionProperties argImageCollectionProperties = null) :
            base(argOwner, argImage, argImageCollectionProperties)
        {
            // A change of the collection's database id marks this stack dirty. Dispose removes
            // this subscription again.
            if (Collection != null)
            {
                // ReSharper disable once PossibleNullReferenceException  
                ((INotifyPropertyChanged)Collection).PropertyChanged += OnCollectionPropertyChanged;
            }

            // A stack built from stored data takes that row's id and starts clean.
            if (argData != null)
            {
                m_databaseId = argData.DatabaseId;
                return;
            }

            // if we got no database data, set the stack to dirty right away.
            IsDirty = true;
        }


        public override bool RemoveImage()
        {
            // Marked dirty before the base removal so the removal gets written out. The flag is
            // set even when no image was attached.
            IsDirty = true;
            return base.RemoveImage();
        }

        #region IPersistencyStack Implementation

        public bool IsDirty { get; set;  }

        public void UpdateDatabaseId(long argNewId)
        {
            m_databaseId = argNewId;
        }

        public IStackDatabaseData DatabaseData
        {
            get
            {
                // Without a collection, the collection id is reported as -1.
                return new StackDatabaseData(m_databaseId, Collection?.DatabaseID ?? -1);
            }
        }

        IPersistencyImage IPersistencyStack.Image => Image as IPersistencyImage;

        #endregion

        /// <summary>
        /// If a collection changed its database id, we need to update our stack
        /// </summary>
        private void OnCollectionPropertyChanged(object argSender, PropertyChangedEventArgs argE)
        {
            // The stored stack refers to the collection's id, so it must be saved again after that
            // id changes.
            if (argE.PropertyName == nameof(Collection.DatabaseID))
            {
                IsDirty = true;
            }
        }


        public override void Dispose()
        {
            if (Collection != null)
            {
                // ReSharper disable once PossibleNullReferenceException
                ((INotifyPropertyChanged)Collection).PropertyChanged -= OnCollectionPropertyChanged;
            }
            base.Dispose();
        }
    }
}
