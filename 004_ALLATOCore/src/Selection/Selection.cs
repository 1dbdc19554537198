/*
 * Tracks the document's primary selected collection and exposes its primary variant, compare
 * variants and selected variants under one object. When the document reports a new
 * PrimarySelectedCollection, the handlers move from the old collection to the new one, and change
 * notifications are raised for every property derived from it. Changes from the collection and its
 * selected variants are re-raised as this object's own PropertyChanged and CollectionChanged
 * events. The selection commands act on the current collection and do nothing, or only log, while
 * none is set. Disposing unhooks all handlers and drops both references.
 */
using ALLATO.Framework.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using ALLATO.Core.Interfaces;
using ALLATO.Core.ModelEntities;
using ALLATO.Framework;
using ALLATO.Framework.Extensions;

namespace ALLATO.Core.Selection;

public sealed class Selection : Disposable, ISelection
{
  #region Ctor & Dispose

  private IBriviVelDocument m_document;
  /// <summary>
  /// Only the document's PrimarySelectedCollection change handler assigns this, so it stays null
  /// after construction until that event fires, and every member below must cope with null.
  /// </summary>
  private ICollection m_collection;

  public Selection(IBriviVelDocument argDocument)
  {
    if (argDocument == null)
    {
      throw new ArgumentNullException(nameof(argDocument));
    }
    m_document = argDocument;
    ((INotifyPropertyChanged)argDocument).PropertyChanged += entity_PropertyChanged;
  }

  public IBriviVelDocument Document => m_document;

  protected override void ReleaseManagedResources()
  {
    // Both handlers are removed before the fields are cleared, so the collection can no longer
    // call back into a disposed object.
    if (m_collection != null)
    {
      ((INotifyPropertyChanged)m_collection).PropertyChanged -= collection_PropertyChanged;
      ((ISimpleCollection)m_collection).SelectedVariants.CollectionChanged -= SelectedVariants_CollectionChanged;
    }
    if (m_document != null)
    {
      ((INotifyPropertyChanged)m_document).PropertyChanged -= entity_PropertyChanged;
    }
    m_document = null;
    m_collection = null;
    base.ReleaseManagedResources();
  }

  #endregion

  #region entity change handlers

  private void entity_PropertyChanged(object argSender, PropertyChangedEventArgs argEventArgs)
  {
    if (argEventArgs.PropertyName == nameof(ISelectedCollectionsProvider.PrimarySelectedCollection))
    {
      // The old collection is unhooked first; otherwise its events would keep reaching this
      // object, and reassigning the same collection would attach the handlers twice.
      if (m_collection != null)
      {
        ((INotifyPropertyChanged)m_collection).PropertyChanged -= collection_PropertyChanged;
        ((ISimpleCollection)m_collection).SelectedVariants.CollectionChanged -= SelectedVariants_CollectionChanged;
      }
      m_collection = ((ISelectedCollectionsProvider)m_document)?.PrimarySelectedCollection;
      if (m_collection != null)
      {
        ((INotifyPropertyChanged)m_collection).PropertyChanged += collection_PropertyChanged;
        ((ISimpleCollection)m_collection).SelectedVariants.CollectionChanged += SelectedVariants_CollectionChanged;
      }

      // All four are raised because each is read through m_collection, which has just changed.
      NotifyPropertyChanged(nameof(ISelectedCollectionsProvider.PrimarySelectedCollection));
      NotifyPropertyChanged(nameof(SelectedVariants));
      NotifyPropertyChanged(nameof(PrimaryVariant));
      NotifyPropertyChanged(nameof(CompareVariants));
    }
  }

  public event NotifyCollectionChangedEventHandler CollectionChanged;

  private void SelectedVariants_CollectionChanged(object argSender, NotifyCollectionChangedEventArgs argEventArgs)
  {
    CollectionChanged?.RaiseEvent(this, argEventArgs);

    // The SelectedVariants property is notified as well, so listeners bound to the property rather
    // than the collection event also refresh.
    NotifyPropertyChanged(nameof(SelectedVariants));
  }

  private void collection_PropertyChanged(object argSender, PropertyChangedEventArgs argEventArgs)
  {
    // The collection's property names are compared against this class's names, so only
    // PrimaryVariant and CompareVariants pass through, and only while both classes keep the same
    // names.
    switch (argEventArgs.PropertyName)
    {
      case nameof(PrimaryVariant):
      case nameof(CompareVariants):
      {
        NotifyPropertyChanged(argEventArgs.PropertyName);
        break;
      }
    }
  }

  #endregion

  #region INotifyPropertyChanged

  public event PropertyChangedEventHandler PropertyChanged;

