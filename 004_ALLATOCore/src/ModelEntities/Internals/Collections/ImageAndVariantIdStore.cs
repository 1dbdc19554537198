using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using ALLATO.Core.ModelEntities.Persistency;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.ModelEntities.Internals.Collections
{
    /// <summary>
    /// Counts membership from two sources: saved items known only by database id, and in-memory
    /// objects. An item should be in only one of them, so each count is the sum of both sets.
    /// </summary>
    internal sealed class ImageAndVariantIdStore
    {
        // Don't use images id for non-persisted images. 
        // That id is meant to be changed when the image gets saved in database.
        [NotNull]
        private readonly ConcurrentDictionary<ImageId, byte> m_imageIds;

        // Image id are given for non-persistent items, otherwise they are more efficient in the database.
        [NotNull]
        private readonly ConcurrentDictionary<IInternalImage, byte> m_images;

        // Variant ids are given for non-persisted items, when they are persisted they should be changed and used to be more efficient.
        [NotNull]
        private readonly ConcurrentDictionary<VariantId, byte> m_variantIds;

        // Variant ids are given for non-persisted items, when they are persisted they should be changed and used to be more efficient.
        [NotNull]
        private readonly ConcurrentDictionary<IVariant, byte> m_variants;

        public ImageAndVariantIdStore()
            : this(new HashSet<ImageId>(), new HashSet<VariantId>())
        {
        }

        public ImageAndVariantIdStore([NotNull] HashSet<ImageId> argImageIds, [NotNull] HashSet<VariantId> argVariantIds)
        {
            // Dictionaries with a dummy byte value stand in for concurrent sets; the value is
            // never read.
            m_imageIds = new ConcurrentDictionary<ImageId, byte>(argImageIds.Select(id => new KeyValuePair<ImageId, byte>(id, 0)));
            m_images = new ConcurrentDictionary<IInternalImage, byte>();
            m_variantIds = new ConcurrentDictionary<VariantId, byte>(argVariantIds.Select(id => new KeyValuePair<VariantId, byte>(id, 0)));
            m_variants = new ConcurrentDictionary<IVariant, byte>();
        }

        /// <summary>
        /// Example: 3 ids loaded from the database plus 2 unsaved images added in memory gives an
        /// ImageCount of 5.
        /// </summary>
        public long ImageCount => m_imageIds.Count + m_images.Count;

        public long VariantCount => m_variantIds.Count + m_variants.Count;

        /// <summary>
        /// Adds the image.
        /// If PersistencyID is set to -1 and <paramref name="argImage"/> is not contained in the collection the <see cref="ImageCount"/> property will increase by one.
        /// If PersistencyID is set to -1 and <paramref name="argImage"/> is contained in the collection the <see cref="ImageCount"/> property will be unchanged.
        /// If PersistencyID is different from -1 the <see cref="ImageCount"/> property will stay the same.
        /// </summary>
        /// <param name="argImage">The arg image.</param>
        /// <returns>returns true if argImage or its database id was contained already in the collection.</returns>
        public bool AddImage([NotNull] IInternalImage argImage)
        {
            // True when the object was already present. The id removal below also sets it, so a
            // saved image moving from id to object form reports as already contained and the count
            // stays the same.
            bool ret = !m_images.TryAdd(argImage, 0);
            // Remove to avoid duplicates.
            if (argImage.DataBaseId != -1)
            {
                // -1 marks an image not yet saved; only a real id can have an entry in the id set.
                ret |= RemoveImageId(argImage.DataBaseId);
            }
            return ret;
        }

        /// <summary>
        /// Removes the image.
        /// If <paramref name="argImage"/> was contained in the collection the <see cref="ImageCount"/> property will decrease by one.
        /// If <paramref name="argImage"/> was not contained in the collection the <see cref="ImageCount"/> property will stay the same.
        /// </summary>
        /// <param name="argImage">The arg image.</param>
        /// <returns>returns true if argImage was contained already in the collection.</returns>
        public bool RemoveImage([NotNull] IInternalImage argImage)
        {
            bool ret = m_images.TryRemove(argImage, out _);
            if (argImage.DataBaseId != -1)
            {
                ret |= RemoveImageId(argImage.DataBaseId);
            }
            return ret;
        }

        /// <summary>
        /// Removes the image id if already exists.
        /// If <paramref name="argImageDataBaseId"/> was contained in the collection the <see cref="ImageCount"/> property will decrease by one.
        /// If <paramref name="argImageDataBaseId"/> was not contained in the collection the <see cref="ImageCount"/> property will stay the same.
        /// </summary>
        /// <param name="argImageDataBaseId">Datababase id of the image to remove.</param>
        /// <returns>returns true if the <paramref name="argImageDataBaseId"/> was contained already in the collection.</returns>
        private bool RemoveImageId(long argImageDataBaseId)
        {
            // Image id is saved.
            return m_imageIds.TryRemove(new ImageId(argImageDataBaseId), out _);
        }

        public bool ContainsImage([NotNull] IInternalImage argImage)
        {
            // For an unsaved image this looks up id -1, which is only found if -1 was passed in
            // the initial id set.
            return m_images.ContainsKey(argImage) || m_imageIds.ContainsKey(new ImageId(argImage.DataBaseId));
        }

        /// <summary>
        /// Adds the variant if not already exists.
        /// If PersistencyID is set to -1 and <paramref name="argVariant"/> is not contained in the collection the <see cref="VariantCount"/> property will increase by one.
        /// If PersistencyID is set to -1 and <paramref name="argVariant"/> is contained in the collection the <see cref="VariantCount"/> property will be unchanged.
        /// If PersistencyID is different from -1 the <see cref="VariantCount"/> property will stay the same.
        /// </summary>
        /// <param name="argVariant">The arg variant.</param>
        /// <returns>returns true if argVariant or its persistent id was contained already in the collection.</returns>
        public bool AddVariant([NotNull] IVariant argVariant)
        {
            // Same rules as AddImage: the object is kept and any matching saved id is dropped, so
            // the variant is counted once.
            bool ret = !m_variants.TryAdd(argVariant, 0);
            if (argVariant.PersistentId != -1)
            {
                ret |= RemoveVariantId(argVariant.PersistentId);
            }
            return ret;
        }

        /// <summary>
        /// Removes the variant.
        /// If <paramref name="argVariant"/> was contained in the collection the <see cref="VariantCount"/> property will decrease by one.
        /// If <paramref name="argVariant"/> was not contained in the collection the <see cref="VariantCount"/> property will stay the same.
        /// </summary>
        /// <param name="argVariant">The arg variant.</param>
        /// <returns>returns true if argVariant was contained already in the collection.</returns>
        public bool RemoveVariant([NotNull] IVariant argVariant)
        {
            bool ret = m_variants.TryRemove(argVariant, out _);
            if (argVariant.PersistentId != -1)
            {
                ret |= RemoveVariantId(argVariant.PersistentId);
            }
            return ret;
        }

        /// <summary>
        /// Removes the variant id if already exists.
        /// If <paramref name="argVariantDataBaseId"/> was contained in the collection the <see cref="VariantCount"/> property will decrease by one.
        /// If <paramref name="argVariantDataBaseId"/> was not contained in the collection the <see cref="VariantCount"/> property will stay the same.
        /// </summary>
        /// <param name="argVariantDataBaseId">.</param>
        /// <returns>returns true if the <paramref name="argVariantDataBaseId"/> was contained already in the collection.</returns>
        private bool RemoveVariantId(long argVariantDataBaseId)
        {
            // Variant id is saved.
            return m_variantIds.TryRemove(new VariantId(argVariantDataBaseId), out _);
        }

        /// <summary>
        /// Copies only the saved ids from the other store; its in-memory images and variants are
        /// not merged. An id already held here as an object can then be counted twice.
        /// </summary>
        public void UnionIdsWith([NotNull] ImageAndVariantIdStore argMergeFrom)
        {
            ICollection<ImageId> thisImageIds = argMergeFrom.m_imageIds.Keys;
            ICollection<VariantId> thisVariantIds = argMergeFrom.m_variantIds.Keys;
            foreach (ImageId imgId in thisImageIds)
            {
                m_imageIds.TryAdd(imgId, 0);
            }
            foreach (VariantId varId in thisVariantIds)
            {
                m_variantIds.TryAdd(varId, 0);
            }
        }
    }
}
