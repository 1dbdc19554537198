/*
 * Tracks which collections of the owning document are selected: an optional primary selected
 * collection plus an ordered list of side selections. Each public mutator holds the outer monitor,
 * checks that the candidates belong to the owner, builds the new primary and side list on copies,
 * and passes them to SetSelectionImpl. SetSelectionImpl records the change with the owner's undo
 * manager or applies it directly. SetSelectionImplNoUndo lets validation handlers rewrite the
 * proposal, swaps the fields under the inner write lock, then raises change events and posts a
 * message on the owner's bus. Readers take only the inner lock.
 */
#region Directives

using ALLATO.Core.Interfaces;
using ALLATO.Core.Messaging.ModelMessages;
using ALLATO.Core.Selection;
using ALLATO.Core.UndoSupport;
using ALLATO.Core.Utilities;
using ALLATO.Framework.Extensions;
using ALLATO.Framework.Messaging;
using ALLATO.Framework.Threading;
using ALLATO.ModelEntities;
using GARTARO.ResharperAnnotations;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

#endregion

// ReSharper disable CheckNamespace
namespace ALLATO.Core.ModelEntities.Internals.Document
{

  internal class DocumentSelectedCollectionsManager : ALLATO.Framework.Disposable, IReadWriteSynchronizationObject
  {
    #region Fields

    private readonly BriviVelDocument m_owner;
    /// <summary>
    /// One object serves two roles. Writers lock it as a plain monitor through LockWriteOuter for a
    /// whole change. They also take it as a read/write lock through LockReadWriteStateInner, but
    /// only while swapping fields, and readers use that same inner lock.
    /// </summary>
    [NotNull]
    private readonly IReadWriteLockable m_readWriteStateLock = LockFactory.DefaultInstance.CreateReadWriteLock();
    /// <summary>
    /// Order matters: index 0 is the item promoted to primary when the primary is removed.
    /// </summary>
    private readonly List<ISelectedCollection> m_sideSelectedItems = new List<ISelectedCollection>();
    private readonly Selection.Selection m_primarySelectedCollectionSelection;
    private readonly bool m_useOwnerAsEventsSender;
    /// <summary>
    /// Can be null while side items remain, for example after SelectOnly with a null primary.
    /// </summary>
    private ISelectedCollection m_primarySelection;
    /// <summary>
    /// Public delegate field. It is raised with this manager as sender, not EventSender, and only
    /// by SetIsPrimary when an existing primary is being replaced, before the new state is applied.
    /// </summary>
    public EventHandler BeforePrimarySelectedCollectionChanged;
    #endregion

    #region C-Tors

    public DocumentSelectedCollectionsManager(BriviVelDocument owner, bool useOwnerAsEventsSender)
    {
      m_useOwnerAsEventsSender = useOwnerAsEventsSender;
      m_owner = owner;
      m_primarySelectedCollectionSelection = new Selection.Selection(owner);
    }

    #endregion

    #region Properties

    /// <summary>
    /// Sender for every event except BeforePrimarySelectedCollectionChanged; the constructor flag
    /// picks the owner document or this manager.
    /// </summary>
    private object EventSender
    {
      get
      {
        return m_useOwnerAsEventsSender
          ? (object)Owner
          : this;
      }
    }

    private BriviVelDocument Owner
    {
      get { return m_owner; }
    }

    private IReadWriteLockable LockReadWriteStateInner
    {
      get { return m_readWriteStateLock; }
    }

    [NotNull]
    private object LockWriteOuter
    {
      get { return m_readWriteStateLock; }
    }

    public ISelectedCollection PrimarySelectedCollection
    {
      get { return m_primarySelection; }
    }

    public ICollection PrimaryCollection
    {
      // Null when there is no primary; otherwise the primary's underlying collection, read under
      // the inner lock.
      get
      {
        using (LockReadWriteStateInner.LockDisposable())
        {
          return m_primarySelection == null ? null : m_primarySelection.Collection;
        }
      }
    }