  private void NotifyPropertyChanged(string argPropertyName)
  {
    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(argPropertyName));
  }

  #endregion

  public ICollection SelectedCollection => m_collection;

  public IVariant PrimaryVariant
  {
    get => ((ISimpleCollection)m_collection)?.PrimaryVariant;
    set
    {
      if (m_collection != null)
      {
        ((ISimpleCollection)m_collection).PrimaryVariant = value;
      }
      else
      {
        Log.LogLine(Log.TraceLevel.Message, Log.TraceTag.Selection, "Selected collection is null, not updating the primary variant");
      }
    }
  }

  public System.Collections.Immutable.IImmutableList<IVariant> CompareVariants
  {
    get => m_collection?.CompareVariants;
    set
    {
      if (m_collection != null)
      {
        m_collection.CompareVariants = value;
      }
      else
      {
        Log.LogLine(Log.TraceLevel.Message, Log.TraceTag.Selection, "Selected collection is null, not updating the compare variant");
      }
    }
  }

  public SelectedVariantCollection SelectedVariants => ((ISimpleCollection)m_collection)?.SelectedVariants;

  public IVariant[] SelectedVariantsWithCompare
  {
    get
    {
      // Selected variants come first in their own order, followed by compare variants not already
      // present. For example, selected A, B with compare B, C gives A, B, C; Except also drops
      // repeats within the compare list.
      List<IVariant> selectedWithCompare = new List<IVariant>();
      if (SelectedVariants != null)
      {
        selectedWithCompare.AddRange(SelectedVariants);
      }

      if (CompareVariants != null)
      {
        IEnumerable<IVariant> compNoDupes = CompareVariants.Except(selectedWithCompare);
        selectedWithCompare.AddRange(compNoDupes);
      }

      return selectedWithCompare.ToArray();
    }
  }

  public void SelectAll()
  {
    SelectedVariants?.SelectAll();
  }

  public void DeselectAll()
  {
    SelectedVariants?.SelectNone();
  }

  public void InvertSelection()
  {
    if (m_collection == null || SelectedVariants == null)
    {
      Log.LogLineAndDebugFail($"Trying to invert selection when collection ({m_collection == null}) and/or selected variants ({SelectedVariants == null}) was null");
      return;
    }

    // Only filtered and visible variants can end up in the inverted set, so hidden or filtered-out
    // variants are never selected by this.
    IVariant[] invertedSelectionVariants = ((ISimpleCollection)m_collection).GetAllFilteredAndVisibleVariants().Except(SelectedVariants).ToArray();
    SelectedVariants.SelectOnly(invertedSelectionVariants);
  }

  public void SelectByRating(int argRating)
  {
    // Ratings 0 through 5 inclusive are accepted.
    if (argRating is < 0 or > 5)
    {
      throw new ArgumentOutOfRangeException(nameof(argRating));
    }
    SelectByPropertyValue(v => ((ICoreVariant)v).Rating, argRating);
  }

  public void SelectByColorTag(int argColorTagId)
  {
    SelectByPropertyValue(v => ((ICoreVariant)v).ColorTagId, argColorTagId);
  }

  public void SelectBySamePropertyValue<T>(Func<IVariant, T> argVariantProperty)
  {
    if (PrimaryVariant != null)
    {
      // The value comes from the primary variant, so the primary variant and every visible variant
      // sharing that value become the new selection.
      SelectByPropertyValue(argVariantProperty, argVariantProperty.Invoke(PrimaryVariant));
    }
  }

  private void SelectByPropertyValue<T>(Func<IVariant, T> argVariantProperty, T argValue)
  {
    if (m_collection == null)
    {
      return;
    }

    List<IVariant> selectedVariants = new List<IVariant>();
    foreach (IVariant v in ((ISimpleCollection)m_collection).GetAllFilteredAndVisibleVariants())
    {
      T val = argVariantProperty.Invoke(v);
      // A null property value never matches, even when argValue is null, so searching for null
      // selects nothing and clears the selection.
      if (val?.Equals(argValue) is true)
      {
        selectedVariants.Add(v);
      }
    }

    if (!selectedVariants.Any())
    {
      SelectedVariants?.SelectNone();
      return;
    }
    SelectedVariants?.SelectOnly(selectedVariants.ToArray());
  }

  public void SelectByPropertyValueContainedInList(Func<IVariant, string> argVariantProperty, IEnumerable<string> argValueList)
  {
    // Unlike the other select methods, this one reads all filtered variants, not only the visible
    // ones.
    if (((ISimpleCollection)m_collection)?.GetAllFilteredVariants() == null || argVariantProperty == null || argValueList == null)
    {
      return;
    }

    try
    {
      var selectedVariants = new List<IVariant>();
      foreach (IVariant v in ((ISimpleCollection)m_collection).GetAllFilteredVariants().NoNulls())
      {
        if (argValueList.Any(val =>
            {
              string prop = argVariantProperty(v);
              // A variant matches when its property contains any non-null list entry as a
              // case-insensitive substring under the current culture. For example, "Sunset Beach"
              // matches the entry "beach".
              return prop != null && val != null && prop.Contains(val, StringComparison.CurrentCultureIgnoreCase);
            }))
        {
          selectedVariants.Add(v);
        }
      }

      if (!selectedVariants.Any())
      {
        SelectedVariants?.SelectNone();
      }
      else
      {
        SelectedVariants?.SelectOnly(selectedVariants.ToArray());
      }
    }
    catch (Exception e)
    {
      // Exceptions from the property delegate or the selection calls are logged here and not
      // rethrown.
      Log.LogException(Log.TraceLevel.Message, Log.TraceTag.Unexpected, e, "Exception caught in Selection.SelectByPropertyValueContainedInList!");
    }
  }
}
