/*
 * Holds a list of affected image values and a deletion delegate. TotalAmountOfImages reports the
 * list's count, and Execute passes that same list to the delegate.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ALLATO.Core.ModelEntities
{
    public class ImageDeletionExecutor
    {
        private readonly Action<List<long>> m_deleteImages;
        private readonly List<long> m_affectedImages;

        internal ImageDeletionExecutor(List<long> argAffectedImages, Action<List<long>> argDeleteImages)
        {
            m_deleteImages = argDeleteImages;
            // The list is stored as given, not copied.
            m_affectedImages = argAffectedImages;
        }

        public long TotalAmountOfImages => m_affectedImages.Count();

        public void Execute()
        {
            m_deleteImages(m_affectedImages);
        }
    }
}
