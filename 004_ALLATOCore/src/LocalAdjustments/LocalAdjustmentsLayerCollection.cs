#region Using directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using GARTARO.ResharperAnnotations;
using ALLATO.Core.LocalAdjustments.Serialization;
using ALLATO.Core.LocalAdjustments.UndoSupport;
using ALLATO.Core.UndoSupport;
using ALLATO.Framework;
using ALLATO.Framework.Extensions;
using ALLATO.Framework.Messaging;
using ALLATO.ImageCoreWrapper.LocalAdjustments;
using GARTARO.ModelCoreWrapper;

#endregion

namespace ALLATO.Core.LocalAdjustments
{
    public class LocalAdjustmentsLayerCollection : ILocalAdjustmentsLayerCollection, IModifiableLocalAdjustmentsLayerCollection
    {
        #region Fields

        //Thread safe...I think...
        [ItemNotNull]
        [NotNull]
        private readonly LaList m_layers = new LaList();

        //Keep atomic....m_layers manipulations are done only under this lock object...
        [NonSerialized]
        [NotNull]
        private readonly object m_lockAccessWriteOuter = new object();

        // The contention for this lock object should be practically nil since it is only held for the duration of a simple assignment operation. It is used for the extreme cases where contention for m_lockAccessWriteOuter is high...
        [NonSerialized]
        [NotNull]
        private readonly object m_lockReadAccessInner = new object();

        private bool m_collectionDirty;

        [NonSerialized]
        private ICoreVariant m_parentVariant;

        private int m_selectedLayerIndex;

        private IMessageBus m_globalBus;

        [NonSerialized]
        private IUndoManager m_undoManager;

        #endregion

        #region Constructors
        
        /// <summary>
        /// Used only by FastClone. AddWithNoUndo with false marks the collection dirty, and the
        /// selection is applied after all layers are present so that ActiveLayer resolves.
        /// </summary>
        private LocalAdjustmentsLayerCollection(IUndoManager argUndoManager, IEnumerable<CoreLocalAdjustmentsLayer> argLayers, int argSelectedIndex, IMessageBus argLobalBus = null)
        {
            m_undoManager = argUndoManager;
            foreach (CoreLocalAdjustmentsLayer layer in argLayers)
            {
                AddWithNoUndo(layer, false);
            }

            SelectedLayerIndex = argSelectedIndex;
            m_globalBus = argLobalBus;
        }

        public LocalAdjustmentsLayerCollection(IUndoManager argUndoManager = null, IMessageBus argGlobalBus = null)
        {
            // A null undo manager is replaced with a temporary one, so Do always routes through an
            // undo manager from this constructor.
            m_undoManager = argUndoManager ?? NoUndoManager.CreateForTemporaryUse(".ctor");
            m_globalBus = argGlobalBus;
            SelectedLayerIndex = -1;
        }

        #endregion

        [NotNull]
        internal McLocalAdjustmentsList GetMcList()
        {
            return m_layers.McList;
        }

        public bool CollectionDirty
        {
            get
            {
                lock (m_lockReadAccessInner)
                {
                    bool collectionDirty = m_collectionDirty;
                    return collectionDirty; 
                }
            }

            set
            {
                lock (m_lockAccessWriteOuter)
                {
                    lock (m_lockReadAccessInner)
                    {
                        m_collectionDirty = value;
                    }

                }
            }
        }

        /// <summary>
        /// This must only be accessed under m_lockAccessWriteOuter to avoid changing the collection while we are accessing it. Besides that, it is thread safe so there will be no need for locking
        /// </summary>
        public int Count
        {
            get { return m_layers.Count; }
        }

        /// <summary>
        /// Setting the selected layer index is not unlocked, because it may have externally visible side effects (raising events), and because it is not really done from multiple threads.
        /// </summary>
        public int SelectedLayerIndex
        {
            get
            {
                lock (m_lockReadAccessInner)
                {
                    int selectedLayerIndex = m_selectedLayerIndex;
                    return selectedLayerIndex;
                }
            }
           
           
            set
            {
                lock (m_lockAccessWriteOuter)
                {
                    // Setting the same value returns early, so no PropertyChanged is raised and
                    // the active layer's submask selection is kept.
                    if (m_selectedLayerIndex == value)
                        return;
                    
                    SetSelectedLayerIndexWithLock(value);
                    OnPropertyChanged("SelectedLayerIndex");

                    // ActiveLayer is null when the index is -1 or past the end. In that case only
                    // the index and its event change.
                    if (ActiveLayer == null)
                        return;

                    // A newly selected layer always starts with no submask selected, so the index
                    // from the previous layer is not carried over.
                    ActiveLayer.Mask.SelectedSubmaskIndex = -1;
                }
            }
        }

