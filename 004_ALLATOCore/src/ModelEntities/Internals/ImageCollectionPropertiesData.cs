namespace ALLATO.Core.ModelEntities.Internals
{
    using System;


    /// <summary>
    /// Basic data set holding collection properties. <seealso cref="ImageCollectionProperties" />.
    /// </summary>
    public class ImageCollectionPropertiesData
    {
        /// <summary>
        /// These defaults equal the unset values of ImageCollectionProperties and
        /// Stack.ManualSortUnsetIndex. HasDefaultValues relies on that to recognise an untouched
        /// entry.
        /// </summary>
        public const int DefaultManualSortingIndex = -1;
        public const bool DefaultIsExpanded = false;

        /// <summary>
        /// Use default values when no other data entry for image and collection is found.
        /// </summary>
        public ImageCollectionPropertiesData(long argCollectionId, long argImageId)
        {
            ManualSortingIndex = DefaultManualSortingIndex;
            IsExpanded = DefaultIsExpanded;
            CollectionId = argCollectionId;
            ImageId = argImageId;
        }


        /// <summary>
        /// Use this method to retrieve actual data from a data entry in database.
        /// </summary>
        public ImageCollectionPropertiesData(bool argIsExpanded, long argManualSortingIndex, long argCollectionId, long argImageId)
        {
            ManualSortingIndex = argManualSortingIndex;
            IsExpanded = argIsExpanded;
            CollectionId = argCollectionId;
            ImageId = argImageId;
        }


        /// <summary>
        /// Image Id which refers to a row in the images database table.
        /// Needed to query data from a collections properties stored in the document.
        /// </summary>
        public long ImageId { get; }

        /// <summary>
        /// Collection Id which refers to a row in the collections database table.
        /// Needed to query data from a collections properties stored in the document.
        /// </summary>
        public long CollectionId { get; }

        /// <inheritdoc cref="ImageCollectionProperties.ManualSortingIndex" />
        public long ManualSortingIndex { get; }

        /// <inheritdoc cref="ImageCollectionProperties.IsExpanded" />
        public bool IsExpanded { get; }


        /// <summary>
        /// Test if image stack and collection have default values for this collection.
        /// </summary>
        /// <returns>true, if image stack and collection have default values for this collection</returns>
        public bool HasDefaultValues()
        {
            // Only the two stored values count and the ids are ignored. Example: index -1 and not
            // expanded gives true for any image and collection, while index 0 gives false.
            return ManualSortingIndex == DefaultManualSortingIndex && IsExpanded == DefaultIsExpanded;
        }


        public override bool Equals(object obj)
        {
            if (obj is ImageCollectionPropertiesData)
            {
                // Value equality over both ids, sort index and expanded state, delegated to the ==
                // operator.
                return this == (ImageCollectionPropertiesData)obj;
            }

            return false;
        }

        public override int GetHashCode()
        {
            // Hashes the same four fields that == compares, so equal instances hash alike.
            return new Tuple<long, long, long, bool>(ImageId, CollectionId, ManualSortingIndex, IsExpanded).GetHashCode();
        }

        public static bool operator ==(ImageCollectionPropertiesData x, ImageCollectionPropertiesData y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
            {
                return false;
            }

            return (x.ImageId == y.ImageId &&
                    x.CollectionId == y.CollectionId &&
                    x.IsExpanded == y.IsExpanded &&
                    x.ManualSortingIndex == y.ManualSortingIndex);
        }

        public static bool operator !=(ImageCollectionPropertiesData x, ImageCollectionPropertiesData y)
        {
            return !(x == y);
        }
    }
}
