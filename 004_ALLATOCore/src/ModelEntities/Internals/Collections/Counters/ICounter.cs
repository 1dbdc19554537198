namespace ALLATO.Core.ModelEntities.Internals.Collections.Counters
{
    /// <summary>
    /// Internal counter interface.
    /// </summary>
    internal interface ICounter
    {
        /// <summary>
        /// Gets the total number of items.
        /// </summary>
        /// <value>The total number of items.</value>
        long TotalNumber { get; }

        /// <summary>
        /// Sets the predicted total number of items.
        /// </summary>
        /// <param name="argPredictedCount">The predicted count.</param>
        bool SetPredictedTotalNumber(long argPredictedCount);

        /// <summary>
        /// Increments the predicted number of items.
        /// </summary>
        void IncrementPredictedNumber();

       /// <summary>
        /// Decrements the predicted number of items.
        /// </summary>
        void DecrementPredictedNumber();

        /// <summary>
        /// Removes one item from total number count.
        /// </summary>
        void RemoveItem();


        /// <summary>
        /// Adds one item to total number count.
        /// </summary>
        /// <param name="argFromPersistence">True if data added from persistence</param>
        void AddItem(bool argFromPersistence);
    }
}