        /// <summary>
        /// This hax is used where we wish to work only with enabled layers, and therefor need to compensate for the fact that whenever a Selected AND disabled layers is present with our "normal" indexing, the SelectedLayerIndex will never access the enabled/selected layers because of the disabled layers. We should in a near or far future refactor the local adjustments system to not only work with a single selected layer as reference for which one to operate on, since this will always leave a lot of loopholes, allowing one functional element of the system to believe its working on a specific layer, when in fact its not.
        /// </summary>
        public int SelectedLayerIndexIgnoringDisabledLayers
        {
            get
            {
                lock (m_lockReadAccessInner)
                {
                    var selectedNonDisabledIndex = -1;
                    // This counts the enabled layers from 0 up to the selection, then maps the
                    // count to a zero-based position. For example, with layers [on, off, on] and
                    // selection 2, the result is 1. A selection of -1 skips the loop and gives -1.
                    for (int i = 0 ; i <= SelectedLayerIndex ; i++)
                    {
                        if (this[i]?.LayerEnabled ?? false)
                            selectedNonDisabledIndex += 1;
                    }

                    return selectedNonDisabledIndex;
                }
            }
        }

        public CoreLocalAdjustmentsLayer ActiveLayer
        {
            get
            {
                lock (m_lockReadAccessInner)
                {
                    // ElementAtOrDefault gives null for -1 or for an index past the end, so a
                    // stale selection never throws here.
                    CoreLocalAdjustmentsLayer activeLayer = m_layers.ElementAtOrDefault(m_selectedLayerIndex);
                    return activeLayer;
                }
            }
        }

        [CanBeNull]
        public ICoreVariant ParentVariant
        {
            [CanBeNull]
            get { return m_parentVariant; }

            [CanBeNull]
            set { m_parentVariant = value; }
        }

        /// <summary>
        /// Fast accessor for the collection.
        /// </summary>
        /// <param name="argIndex"></param>
        /// <returns></returns>
        [CanBeNull]
        public CoreLocalAdjustmentsLayer this[int argIndex]
        {
            [CanBeNull]
            get
            {
                lock (m_lockReadAccessInner)
                {
                    if (argIndex < 0 || argIndex > m_layers.Count - 1)
                        return null;

                    return m_layers[argIndex];
                }
            }
        }

