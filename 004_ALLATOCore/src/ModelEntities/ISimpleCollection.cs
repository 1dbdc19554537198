using System;
using System.Collections.Generic;
using ALLATO.Core.Interfaces;
using GARTARO.ResharperAnnotations;
using ALLATO.Framework.Collections;
using ALLATO.Core.Selection;
using System.Collections.Specialized;

namespace ALLATO.Core.ModelEntities
{
    /// <summary>
    /// Designates a simple collection. Defines additional operations which do
    /// not assume the collection is based on variants.
    /// </summary>
    public interface ISimpleCollection: 
        IVariantsCollection,
        IImagesProvider
    {
        /// <summary>
        /// Gets the name of the collection. Simple collections do not have a DisplayName/Path, just a name.
        /// </summary>
        /// <value>The display name.</value>
        string Name { get;}

        /// <summary>
        /// Gets a value indicating whether this <see cref="ISimpleCollection"/> is loaded.
        /// </summary>
        /// <value><c>true</c> if loaded; otherwise, <c>false</c>.</value>
        bool Loaded { get;}


        /// <summary>
        /// Gets a value indicating whether collection is loading.
        /// </summary>
        /// <value><c>true</c> if is loading; otherwise, <c>false</c>.</value>
        bool IsLoading { get;}

        /// <summary>
        /// Gets the selected variants.
        /// </summary>
        /// <value>The selected variants.</value>
        [NotNull]
        SelectedVariantCollection SelectedVariants { get;}

        /// <summary>
        /// Gets or sets the primary selection. Might be null when: 1) equal selects one other image but closes the one currently selected
        /// as primary variant, or 2) the collection is dirty and loading is not being attempted.
        /// Must be null if SelectedVariants.Count() == 0 - maintaining the correctness of this property is left to the implementing
        /// class.
        /// </summary>
        /// <value>The primary variant.</value>
        IVariant PrimaryVariant { get; set; }

        /// <summary>
        /// Gets the filtered variant count.
        /// </summary>
        /// <value>The filtered variant count.</value>
        long FilteredVariantCount { get;}


        /// <summary>
        /// Gets the filtered stacks.
        /// </summary>
        /// <value>The filtered stacks.</value>
        IP1ReadOnlyObservableCollection<IImagesStack> FilteredStacks { get;}

        /// <summary>
        /// Determines whether the given variant is currently filtered out from the collection.
        /// </summary>
        /// <param name="variant">The variant.</param>
        /// <returns></returns>
        bool IsVariantFilteredOut(IVariant variant);


        /// <summary>
        /// Determines whether the given variant is currently visible, irregardles of the variant/layer visibility
        /// settings, but is not currently filtered out.
        /// </summary>
        /// <param name="variant">The variant.</param>
        /// <returns></returns>
        bool IsVariantVisible(IVariant variant);


        /// <summary>
        /// Inserts a new, possibly empty, stack which will be added whether the stack before or 
        /// after the selection in some underlying or affected collections.
        /// </summary>
        /// <param name="argNewStack">Stack added to the underlying collection</param>
        /// <param name="argDestinationStack">Stack at the destination where the new variants remaining in the source will be added</param>
        /// <param name="argInsertBeforeSelected">if true, the collection is reorganised so that the item is added before the destination stack</param>
        /// <param name="argCallback">callback invoked at the completion of the operation</param>
        void InsertNewStackAfterOrBeforeSelected(IImagesStack argNewStack, IImagesStack argDestinationStack, bool argInsertBeforeSelected=false, Action argCallback = null);

        /// <summary>
        /// Gets all variants, filtered out and visible. May be iterating over all (as opposed to looking on each
        /// variant modification event since the layer might now show). Any layer filter should be applied.
        /// </summary>
        /// <returns></returns>
        [NotNull]
        IEnumerable<IVariant> GetAllFilteredVariants();


        /// <summary>
        /// Gets all filtered and visible variants.
        /// </summary>
        /// <returns></returns>
        [NotNull]
        IEnumerable<IVariant> GetAllFilteredAndVisibleVariants();

        /// <summary>
        /// Gets all variants set, for hash table comparision. This is stack uncorrelated.
        /// </summary>
        /// <returns></returns>
        [NotNull]
        IReadOnlyList<IVariant> GetAllVariants();

        /// <summary>
        /// The set of filtered variants that have not been ordered, as a notifiable collection which notifies of changes only to
        /// the filtered variants set composition.
        /// </summary>
        [NotNull]
        INotifyCollectionChanged UnorderedFilteredVariantsSet { get;}


        /// <summary>
        /// Occurs when there is a property changed event occured on the stacks contents of this collection.
        /// </summary>
        event EventHandler<PropertyChangedEventArgsAndStack> StackPropertyChangedEvent;

        /// <summary>
        /// Occurs when there is a property changed event occured on the variants of this collection.
        /// </summary>
        event EventHandler<NotifyCollectionChangedEventArgs> VariantsInCollectionChanged;
    }
}