    public IEnumerable<ISelectedCollection> SelectedCollections
    {
      // Iterator: the inner lock is taken on the first MoveNext and held until enumeration
      // finishes or the enumerator is disposed. A caller that stops early without disposing keeps
      // it held. The primary comes first, then the side items in order.
      get
      {
        using (LockReadWriteStateInner.LockDisposable())
        {
          if (m_primarySelection != null)
            yield return m_primarySelection;
          foreach (var selectedItem in m_sideSelectedItems)
          {
            yield return selectedItem;
          }
        }
      }
    }

    [NotNull]
    public ISelection PrimarySelectedCollectionSelection
    {
      get
      {
        return m_primarySelectedCollectionSelection;
      }
    }

    /// <summary>
    /// Set to true by the first applied change, including a clear, and never reset here.
    /// </summary>
    public bool SelectionHasBeenMade { get; private set; }
    #endregion

    #region Events

    public event EventHandler<CollectionSelectionValidateEventArgs> ValiadateCollectionsSelectionChange;
    public event EventHandler<CollectionsSelectionChangedEventArgs> CollectionsSelectionChanged;
    public event EventHandler PrimarySelectedCollectionChanged;
    #endregion

    #region Methods

    /// <summary>
    /// Requires a non-null primary; a null additional sequence counts as none.
    /// </summary>
    public bool CanSelectOnly(ISelectedCollection primaryCollection, IEnumerable<ISelectedCollection> additionalCollections)
    {
      return
        IsSelectable(primaryCollection) &&
        (
          additionalCollections == null ||
          additionalCollections.All(IsSelectable)
        );
    }

    /// <summary>
    /// Unlike CanSelectOnly, a null primary passes the checks here, and the result has no primary.
    /// The validation runs before the monitor is taken.
    /// </summary>
    public void SelectOnly(ISelectedCollection primaryColleciton, [CanBeNull] IEnumerable<ISelectedCollection> additionalCollections, bool argUndoable = true)
    {
      if (primaryColleciton != null && !IsSelectable(primaryColleciton))
        throw new ArgumentException("Given selection is not valid", "primaryColleciton");
      if (additionalCollections != null && !additionalCollections.All(IsSelectable))
        throw new ArgumentException("Given selection is not valid", "additionalCollections");

      lock (LockWriteOuter)
      {
        SetSelectionImpl(primaryColleciton, additionalCollections, argUndoable);
      }
    }

    /// <summary>
    /// Deselecting is always reported as allowed, even for a collection that is not selectable.
    /// </summary>
    public bool CanSetIsSelected(ISelectedCollection selection, bool value)
    {
      return value == false || IsSelectable(selection);
    }

    /// <summary>
    /// Equality uses CollectionSelectionFactory.SelectedCollectionComparer, not references.
    /// Selecting an item that is already selected, or deselecting one that is absent, changes
    /// nothing.
    /// </summary>
    public void SetIsSelected(ISelectedCollection selection, bool value, bool argUndoable = true)
    {
      lock (LockWriteOuter)
      {
        if (!IsSelectable(selection))
        {
          if (value) throw new ArgumentException("Given selection is not valid");
          return;
        }

        if (value) //SELECT
        {
          //is it already primary or inside list ?
          if (CollectionSelectionFactory.SelectedCollectionComparer.Equals(selection, m_primarySelection))
            return; //already primary - no update needed
          if (m_sideSelectedItems.Any(i => CollectionSelectionFactory.SelectedCollectionComparer.Equals(selection, i)))
            return; //already selected i  side list - no update needed
          // With no primary, the new item becomes primary and the current side list is kept
          // unchanged.
          if (m_primarySelection == null)
          { //put as primary
            SetSelectionImpl(selection, m_sideSelectedItems, argUndoable);
          }
          else
          { //put at the end of the list
            SetSelectionImpl(
              m_primarySelection,
              new List<ISelectedCollection>(m_sideSelectedItems) { selection },
              argUndoable);
          }
        }
        else //UNSELECT
        {
          //is it already primary or inside list ?
          if (CollectionSelectionFactory.SelectedCollectionComparer.Equals(selection, m_primarySelection))
          { //it is primary -> pop next if exists ( or clear all if there are no side children )
            // Example: primary A with sides [B,C], deselect A, gives primary B with sides [C].
            // With no sides, the selection becomes empty.
            ISelectedCollection newPrimary = null;
            var list = new List<ISelectedCollection>(m_sideSelectedItems);
            if (list.Count > 0)
            {
              newPrimary = list[0];
              list.RemoveAt(0);
            }
            SetSelectionImpl(newPrimary, list, argUndoable);
          }
          else
          {
            //find selection
            var idx = -1;
            for (var i = 0; i < m_sideSelectedItems.Count; i++)
            {
              if (CollectionSelectionFactory.SelectedCollectionComparer.Equals(m_sideSelectedItems[i], selection))
              {
                idx = i;
                break;
              }
            }
            // Only the first matching side item is removed, and the primary stays as it is.
            if (idx == -1) return; // item not found, nothing to remove
            var sideSelections = new List<ISelectedCollection>(m_sideSelectedItems);
            sideSelections.RemoveAt(idx);

            SetSelectionImpl(m_primarySelection, sideSelections, argUndoable);
          }
        }
      }
    }

