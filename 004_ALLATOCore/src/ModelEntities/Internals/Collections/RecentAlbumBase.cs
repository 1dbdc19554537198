/*
 * Base for recent albums. It can be built either as a new album, optionally registered with a
 * recent collection, or from stored data. Either way, its name is then rebuilt from the creation
 * date in the current culture. Renaming is refused, and each added image is passed to
 * AddImagesCore in a one-element array.
 */
using ALLATO.Core.Filters;
using ALLATO.Core.ModelEntities.Internals.Document;
using ALLATO.Core.ModelEntities.Persistency;
using System;
using System.Globalization;

namespace ALLATO.Core.ModelEntities.Internals.Collections
{
    /// <summary>
    /// Common ground for all recent albums.
    /// </summary>
    internal abstract class RecentAlbumBase : AlbumCollectionBase
    {
        protected RecentAlbumBase(BriviVelDocument argDocument, IRecentCollection argAddToCollection, ISearchCriteria argInitialSearch, ISearchCriteria argInitialFilter,
            IBriviVelDocumentSearchStatsEngine argStatsEngine) :
            base(argDocument, true, argInitialSearch, argInitialFilter, argStatsEngine)
        {
            // Registration happens only when a collection is given, because of the
            // null-conditional call.
            argAddToCollection?.AddRecentCollection(this);

            InitializeNaming();
        }

        protected RecentAlbumBase(IPersistencyCollectionData argData, BriviVelDocument argDocument, IBriviVelDocumentSearchStatsEngine argStatsEngine) :
            base(argDocument, true, null, null, argStatsEngine)
        {
            // Naming runs after the stored data is applied, so the date-based name replaces any
            // name assigned while applying it.
            SetCollectionPersistencyData(argData);

            InitializeNaming();
        }

        /// <summary>
        /// Recent albums cannot be renamed.
        /// </summary>
        public override bool CanRename
        {
            // The name always comes from UpdateName, so user renaming is turned off.
            get { return false; }
        }

        /// <see cref="AlbumCollection.CanSetName"/>
        public override bool CanSetName(string argNewName)
        {
            return false;
        }

        /// <summary>
        /// Populate Collection object from an IPersistencyCollectionsData instance  
        /// </summary>
        /// <param name="argData">The data source</param>
        /// <returns>true if values were successfully populated</returns>
        public sealed override bool SetCollectionPersistencyData(IPersistencyCollectionData argData)
        {
            return base.SetCollectionPersistencyData(argData);
        }

        private void InitializeNaming()
        {
            UpdateName();
        }

        private void UpdateName()
        {
            // With no creation date, the current time is used, and the name then shows when the
            // album object was built.
            var createdDate = DateCreated.HasValue ? DateCreated.Value : DateTime.Now;

            var dateTimeFormatInfo = DateTimeFormatInfo.GetInstance(CultureInfo.CurrentCulture);

            // The culture's full date and time pattern is used, falling back to the standard "F"
            // format when no DateTimeFormatInfo is returned.
            Name = createdDate.ToString(dateTimeFormatInfo != null ? dateTimeFormatInfo.FullDateTimePattern : "F", dateTimeFormatInfo);
        }

        /// <see cref="IDisposableEx.ReleaseManagedResources"/>
        protected override void ReleaseManagedResources()
        {
            base.ReleaseManagedResources();
        }

        /// <see cref="CollectionBase.AddItem"/>
        protected override void AddItem(BriviVelImage argImage)
        {
            // A single image is wrapped in an array, with false as the second argument to
            // AddImagesCore.
            AddImagesCore(new BriviVelImage[] { argImage }, false);
        }
    }
}
