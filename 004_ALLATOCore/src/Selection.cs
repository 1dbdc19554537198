using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

using ALLATO.Core.ModelEntities;
using ALLATO.Core.Interfaces;

using ALLATO.Framework;
using ALLATO.Framework.Extensions;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core
{
    /// <summary>
    /// The Selection manages the currently active selection within the current document.
    /// It is used to manage the selected collection, and the selection within it, as well as for notifying changes. This is also affected by filters.
    /// </summary>
    public sealed class Selection : Disposable, INotifyPropertyChanged, INotifyCollectionChanged
    {
        /// <summary>
        /// Becomes null on dispose.
        /// </summary>
        private IBriviVelDocument m_document;
        /// <summary>
        /// Follows the document's PrimarySelectedCollection. The constructor does not read it, so
        /// this stays null until the document first raises that property change.
        /// </summary>
        private ICollection m_collection;

        /// <summary>
        /// Selection constructor holding a reference to the Document
        /// </summary>
        /// <param name="argDocument">The document we are holding selections for</param>
        /// <exception cref="ArgumentNullException">The provided document was <i>null</i></exception>
        public Selection(IBriviVelDocument argDocument)
        {
            if (null == argDocument) { throw new ArgumentNullException("argDocument"); }

            m_document = argDocument;

            // This is the only way m_collection gets set. ReleaseManagedResources removes the
            // subscription.
            argDocument.PropertyChanged += entity_PropertyChanged;
        }

        /// <summary>
        /// The Document that owns this selection
        /// </summary>
        public IBriviVelDocument Document { get { return m_document; } }

        /// <summary>
        /// Release all managed resources
        /// </summary>
        protected override void ReleaseManagedResources()
        {
            // Unhook from the collection before dropping the references. Otherwise the collection
            // keeps raising events into a disposed instance.
            if (null != m_collection)
            {
                m_collection.PropertyChanged -= collection_PropertyChanged;
                m_collection.SelectedVariants.CollectionChanged -= SelectedVariants_CollectionChanged;
            }

            if (null != m_document) { m_document.PropertyChanged -= entity_PropertyChanged; }

            m_document = null;
            m_collection = null;

            base.ReleaseManagedResources();
        }
        #region Event Handlers

        /// <summary>
        /// Listen for changes from the Document's primary selected collection
        /// </summary>
        /// <param name="argSender">Document</param>
        /// <param name="argEventArgs">Property changed event args</param>
        private void entity_PropertyChanged(object argSender, PropertyChangedEventArgs argEventArgs)
        {
            var propName = argEventArgs.PropertyName;
            switch (propName)
            {
                case "PrimarySelectedCollection":
                    // Detach from the previous collection first. Events from a replaced collection
                    // must no longer reach our listeners, and repeated swaps must not subscribe
                    // twice.
                    if (null != m_collection)
                    {
                        m_collection.PropertyChanged -= collection_PropertyChanged;
                        m_collection.SelectedVariants.CollectionChanged -= SelectedVariants_CollectionChanged;
                    }

                    m_collection = m_document.PrimarySelectedCollection;

                    if (null != m_collection)
                    {
                        m_collection.PropertyChanged += collection_PropertyChanged;
                        m_collection.SelectedVariants.CollectionChanged+= SelectedVariants_CollectionChanged;
                    }
                    //notify our listeners that the collection has changed
                    this.NotifyPropertyChanged("PrimarySelectedCollection");
                    // SelectedVariants, PrimaryVariant and CompareVariant are all read through
                    // m_collection, so swapping it changes all of them.
                    this.NotifyPropertyChanged("SelectedVariants");
                    this.NotifyPropertyChanged("PrimaryVariant");
                    this.NotifyPropertyChanged("CompareVariant");
                    break;
            }
        }
        /// <summary>
        /// Collection changed event information
        /// Supports NotifyCollectionChanged
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;
        /// <summary>
        /// Listen for changes to the selected Variants within the collection
        /// This is how we fire our notify collection changed event
        /// </summary>
        /// <param name="argSender">Selected Variants collection</param>
        /// <param name="argEventArgs">Collection Changed</param>
        private void SelectedVariants_CollectionChanged(object argSender, NotifyCollectionChangedEventArgs argEventArgs)
        {
            // The original event args are forwarded unchanged, so listeners see the same Add,
            // Remove or Reset with this Selection as sender.
            EventHandlerEx.RaiseEvent(CollectionChanged, this, argEventArgs);
            this.NotifyPropertyChanged("SelectedVariants");
        }
        /// <summary>
        /// Listen for changes within the selected collection
        /// Notifies listeners that the primary variant has changed, as well as the compare variant
        /// </summary>
        /// <param name="argSender">Collection</param>
        /// <param name="argEventArgs">Property changed event args</param>
        private void collection_PropertyChanged(object argSender, PropertyChangedEventArgs argEventArgs)
        {
            var propName = argEventArgs.PropertyName;
            switch (propName)
            {
                case "PrimaryVariant":
                case "CompareVariant":
                    // Only these two names are forwarded; other collection property changes are
                    // ignored.
                    this.NotifyPropertyChanged(argEventArgs.PropertyName);
                    break;
            }
        }
        #endregion
        #region INotifyPropertyChanged Members

        /// <summary>
        /// Property changed event handler
        /// Supports INotifyChanged
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// notifies our listeners that the property with the name specified has been changed
        /// </summary>
        /// <param name="argPropertyName">property name</param>
        private void NotifyPropertyChanged(String argPropertyName)
        {
            // Copy the handler first so an unsubscribe between the null check and the call cannot
            // leave a null delegate.
            var handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(argPropertyName));
            }
        }
        #endregion

        /// <summary>
        /// The current primary selection collection
        /// </summary>
        public ICollection SelectedCollection { get { return m_collection; } }
        /// <summary>
        /// The primary selected variant.<br/>
        /// NOTE: This is updated and managed directly on the Collection that it currently applies to. 
        /// To update it manually use the primary selected collection's PrimaryVariant.
        /// </summary>
        public IVariant PrimaryVariant
        {
            // Null while no collection is selected.
            get { return null == m_collection ? null : m_collection.PrimaryVariant; }
            set
            {
                if (null != m_collection) { m_collection.PrimaryVariant = value; }
                else { Log.LogLine(Log.TraceLevel.Verbose, Log.TraceTag.Undo, "Selected collection is null, not updating the primary variant"); }
            }
        }
        /// <summary>
        /// The variant we are comparing our <see cref="PrimaryVariant"/> against.<br/>
        /// NOTE: This is updated and managed directly on the Collection that it currently applies to. 
        /// To update it manually use the primary selected collection's CompareVariant
        /// </summary>
        public IVariant CompareVariant
        {
            get { return null == m_collection ? null : m_collection.CompareVariant; }
            set { if (null != m_collection) { m_collection.CompareVariant = value; } }
        }
        /// <summary>
        /// The selected variants
        /// </summary>
        public SelectedVariantCollection SelectedVariants
        {
            // Null while no collection is selected, which is why every caller below checks it.
            get { return null == m_collection ? null : m_collection.SelectedVariants; }
        }
        /// <summary>
        /// All of the selected variants and the <see cref="CompareVariant"/>
        /// </summary>
        [NotNull]
        public IVariant[] SelectedVariantsWithCompare
        {
            get
            {
                // Builds a new array on every call. The compare variant is appended last, and only
                // when it is not already selected. For example, selected {A,B} with compare C
                // gives [A,B,C]; with compare B it gives [A,B].
                var selectedVariants = new List<IVariant>();
                if (null != SelectedVariants) { selectedVariants.AddRange(this.SelectedVariants); }
                if (null != this.CompareVariant && false == selectedVariants.Contains(this.CompareVariant)) { selectedVariants.Add(this.CompareVariant); }
                return selectedVariants.ToArray();
            }
        }
        /// <summary>
        /// Activate selection on all the Variants in the selected collection's filtered variants
        /// </summary>
        public void SelectAll()
        {
            if (null != SelectedVariants) { SelectedVariants.SelectAll(); }
        }

        /// <summary>
        /// Clear any existing selections from all the Variants in the selected collection's filtered variants
        /// </summary>
        public void DeselectAll()
        {
            if (null != SelectedVariants) { SelectedVariants.SelectNone(); }
        }

        /// <summary>
        /// Select all Variants in the selected collection's filtered variants that are not currently selected.
        /// Deselecting Variants that are currently selected.
        /// </summary>
        public void InvertSelection()
        {
            // Takes the complement within the filtered variants only. Filtered {A,B,C,D} with
            // {A,C} selected selects {B,D}.
            if (null != SelectedVariants) { SelectedVariants.SelectOnly(m_collection.GetAllFilteredVariants().Except(SelectedVariants).ToArray()); }
        }

        /// <summary>
        /// Select all Variants in the selected collection's filtered variants with a rating that matches the parameter, and deselect the rest. 
        /// </summary>
        /// <param name="argRating">Rating to match for selection</param>
        /// <exception cref="ArgumentOutOfRangeException"><i>argRating </i>is less than 0 or <i> argRating </i> is greater than 5</exception>
        public void SelectByRating(int argRating)
        {
            // Accepts 0 to 5 inclusive. Anything else throws before the selection is touched.
            if (0 > argRating || 5 < argRating) { throw new ArgumentOutOfRangeException("argRating"); }
            // Every filtered variant must be an ICoreVariant; the cast throws otherwise.
            SelectByPropertyValue(v => ((ICoreVariant)v).Rating, argRating);
        }

        /// <summary>
        /// Select all Variants in the selected collection's filtered variants with a color tag that matches the parameter, and deselect the rest. 
        /// </summary>
        /// <param name="argColorTagId">Color tag to match for selection</param>
        public void SelectByColorTag(int argColorTagId)
        {
            // Tag ids are not range-checked. An id that no variant carries simply clears the
            // selection.
            SelectByPropertyValue(v => ((ICoreVariant)v).ColorTagId, argColorTagId);
        }

        /// <summary>
        /// Select all Variants in the selected collection's filtered variants that have the same property value as the <see cref="PrimaryVariant"/>, and deselect the rest.
        /// </summary>
        /// <typeparam name="T">Type of property to match for selection</typeparam>
        /// <param name="argVariantProperty">Property to match for selection</param>
        public void SelectBySamePropertyValue<T>(Func<IVariant, T> argVariantProperty)
        {
            // The match value is read from PrimaryVariant, so the delegate must cope with a null
            // variant when nothing is primary.
            SelectByPropertyValue(argVariantProperty, argVariantProperty(PrimaryVariant));
        }


        /// <summary>
        /// Replaces the selection with the matches rather than adding to it. The property value
        /// must not be null for reference types, because Equals is called on it.
        /// </summary>
        private void SelectByPropertyValue<T>(Func<IVariant, T> argVariantProperty, T argValue)
        {
            if (m_collection == null) return;

            var matchingVariants = new List<IVariant>();
            foreach (IVariant variant in m_collection.GetAllFilteredVariants())
            {
                if (argVariantProperty(variant).Equals(argValue))
                {
                    matchingVariants.Add(variant);
                }
            }

            // No match clears the selection instead of leaving the old one.
            if (!matchingVariants.Any())
            {
                if (null != SelectedVariants) { SelectedVariants.SelectNone(); }
                return;
            }

            if (null != SelectedVariants) { SelectedVariants.SelectOnly(matchingVariants.ToArray()); }
        }

        /// <summary>
        /// Select all Variants in the selected collection's filtered variants whose property value contains any of the given values (ignoring case), and deselect the rest.
        /// </summary>
        /// <param name="argVariantProperty">Property to match for selection</param>
        /// <param name="argValueList">Values to look for</param>
        public void SelectByPropertyValueContainedInList(Func<IVariant, string> argVariantProperty, IEnumerable<string> argValueList)
        {
            // Any null input returns with the selection unchanged. This differs from an empty
            // match, which clears it.
            if(m_collection == null || m_collection.GetAllFilteredVariants() == null || argVariantProperty == null || argValueList == null) { return; }
            try
            {
                List<IVariant> matchingVariants = new List<IVariant>();
                foreach (var variant in m_collection.GetAllFilteredVariants().NoNulls())
                {
                    // A variant matches when its value contains any listed string as a substring,
                    // ignoring case in the current culture. A value of "Portrait_01" matches the
                    // entry "port". Null values and null list entries never match.
                    if (argValueList.Any(val =>
                    {
                        // The property delegate runs once per list entry, not once per variant.
                        string str = argVariantProperty(variant);
                        if (str == null || val == null) return false;
                        return str.Contains(val, StringComparison.CurrentCultureIgnoreCase);
                    }))
                    {
                        matchingVariants.Add(variant);
                    }
                }

                if (!matchingVariants.Any())
                {
                    if (null != SelectedVariants) { SelectedVariants.SelectNone(); }
                    return;
                }

                if (null != SelectedVariants) { SelectedVariants.SelectOnly(matchingVariants.ToArray()); }

            } catch (Exception e)
            {
                // Exceptions from the delegates or the selection calls are logged and swallowed;
                // the caller is not told.
                Log.LogException(Log.TraceLevel.Verbose, Log.TraceTag.General, e, "Exception caught in Selection.SelectByPropertyValueContainedInList!");
            }
        }
    }
}
