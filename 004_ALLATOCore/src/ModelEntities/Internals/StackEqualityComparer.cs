using System.Collections.Generic;
using System.Linq;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.ModelEntities.Internals
{
    /// <summary>
    /// Compares two stacks to check if they are the reference to the same image.
    /// </summary>
    internal class StackEqualityComparer : IEqualityComparer<IImagesStack>
    {
        private static readonly ImagePathEqualityComparer s_imagePathEqualityComparer = new ImagePathEqualityComparer();

        public bool Equals([CanBeNull] IImagesStack argStack1, [CanBeNull] IImagesStack argStack2)
        {
            if (argStack1 == null || argStack2 == null)
            {
                // Two nulls are equal; one null is not.
                return argStack2 == argStack1;
            }

            // If they are not the same type, they can't be identical
            if (argStack1.GetType() != argStack2.GetType()) 
                return false;

            // Get the first image from each of the stacks to compare.
            // NOTE: A badly written implementation that adds a new stack with the same variants directly to
            // a collection wouldn't be able to find these equal stacks.
            var image1 = argStack1.Image;
            var image2 = argStack2.Image;
            
            if (image1 == null && image2 == null)
            {
                // Happens if an identical single stack with no variant exists.
                // Then only reference equals can be true.
                return argStack1 == argStack2;
            }
            
            // If they initially don't have an image, but the stack still exist, they can't be identical
            if (image1 == null || image2 == null)
                return false;

            // Compare the images of the two stacks just like the ImageEqualityComparer does
            return s_imagePathEqualityComparer.Equals((image1 as BriviVelImage), (image2 as BriviVelImage));
        }

        public int GetHashCode(IImagesStack argStack)
        {
            // The hash of the stack's one image; an empty stack hashes to 0.
            return argStack.Image?.GetHashCode() ?? 0;
        }
    }
}
