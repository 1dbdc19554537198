using GARTARO.ResharperAnnotations;
using ALLATO.Core.ModelEntities.Persistency;
namespace ALLATO.Core.ModelEntities.Internals
{


    /// <summary>
    /// This class holds properties in the context of a Collection.
    /// </summary>
    public class ImageCollectionProperties
    {
        /// <summary>
        /// Index set by user to sort images stored inside one stack manually. 
        /// Not to mixup with  <see cref="SortBy.ManualSortAlphabetical"/> or <see cref="SortBy.ManualSortNumerical"/>
        /// which are default sorting methods set by the user and apply to whole collection.
        /// </summary>
        private long m_manualSortingIndex = -1;

        /// <summary>
        /// Defines the "is expanded"-state of the stacks which can hold variants in a collection.
        /// </summary>
        private bool m_isExpanded = false;

        /// <summary>
        /// To persist data changes, reference to logic which can persist the data
        /// </summary>
        [NotNull] private readonly IImageCollectionPropertiesPersistence m_persistence;

        /// <summary>
        /// Collection to which these data belong.
        /// </summary>
        [NotNull] private readonly ICollection m_collection;

        /// <summary>
        /// Image whose per-collection values these are. Together with the collection, it identifies
        /// the stored row in GetData.
        /// </summary>
        [NotNull] private readonly IImage m_image;


        /// <param name="argCollection">Reference to collection to which the properties apply.</param>
        /// <param name="argImage">Reference to image for which to store the properties.</param>
        /// <param name="argPersistence">Reference to object which can persist data</param>
        public ImageCollectionProperties([NotNull] ICollection argCollection, [NotNull] IImage argImage, [NotNull] IImageCollectionPropertiesPersistence argPersistence)
        {
            // Starts at the unset values -1 and false, which equal
            // ImageCollectionPropertiesData.DefaultManualSortingIndex and DefaultIsExpanded.
            // Nothing is persisted by this constructor.
            m_collection = argCollection;
            m_image = argImage;
            m_persistence = argPersistence;
        }


        /// <summary>
        /// Constructor using <see cref="ImageCollectionPropertiesData"/>.
        /// </summary>
        /// <param name="data">Data holding properties.</param>
        /// <param name="argCollection">Reference to collection to which the properties apply.</param>
        /// <param name="argImage">Reference to image for which to store the properties.</param>
        /// <param name="argPersistence">Reference to object with can persist data</param>
        public ImageCollectionProperties([NotNull] ImageCollectionPropertiesData data, [NotNull] ICollection argCollection,
                                         [NotNull] IImage argImage, [NotNull] IImageCollectionPropertiesPersistence argPersistence)
        {
            // Fields are assigned directly rather than through the properties, so loading stored
            // data never triggers a save.
            m_manualSortingIndex = data.ManualSortingIndex;
            m_isExpanded = data.IsExpanded;
            m_collection = argCollection;
            m_image = argImage;
            m_persistence = argPersistence;
        }


        public ICollection Collection
        {
            get { return m_collection; }
        }

        public IImage Image
        {
            get { return m_image; }
        }


        /// <inheritdoc cref="m_manualSortingIndex"/>
        public long ManualSortingIndex
        {
            get
            {
                return m_manualSortingIndex;
            }
            set
            {
                // Assigning the current value is a no-op, so persistence only runs on an actual
                // change.
                if (m_manualSortingIndex == value)
                {
                    return;
                }

                m_manualSortingIndex = value;
                m_persistence.SaveImageCollectionProperties(this);
            }
        }

        /// <inheritdoc cref="m_isExpanded"/>
        public bool IsExpanded
        {
            get
            {
                return m_isExpanded;
            }
            set
            {
                // Same rule as ManualSortingIndex: an unchanged value is not saved again.
                if (m_isExpanded == value)
                {
                    return;
                }

                m_isExpanded = value;
                m_persistence.SaveImageCollectionProperties(this);
            }
        }


        /// <summary>
        /// Creates a copy of the ImageCollectionProperties which shares
        /// the reference to the persistence.
        /// The copy doesn't change when the original changes after you retrieved it.
        /// </summary>
        /// <returns>A copy of the ImageCollectionProperties.</returns>
        public ImageCollectionProperties Copy()
        {
            return new ImageCollectionProperties(Collection, this.Image, m_persistence)
            {
                IsExpanded = IsExpanded,
                ManualSortingIndex = ManualSortingIndex
            };
        }

        public ImageCollectionPropertiesData GetData()
        {
            // Argument order follows the data constructor: expanded state first, then sort index,
            // then the collection and image database ids.
            return new ImageCollectionPropertiesData(IsExpanded, ManualSortingIndex, m_collection.DatabaseID, m_image.DataBaseId);
        }
    }
}
