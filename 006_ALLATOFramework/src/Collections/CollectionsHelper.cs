/*
 * Tells whether an object can be cast to T: true for an instance of T, and for null only when T is
 * not a value type, so null with T=int gives false.
 */
using GARTARO.ResharperAnnotations;

namespace ALLATO.Framework.Collections
{
    static class CollectionsHelper
    {
        public static bool CanItemBeSafelyCasted<T>(object item)
        {
            if (!(item is T))
            {
                if (typeof (T).IsValueType)
                {
                    return false;
                }
                if (item != null)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
