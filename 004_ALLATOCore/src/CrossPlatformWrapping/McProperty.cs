/*
 * Defines the adapter that connects one string key of a McLayerBase to one or more native enum
 * keys of an IMcDictionary. Reading and writing are abstract. The base class treats a property as
 * set when all of its native keys are set, and resets it by unsetting each one.
 * McPropertyGenericBase implements reading and writing with a pair of delegates bound to the first
 * native key, casting written values to T.
 */
using System.Collections.Generic;
using System.Linq;
using GARTARO.ModelCoreWrapper;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.CrossPlatformWrapping
{
    /// <summary>
    /// Every call receives both the native layer and the layer's managed dictionary; the base
    /// members here use only the native layer.
    /// </summary>
    public abstract class McProperty
    {
        /// <summary>
        /// The single-key constructor always fills exactly one entry, while the array constructor
        /// keeps the caller's array as given.
        /// </summary>
        protected readonly int[] m_propertyEnumNames;

        protected McProperty([NotNull] int[] argPropertyEnumNames)
        {
            m_propertyEnumNames = argPropertyEnumNames;
        }

        protected McProperty(int argPropertyEnumName)
        {
            m_propertyEnumNames = new int[1];
            m_propertyEnumNames[0] = argPropertyEnumName;
        }

        /// <summary>
        /// The first native key. McPropertyGenericBase reads and writes through this key only, even
        /// if more keys are listed.
        /// </summary>
        public int PropertyEnumName => m_propertyEnumNames[0];

        public int[] PropertyEnumNames => m_propertyEnumNames;

        public abstract bool TryGetValue([NotNull] IMcDictionary argMcLayer, [NotNull] Dictionary<string, object> argNotCrossPlatformLayer, out object argObj);

        public abstract void SetValue([NotNull] IMcDictionary argMcLayer, [NotNull] Dictionary<string, object> argNotCrossPlatformLayer, object argValue);

        public virtual bool IsPropertySet([NotNull] IMcDictionary argMcLayer, [NotNull] Dictionary<string, object> argNotCrossPlatformLayer )
        {
            // All listed keys must be set. For keys {1, 2} with only 1 set, the property counts as
            // unset. For an empty array, All returns true.
            return m_propertyEnumNames.All(argMcLayer.IsPropertySet);
        }

        public virtual void ResetProperty([NotNull] IMcDictionary argMcLayer, [NotNull] Dictionary<string, object> argNotCrossPlatformLayer)
        {
            foreach (int enumName in m_propertyEnumNames)
            {
                // Each listed native key is unset in turn; the managed dictionary is left
                // untouched.
                argMcLayer.UnSet(enumName);
            }
        }
    }

    /// <summary>
    /// Adapts one native key of type T through caller-supplied delegates, so a single class covers
    /// each typed accessor pair on the layer.
    /// </summary>
    internal class McPropertyGenericBase<T> : McProperty
    {
        [NotNull] private readonly TryGetDelegate<T> m_getFunc;
        [NotNull] private readonly SetDelegate<T> m_setFunc;

        public McPropertyGenericBase(int argPropertyEnumName, [NotNull] TryGetDelegate<T> argGetFunc, [NotNull] SetDelegate<T> argSetFunc ) : base(argPropertyEnumName)
        {
            m_getFunc = argGetFunc;
            m_setFunc = argSetFunc;
        }

        public override bool TryGetValue(IMcDictionary argMcLayer, Dictionary<string, object> argNotCrossPlatformLayer, out object argValue)
        {
            // The get delegate is called with the first native key; its bool result becomes the
            // success flag.
            if( m_getFunc(argMcLayer, PropertyEnumName, out var val) )
            {
                argValue = val;
                return true;
            }

            // A boxed default value, for example 0f for float, is returned alongside false;
            // McLayerBase discards it when the read fails.
            argValue = default(T);
            return false;
        }

        public override void SetValue(IMcDictionary argMcLayer, Dictionary<string, object> argNotCrossPlatformLayer, object argValue)
        {
            // The cast to T throws if the value is not a T, and for a value-type T a null value
            // also throws; the exception propagates out of the write batch.
            m_setFunc(argMcLayer, PropertyEnumName, (T)argValue);
        }
    }
}
