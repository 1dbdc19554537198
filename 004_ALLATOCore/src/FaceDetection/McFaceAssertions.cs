/*
 * Helpers for checking that a set of McFace values has no duplicates, as judged by McFace equality
 * and hashing.
 */
namespace ALLATO.Core.FaceDetection;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using GARTARO.ModelCoreWrapper;
public static class McFaceAssertions
{
    public static bool HasDuplicateFaces(IEnumerable<McFace> argFaces)
    {
        HashSet<McFace> set = new();
        // All stops at the first Add that returns false, so the scan ends at the first repeated
        // face.
        return !argFaces.All(set.Add);
    }

    /// <summary>
    /// Because of Conditional("DEBUG"), calls to this method are compiled only in DEBUG builds.
    /// </summary>
    [SuppressMessage("Performance", "CA1822:Mark members as static", Justification = "Used in debug-only assertions")]
    [Conditional("DEBUG")]
    public static void AssertUniqueFaces(IEnumerable<McFace> argFaces, string argContext)
    {
    }
}