        public IEnumerator<CoreLocalAdjustmentsLayer> GetEnumerator()
        {
            CoreLocalAdjustmentsLayer[] layerCopy;
            // A snapshot is taken under the read lock. Callers then iterate an array copy, and
            // later adds or removes do not affect that loop.
            lock (m_lockReadAccessInner)
                layerCopy = m_layers.ToArray();
            return ((IEnumerable<CoreLocalAdjustmentsLayer>)layerCopy).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public bool CanMoreLayersBeAdded(int layersToAdd = 1)
        {
            // The layer limit is sixteen. Count plus the requested number must not exceed it, so
            // with 15 layers one more is allowed and two are not.
            return Count + layersToAdd <= 16;
        }

        public bool TrySelectTopmostEnabledLayer()
        {
            // LastOrDefault walks the snapshot from the enumerator. The last enabled layer is the
            // topmost one, because new layers are appended at the end.
            CoreLocalAdjustmentsLayer topmostEnabledLayer = this.LastOrDefault(l => l.LayerEnabled);

            if (topmostEnabledLayer == null)
                return false;

            // This must be the raw index that counts disabled layers, because SelectedLayerIndex
            // addresses m_layers directly.
            int index = IndexOf(topmostEnabledLayer, true);
            SelectedLayerIndex = index;

            return true;
        }

        public void CopyInsideMcVariant([NotNull] McVariantManagedHandle argV)
        {
            lock (m_lockReadAccessInner)
                argV.SetLALayers(m_layers.McList);
        }

        public void UpdateOwningVariantInformation(ICoreVariant argCoreVariant, IUndoManager argUndoManager)
        {
            lock (m_lockAccessWriteOuter)
            {
                ParentVariant = argCoreVariant;
                m_undoManager = argUndoManager;

                foreach (CoreLocalAdjustmentsLayer layer in m_layers)
                {
                    layer.UpdateOwningVariantInformation(argCoreVariant, argUndoManager);
                }
            }
        }

        #region Undo management 

        /// <summary>
        /// m_undoManager can be null here, for example after the private constructor receives null.
        /// In that case the action runs directly and no undo step is recorded.
        /// </summary>
        private void Do(UndoableAction argAction)
        {
            if (m_undoManager != null)
            {
                m_undoManager.Do(argAction);
            }
            else
            {
                argAction.Do();
            }
        }

        public void Move(int argSrcIndex, int argDstIndex, [CanBeNull] ICoreImage argImg)
        {
            Do(new MoveLayerAction(this, argSrcIndex, argDstIndex, argImg));
        }

        #endregion

        /// <summary>
        /// This method is only normally done from the undo system or when loading variant from disk. 
        /// The entry point will always need to check the batch mode as well for when the limits of local adjustments are reached.
        /// </summary>
        internal bool MoveWithNoUndo(int argSrcIndex, int argDstIndex)
        {
            lock (m_lockAccessWriteOuter)
            {
                int arraySize = m_layers.Count;
                // Clamp returns its input unchanged only when the input lies in 0..Count. Any
                // other value counts as out of range, so the move is rejected and logged, and the
                // collection is left unchanged.
                if (ALLATO.Common.MathHelper.Clamp(argSrcIndex, 0, arraySize) != argSrcIndex ||
                    ALLATO.Common.MathHelper.Clamp(argDstIndex, 0, arraySize) != argDstIndex)
                {
                    Log.LogLineAndDebugFail($"Out of range swapping for local adjustments layer collection. From: {argSrcIndex} To: {argDstIndex} Count: {arraySize}");
                    return false;
                }

                // The bounds check clamps to Count rather than Count - 1. A source index equal to
                // Count passes and then fails on this indexer, so callers must pass an existing
                // source index.
                CoreLocalAdjustmentsLayer sourceLayer = m_layers[argSrcIndex];

                lock (m_lockReadAccessInner)
                {
                    m_layers.RemoveAt(argSrcIndex);
                    m_layers.Insert(argDstIndex, sourceLayer);
                }
                // The moved layer stays selected. Its new index is read back after the insert
                // because removing first shifts every later layer down by one. For example, moving
                // index 1 to 3 in five layers leaves the layer at 3.
                int newSelectedIndex = IndexOf(sourceLayer, true);
                SelectedLayerIndex = newSelectedIndex;
            }
            OnPropertyChanged("LocalAdjustmentsLayers");
            return true;
        }

        public int IndexOf(LocalAdjustmentsMask argMask, bool argCountDisabledLayers)
        {
            lock (m_lockReadAccessInner)
            {
                CoreLocalAdjustmentsLayer foundLayer = m_layers.FirstOrDefault(l => ReferenceEquals(l.Mask, argMask));

                if (foundLayer == null)
                    return -1;

                return IndexOf(foundLayer, argCountDisabledLayers);
            }
        }
        
        public int IndexOf(CoreLocalAdjustmentsLayer argLayer, bool argCountDisabledLayers)
        {
            lock (m_lockReadAccessInner)
            {
                // With disabled layers counted, this is the plain list position. Otherwise only
                // enabled layers before the match are counted, so the index of a disabled target
                // equals the index of the next enabled one.
                if (argCountDisabledLayers)
                    return m_layers.IndexOf(argLayer);

                int index = 0;
                foreach (CoreLocalAdjustmentsLayer layer in m_layers)
                {
                    if (ReferenceEquals(layer, argLayer))
                        return index;

                    if (layer.LayerEnabled)
                        index += 1;
                }

                return -1;
            }
        }

        /// <summary>
        /// Setting the selected layer index is not unlocked, because it may have externally visible side effects (raising events), and because it is not really done from multiple threads.
        /// </summary>
        private void SetSelectedLayerIndexWithLock(int argSelectedLayerIndex)
        {
            lock (m_lockReadAccessInner)
                m_selectedLayerIndex = argSelectedLayerIndex;
        }

        /// <summary>
        /// Create a generic adjustment layer with standard settings.
        /// </summary>
        /// <param name="argVariant">Variant in which the layers will be added.</param>
        /// <param name="argLayerName">Optional name for the new layer.</param>
        /// <param name="argGlobalBus"></param>
        /// <returns>The created and added of NULL in case that no image is present.</returns>
        [CanBeNull]
        public CoreLocalAdjustmentsLayer AddNew(ICoreVariant argVariant, [CanBeNull] string argLayerName = null, [CanBeNull] IMessageBus argGlobalBus = null)
        {
            ICoreImage img = argVariant?.CoreImage ?? null;

            // only create new layers if a variant is loaded and if the layers are not at max already in the current batch selction.
            if (argVariant == null || img == null)
            {
                return null;
            }

            if (!CanMoreLayersBeAdded())
            {
                Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.LocalAdjustments, "Prevented creation of more than max local adjustments layers");
                return null;
            }

            CoreLocalAdjustmentsLayer newLayer = CoreLocalAdjustmentsLayerFactory.CreateAdjustmentLayer(img, argVariant, argLayerName, argGlobalBus);

            Add(newLayer, img);

            return newLayer;
        }

