/*
 * Builds a collection whose content is the subset of the document's variants that match a stored
 * smart criteria. The result is kept in two structures guarded by one lock on the dictionary: a
 * per-image set of matching variants for fast membership tests and a list ordered like
 * base.GetAllVariants() for display. Variants enter through OnVariantAdded or
 * AddToSmartCollectionBaseVariantList after passing FilterForSmartCollection, and leave through
 * OnVariantRemoved, RemoveFromSmartCollectionBaseVariantList or RefilterBaseVariants. Variant
 * property changes re-run the criteria and move the variant in or out, and the criteria is
 * serialized with SearchManager when persisting. GetAllVariants and the counts report the result
 * set rather than the full project.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using ALLATO.Core.Filters;
using ALLATO.Core.Interfaces;
using ALLATO.Core.ModelEntities.Internals.Document;
using ALLATO.Core.ModelEntities.Persistency;
using ALLATO.Framework;
using ALLATO.Framework.Collections;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.ModelEntities.Internals.Collections
{
  internal abstract class SmartCollectionBase : Collection,
                                                ISmartCollection
  {
    #region Fields

    /// <summary>
    /// Result variants in the order of base.GetAllVariants(); InsertOrdered keeps that order on
    /// each insert and ResortVariantsList restores it after a reset.
    /// </summary>
    [NotNull]
    private readonly ThreadSafeList<IVariant> m_collectionVariantBaseList =
        new ThreadSafeList<IVariant>();

    /// <summary>
    /// Maps each image to its variants in the result; also serves as the lock for both structures
    /// and the count. Removal deletes a key once its set is empty, so a missing key means none of
    /// that image's variants are in the result.
    /// </summary>
    [NotNull]
    private readonly Dictionary<IImage, HashSet<IVariant>> m_collectionVariantBaseHashSet =
        new Dictionary<IImage, HashSet<IVariant>>();

    /// <summary>
    /// Replaced by the constructors, SetCollectionPersistencyData and ApplyFilter.
    /// </summary>
    private ISearchCriteria smartCriteria;

    /// <summary>
    /// Incremented on each single add, re-synced to the list's Count after bulk adds and removals,
    /// and zeroed in ClearContent.
    /// </summary>
    private long mBaseVariantListCount;

    #endregion

    protected SmartCollectionBase(IPersistencyCollectionData argData, IPersistentDocument argDocument, IBriviVelDocumentSearchStatsEngine argStatsEngine, Guid? argUUID = null)
      : this(argData.CollectionName,
             argData.SmartCriteria,
             argDocument,
             null,
             null,
             argStatsEngine,
             argUUID)
    {
      // Re-reads the criteria from the persisted data (falling back to an empty SearchCriteria)
      // and clears IsDirty, then subscribes so a variants reset re-sorts the result list.
      SetCollectionPersistencyData(argData);
        m_stacksImagesVariantsManager.VariantsReset += StacksImagesVariantsManagerOnVariantsReset;
    }

    protected SmartCollectionBase(string argName,
                                  ISearchCriteria argSmartCriteria,
                                  IPersistentDocument argDocument,
                                  ISearchCriteria argInitialSearch,
                                  ISearchCriteria argInitialFilter,
                                  IBriviVelDocumentSearchStatsEngine argStatsEngine,
                                  Guid? argUUID = null)
      : base(argDocument,
             false,
             argInitialSearch,
             argInitialFilter,
             argStatsEngine,
             argDocument,
             argName,
             argUUID)
    {
      // Empty names are rejected with the same exception as null.
      if (string.IsNullOrEmpty(argName))
      {
        throw new ArgumentNullException(nameof(argName));
      }

      smartCriteria = argSmartCriteria;
    }

    protected SmartCollectionBase(string argName,
                                  string argSearchString,
                                  IPersistentDocument argDocument,
                                  ISearchCriteria argInitialSearch,
                                  ISearchCriteria argInitialFilter,
                                  IBriviVelDocumentSearchStatsEngine argStatsEngine,
                                  Guid? argUUID = null)
      : base(argDocument,
             false,
             argInitialSearch,
             argInitialFilter,
             argStatsEngine,
             argDocument,
             "[Collection]",
             argUUID)
    {
      if (string.IsNullOrEmpty(argName))
      {
        throw new ArgumentNullException(nameof(argName));
      }

      // A failed or null deserialization falls back to SearchCriteria(false), so smartCriteria is
      // not null after this constructor; the placeholder name given to the base is replaced on the
      // next line.
      smartCriteria = SearchManager.Deserialize(argSearchString, false) ?? new SearchCriteria(false);
      Name = argName;
    }

    public sealed override bool ShouldPersistStacks => false;

    public override ISearchCriteria SmartCriteria => smartCriteria;

    public sealed override bool IsItemsCountKnownEvenOnUnloaded => false;

    public override long TotalNumberOfImages
    {
      get
      {
        // Counts images that have at least one variant in the result, not variants.
        lock (m_collectionVariantBaseHashSet)
        {
          return m_collectionVariantBaseHashSet.Count;
        }
      }
    }

    public override long TotalNumberOfVariants => mBaseVariantListCount;

    public override long TotalNumberOfLoadedVariants => TotalNumberOfVariants;

    /// <summary>
    /// Caps the base filtered count at the size of the result list, e.g. base 120 and result 40
    /// gives 40.
    /// </summary>
    public override long FilteredVariantCount => Math.Min(mBaseVariantListCount, base.FilteredVariantCount);

    #region Methods

    /// <summary>
    /// Gathers UUIDs of visible result variants under the lock, then walks base.GetAllVariants() so
    /// the output follows project order; each variant must also pass IsVariantFilteredOut, which
    /// takes the lock again. A UUID seen twice is logged and counted once.
    /// </summary>
    public override IEnumerable<IVariant> GetAllFilteredAndVisibleVariants()
    {
      var visibleVariantsIds = new HashSet<Guid>();
      lock (m_collectionVariantBaseHashSet)
      {
        foreach (var kvp in m_collectionVariantBaseHashSet)
        {
          var hashSet = kvp.Value;
          var image = kvp.Key;

          foreach (var variant in hashSet)
          {
            if (Collection.IsVariantVisible(variant, this))
            {
              if (!visibleVariantsIds.Add(variant.UUID))
              {
                Log.LogLineAndDebugFail($"variant with ID {variant.UUID} has already been added to the resulting set");
              }
            }
          }
        }
      }
      return base.GetAllVariants().Where(v => visibleVariantsIds.Contains(v.UUID) && !IsVariantFilteredOut(v)).ToList();
    }

    public override bool CanContainCollection(Type argCollectionType)
    {
      return false;
    }

    public override bool SetCollectionPersistencyData(IPersistencyCollectionData argData)
    {
      // Base data is applied first; IsDirty is then cleared because the in-memory criteria now
      // matches what was persisted.
      base.SetCollectionPersistencyData(argData);
      smartCriteria = SearchManager.Deserialize(argData.SmartCriteria, false) ?? new SearchCriteria(false);
      IsDirty = false;
      return true;
    }

    /// <summary>
    /// Intentionally empty: persisted counts are ignored because the count properties above are
    /// derived from the result set.
    /// </summary>
    protected override void ChangeCounterBasedOnCollectionData(ICollectionCountData argData)
    {
    }

    protected override IPersistencyCollectionData GetCollectionPersistencyData()
    {
      var collectionData = base.GetCollectionPersistencyData();
      collectionData.SmartCriteria = SearchManager.Serialize(smartCriteria);
      return collectionData;
    }

    protected override Stack CreateStackForImage(IInternalImage argImage, IStackDatabaseData argStackDatabaseData, [CanBeNull] ImageCollectionProperties argImageCollectionProperties)
    {
      // Stacks in this collection are created as StackThatHidesTrashedImage.
      return new StackThatHidesTrashedImage(this, argImage, argImageCollectionProperties);
    }

    public override void Filter()
    {
      FilterInternal();
    }

    public void ApplyFilter(ISearchCriteria searchCriteria)
    {
      // Replaces the criteria, refilters, and marks both the document (when present) and this
      // collection dirty so the new criteria gets saved.
      smartCriteria = searchCriteria;
      Filter();
      if (this.Document != null) { this.Document.IsDirty = true; }
      IsDirty = true;
    }

    /// <summary>
    /// Gets the all smart collection variants.
    /// </summary>
    public IReadOnlyList<IVariant> GetAllSmartCollectionVariants()
    {
      // Returns the internal list itself, so callers see later additions and removals.
      return m_collectionVariantBaseList;
    }

    /// <summary>
    /// Insert variant into list, while retaining the ordering of a reference list.
    /// </summary>
    /// <remarks>
    /// * Why not using 2D search? For one it would be more complex, and for two the worst case is O(n * m).
    /// In case of this method, there is a significant optimization that changes worst case scenario to O(m).
    /// Example: when adding variants, lists are NOT similar, however when iterating AddXXX method,
    /// it usually iterates HASHSET or LIST which is sorted in the same order. This cuts down to O(m).
    /// </remarks>
    private void InsertOrdered(IVariant argElement, IList<IVariant> argTargetList, IReadOnlyList<IVariant> argReferenceList)
    {
      // Walks the target list and one reference enumerator together. For each target item the
      // enumerator advances until it reaches that item; if it meets the new element first, the
      // element belongs before that item. Example: reference A B C D, target A D, element C: A
      // matches at once (index 1), then B, C is met, so C goes in at 1, giving A C D. An empty
      // target inserts at 0; an element missing from the reference lands at the end.
      using (var refEnumerator = argReferenceList.GetEnumerator())
      {
        int index = 0;

        foreach (var current in argTargetList)
        {
          // find matching reference
          bool endOfRefList = true;
          bool foundElement = false;
          // endOfRefList holds MoveNext's result, so it is false only after the reference list is
          // exhausted.
          while ((endOfRefList = refEnumerator.MoveNext()) && !ReferenceEquals(refEnumerator.Current, current))
          {
            if (ReferenceEquals(refEnumerator.Current, argElement))
            {
              foundElement = true; // element comes before the current one in the reference list
              break;
            }
          }
          if (!endOfRefList)
          {
            // A target item absent from the reference list ends the method without inserting the
            // element.
            return; // reference not found; we are most likely in the middle of loading.
          }
          if (foundElement)
          {
            break;
          }
          
          index++;
        }

        argTargetList.Insert(index, argElement);
      }
    }

    /// <summary>
    /// Must be called with the dictionary lock held. Skips null, and, when Project is a catalog
    /// project collection, variants that it does not contain; returns true only when the variant is
    /// newly added to the set, the ordered list and the count.
    /// </summary>
    private bool AddOneVariantToSmartCollectionBaseVariantListHelper(IVariant argFilteredVariant)
    {
      if (argFilteredVariant != null)
      {
        if (!(Project is ICatalogProjectCollection) || ((ICatalogProjectCollection)Project).GetAllVariants().Contains(argFilteredVariant))
        {
          var image = argFilteredVariant.Image;
          var variantAdded = true;
          // A newly created image entry sets variantAdded to false, which lets the check below
          // skip the Contains lookup on the empty set.
          if (!m_collectionVariantBaseHashSet.TryGetValue(image, out var hashSet))
          {
            hashSet = new HashSet<IVariant>();
            m_collectionVariantBaseHashSet[image] = hashSet;
            variantAdded = false;
          }

          if (!variantAdded || !hashSet.Contains(argFilteredVariant))
          {

            hashSet.Add(argFilteredVariant);
            InsertOrdered(argFilteredVariant, m_collectionVariantBaseList, base.GetAllVariants());

            mBaseVariantListCount++;
            return true;
          }
        }
      }

      return false;
    }

    private bool AddOneVariantToSmartCollectionBaseVariantList(IVariant argFilteredVariant)
    {
      lock (m_collectionVariantBaseHashSet)
      {
        if (AddOneVariantToSmartCollectionBaseVariantListHelper(argFilteredVariant))
        {
          // The notification is raised only when the variant was really added, still inside the
          // lock.
          OnPropertyChanged("FilteredResultSet", true);
          return true;
        }
        return false;
      }
    }

    protected void AddToSmartCollectionBaseVariantList(IEnumerable<IVariant> filteredVariants)
    {
      lock (m_collectionVariantBaseHashSet)
      {
        var anyVariantAdded = false;
        // Except drops variants already in the result and duplicates within the input, and the
        // single notification below covers the whole batch.
        foreach (var i in filteredVariants.Except(m_collectionVariantBaseList))
        {
          anyVariantAdded |= AddOneVariantToSmartCollectionBaseVariantListHelper(i);
        }

        // Re-synced from the list rather than relying on the helper's increments.
        mBaseVariantListCount = m_collectionVariantBaseList.Count;

        if (anyVariantAdded)
        {
          OnPropertyChanged("FilteredResultSet", true);
        }
      }
    }

    protected void RemoveFromSmartCollectionBaseVariantList(IEnumerable<IVariant> variantsToRemove)
    {
      lock (m_collectionVariantBaseHashSet)
      {
        var needsNotify = false;

        // Each removed variant is taken out of its image's set, and an emptied set removes the
        // image key so TotalNumberOfImages drops too.
        foreach (var variant in variantsToRemove)
        {
          var image = variant.Image;
          if (m_collectionVariantBaseHashSet.TryGetValue(image, out var hashSet))
          {
            if (hashSet.Remove(variant))
            {
              needsNotify = true;
            }
            if (hashSet.Count == 0)
            {
              m_collectionVariantBaseHashSet.Remove(image);
            }
          }
        }
        // variantsToRemove is enumerated again for each list item, and the count is then re-synced
        // from the list.
        m_collectionVariantBaseList.RemoveAll(x => variantsToRemove.Contains(x));
        mBaseVariantListCount = m_collectionVariantBaseList.Count;

        // Notifies only when some per-image set actually lost a variant.
        if (needsNotify)
        {
          OnPropertyChanged("FilteredResultSet", true);
        }
      }
    }

    private void StacksImagesVariantsManagerOnVariantsReset(object argSender, EventArgs argEventArgs)
    {
      ResortVariantsList();
    }

    /// <summary>
    /// We display variants in collection the same way as they are sorted in project. Resort variants to make this effect possible.
    /// </summary>
    protected void ResortVariantsList()
    {
      // Maps each variant to its position in the full project order, then sorts the result list by
      // that position; variants not found get -1 and move to the front. Example: base A B C and
      // list C X A becomes X A C.
      var allVariants=base.GetAllVariants();
      var variantToIndex = new Dictionary<IVariant, int>();
      int index = 0;
      foreach (var variant in allVariants)
      {
        variantToIndex[variant] = index++;
      }

      this.m_collectionVariantBaseList.Sort((a, b) =>
      {
        int aIndex = -1;
        aIndex = variantToIndex.TryGetValue(a, out aIndex) ? aIndex : -1;
        int bIndex = -1;
        bIndex = variantToIndex.TryGetValue(b, out bIndex) ? bIndex : -1;
        return aIndex.CompareTo(bIndex);
      });
    }

    protected override bool HasSomeToSearch()
    {
      // Searching is needed if the base has criteria to apply or the smart criteria is enabled and
      // valid.
      return base.HasSomeToSearch() || (SmartCriteria != null && SmartCriteria.EnabledAndValid);
    }

    /// <summary>
    /// Perform actual clear of all the content (images and derived info) for this collection.
    /// </summary>
    protected override void ClearContent()
    {
      // Both structures and the count are reset together under the lock before the base clears its
      // own content.
      lock (m_collectionVariantBaseHashSet)
      {
        m_collectionVariantBaseHashSet.Clear();
        m_collectionVariantBaseList.Clear();
        mBaseVariantListCount = 0;
        base.ClearContent();
      }
    }

    public override IReadOnlyList<IVariant> GetAllVariants()
    {
      // Unlike base.GetAllVariants(), which the ordering code uses as the full project order, this
      // returns only the result list.
      return GetAllSmartCollectionVariants();
    }

    protected IEnumerable<IVariant> FilterForSmartCollection(IEnumerable<BriviVelImage> images)
    {
      // Each overload materializes the matches with ToList so the criteria runs once per call.
      return SmartCriteria.Filter(images).ToList();
    }

    protected IEnumerable<IVariant> FilterForSmartCollection(IEnumerable<IVariant> variants)
    {
      return SmartCriteria.Filter(variants).ToList();
    }

    protected IEnumerable<IVariant> FilterForSmartCollection(IEnumerable<Stack> stackList)
    {
      return SmartCriteria.Filter(stackList).ToList();
    }


    protected override void OnVariantAdded(IVariant argVariant, HowVariantWasAddedEnum argHowVariantWasAdded)
    {
      // The variant is added only if it matches the criteria, is not already in the list and the
      // locked add succeeds; the base is notified only in that case.
      var filteredVariant = FilterForSmartCollection(new[] { argVariant }).FirstOrDefault();
      if (filteredVariant != null && !m_collectionVariantBaseList.Contains(argVariant) && AddOneVariantToSmartCollectionBaseVariantList(argVariant))
      {
        base.OnVariantAdded(argVariant, argHowVariantWasAdded);
      }
    }

    protected override void Filter(IImage argImg)
    {
      // The image is cast to BriviVelImage before filtering, and each of its matching variants is
      // passed to the base per-variant Filter.
      var subVariants =
        FilterForSmartCollection(new[] { argImg as BriviVelImage }).ToArray();

      foreach (var variant in subVariants)
      {
        base.Filter(variant);
      }
    }

    protected override void OnVariantRemoved(IVariant argVariant)
    {
      // The base is notified first, then the variant is dropped from the result set.
      base.OnVariantRemoved(argVariant);
      RemoveFromSmartCollectionBaseVariantList(new[] { argVariant });
    }

    public override bool IsVariantFilteredOut(IVariant argVariant)
    {
      lock (m_collectionVariantBaseHashSet)
      {
        var image = argVariant.Image;
        // A variant hidden by the base search or filter is filtered out regardless of the smart
        // criteria.
        if (base.IsVariantFilteredOut(argVariant))
        {
          return true;
        }

        // to determine if a variant is filtered out in a smart collection, we need to test if it is
        // in the current result set. As an optimization, we compute the result set lazily from the
        // filter criteria, the other information contained in variants (i.e. its metadata)
        // and the stack data containing ratings, picks, and colors.
        // Since a property change on any of these parameters should be followed by an update of the
        // result set, we can simply test here if the specified variant is part of the result set.
        if (m_collectionVariantBaseHashSet.TryGetValue(image, out var hashSet))
        {
          return !hashSet.Contains(argVariant);
        }

        // An image with no entry has no variant in the result, so its variants are filtered out.
        return true;
      }
    }

    protected override void v_PropertyChanged(object argSender, string argPropertyName, object argOldVal, object argNewVal)
    {
      // Re-evaluates the criteria when a filterable property changes. While sorting is suspended
      // the change is stored for later. Only properties in the metadata map plus Orientation,
      // Adjusted and HasAnnotations are re-checked; other changes go to the base.
      var variant = argSender as IVariant;

      if (variant == null) { return; }

      if (SuspendedSort)
      {
        VariantPropertyChangeStore.Add(argSender as IVariant, argPropertyName, argOldVal, argNewVal);
        return;
      }
      else if (VariantMetadataMapper.MetaDataPropertiesToVariantMap.ContainsValue(argPropertyName) || argPropertyName == "Orientation" || argPropertyName == "Adjusted" || argPropertyName == "HasAnnotations")
      {
        bool canFilter = false;
        bool onlyThis = false;
        lock (m_collectionVariantBaseHashSet)
        {
          var image = variant.Image;
          // canFilter records whether the variant is in the result now; onlyThis whether it is the
          // sole result variant of its image.
          m_collectionVariantBaseHashSet.TryGetValue(image, out var hashSet);
          canFilter = hashSet?.Contains(variant) ?? false;
          onlyThis = canFilter && hashSet.Count == 1;
        }

        // Acts only when the criteria outcome differs from current membership.
        if (FilterForSmartCollection(new[] { variant }).Any() != canFilter)
        {
          if (canFilter)
          {
            // When SuppressVariantRemovalForTemporaryReset is set, a variant that stops matching
            // stays in the result and no stats are updated.
            if (SuppressVariantRemovalForTemporaryReset == false)
            {
              m_statsEngine.UpdateVariantSearchStatsOnPropertyChangedAsync(
                                                this,
                                                variant,
                                                argPropertyName,
                                                argOldVal,
                                                argNewVal,
                                                variant.GetMetadataSnapshot());
              // The whole image is removed when it has one variant or when this is its only
              // variant in the result; otherwise only the variant is removed.
              if (variant.Image.Variants.Count == 1)
              {
                RemoveImageCore(variant.Image as BriviVelImage);
              }
              else if (onlyThis)
              {
                RemoveImageCore(variant.Image as BriviVelImage); //this is so needed cause in some cases in smart collection there are more than 1 variant, but only 1 variant from stack, which is filtered out will be removed, so we need to remove whole image
              }
              else
              {
                OnVariantRemoved(variant);
              }
            }
          }
          else
          {
            // A variant that now matches but was not in the result is added back through
            // OnVariantAdded.
            OnVariantAdded(variant, HowVariantWasAddedEnum.LoadedFromPersistence);
          }
        }
        else
        {
          //variant was properly added or removed (we can pass this case).
          base.v_PropertyChanged(variant, argPropertyName, argOldVal, argNewVal);
          return;
        }
      }
      else
      {
        base.v_PropertyChanged(variant, argPropertyName, argOldVal, argNewVal);
        return;
      }

      // Reached only after a membership change, so the current sort is updated for the moved
      // variant.
      UpdateCurrentSortAfterVariantPropertyChanged(variant, argPropertyName);
    }

    #region ISmartCollection Members

    /// <summary>
    /// Set during a temporary reset to keep variants that stop matching from being removed in
    /// v_PropertyChanged.
    /// </summary>
    public bool SuppressVariantRemovalForTemporaryReset { get; set; }

    #endregion

    protected override void UpdateSearchStatsAfterVariantRemoval(IVariant argVariant)
    {
      // Deletion stats are updated only for variants that are in this collection's result set.
      if (IsPartOfThisSmartCollection(argVariant))
      {
        m_statsEngine.UpdateSearchStatsWithDeletedVariantsAsync(this, new[] { argVariant });
      }
    }

    private bool IsPartOfThisSmartCollection(IVariant argVariant)
    {
      lock (m_collectionVariantBaseHashSet)
      {
        m_collectionVariantBaseHashSet.TryGetValue(argVariant.Image, out var hashSet);
        return hashSet?.Contains(argVariant) ?? false;
      }
    }
        
    protected override void Variants_CollectionChanged(object argSender, NotifyCollectionChangedEventArgs argEventArgs)
    {
      IEnumerable<BriviVelVariant> variants;
      switch (argEventArgs.Action)
      {
        case NotifyCollectionChangedAction.Add:
          // New items are cast to BriviVelVariant, filtered, and each match goes through
          // OnVariantAdded as created or cloned.
          variants = argEventArgs.NewItems.Cast<BriviVelVariant>();
          var filteredVariants = FilterForSmartCollection(variants);

          foreach (var variant in filteredVariants)
          {
            OnVariantAdded((BriviVelVariant)variant, HowVariantWasAddedEnum.CreatedOrCloned);
          }
          break;
        case NotifyCollectionChangedAction.Remove:
          // Only removed variants that are in the result set are passed to OnVariantRemoved; each
          // membership test takes the lock.
          foreach (var variant in argEventArgs.OldItems.Cast<BriviVelVariant>().Where(variant =>
          {
            lock (m_collectionVariantBaseHashSet)
            {
              var image = variant.Image;
              m_collectionVariantBaseHashSet.TryGetValue(image, out var hashSet);
              return hashSet?.Contains(variant) ?? false;
            }
          }))
          {
            OnVariantRemoved(variant);
          }
          break;
        default:
          // Other actions are left to the base handling.
          base.Variants_CollectionChanged(argSender, argEventArgs);
          break;
      }
    }

    protected void ClearSearchEngine()
    {
      m_statsEngine.ClearSearchStatsAsync(this);
    }

    protected void RefilterBaseVariants()
    {
      // Re-runs the criteria over the current result and removes variants that no longer match; it
      // never adds new ones. Stats are updated only when IsContentsPopulateRequested is set.
      var variants = FilterForSmartCollection(m_collectionVariantBaseList.Cast<BriviVelVariant>());
      var variantsToRemove = m_collectionVariantBaseList.Except(variants).ToList();

      if (variantsToRemove.Any())
      {
        RemoveFromSmartCollectionBaseVariantList(variantsToRemove);
        if(IsContentsPopulateRequested)
          m_statsEngine.UpdateSearchStatsWithDeletedVariantsAsync(this, variantsToRemove);
      }
    }

    #endregion

    #region VariantRemovedOnPropertyChangedEventArgs

    /// <summary>
    /// Event data carrying the variant and the property name, old and new values tied to its
    /// removal.
    /// </summary>
    internal class VariantRemovedOnPropertyChangedEventArgs : VariantRemovedEventArgs
    {
      public readonly object OldVal;
      public readonly object NewVal;
      public readonly string PropertyName;
      public readonly IVariant Variant;

      internal VariantRemovedOnPropertyChangedEventArgs(IVariant argVariant, string argPropertyName, object argOldVal, object argNewVal)
      {
        Variant = argVariant;
        PropertyName = argPropertyName;
        OldVal = argOldVal;
        NewVal = argNewVal;
      }
    }

    #endregion
  }
}
