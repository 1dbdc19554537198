namespace ALLATO.Core.ModelEntities.Persistency
{
    using System;
    using System.Collections.Generic;
    using ALLATO.Core.Interfaces;
    using ALLATO.Framework;
    using ALLATO.ModelEntities;
    using ALLATO.Core.UndoSupport;

    /// <summary>
    /// Variant as seen by the database layer, with ids for its row and its layers.
    /// </summary>
    public interface IPersistencyVariant : IVariant,
        ICoreVariant, IDisposableEx
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the database id.
        /// </summary>
        /// <value>
        /// The database id.
        /// </value>
        long DatabaseId { get; set; }

        /// <summary>
        /// Gets or sets the adjustments layer data base ID.
        /// </summary>
        /// <value>
        /// The adjustments layer data base ID.
        /// </value>
        long AdjustmentsLayerDataBaseID { get; set; }

        /// <summary>
        /// Gets or sets the combined layer data base ID.
        /// </summary>
        /// <value>
        /// The combined layer data base ID.
        /// </value>
        long CombinedLayerDataBaseID { get; set; }

        /// <summary>
        /// Gets or sets the default layer database ID.
        /// </summary>
        /// <value>
        /// The default layer database ID.
        /// </value>
        long DefaultLayerDatabaseID { get; set; }

        /// <summary>
        /// Ids of all layer rows of this variant.
        /// </summary>
        IEnumerable<long> LayersDatabaseIds { get; }

        /// <summary>
        /// Raised when DatabaseId changes, so that keyed caches can be updated.
        /// </summary>
        event EventHandler DatabaseIdChanged;

        #endregion

        #region Public Methods

        /// <summary>
        /// Marks the variant as stored after its row is written.
        /// </summary>
        void SetVariantIsPersistedToDb();

        #endregion
    }
}
