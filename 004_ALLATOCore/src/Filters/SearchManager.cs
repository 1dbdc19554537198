/*
 * Holds application-wide file-type filters and the search and filter entry points that run a
 * collection's criteria over its variants. The five application filters sit in a dictionary keyed
 * by ApplicationFilterType, and both methods that change them stamp a lock-guarded UTC time.
 * Search presets are loaded from files and converted to and from an XML form whose root
 * MatchOperator element records the match type, with each group writing and reading its own
 * content. The Filter overloads and Search check their arguments and pass the collection's
 * SearchCriteria and FiltersCriteria to extension methods that do the matching.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using ALLATO.Core.ModelEntities;
using ALLATO.ModelEntities.Filters;
using GARTARO.ResharperAnnotations;
using ALLATO.Core.Filters.BaseFilters;
using ALLATO.Core.Interfaces;
using ALLATO.Framework;
using BaseFilter = ALLATO.Core.Filters.BaseFilters.BaseFilter;
using Log = ALLATO.Framework.Log;

namespace ALLATO.Core.Filters
{
    /// <summary>
    /// Holds search priorities, filters and presets, and performs filter and search.
    /// </summary>
    public static class SearchManager
    {
        /// <summary>
        /// Backing value for ApplicationFiltersUpdateTimeUtc; it is read and written only inside
        /// the lock on s_applicationFiltersUpdateTimeLock, so threads never see a half-written
        /// DateTime.
        /// </summary>
        private static DateTime s_applicationFiltersUpdateTimeUtc;

        [NotNull]
        private static readonly object s_applicationFiltersUpdateTimeLock = new object();

        /// <summary>
        /// Gets or sets the global filters applied to all variants of all image collections.
        /// </summary>
        /// <remarks>
        /// Typically only enabled and set by administrators.
        /// </remarks>
        internal static readonly Dictionary<ApplicationFilterType, BaseGroupFilter> ApplicationFilters;

        /// <summary>
        /// Defines when <see cref="ApplicationFilters"/> were last updated.
        /// </summary>
        public static DateTime ApplicationFiltersUpdateTimeUtc
        {
            get
            {
                lock (s_applicationFiltersUpdateTimeLock)
                {
                    return s_applicationFiltersUpdateTimeUtc;
                }
            }
            set
            {
                lock (s_applicationFiltersUpdateTimeLock)
                {
                    s_applicationFiltersUpdateTimeUtc = value;
                }
            }
        }

        /// <summary>
        /// Called after each change to ApplicationFilters, so readers of
        /// ApplicationFiltersUpdateTimeUtc can tell a change happened by comparing it with a time
        /// they stored earlier.
        /// </summary>
        public static void SetApplicationFiltersUpdateTimeUtc()
        {
            ApplicationFiltersUpdateTimeUtc = DateTime.UtcNow;
        }

        private static readonly bool s_initialized;

        /// <summary>
        /// Defines the <see cref="FilterCategoryType"/> that should not be included in the filters combo box.
        /// </summary>
        /// <remarks>
        /// These filters are used only internally.
        /// </remarks>
        public static readonly List<FilterCategoryType> CategoryIgnoreList = new List<FilterCategoryType>
                                                                                 {
                                                                                     FilterCategoryType.UNKNOWN,
                                                                                     FilterCategoryType.RANGES_VIEW_COUNT,
                                                                                     FilterCategoryType.RANGES_RATING
                                                                                 };

        static SearchManager()
        {
            if (s_initialized)
            {
                return;
            }

            // One group filter for each ApplicationFilterType value, so the dictionary indexer
            // used by the toggle and enable methods finds every enum member and never throws
            // KeyNotFoundException for them.
            ApplicationFilters = new Dictionary<ApplicationFilterType, BaseGroupFilter>
            {
                { ApplicationFilterType.NoJpeg, new BaseGroupFilter(FilterFactory.CreateBaseFilter(FilterCategoryType.NO_JPEG, false, FilterAttributeType.DEFAULT, false)) },
                { ApplicationFilterType.NoTiff, new BaseGroupFilter(FilterFactory.CreateBaseFilter(FilterCategoryType.NO_TIFF, false, FilterAttributeType.DEFAULT, false)) },
                { ApplicationFilterType.NoRaw, new BaseGroupFilter(FilterFactory.CreateBaseFilter(FilterCategoryType.NO_RAW, false, FilterAttributeType.DEFAULT, false)) },
                { ApplicationFilterType.NoVideo, new BaseGroupFilter(FilterFactory.CreateBaseFilter(FilterCategoryType.NO_VIDEO, false, FilterAttributeType.DEFAULT, false)) },
                { ApplicationFilterType.NoPng, new BaseGroupFilter(FilterFactory.CreateBaseFilter(FilterCategoryType.NO_PNG, false, FilterAttributeType.DEFAULT, false)) }
            };

            s_initialized = true;
        }

        /// <summary>
        /// Represents the application filter types that can be enabled in visibility management.
        /// </summary>
        public enum ApplicationFilterType
        {
            /// <summary>
            /// Hide Jpegs/Jpgs collections.
            /// </summary>
            NoJpeg,
            /// <summary>
            /// Hide Tif/Tiff collections.
            /// </summary>
            NoTiff,
            /// <summary>
            /// Hide RAW collections.
            /// </summary>
            NoRaw,
            /// <summary>
            /// Hide videos collections.
            /// </summary>
            NoVideo,
            /// <summary>
            /// Hide PNG collections.
            /// </summary>
            NoPng
        }

        /// <summary>
        /// Returns false when the dictionary is null, and otherwise true as soon as one group
        /// filter reports Enabled.
        /// </summary>
        public static bool IsAnyGlobalFilterEnabled()
        {
            return ApplicationFilters != null && ApplicationFilters.Values.Any(f => f.Enabled);
        }

        /// <summary>
        /// Reads the current Enabled state, applies its opposite to the whole group through
        /// EnableAll, stamps the update time, then reads Enabled again, so the return value is the
        /// group's state after the change.
        /// </summary>
        public static bool ToggleApplicationFilter(ApplicationFilterType argFilterType)
        {
            ApplicationFilters[argFilterType].EnableAll(!ApplicationFilters[argFilterType].Enabled);
            SetApplicationFiltersUpdateTimeUtc();

            return ApplicationFilters[argFilterType].Enabled;
        }

        /// <summary>
        /// Sets the state without checking it first, so the update time is stamped even when the
        /// filter already had the requested state.
        /// </summary>
        public static void EnableApplicationFilter(ApplicationFilterType argFilterType, bool argEnable)
        {
            ApplicationFilters[argFilterType].EnableAll(argEnable);
            SetApplicationFiltersUpdateTimeUtc();
        }

        /// <summary>
        /// Creates the criteria with the constructor flag set to false, the same value
        /// LoadCustomSearchPresets passes to Deserialize, and lets ApplyPreset fill it from the
        /// preset and its value.
        /// </summary>
        public static SearchCriteria CreateFromPreset(FiltersPresetsType argPreset, int argValue)
        {
            var s = new SearchCriteria(false);
            s.ApplyPreset(argPreset, argValue);

            return s;
        }

        private const string ERROR_PRESET_NOT_DESERIALIZED = "WARNING: The custom presets could not be restored";

        /// <summary>
        /// Only *.cosearchpreset files directly in argPath are read. Directory.GetFiles sits
        /// outside the try, so a missing or unreadable directory throws to the caller. A file that
        /// fails is logged and skipped, and the remaining files are still loaded.
        /// </summary>
        public static List<SearchCriteria> LoadCustomSearchPresets([NotNull] string argPath)
        {
            var list = new List<SearchCriteria>();

            var files = Directory.GetFiles(argPath, "*.cosearchpreset", SearchOption.TopDirectoryOnly);

            foreach (var f in files)
            {
                try
                {
                    using (var sw = File.OpenText(f))
                    {
                        var filter = Deserialize(sw.ReadToEnd(), false);

                        // Deserialize returns null only after catching an exception, which means
                        // the file content was unreadable as criteria.
                        if (filter == null)
                        {
                            Log.LogLineAndDebugFail(ERROR_PRESET_NOT_DESERIALIZED);

                            continue;
                        }

                        // The preset takes its name from the file, so Portraits.cosearchpreset
                        // becomes a preset named Portraits.
                        filter.SearchName = Path.GetFileNameWithoutExtension(f);
                        // The ?. operators guard only against null. An empty group or filter list
                        // makes First throw InvalidOperationException, which the catch below logs,
                        // and that preset is left out of the list.
                        var groupFilter = filter.GetGroups()?.First()?.GetFilters()?.First();

                        // A first filter that has content but is stored disabled is switched on,
                        // so the loaded preset applies the condition it was saved with.
                        if (groupFilter != null && !groupFilter.Enabled && !groupFilter.IsEmpty)
                        {
                            groupFilter.Enabled = true;
                        }

                        list.Add(filter);
                    }
                }
                catch
                {
                    Log.LogLineAndDebugFail(ERROR_PRESET_NOT_DESERIALIZED);
                }
            }

            return list;
        }

        /// <summary>
        /// A null criteria gives an empty string. Otherwise the result is an indented XML document
        /// with a MatchOperator root whose Kind attribute is AND or OR, followed by each group's
        /// own serialized content.
        /// </summary>
        public static string Serialize(ISearchCriteria argSearhCriteria)
        {
            if (argSearhCriteria == null)
            {
                return string.Empty;
            }

            string str;

            using (var ms = new MemoryStream())
            {
                var sw = new StreamWriter(ms);
                var xmlWriterSettings = new XmlWriterSettings
                {
                    Encoding = Encoding.UTF8,
                    Indent = true,
                    OmitXmlDeclaration = false
                };

                using (var writer = XmlWriter.Create(sw, xmlWriterSettings))
                {
                    writer.WriteStartDocument();
                    writer.WriteStartElement("MatchOperator");
                    // Any match type other than MatchAll is written as OR.
                    writer.WriteAttributeString("Kind", argSearhCriteria.MatchType == FiltersMatchType.MatchAll ? "AND" : "OR");

                    foreach (var g in argSearhCriteria.GetGroups())
                    {
                        g.Serialize(writer);
                    }

                    writer.WriteEndElement();
                    writer.WriteEndDocument();

                    // Flushing pushes everything the XmlWriter buffered into the memory stream
                    // before the stream is read back.
                    writer.Flush();
                    writer.Close();

                    using (var sr = new StreamReader(ms))
                    {
                        // Writing left the position at the end of the stream, so it is reset to 0,
                        // or ReadToEnd would return an empty string.
                        ms.Position = 0;
                        str = sr.ReadToEnd();
                        sr.Close();

                        return str;
                    }
                }
            }
        }

        /// <summary>
        /// A null or empty string returns a new empty criteria, not null; null is returned only
        /// when reading the XML throws. The flag goes to the SearchCriteria constructor on both
        /// paths.
        /// </summary>
        [CanBeNull]
        public static SearchCriteria Deserialize(string argStr, bool argWillBeUsedAsFilterCriteria = false)
        {
            try
            {
                if (!string.IsNullOrEmpty(argStr))
                {
                    var s = new SearchCriteria(argWillBeUsedAsFilterCriteria);

                    // The string is turned into UTF-8 bytes so XmlReader can read it from a
                    // stream.
                    using (var reader = XmlReader.Create(new MemoryStream(Encoding.UTF8.GetBytes(argStr))))
                    {
                        s.Deserialize(reader);
                    }

                    return s;
                }

                return new SearchCriteria(argWillBeUsedAsFilterCriteria);
            }
            catch (Exception e)
            {
                Log.LogLineAndDebugFail("WARNING: The custom presets could not be restored ERROR: " + e.Message);
            }

            return null;
        }

        #region Internal Filter Methods

        /// <summary>
        /// Matches the given variant against the search and filter criteria of the collection.
        /// </summary>
        /// <returns>an enumerable list of Variants that match the given filters</returns>
        [NotNull]
        internal static IEnumerable<IVariant> Filter([NotNull] ICollection argCollection, IVariant argVariant)
        {
            if (argCollection == null)
            {
                throw new ArgumentNullException(nameof(argCollection));
            }

            if (argVariant == null)
            {
                throw new ArgumentNullException(nameof(argVariant));
            }

            // The single variant is wrapped in a one-element array so the sequence Filter
            // extension can test it against both the collection's search and filter criteria.
            // CancellationToken.None means the call cannot be cancelled.
            var filteredVariants = new[]
            {
                argVariant
            }.Filter(CancellationToken.None, argCollection.SearchCriteria, argCollection.FiltersCriteria);

            return filteredVariants;
        }

        [NotNull]
        internal static IEnumerable<IVariant> Filter([NotNull] ALLATO.Core.ModelEntities.Internals.Collections.Collection argCollection, IEnumerable<ALLATO.Core.ModelEntities.Internals.Stack> argStackList)
        {
            if (argCollection == null)
            {
                throw new ArgumentNullException(nameof(argCollection));
            }

            if (argStackList == null)
            {
                throw new ArgumentNullException(nameof(argStackList));
            }

            // The stack overload calls its extension with the two criteria and no cancellation
            // token.
            var filteredVariants = argStackList.Filter(argCollection.SearchCriteria, argCollection.FiltersCriteria);

            return filteredVariants;
        }

        [NotNull]
        internal static IEnumerable<IVariant> Filter([NotNull] ALLATO.Core.ModelEntities.Internals.Collections.Collection argCollection, IImage argImage)
        {
            if (argCollection == null)
            {
                throw new ArgumentNullException(nameof(argCollection));
            }

            if (argImage == null)
            {
                throw new ArgumentNullException(nameof(argImage));
            }

            // Passes to the params overload below, which receives both criteria as its array.
            return Filter(argImage, argCollection.SearchCriteria, argCollection.FiltersCriteria);
        }

        [NotNull]
        internal static List<IVariant> Filter([NotNull] IImage image, params ISearchCriteria[] combineWithOtherCriteria)
        {
            // Runs every variant of the image through the given criteria with no cancellation.
            return image.Variants.Filter(CancellationToken.None, combineWithOtherCriteria);
        }

        #endregion // Internal Filter Methods

        internal static IEnumerable<IVariant> Search([NotNull] ALLATO.Core.ModelEntities.Internals.Collections.Collection argCollection, out bool argResultSetChanged, CancellationToken argCancellationToken)
        {
            if (argCollection == null)
            {
                throw new ArgumentNullException(nameof(argCollection));
            }

            // ToArray takes a snapshot of the previous result before the search runs, so the
            // comparison below uses the old set even if the collection's filtered variants change
            // during the search.
            var alreadyFilteredVariants = argCollection.GetAllFilteredVariants().ToArray();

            SearchCriteriaExtensions.Search(argCollection, out List<IVariant> filteredVariants, argCancellationToken);

            // SequenceEqual compares order as well as contents, so the same variants returned in a
            // different order also count as a changed result set.
            argResultSetChanged = !alreadyFilteredVariants.SequenceEqual(filteredVariants);

            return filteredVariants;
        }

        /// <summary>
        /// Passes the toggle to the collection's SearchStats. When there are none, the call only
        /// logs at INFO level under the FILTERS tag and changes nothing.
        /// </summary>
        public static void ToggleFilter([NotNull] ICollection argSource, FilterCategoryType argCategory, object argValue)
        {
            var stats = argSource.SearchStats;

            if (stats != null)
            {
                stats.ToggleFilter(argCategory, argValue);
            }
            else
            {
                Log.LogLineAndDebugFail(Log.TraceLevel.INFO, Log.TraceTag.FILTERS, "The search stats could not be found for the given collection :" + argSource.Name);
            }
        }
    }
}
