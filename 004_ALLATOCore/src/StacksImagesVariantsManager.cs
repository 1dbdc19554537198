/*
 * Owns the collection of stacks in a view, a separate list of trashed stacks, and the sort applied
 * to the stacks. The sort lives in the collection's SortOrder; setting it through Sorting raises
 * PropertyChanged for SORTING_PROPERTY, and criterion and direction can be changed separately.
 * Manual ordering works by writing ManualSortIndex numbers onto stacks. BeginManualResort and
 * EndManualResort count nested calls, so the collection is re-sorted once, when the outermost call
 * ends under manual sorting. Image and variant lists, and their reset events, come from an
 * ImagesVariantsListsMaintainer built over the same collection.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ALLATO.Core;
using ALLATO.Core.ModelEntities.Internals;
using ALLATO.Framework;
using ALLATO.Framework.Collections;
using ALLATO.Framework.Extensions;
using ALLATO.Framework.Threading;

namespace ALLATO.Core
{
  using ALLATO.Core.UndoSupport;
  using GARTARO.ResharperAnnotations;

  internal class StacksImagesVariantsManager : IDisposable, INotifyPropertyChanged
  {
    #region struct/class definitions
    public const String SORTING_PROPERTY = "Sorting";
    #endregion

    /// <summary>
    /// Starts with a no-undo manager; StacksUndoManager can swap in another later.
    /// </summary>
    [NotNull] readonly CollectionBase<Stack> m_stacks = new CollectionBase<Stack>(UndoSupport.NoUndoManager.CreateForTemporaryUse(nameof(m_stacks)));
    [NotNull] private readonly ThreadSafeList<Stack> m_trashedStacks = new ThreadSafeList<Stack>();
    [NotNull] private readonly ImagesVariantsListsMaintainer m_imagesVariantsListsMaintainer;

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Subscriptions go straight to the maintainer, so the maintainer raises these events and this
    /// class does not.
    /// </summary>
    public event EventHandler ImagesReset
    {
      add
      {
        this.m_imagesVariantsListsMaintainer.ImagesReset += value;
      }
      remove
      {
        this.m_imagesVariantsListsMaintainer.ImagesReset -= value;
      }
    }

    public event EventHandler VariantsReset
    {
      add
      {
        this.m_imagesVariantsListsMaintainer.VariantsReset += value;
      }
      remove
      {
        this.m_imagesVariantsListsMaintainer.VariantsReset -= value;
      }
    }

    public Boolean TrashRestoreEnabled { get; private set; }

    /// <summary>
    /// Holds the last started insert task and whether it has finished, so a new insert can wait for
    /// one still running.
    /// </summary>
    private Task<Boolean> InsertAfterTask;
    private bool InsertAfterCanExecute { get; set; } = true;

    public StacksImagesVariantsManager(bool argEnableTrashRestore)
    {
      TrashRestoreEnabled = argEnableTrashRestore;
      // SortAscending falls back to true when the collection has no sort yet.
      this.m_stacks.SortOrder = SortBase.GetSort(SortedOrder.filename, SortAscending);
      this.m_imagesVariantsListsMaintainer = new ImagesVariantsListsMaintainer(m_stacks);
    }

    /// <summary>
    /// Stacks, StacksReadOnlyObservableCollection and StacksReadWriteSynchronizationObject all
    /// return the same collection under different interfaces.
    /// </summary>
    [NotNull]
    public IEnumerable<Stack> Stacks
    {
      get { return m_stacks; }
    }

    [NotNull]
    public IP1ReadOnlyObservableCollection<Stack> StacksReadOnlyObservableCollection
    {
      get { return m_stacks; }
    }

    [NotNull]
    public IReadWriteSynchronizationObject StacksReadWriteSynchronizationObject
    {
      get { return m_stacks; }
    }

    [NotNull]
    public object StacksWriteLock
    {
      get { return m_stacks.WriteLock; }
    }

    public IUndoManager StacksUndoManager
    {
      set
      {
        this.m_stacks.UndoManager = value;
      }
    }
    

    [NotNull]
    public IEnumerable<Stack> TrashedStacks
    {
      get { return m_trashedStacks; }
    }

    public void AddStack(Stack argStack)
    {
      this.m_stacks.Add(argStack);
    }

    public Boolean RemoveStack(Stack argStack)
    {
      return this.m_stacks.Remove(argStack);
    }

    /// <summary>
    /// Re-sorts the whole collection with the current sort; the overload below moves only the given
    /// stacks.
    /// </summary>
    public void MoveStacksIfNeeded()
    {
      this.m_stacks.Resort(this.Sorting);
    }

    public void MoveStacksIfNeeded([NotNull] IEnumerable<Stack> argStacks)
    {
      foreach (var stack in argStacks)
      {
        this.m_stacks.MoveItemIfNeeded(stack, this.Sorting);
      }
    }

    public void ClearStacks()
    {
      this.m_stacks.Clear();
    }

    public void AddTrashedStack(Stack argStack)
    {
      m_trashedStacks.Add(argStack);
    }

    public Boolean RemoveTrashedStack(Stack argStack)
    {
      return m_trashedStacks.Remove(argStack);
    }

    public void ClearTrashedStacks()
    {
      m_trashedStacks.Clear();
    }

    #region Collections
    public IReadOnlyList<IImage> GetAllImages()
    {
      return m_imagesVariantsListsMaintainer.GetAllImagesList();
    }

    [NotNull]
    public IReadOnlyList<IVariant> GetAllVariants()
    {
      return m_imagesVariantsListsMaintainer.GetAllVariantsList();
    }

    #endregion

    #region Sorting

    private SortBase Sorting
    {
      get
      {
        return (SortBase)this.m_stacks.SortOrder;
      }
      set
      {
        // Equal sorts are ignored, so PropertyChanged fires only on a real change.
        if (value.Equals(this.m_stacks.SortOrder))
        {
          return;
        }
        this.m_stacks.SortOrder = value;
        this.PropertyChanged.RaiseEvent(this, new PropertyChangedEventArgs(SORTING_PROPERTY));
      }
    }

    public SortedOrder SortingCriterion
    {
      get { return this.Sorting.SortedOrder; }
      set
      {
        // Changes only the criterion and keeps the current direction; SortAscending does the
        // opposite.
        this.Sorting = SortBase.GetSort(value, this.SortAscending);
      }
    }

    public bool SortAscending
    {
      get
      {
        var sort = this.Sorting;
        return sort?.Ascending ?? true;
      }
      set
      {
        if (this.Sorting.Ascending == value)
        {
          return;
        }
        var selSortingAscending = SortBase.GetSort(this.SortingCriterion, value);
        this.Sorting = selSortingAscending;
      }
    }

    private void Sort([NotNull] SortBase argSortBase)
    {
      m_stacks.Sort(argSortBase);
    }


    public void Sort(SortedOrder argSortOrder, Boolean argReverse)
    {
      // argReverse flips the new sort relative to the current direction: currently ascending plus
      // argReverse true gives a descending sort.
      var sort = SortBase.GetSort(argSortOrder, this.SortAscending);
      if (argReverse)
      {
        sort.ToggleSort();
      }
      this.Sorting = sort;
    }

    public void RevertSort()
    {
      this.SortAscending = !this.SortAscending;
    }

    public async void InsertNewStackAfterOrBeforeSelected(Stack argNewStack, Stack argDestinationStack, bool argInsertBeforeSelected, [CanBeNull] Action argCallback = null)
    {
      // Blocks the calling thread until the previous insert has finished before starting another.
      if (this.InsertAfterCanExecute == false && this.InsertAfterTask != null)
      {
        Task.WaitAny(this.InsertAfterTask);
      }
      this.InsertAfterTask = new Task<Boolean>(() =>
      {
        bool result;
        try
        {
          var ascending = true;
          int oldIndex = this.m_stacks.IndexOf(argNewStack);
          int destinationStackIndex = this.m_stacks.IndexOf(argDestinationStack);
          // Taking out a stack that sits above the destination moves the destination up by one.
          if (oldIndex < destinationStackIndex)
          {
            destinationStackIndex--;
          }
          int destinationIndex;
          if (argInsertBeforeSelected)
          {
            // Inserting before gives the moved stack the destination's slot, pushing the
            // destination down by one.
            destinationIndex = Math.Max(0, destinationStackIndex);
          }
          else
          {
            // Inserting after places it one past the destination, capped at the last index.
            // Example: moving A after C in [A,B,C,D] adjusts the destination from 2 to 1, then
            // takes 2, so Move(0,2) yields [B,C,A,D].
            destinationIndex = Math.Min(this.m_stacks.Count - 1, destinationStackIndex + 1);
          }
          this.m_stacks.Move(oldIndex, destinationIndex);
          // Records the moved order as ascending manual indexes, so switching to manual sort keeps
          // that order.
          this.GenerateManualSortIndexes(ascending);
          var sortBase = SortBase.GetSort(SortedOrder.manual, this.SortAscending);
          // Direction is forced to ascending whatever SortAscending was, to match the ascending
          // numbering above.
          sortBase.Ascending = ascending;
          this.Sorting = sortBase;
          this.Sort(this.Sorting);
          result = true;
        }
        catch
        {
          // Any exception is logged and reported as false, and the callback is then skipped.
          result = false;
          Log.LogLine(Log.TraceLevel.ERROR, Log.TraceTag.GENERAL,
            "Exception in: StacksImagesVariantsManager.InsertNewStackAfterOrBeforeSelected");
        }
        finally
        {
          // Reset even on failure, so the next insert does not wait on a finished task.
          this.InsertAfterCanExecute = true;
        }
        return result;
      });
      // Set before Start, so a call arriving while the task runs sees the insert as busy.
      this.InsertAfterCanExecute = false;
      this.InsertAfterTask.Start();
      // The callback runs only when the task reports success.
      var result = await this.InsertAfterTask;
      if (result)
      {
        argCallback?.Invoke();
      }
    }

    /// <summary>
    /// Renumbers all stacks by their current order, opens a gap of argStacks.Length next to
    /// argReference, and writes the selected stacks into it in array order. Ascending example:
    /// A0,B1,C2,D3, moving [D] after A gives reference 0; B, C and D shift to 2, 3 and 4; D then
    /// becomes 1, so the order is A,D,B,C.
    /// </summary>
    public void ManualSortStacks(Stack[] argStacks, Stack argReference, bool argBefore = false)
    {
      this.BeginManualResort();
      try
      {
        var ascending = this.SortAscending;
        this.GenerateManualSortIndexes(ascending);

        int relativeIndex;
        // A descending view shows higher indexes first, so "before" means one above the reference
        // index instead of one below.
        if (ascending)
        {
          relativeIndex = argBefore ? -1 : 0;
        }
        else
        {
          relativeIndex = argBefore ? 1 : 0;
        }

        var referenceManualSortIndex = argReference.ManualSortIndex + relativeIndex;

        foreach (var stack in this.Stacks)
        {
          var curIndex = stack.ManualSortIndex;
          // Ascending shifts only indexes above the reference; descending also shifts the
          // reference index itself, because the gap must start at it.
          if (curIndex <= referenceManualSortIndex && (ascending || curIndex != referenceManualSortIndex))
          {
            continue;
          }
          // Selected stacks may be shifted here too, but receive their final values below.
          stack.ManualSortIndex = curIndex + argStacks.Length;
        }

        if (ascending)
        {
          var i = 1;
          foreach (var selStack in argStacks)
          {
            selStack.ManualSortIndex = referenceManualSortIndex + i++;
          }
        }
        else
        {
          // Descending fills the gap from the top down: with reference r and n stacks they get
          // r+n-1 down to r. Example: A3,B2,C1,D0, moving [D] after A gives reference 3; A becomes
          // 4 and D becomes 3, so the view reads A,D,B,C.
          var i = 1;
          var referenceManualSortIndexUp = referenceManualSortIndex + argStacks.Length;
          foreach (var selStack in argStacks)
          {
            selStack.ManualSortIndex = referenceManualSortIndexUp - i++;
          }
        }

        var sortBase = SortBase.GetSort(SortedOrder.manual, this.SortAscending);
        sortBase.Ascending = ascending;
        this.Sorting = sortBase;
      }
      finally
      {
        // Ending the batch re-sorts once with the new indexes, since the criterion is now manual.
        this.EndManualResort();
      }
    }

    /// <summary>
    /// Reorders only the given stacks among the manual slots they already hold: their current
    /// indexes are collected and sorted, the stacks are sorted by argOrder, and the indexes are
    /// handed out in that order. Stacks at 1, 4 and 6 keep exactly those slots, reassigned by the
    /// chosen criterion, and no other stack moves.
    /// </summary>
    public void ManualSortStacks([NotNull] IEnumerable<IImagesStack> argStacks, SortedOrder argOrder, bool argAscending = true)
    {
      this.BeginManualResort();
      try
      {
        var ascending = this.SortAscending;
        this.GenerateManualSortIndexes(ascending);

        // Cast throws InvalidCastException if any item is not a Stack.
        var selStacks = argStacks.Cast<Stack>().ToList();
        var selStackIndices = selStacks.Select(stack => stack.ManualSortIndex).ToList();

        var sortBase = SortBase.GetSort(argOrder, this.SortAscending);
        sortBase.Ascending = argAscending;
        if (!ascending)
        {
          // A descending view shows higher indexes first, so the comparer is flipped to keep the
          // visible order matching argAscending.
          sortBase.ToggleSort();
        }
        selStacks.Sort(sortBase);
        selStackIndices.Sort();
        for (var i = 0; i < selStacks.Count; i++)
        {
          selStacks[i].ManualSortIndex = selStackIndices[i];
        }

        var sortingUi = SortBase.GetSort(SortedOrder.manual, this.SortAscending);
        sortingUi.Ascending = ascending;
        this.Sorting = sortingUi;
      }
      finally
      {
        this.EndManualResort();
      }
    }

    /// <summary>
    /// Writes the collection's present order into ManualSortIndex, counting up from 0 when
    /// ascending or down from Count-1 otherwise, so a later manual sort reproduces the current
    /// view.
    /// </summary>
    public void GenerateManualSortIndexes(bool argAscending)
    {
      this.BeginManualResort();
      try
      {
        if (argAscending)
        {
          var i = 0;
          foreach (var stack in this.m_stacks)
          {
            stack.ManualSortIndex = i++;
          }
        }
        else
        {
          var i = this.m_stacks.Count - 1;
          foreach (var stack in this.m_stacks)
          {
            stack.ManualSortIndex = i--;
          }
        }
      }
      finally
      {
        this.EndManualResort();
      }
    }

    /// <summary>
    /// Nesting depth of manual resort batches; only a return to zero can trigger a sort.
    /// </summary>
    private Int32 m_manualResortEntranceCount;

    public void BeginManualResort()
    {
      Interlocked.Increment(ref this.m_manualResortEntranceCount);
    }

    public void EndManualResort()
    {
      Interlocked.Decrement(ref this.m_manualResortEntranceCount);

      // Inner calls, such as GenerateManualSortIndexes running inside ManualSortStacks, return
      // here without sorting.
      if (this.m_manualResortEntranceCount != 0)
      {
        return;
      }

      if (this.SortingCriterion == SortedOrder.manual)
      {
        this.Sort(this.Sorting);
      }
    }
    #endregion

    public bool Contains([CanBeNull] IImage argImage)
    {
      return m_imagesVariantsListsMaintainer.Contains(argImage);
    }

    public void Dispose()
    {

    }

    public int GetVariantsCount()
    {
      return m_imagesVariantsListsMaintainer.VariantCount;
    }
  }
}
