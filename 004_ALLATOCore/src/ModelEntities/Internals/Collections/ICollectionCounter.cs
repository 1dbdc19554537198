namespace ALLATO.Core.ModelEntities.Internals.Collections
{
    /// <summary>
    /// Internal access to the collection counter object required for counting the items
    /// in a certain collection.
    /// </summary>
    internal interface ICollectionCounter
    {
        /// <summary>
        /// Gets the total number of images.
        /// </summary>
        /// <value>The total number of images.</value>
        long TotalNumberOfImages { get; }
        /// <summary>
        /// Gets the total number of variants.
        /// </summary>
        /// <value>The total number of variants.</value>
        long TotalNumberOfVariants { get; }

        /// <summary>
        /// Sets the predicted total number of images.
        /// </summary>
        /// <param name="argNumber">The number.</param>
        bool SetPredictedTotalNumberOfImages(long argNumber);


        /// <summary>
        /// Sets the predicted total number of variants.
        /// </summary>
        /// <param name="argNumber">The number.</param>
        bool SetPredictedTotalNumberOfVariants(long argNumber);

        /// <summary>
        /// Increments the predicted total number of images.
        /// </summary>
        void IncrementPredictedTotalNumberOfImages();

        /// <summary>
        /// Increment the predicted total number of variants.
        /// </summary>
        void IncrementPredictedTotalNumberOfVariants();

        /// <summary>
        /// Decrements the predicted total number of images.
        /// </summary>
        void DecrementPredictedTotalNumberOfImages();

        /// <summary>
        /// Decrements the predicted total number of variants.
        /// </summary>
        void DecrementPredictedTotalNumberOfVariants();


        /// <summary>
        /// Adds the given image.
        /// </summary>
        /// <param name="argImage">The image.</param>
        /// <param name="argFromPersistence">Notifies that we are counting the image that was added from persistence layer.</param>
        void AddItem(IInternalImage argImage, bool argFromPersistence);

        /// <summary>
        /// Adds the given variant.
        /// </summary>
        /// <param name="argVariant">The variant.</param>
        /// <param name="argFromPersistence">Notifies that we are counting the variant that was added from persistence layer.</param>
        void AddItem(IVariant argVariant, bool argFromPersistence);


        /// <summary>
        /// Removes the given image.
        /// </summary>
        /// <param name="argImage">The image.</param>
        void RemoveItem(IInternalImage argImage);


        /// <summary>
        /// Removes the given variant.
        /// </summary>
        /// <param name="argVariant">The variant.</param>
        void RemoveItem(IVariant argVariant);
    }
}
