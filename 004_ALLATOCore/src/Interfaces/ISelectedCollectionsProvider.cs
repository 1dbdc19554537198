namespace ALLATO.Core.Interfaces
{
  #region Using Directives

  using System.Collections.Generic;
  using System.ComponentModel;
  using ALLATO.Core.ModelEntities;
  using ALLATO.Core.Selection;
  using ALLATO.Framework.Threading;
  using GARTARO.ResharperAnnotations;

  #endregion

  /// <summary>
  /// Tracks which collections are selected and which one is primary. The same collection may appear
  /// in more than one selection. Before the primary changes, BeforePrimarySelectedCollectionChanged
  /// fires first, then validation runs, and ValiadateCollectionsSelectionChange may reject the
  /// change. CollectionsSelectionChanged fires only after the change is applied. Adding a
  /// collection as primary does not deselect the old primary itself; the primary-changed handling
  /// does that, and undo can bring the old one back as primary. SetIsSelected keeps a primary
  /// collection primary, and making a collection primary goes through the select methods. The
  /// synchronization object must be taken before any other lock. A read lock cannot be upgraded, so
  /// release every recursive read hold, enter the write lock, and then take the same number of read
  /// locks again. Otherwise the write lock would wait on the caller's own read lock. For example,
  /// with a recursive read count of 2, release twice, write, then enter read twice.
  /// </summary>
  public interface ISelectedCollectionsProvider : INotifyPropertyChanged
  {
    /// <summary>
    /// Event fired and allows to reject selection change. Suits to fire alert messages and show them to the user.
    /// </summary>
    event System.EventHandler<CollectionSelectionValidateEventArgs> ValiadateCollectionsSelectionChange;
    
    /// <summary>
    /// Validation happens after this event.
    /// </summary>
    event System.EventHandler BeforePrimarySelectedCollectionChanged;

    /// <summary>
    /// Collections selection changed event.
    /// </summary>
    event System.EventHandler<CollectionsSelectionChangedEventArgs> CollectionsSelectionChanged;
    
    /// <summary>
    /// Gets currently selected collections.
    /// </summary>
    IEnumerable<ISelectedCollection> SelectedCollections { get; }

    /// <summary>
    /// Gets primary selected collection.
    /// </summary>
    ISelectedCollection PrimaryICollectionSelection { get; }

    /// <summary>
    /// Gets primary selected collection.
    /// </summary>
    [CanBeNull]
    ICollection PrimarySelectedCollection { get; }

    /// <summary>
    /// Gets primary selected collection selection.
    /// </summary>
    [CanBeNull]
    ISelection PrimarySelectedCollectionSelection { get; }

    /// <summary>
    /// Gets a value indicating whether selection of argument only would be changed, allowing to
    /// prevent valid operations.
    /// </summary>
    /// <param name="collection">Collection to add to selection.</param>
    /// <param name="asPrimary">If set to <c>true</c> the action is to be performed as setting only end result collection primary.</param>
    /// <returns>Indicating whether selection of argument only would be changed.</returns>
    /// <remarks>If future, this probably will check for all collection and not only the primary.</remarks>
    bool CanAddToSelection(ISelectedCollection collection, bool asPrimary = true);

    /// <summary>
    /// Gets a value indicating whether selection of argument collection only can be performed.
    /// </summary>
    /// <param name="primarySelection">Primary selection.</param>
    /// <param name="selections">Selections.</param>
    /// <returns>Indicating whether collection in argument can only be selected.</returns>
    bool CanSelectOnly(ISelectedCollection primarySelection, params ISelectedCollection[] selections);

    /// <summary>
    /// Tests whether the collection can be selected as primary.
    /// </summary>
    /// <param name="selection">Selected collection.</param>
    /// <returns>Indicating whether the collection can be selected as primary.</returns>
    bool CanSelectAsPrimary(ISelectedCollection selection);

    /// <summary>
    /// Selects activity only selected collection.
    /// </summary>
    /// <param name="primarySelection">Primary selection.</param>
    /// <param name="selections">Selections.</param>
    /// <param name="argUndoable">Undo ability of the change.</param>
    void SelectOnly(ISelectedCollection primarySelection, bool argUndoable = true, params ISelectedCollection[] selections);

    /// <summary>
    /// Selects only single collection - replaces selection.
    /// </summary>
    /// <param name="argCollection">Collection to select.</param>
    void SelectOnly(ICollection argCollection);

    /// <summary>
    /// Adds the given collection to selection.
    /// </summary>
    /// <param name="selection">Collection to add to selection.</param>
    /// <param name="asPrimary">if set to <c>true</c> [as primary].</param>
    /// <param name="argUndoable">Undo ability of the add.</param>
    /// <remarks>If add additional collection as primary, this method does not deselect the current primary, however firing PrimaryCollectionChanged
    /// event implicitly deselects old primary collection. Then if the old operation as undoable operation will reselect it as an primary collection — which is intended.</remarks>
    void AddToSelection(ISelectedCollection selection, bool asPrimary = true, bool argUndoable = true);

    /// <summary>
    /// Selects the given collection as primary.
    /// </summary>
    /// <param name="selection">Collection to select.</param>
    /// <param name="argUndoable">Undo ability of the selection.</param>
    void SelectAsPrimary(ISelectedCollection selection, bool argUndoable = true);
    
    /// <summary>
    /// Sets the selected state of the argument collection.
    /// </summary>
    /// <param name="selection">Selection.</param>
    /// <param name="value">Selected state value to test.</param>
    /// <remarks>If the argument collection is primary, it remains primary!</remarks>
    void SetIsSelected(ISelectedCollection selection, bool value);
    
    /// <summary>
    /// Sets the primary state of the argument collection.
    /// </summary>
    /// <param name="selection">Selection.</param>
    /// <param name="value">If set to <c>true</c> [value].</param>
    /// <remarks>To make the collection primary, use the select method making it.</remarks>
    void SetIsPrimary(ISelectedCollection selection, bool value);
    
    /// <summary>
    /// Tests whether the state change can be applied for the given collection.
    /// </summary>
    /// <param name="selection">Argument collection.</param>
    /// <param name="value">Test value.</param>
    /// <returns>Indicating whether the state change can be applied for the given collection.</returns>
    bool CanSetIsSelected(ISelectedCollection selection, bool value);
    
    /// <summary>
    /// Tests wether the primary state change can be applied for the given primary collection.
    /// </summary>
    /// <param name="selection">Current selection.</param>
    /// <param name="value">Value test.</param>
    /// <returns>Indicating wether the state change can be applied for the given collection.</returns>
    bool CanSetIsPrimary(ISelectedCollection selection, bool value);
    
    /// <summary>
    /// Clears the selection from collections.
    /// </summary>
    /// <param name="argUndoable">Undo ability of the change.</param>
    void ClearSelection(bool argUndoable = true);
    
    /// <summary>
    /// Removes the collection from selection, including subcollections!
    /// </summary>
    /// <param name="collection">Collection.</param>
    void RemoveFromSelectionRecursively(ICollection collection);

    /// <summary>
    /// Tries to get selected collection from the one stored in list by reference.
    /// </summary>
    /// <param name="argCollection">Collection reference.</param>
    /// <param name="argSelectedCollection">Selected collection.</param>
    /// <returns>Returns if selected collection was successfully obtained.</returns>
    bool TryGetSelectedCollection(ICollection argCollection, out ISelectedCollection argSelectedCollection);

    /// <summary>
    /// Gets the collection selection synchronization object.
    /// </summary>
    /// <remarks>
    /// This is the first lock if you need to engage multiple locks.
    /// Do not forget to release it as soon as possible.
    /// Use false for write operations and true for read operations.
    /// The locking steps:
    ///   int countReadLockEvents = 0;
    ///   if (provider.CollectionSelectionSynchronizationObject.IsReadLockHeld)
    ///   {
    ///     countReadLockEvents = provider.CollectionSelectionSynchronizationObject.RecursiveReadCount;
    ///     provider.CollectionSelectionSynchronizationObject.ReleaseReadLock();
    ///   }
    ///   provider.CollectionSelectionSynchronizationObject.EnterWriteLock();
    ///   do your job
    ///   provider.CollectionSelectionSynchronizationObject.ExitWriteLock();
    ///   if loc
    ///     while (countReadLockEvents-- > 0)
    ///     {
    ///       provider.CollectionSelectionSynchronizationObject.EnterReadLock();
    ///     }
    /// </remarks>
    /// <value>Current selection lock.</value>
    IReadWriteSynchronizationObject CollectionSelectionSynchronizationObject { get; }
  }
}