    public bool CanSetIsPrimary(ISelectedCollection selection, bool value)
    {
      return value == false || IsSelectable(selection);
    }

    /// <summary>
    /// Promoting C when the primary is A and the sides are [B,C] removes C from the sides and
    /// appends A, giving primary C with sides [B,A].
    /// </summary>
    public void SetIsPrimary(ISelectedCollection selection, bool value, bool argUndoable = true)
    {
      lock (LockWriteOuter)
      {
        if (!IsSelectable(selection))
        {
          if (value) throw new ArgumentException("Given selection is not valid");
          return;
        }
        if (value)
        {
          if (CollectionSelectionFactory.SelectedCollectionComparer.Equals(m_primarySelection, selection))
          {
            //no update needed
            return;
          }
          if (m_primarySelection == null)
          {
            SetSelectionImpl(selection, m_sideSelectedItems, argUndoable);
          }
          else
          {
            //remove from side list and append the old primary to it
            var sideSelections = new List<ISelectedCollection>(m_sideSelectedItems);
            for (var i = 0; i < sideSelections.Count; i++)
            {
              if (CollectionSelectionFactory.SelectedCollectionComparer.Equals(
                sideSelections[i], selection))
              {
                sideSelections.RemoveAt(i);
                break;
              }
            }
            sideSelections.Add(m_primarySelection);
            BeforePrimarySelectedCollectionChanged?.Invoke(this, EventArgs.Empty);
            SetSelectionImpl(selection, sideSelections, argUndoable);
          }
        }
        else
        {
          // Demoting a collection that is not the primary leaves it selected and changes nothing.
          if (CollectionSelectionFactory.SelectedCollectionComparer.Equals(m_primarySelection, selection))
          {
            if (m_sideSelectedItems.Count > 0)
            {
              var sideSelections = new List<ISelectedCollection>(m_sideSelectedItems);
              var newPrimary = sideSelections[0];
              sideSelections.RemoveAt(0);
              BeforePrimarySelectedCollectionChanged?.Invoke(this, EventArgs.Empty);
              SetSelectionImpl(newPrimary, sideSelections, argUndoable);
            }
            else
            {
              // Demoting the only selected item clears the whole selection.
              SetSelectionImpl(null, null, argUndoable);
            }
          }
        }
      }
    }

    /// <summary>
    /// Calling SetIsPrimary or SetIsSelected while holding the monitor is allowed because a lock
    /// can be re-entered by the thread that owns it.
    /// </summary>
    public void AddToSelection(ISelectedCollection selection, bool asPrimary, bool argUndoable = true)
    {
      lock (LockWriteOuter)
      {
        if (!IsSelectable(selection))
        {
          throw new ArgumentException("Given selection is not valid");
        }
        if (asPrimary)
        {
          SetIsPrimary(selection, true, argUndoable);
        }
        else
        {
          SetIsSelected(selection, true, argUndoable);
        }
      }
    }

