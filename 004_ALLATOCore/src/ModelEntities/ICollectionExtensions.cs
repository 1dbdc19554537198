/*
 * Lazily lists a collection and all its descendants, each parent before its children.
 */
using System.Collections.Generic;
using System.Linq;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.ModelEntities
{
    public static class ICollectionExtensions
    {
        public static IEnumerable<ICollection> GetAllCollectionsWithChildrenRecursive([NotNull] this ICollection argSeed)
        {
            // Each node's Collections must be non-null, because SelectMany throws on a null
            // source.
            return new[] {argSeed}.Concat(argSeed.Collections.SelectMany(GetAllCollectionsWithChildrenRecursive));
        }
    }
}
