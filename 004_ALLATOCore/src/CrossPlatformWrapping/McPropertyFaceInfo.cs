/*
 * Declares a face-info property keyed by an integer id, giving the base class lambdas that read it
 * with TryGetFaceInfo and write it with SetFaceInfo.
 */
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.CrossPlatformWrapping
{
    class McPropertyFaceInfo : McPropertyGenericBase<McFaceInfo>
    {
        public McPropertyFaceInfo(int argPropertyEnumName) :
            base(argPropertyEnumName,
                (IMcDictionary l, int e, out McFaceInfo r) => l.TryGetFaceInfo(e, out r),
                (IMcDictionary l, int e, McFaceInfo v) => l.SetFaceInfo(e, v))
        {
        }
    }
}