        [CanBeNull]
        public CoreLocalAdjustmentsLayer AddNewRepairLayer(ICoreVariant argVariant, CoreCloneMethod argMethod = CoreCloneMethod.Clone, [CanBeNull] string argLayerName = null, [CanBeNull] IMessageBus argGlobalBus = null)
        {
            ICoreImage img = argVariant?.CoreImage;

            if (img == null)
                return null;
            
            if (!CanMoreLayersBeAdded())
            {
                Log.LogLineAndDebugFail("Prevented creation of more than max local adjustments layers");
                return null;
            }

            CoreLocalAdjustmentsLayer newLayer = CoreLocalAdjustmentsLayerFactory.CreateRepairLayer(img, argVariant, argMethod, argLayerName, argGlobalBus);

            Add(newLayer, img, argGlobalBus);

            return newLayer;
        }

        public void Add(
            [NotNull] CoreLocalAdjustmentsLayer argLayer, 
            [CanBeNull] ICoreImage argImage, 
            [CanBeNull] IMessageBus argMessageBus = null)
        {
            // The insert index is captured before the action runs. After Do, the same slot is
            // checked to confirm the instance that was passed in is the one stored.
            int insertIndex = Count; // append at the end
            // Its our responsibility to add the layer to the image, since this functionality is ignored in the local adjustments subsystem for a few reasons: Not all images can be undone using the byte array or a temporary file. So its better to keep in here, but we need to add it to the image for processing. It will always be removed at close image time.
            // HUGE side effect problem: This method is never used when in queue mode. We always use the compact undo token with Add/remove index. When import is something like apply undistort from profile, this function is used, and as nothing really notice it, everything will be stored right. But our demand for a double add event for la layers on undo will not not happen, so this aspect is not catched. We can control the batch behaviour by always using undo entities for all the instances when modifying local adjustment layers, and then changing the Add method as it is here implemented to a simple call to AddWithNoUndo with visible undo entity for the dual add event as well. This means that we will always get the double adding
            // of the layers, and we will always know when the limit is exceeded. This also means that we can control the instance where the add event is not done, but we need to keep in mind that the instance of the layer should not change, since we are storing the variants on a largely reference based basis. 

            AddLayerAction addAction = new AddLayerAction(CreateLayerToDiskSwapper, this, argLayer, insertIndex, argImage);

            // The undo manager runs the action. AddLayerAction receives the insert index and is
            // expected to store argLayer at that position.
            Do(addAction);

            if (!ReferenceEquals(m_layers[insertIndex], argLayer))
                Log.LogLineAndDebugFail("Another layer instance was added to the collection. This should not happen, and can cause issue for the user of this method. This can possible be caused by the LayerToDiskSwapper that is used for the add operation. Should be investigated further.");
        }

