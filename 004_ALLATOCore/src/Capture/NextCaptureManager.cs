using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ALLATO.Common;
using ALLATO.Core.Adjustments;
using ALLATO.Core.Adjustments.Entries;
using ALLATO.Core.Keyword;
using ALLATO.Core.StylesSupport;
using ALLATO.Core.UndoSupport;
using ALLATO.Core.UndoSupport.Grouping;
using ALLATO.Framework;
using ALLATO.Localization;
using ALLATO.ModelEntities;
using GARTARO.ModelCoreWrapper;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Capture
{
    using I18N = ALLATO.Localization.I18N;

    /// <summary> Manager that handles keeping the models expected across JPE/Studio's backend interface.
    /// Handles switching of current variant for the interface
    /// </summary>
    public class NextCaptureManager : INextCaptureMetadataManager, INextCaptureManager, INotifyPropertyChanged, INextCaptureKeywordsManager
    {
        #region fields

        /// <summary>
        /// Metadata for the capture.
        /// This should only contain the metadata that is specific to the current capture,
        /// as changing metadata within the offering would change it for the master offering as well.
        /// If we instead need global metadata, we should find a different approach rather than using the master offerings metadata.
        /// </summary>
        [NotNull]
        private readonly List<string> m_propertiesWeWantToCopy = new List<string>
        {
            "Rating",
            "ColorTagId", //Color tagging

            //IPTC Metadata
            "IptcContactCreator",
            "IptcContactCreatorTitle", //Contact
            "IptcContactAddress",
            "IptcContactCity",
            "IptcContactState",
            "IptcContactPostCode",
            "IptcContactCountry",
            "IptcContactPhones",
            "IptcContactEmail",
            "IptcContactWebSite", //Contact end
            "IptcContentHeadline",
            "IptcContentDescription",
            "IptcCategory",
            "IptcSupplementalCategories",
            "IptcContentSubjectCode",
            "IptcContentDescriptionWriter", //Content
            "IptcImageIntelGenre",
            "IptcImageSceneProperty",
            "IptcImageLocation", //location
            "IptcImageCityProperty",
            "IptcImageStateProperty",
            "IptcImageCountry",
            "IptcImageCountryCode", //location end
            "IptcStatusTitle",
            "IptcStatusJobID",
            "IptcStatusInstructions",
            "IptcStatusProvider",
            "IptcStatusSource",
            "IptcStatusCopyRightNotice",
            "IptcStatusUsageTerms", // Status (the header "Image" contains only an empty value right now)
            //Getty
            "IptcGettyPersonality",
            "IptcGettyOriginalFileName",
            "IptcGettyParentMEID"
        };

        /// <summary> <see cref="NextCaptureManager.UsedMetadataPropertiesKeys"/></summary>
        [NotNull]
        public List<string> UsedMetadataPropertiesKeys => m_propertiesWeWantToCopy;

        /// <summary> Sidecar flag passed on when reading the styles of the container.</summary>
        private static readonly bool s_dontUseSidecars;

        /// <summary> <see cref="IUndoManager"/>
        /// </summary>
        private IUndoManager m_undoManager;

        /// <summary> Variant containing metadata, post-edits, styles, etc.
        /// </summary>
        private VariantSettings m_container;

        /// <summary>
        /// Raised with the container as sender, since PostLoad passes its events through unchanged.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion fields

        #region constructors

        /// <summary>
        /// argUndoManager may be null. Actions then run directly and are not recorded for undo.
        /// </summary>
        public NextCaptureManager([NotNull] VariantSettings argVariantSettings, [CanBeNull] IUndoManager argUndoManager)
        {
            m_container = argVariantSettings;
            m_undoManager = argUndoManager;

            // PostLoad replaces the container's UndoManager with the one given here. PerformAction
            // reads it from the container, not from m_undoManager.
            PostLoad(m_container);
        }

        /// <summary>
        /// Subscribes a handler on every call, so calling it twice on one container would forward
        /// each event twice.
        /// </summary>
        private void PostLoad([NotNull] VariantSettings argContainer)
        {
            // Forward property changed events
            argContainer.PropertyChanged += ((s, e) => PropertyChanged?.Invoke(s, e));

            // Set undo manager on our now-loaded settings container
            argContainer.UndoManager = m_undoManager;
        }

        #endregion constructors

        #region public interface

        public IPropertySet GetMetadata()
        {
            return m_container;
        }

        public IReadOnlyList<IKeyword> GetKeywords()
        {
            // Keywords are stored as a flat string list. A missing value gives an empty list
            // rather than null.
            var keysUnpackedAsStringList = GetValue<List<string>>("Keywords");
            if (keysUnpackedAsStringList == null)
            {
                return new List<IKeyword>();
            }

            // The stored entries are joined with "," into one string and parsed back into a
            // keyword hierarchy. For example, entries "A" and "B" are parsed as "A,B".
            return KeywordHelpers.GetKeywordHierarchyFromString(string.Join(','.ToString(), keysUnpackedAsStringList)).ToList();
        }

        public void SetKeywords([NotNull] IReadOnlyList<IKeyword> argKeywords)
        {
            var keywordsAsStringList = KeywordHelpers.GetStringListFromKeywords(argKeywords);

            SetValue("Keywords", keywordsAsStringList);
        }

        public T GetValue<T>(string argKey)
        {
            return m_container.GetValue<T>(argKey);
        }

        public void SetValue<T>(string argKey, T argValue)
        {
            m_container.SetValue(argKey, argValue);
        }

        public McVariantManagedHandle GetMcVariantDeepCopy()
        {
            return m_container.GetMcVariantDeepCopy(true);
        }

        /// <summary>
        /// Sets the styles and parameters of the given variant in the current OfferingCache.
        /// </summary>
        public void SetMcRepresentation(McVariantManagedHandle argVariantHandle, IEnumerable<string> argKeys, bool argStyleAddedOrRemoved)
        {
            m_container.SetMcRepresentation(argVariantHandle, argKeys, argStyleAddedOrRemoved, false);
        }

        /// <summary>
        /// Clears the metadata and <see cref="Variant"/>.
        /// </summary>
        public void Clear()
        {
            m_container.Clear();
        }

        public void EnableUndo()
        {
            m_container.EnableUndo();
        }

        public void DisableUndo()
        {
            m_container.DisableUndo();
        }

        public IEnumerable<IStyle> GetStyles()
        {
            return m_container.GetStylesDeepCopy(s_dontUseSidecars);
        }

        public void ClearStyles()
        {
            // Each RemoveStyle runs its own PerformAction, so clearing three styles records three
            // undo groups, not one.
            foreach (var style in GetStyles())
            {
                RemoveStyle(style, true);
            }
        }

        public void RemoveStyle(IStyle argStyle, bool argSendStyleChangedEvent)
        {
            var removeStyleAction = new RemoveStyleAction(m_container, argStyle, argSendStyleChangedEvent, true, true);
            PerformAction(removeStyleAction, I18N.REMOVE);
        }

        #endregion public interface

        #region private implementation

        /// <summary>
        /// When an undo manager is set, it must implement IGroupingUndoManager, since both casts
        /// assume it. The finally closes the group even if Do throws, so a failed action does not
        /// leave grouping open.
        /// </summary>
        private void PerformAction(IUndoableAction argAction, string argGrouping)
        {
            //m_undoManager is the same reference as m_container.UndoManager
            if (m_container.UndoManager == null)
            {
                argAction.Do();
                return;
            }

            try
            {
                ((IGroupingUndoManager)m_container.UndoManager).BeginUndoGroupingKeepAll(argGrouping);
                m_container.UndoManager.Do(argAction);
            }
            finally
            {
                ((IGroupingUndoManager)m_container.UndoManager).EndUndoGrouping();
            }
        }

        public void HandleSetStyleAction(StyleSetter.SetAction argAction, [NotNull] IStyle argStyle, bool argSendStyleChangedEvent)
        {
            switch (argAction)
            {
                case StyleSetter.SetAction.AddToStack:
                    AddStyle(argStyle, argSendStyleChangedEvent);
                    break;
                // The replace modes take off every applied style of argStyle's source, or only the
                // top one when it is of that source, before adding. This records one undo group per
                // removal plus one for the add.
                case StyleSetter.SetAction.ReplaceAllOfSameType:
                    foreach (var style in GetStyles().Where(s => s.StyleSource == argStyle.StyleSource))
                    {
                        RemoveStyle(style, true);
                    }
                    AddStyle(argStyle, argSendStyleChangedEvent);
                    break;
                case StyleSetter.SetAction.ReplaceTopIfSameType:
                    var topStyle = GetStyles().LastOrDefault();
                    if (topStyle != null && topStyle.StyleSource == argStyle.StyleSource)
                    {
                        RemoveStyle(topStyle, true);
                    }
                    AddStyle(argStyle, argSendStyleChangedEvent);
                    break;
                case StyleSetter.SetAction.Remove:
                    RemoveStyle(argStyle, argSendStyleChangedEvent);
                    break;
                case StyleSetter.SetAction.Nothing:
                    break;
                default:
                    // An unhandled action value is logged and otherwise ignored; no style changes.
                    Log.LogLineAndDebugFail($"Missing handling of {nameof(StyleSetter.SetAction)} '{argAction}' in {nameof(NextCaptureManager)}");
                    break;
            }
        }

        public void AddStyle(IStyle argStyle, bool argSendStyleChangedEvent, bool argQuiet = false)
        {
            var addStyleAction = new AddStyleAction(m_container, argStyle, argSendStyleChangedEvent, argQuiet);
            // The undo group label carries the style's display name, so argStyle must not be null.
            PerformAction(addStyleAction, string.Format(I18N.ADD_TERM, argStyle.DisplayName));
        }


        #endregion private implementation
        
        /// <summary>
        /// Copies only the rating, colour tag and IPTC keys listed in m_propertiesWeWantToCopy. A
        /// null or empty source, or one with none of those keys set, leaves this capture unchanged.
        /// </summary>
        public void ApplyMetadataFromSource(IReadOnlyPropertySet argPropertySetSource)
        {
            if (argPropertySetSource == null || argPropertySetSource.IsEmpty)
            {
                return;
            }
            
            var propertiesToSet = argPropertySetSource.GetValues(UsedMetadataPropertiesKeys.ToArray());
            if (propertiesToSet == null)
            {
                return;
            }
            
            // Keeps only keys set both in the requested subset and on the source itself, so keys
            // the source never set are not pasted over existing values.
            IEnumerable<string> setMetadataPropertiesKeys = propertiesToSet.GetSetKeys().Intersect(argPropertySetSource.GetSetKeys());
            if(!setMetadataPropertiesKeys.Any())
            {
                return;
            }

            var metadataAsClipboardEntryList =
                AdjustmentsClipboard.PropertySetToAdjustmentsClipboardEntryList(
                    propertiesToSet.GetValues(setMetadataPropertiesKeys.ToArray()) as IPropertySet,
                    ProcessingEngineHelper.CurrentVersionEngine, false, false, false, false, EnvironmentCommon.Default.ColorProfileLibrary);

            foreach (AdjustmentsClipboardEntry entry in metadataAsClipboardEntryList)
            {
                // The false argument is passed on to every entry; the pasting goes straight to the
                // container, not through PerformAction.
                entry.PasteToStylePropertySet(m_container, false);
            }
        }
        
        public bool IsStyleApplied(IStyle argStyle)
        {
            // Styles match by UUID, so a different instance with the same UUID counts as applied.
            return this.GetStyles().Any(s => s.UUID == argStyle.UUID);
        }
    }
}