    /// <summary>
    /// Matches by reference to the underlying collection, not by the comparer. Collections from
    /// another document are ignored.
    /// </summary>
    public void RemoveFromSelection(ICollection collection, bool recursive)
    {
      if (collection == null) return;
      // ReSharper disable once PossibleNullReferenceException
      if (collection.Document != Owner) return;
      lock (LockWriteOuter)
      {
        var collectionsToCheck = new List<ICollection>();
        if (recursive) { AddCollectionsRecursive(collection, collectionsToCheck); }
        else { collectionsToCheck.Add(collection); }
        var primary = m_primarySelection;
        var sideCollections = new List<ISelectedCollection>(m_sideSelectedItems);
        var wasFound = false;
        var notifyPrimaryChanged = true;
        // Works on copies. Example: primary on X with sides [S on Y], removing X gives primary S
        // with no sides. The loop stops early once nothing is left to remove.
        foreach (var c in collectionsToCheck)
        {
          if (primary != null && primary.Collection == c)
          {
            wasFound = true;
            notifyPrimaryChanged = false;
            if (sideCollections.Count > 0)
            {
              primary = sideCollections[0];
              sideCollections.RemoveAt(0);
            }
            else
            {
              primary = null;
              break;
            }
          }
          else
          {
            var idx = -1;
            for (var i = 0; i < sideCollections.Count; i++)
            {
              if (c == sideCollections[i].Collection)
              {
                idx = i;
                break;
              }
            }
            if (idx < 0) continue;
            sideCollections.RemoveAt(idx);
            wasFound = true;
            if (primary == null && sideCollections.Count == 0) break;
          }
        }
        // Applies a change only when at least one checked collection was selected.
        if (wasFound)
          SetSelectionImpl(primary, sideCollections, notifyPrimaryChanged);
      }
    }

    /// <summary>
    /// Pre-order walk: X with children Y and Z, where Y has child W, yields X, Y, W, Z.
    /// </summary>
    private static void AddCollectionsRecursive(ICollection collection, List<ICollection> destination)
    {
      destination.Add(collection);
      foreach (var child in collection.Collections)
      {
        AddCollectionsRecursive(child, destination);
      }
    }

    [CanBeNull]
    public ISelectedCollection IsSelected(ICollection collection)
    {
      if (collection == null) return null;
      // ReSharper disable once PossibleNullReferenceException
      if (collection.Document != Owner) return null;
      using (LockReadWriteStateInner.LockDisposable())
      {
        if (m_primarySelection != null && m_primarySelection.Collection == collection)
        {
          return m_primarySelection;
        }
        foreach (var collectionSelection in m_sideSelectedItems)
        {
          if (collectionSelection.Collection == collection) return collectionSelection;
        }
      }
      return null;
    }

    /// <summary>
    /// A candidate is selectable only when it and its collection are non-null and the collection's
    /// document is this owner.
    /// </summary>
    private bool IsSelectable(ISelectedCollection collection)
    {
      return collection != null &&
        collection.Collection != null &&
        collection.Collection.Document == Owner;
    }

    public void ClearSelection(bool argUndoable = true)
    {
      lock (LockWriteOuter)
      {
        SetSelectionImpl(null, null, argUndoable);
      }
    }

    /// <summary>
    /// Wraps the change in a SetSelectedCollectionsActions bound to this manager. Without an undo
    /// manager, or when argUndoable is false, the action runs directly and is not recorded.
    /// </summary>
    private void SetSelectionImpl(ISelectedCollection primary, IEnumerable<ISelectedCollection> sideSelections, bool argUndoable = true)
    {
      IUndoManager undoManager = m_owner?.UndoManager;
      var setSelectedCollectionsActions = new SetSelectedCollectionsActions(this, primary, sideSelections);
      if (undoManager != null && argUndoable)
        undoManager.Do(setSelectedCollectionsActions);
      else
        setSelectedCollectionsActions.Do();
    }    