        /// <summary>
        /// This method is only normally done from the undo system or when loading variant from disk. The entry point will always need to check the batch mode as well for when the limits of local adjustments are reached.
        /// </summary>
        public void AddWithNoUndo([NotNull] CoreLocalAdjustmentsLayer argLayer, bool argIsLoadingFromPersistency, int argInsertAtIndex = -1)
        {
            lock (m_lockAccessWriteOuter)
            {
                //Insert layer context and register event handlers.
                argLayer.UpdateOwningVariantInformation(ParentVariant, m_undoManager);

                // -1 means append. Any other value outside 0..Count is logged and ignored. In that
                // case the owning-variant information has already been applied to the layer.
                if (argInsertAtIndex == -1)
                    argInsertAtIndex = Count;

                if (argInsertAtIndex < 0 || argInsertAtIndex > Count)
                {
                    Log.LogLineAndDebugFail("Tried to insert a layer at an invalid index");
                    return;
                }
                lock (m_lockReadAccessInner)
                {
                    m_layers.Insert(argInsertAtIndex, argLayer);
                    PerformanceLogger.DefaultInstance.AddEvent(PerformanceLogger.EventTypes.AddLocalAdjustmentsLayer);
                }
                // The collection listens to every stored layer. RemoveAtNoUndo detaches this
                // handler, so a removed layer stops marking styles modified.
                argLayer.PropertyChanged += Layer_PropertyChanged;
                // Layers loaded from persistence leave the collection clean. Every other insert
                // marks it dirty.
                CollectionDirty = !argIsLoadingFromPersistency;
            }

            OnPropertyChanged("LocalAdjustmentsLayers");
        }

        public bool Remove(
            [NotNull] CoreLocalAdjustmentsLayer argLayer,
            ICoreImage argImage)
        {
            // If the layer is not in the collection, the index is -1, yet an action is still
            // issued and true is still returned.
            int layerIndex = IndexOf(argLayer, true);
            RemoveLayerAction removeAction = new RemoveLayerAction(CreateLayerToDiskSwapper, this, argImage, layerIndex);

            Do(removeAction);

            return true;
        }

        
        bool IndexIsValidNoLock(int argIndex)
        {
            return argIndex > -1 && argIndex < Count;
        }

        public bool RemoveNoUndo([NotNull] CoreLocalAdjustmentsLayer argLayer)
        {
            int layerIndex = IndexOf(argLayer, true);
            return RemoveAtNoUndo(layerIndex);
        }

        public bool RemoveAtNoUndo(int argIndex)
        {
            lock (m_lockAccessWriteOuter)
            {
                if (!IndexIsValidNoLock(argIndex))
                    return false;

                CoreLocalAdjustmentsLayer layer = m_layers[argIndex];

                // The method is read before the removal so that the new selection can prefer a
                // remaining layer of the same kind.
                var layerToRemoveMethod = layer.Method;

                // Marking runs while the layer is still in the collection. The layer's style is
                // flagged as modified before it disappears.
                SetStyleWithLayerToModifiedIfNonMaskChange(layer, "LocalAdjustmentsLayers");

                // Unregister event handlers
                layer.PropertyChanged -= Layer_PropertyChanged;

                lock (m_lockReadAccessInner)
                    m_layers.RemoveAt(argIndex);

                // Since we always need to have a selected layer index pointing at a layer that exists, we select the topmost enabled layer of the same kind as the one we just deleted.
                int newSelectedLayerIndex = GetNewLayerIndexAfterDelete(layerToRemoveMethod);

                // The private setter is used so that the event is raised after the outer lock is
                // released, together with the collection change.
                SetSelectedLayerIndexWithLock(newSelectedLayerIndex);
                CollectionDirty = true;
            }

            OnPropertyChanged("LocalAdjustmentsLayers");
            OnPropertyChanged("SelectedLayerIndex");
            return true;
        }

        public int GetNewLayerIndexAfterDelete(CoreCloneMethod argMethod)
        {
            for (int i = m_layers.Count - 1; i >= 0; i--)
            {
                var layer = m_layers[i];
                if (layer.Method == argMethod && layer.LayerEnabled)
                    return i;
            }

            return -1;
        }

        #region Static Methods

        private static IObjectToDiskSwapper<SerializableCoreLocalAdjustmentsLayer> CreateLayerToDiskSwapper([NotNull] CoreLocalAdjustmentsLayer argLayer)
        {
            // Obtain undo support in a relative inexpensive way
            var layerToDisk = new ObjectToDiskSwapper<SerializableCoreLocalAdjustmentsLayer>(() => EnvironmentCommonCore.Default.TemporaryFileManager.GetTempFile(), CoreLocalAdjustmentsLayerSerializer.ConvertToSerializable(argLayer));

            return layerToDisk;
        }

        #endregion

        #region Event handling

