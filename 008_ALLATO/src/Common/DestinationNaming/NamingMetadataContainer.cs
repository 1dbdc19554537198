/*
 * Holds one value per key for naming. The three-argument Add calls its callback only when the key
 * is in the used set, so values for unused keys are never computed. Get returns default(T2) for a
 * missing key.
 */
using System.Collections.Generic;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Common.DestinationNaming
{
    public class NamingMetadataContainer<T1, T2>
    {
        readonly Dictionary<T1, T2> m_metadata = new Dictionary<T1, T2>();

        public void Add(T1 argNameTokenType, [NotNull] HashSet<T1> argUsedTokens, System.Func<T2> argValue)
        {
            if (argUsedTokens.Contains(argNameTokenType))
            {
                m_metadata[argNameTokenType] = argValue();
            }
        }

        public void Add(T1 argNameTokenType, T2 argValue)
        {
            m_metadata[argNameTokenType] = argValue;
        }


        public T2 Get(T1 argNameTokenType)
        {
            T2 result;
            m_metadata.TryGetValue(argNameTokenType, out result);
            return result;
        }
    }
}