    internal void SetSelectionImplNoUndo(ISelectedCollection primary, [CanBeNull] IEnumerable<ISelectedCollection> sideSelections)
    {
      lock (LockWriteOuter)
      {
        // Validation handlers can change the proposed primary and side list; everything after this
        // point uses the validated values.
        var validate = new CollectionSelectionValidateEventArgs()
        {
          PrimarySelectedCollection = primary,
        };
        if (sideSelections != null)
        {
          validate.AdditionalSelectedCollections.AddRange(sideSelections);
        }
        ValiadateCollectionsSelectionChange.RaiseEvent(EventSender, validate);
        //Calculate collections diff
        CollectionsSelectionChangedEventArgs diff = null;
        // Items currently selected that are absent from the new proposal. Example: A with [B,C]
        // becoming B with [C,D] leaves {A}.
        var willDisappear = new HashSet<ISelectedCollection>(m_sideSelectedItems, CollectionSelectionFactory.SelectedCollectionComparer);
        if (m_primarySelection != null)
        {
          willDisappear.Add(m_primarySelection);
        }
        if (validate.PrimarySelectedCollection != null)
        {
          willDisappear.Remove(validate.PrimarySelectedCollection);
        }
        foreach (var s in validate.AdditionalSelectedCollections)
        {
          willDisappear.Remove(s);
        }
        // A diff is also raised for pure reordering. For example, A with [B] becoming B with [A]
        // leaves nothing to remove, but the primary differs.
        if (willDisappear.Count > 0 ||
          m_sideSelectedItems.Count != validate.AdditionalSelectedCollections.Count ||
          !CollectionSelectionFactory.SelectedCollectionComparer.Equals(m_primarySelection, validate.PrimarySelectedCollection))
        {
          diff = new CollectionsSelectionChangedEventArgs(
            validate.PrimarySelectedCollection,
            validate.AdditionalSelectedCollections,
            willDisappear);
        }
        // Captured before the swap so the primary change can be detected by comparing underlying
        // collections.
        var oldPrimary = m_primarySelection == null ? null : m_primarySelection.Collection;
        using (LockReadWriteStateInner.LockDisposable(LockType.Write))
        {
          // Only this swap runs under the inner write lock; readers never see a half-updated
          // state.
          m_primarySelection = validate.PrimarySelectedCollection;
          SelectionHasBeenMade = true;
          m_sideSelectedItems.Clear();
          if (validate.AdditionalSelectedCollections.Count > 0)
          {
            m_sideSelectedItems.AddRange(validate.AdditionalSelectedCollections);
          }
        }
        // Events fire after the inner lock is released but while the monitor is still held, so
        // handlers reading the state see the new values.
        if (diff != null) CollectionsSelectionChanged.RaiseEvent(EventSender, diff);

        // Compared by collection reference, so replacing the wrapper of the same collection raises
        // no primary-change event or message.
        if (oldPrimary != (m_primarySelection == null ? null : m_primarySelection.Collection))
        {
          PrimarySelectedCollectionChanged.RaiseEvent(EventSender, EventArgs.Empty);
          Owner.MessageBus.Post(new PrimarySelectedCollectionChangedMessage(
              oldPrimary,
              m_primarySelection?.Collection
              )
            );
        }
      }
    }

    public bool CanAddToSelection(ISelectedCollection collection, bool asPrimary)
    {
      // The asPrimary flag does not affect the result.
      return IsSelectable(collection);
    }
    #endregion

    #region IReadWriteSynchronizationObject Members

    IDisposable IReadWriteSynchronizationObject.GetReadLock()
    {
      // Uses the same default lock call as the internal readers.
      return LockReadWriteStateInner.LockDisposable();
    }

    /// <summary>
    /// Exposes the writers' monitor object so outside code can hold it across several changes.
    /// </summary>
    object IReadWriteSynchronizationObject.WriteLock
    {
      get
      {
        return LockWriteOuter;
      }
    }
    #endregion

    protected override void ReleaseManagedResources()
    {
      // Clears the side list without raising events and disposes the primary-selection object. The
      // primary field itself is left as it is.
      m_sideSelectedItems.Clear();
      m_primarySelectedCollectionSelection.Dispose();
      base.ReleaseManagedResources();
    }
  }
}