        private void Layer_PropertyChanged(object argSender, PropertyChangedEventArgs argE)
        {
            if (argSender is ICoreLocalAdjustmentsLayer layer)
            {
                SetStyleWithLayerToModifiedIfNonMaskChange(layer, argE.PropertyName);
            }

            // Every layer property change is forwarded under the same property name as a change of
            // the collection.
            OnPropertyChanged(argE?.PropertyName);
        }


        private void SetStyleWithLayerToModifiedIfNonMaskChange(ICoreLocalAdjustmentsLayer argLocalAdjLayer, string argPropertyName)
        {
            // Only layers without a brush style name are considered. Only collection-level or
            // non-mask key changes flag the variant's style, and an empty UUID is skipped.
            if (argLocalAdjLayer.BrushStyleName == null)
            {
                if (argPropertyName == "LocalAdjustmentsLayers" || CoreLocalAdjustmentsLayer.IsLaKeyAndNonMaskBased(argPropertyName))
                {
                    Guid uuid = argLocalAdjLayer.GetValue<Guid>("UUID");
                    // m_parentVariant must be set before any such change reaches this point.
                    if (uuid != Guid.Empty)
                        m_parentVariant.Settings.SetStyleModified(uuid);
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged; // We need to implement our own propertychanged, to provide support for actions (which we dont have)

        private void OnPropertyChanged(string argProperty)
        {
            PropertyChanged.RaiseEvent(this, new PropertyChangedEventArgs(argProperty));
        }

        #endregion

        #region Other Public Methods

        public void Clear(ICoreImage argImg)
        {
            lock(m_lockAccessWriteOuter)
                foreach (CoreLocalAdjustmentsLayer layer in m_layers.ToArray())
                {
                    // Each layer is removed through its own undoable action, so a clear becomes
                    // one undo step per layer.
                    Remove(layer, argImg);
                }
        }


        /// <summary>
        /// Obtain a list of references to all layers that are enabled. Please not that this is an inexpensive array creation function since we are just assembling an array of references.
        /// </summary>
        public IList<CoreLocalAdjustmentsLayer> GetEnabledLayers()
        {
            lock(m_lockReadAccessInner)
                return m_layers.Where(l => l.LayerEnabled).ToList();
        }


        #endregion


        public ILocalAdjustmentsLayerCollection FastClone(IUndoManager argUndoManagerForTheClone, string argCaller)
        {
            lock (m_lockReadAccessInner)
            {
                List<CoreLocalAdjustmentsLayer> cloneLaLayers = new List<CoreLocalAdjustmentsLayer>();
                foreach (CoreLocalAdjustmentsLayer source in m_layers)
                {
                    CoreLocalAdjustmentsLayer layerClone = source.FastClone(argUndoManagerForTheClone, argCaller);
                    // The enabled flag is copied explicitly after cloning.
                    layerClone.LayerEnabled = source.LayerEnabled;
                    cloneLaLayers.Add(layerClone);
                }
                // The clone receives no message bus, and its layers are bound to the clone's own
                // undo manager.
                return new LocalAdjustmentsLayerCollection(argUndoManagerForTheClone, cloneLaLayers, SelectedLayerIndex);
            }
        }

        public ILocalAdjustmentsLayerCollection FastClone(Func<CoreLocalAdjustmentsLayer, bool> argPredicate, IUndoManager argUndoManagerForTheClone)
        {
            lock (m_lockReadAccessInner)
            {
                List <CoreLocalAdjustmentsLayer> cloneLaLayers = m_layers.Where(argPredicate).Select(sourceLayer =>
                                                                                                    {
                                                                                                        CoreLocalAdjustmentsLayer layerClone =
                                                                                                           sourceLayer.FastClone(
                                                                                                               argUndoManagerForTheClone,
                                                                                                               "FastCloneWithPredicate");
                                                                                                        layerClone.LayerEnabled =
                                                                                                           sourceLayer.LayerEnabled;
                                                                                                        return layerClone;
                                                                                                    }).
                                                           ToList();

                // Filtering can drop layers, so the selection is capped at the last clone. For
                // example, with selection 5 and 3 kept layers, the result is 2. With none kept,
                // the result is -1.
                int adjustedSelectedIndex = Math.Min(cloneLaLayers.Count - 1, SelectedLayerIndex);

                return new LocalAdjustmentsLayerCollection(argUndoManagerForTheClone, cloneLaLayers, adjustedSelectedIndex);
            }
        }
    }
}
