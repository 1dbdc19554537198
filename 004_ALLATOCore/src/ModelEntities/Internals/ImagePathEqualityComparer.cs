namespace ALLATO.Core.ModelEntities.Internals
{
    using System.Collections.Generic;
using GARTARO.ResharperAnnotations;


    /// <summary>
    /// EqualityComparer to compare images based on their paths, ignoring everything else
    /// </summary>
    internal class ImagePathEqualityComparer : IEqualityComparer<BriviVelImage>
    {

        #region IEqualityComparer Implementation

        /// <summary>
        /// IEqualityComparer.Equals implementation
        /// </summary>
        /// <param name="argImage1">Image to compare with <paramref name="argImage2"/></param>
        /// <param name="argImage2">Image to compare with <paramref name="argImage1"/></param>
        /// <returns>True if paths are equal, false if not.</returns>
        public bool Equals([CanBeNull] BriviVelImage argImage1, [CanBeNull] BriviVelImage argImage2)
        {
            // The same instance, or both null, counts as equal without reading any hash.
            if (ReferenceEquals(argImage1, argImage2))
            {
                return true;
            }

            // Exactly one null side is never equal to the other.
            if (argImage1 == null || argImage2 == null)
            {
                return false;
            }

            return ComparePaths(argImage1, argImage2);
        }


        /// <summary>
        /// IEqualityComparer.GetHashCode implementation
        /// </summary>
        /// <param name="argImage">Image for which hash code should get returned/calculated</param>
        /// <returns>A hash code which is the same for equal objects/paths.</returns>
        public int GetHashCode(BriviVelImage argImage)
        {
            return base.GetHashCode() ^ argImage.AbsoluteFileSystemPathHash;
        }

        #endregion IEqualityComparer Implementation


        private static bool ComparePaths([NotNull] BriviVelImage argImage1, [NotNull] BriviVelImage argImage2)
        {
            // The cheap integer hash rejects most unequal paths first. The secure hash is compared
            // only when it matches, so two different paths that collide on the integer hash still
            // compare unequal.
            if (argImage1.AbsoluteFileSystemPathHash != argImage2.AbsoluteFileSystemPathHash)
            {
                return false;
            }

            //Safety net
            return argImage1.AbsoluteFileSystemPathSecureHash == argImage2.AbsoluteFileSystemPathSecureHash;
        }
    }
}
