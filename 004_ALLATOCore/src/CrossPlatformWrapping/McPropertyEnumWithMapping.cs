/*
 * Converts an enum property between the native dictionary's enum type and a second enum type,
 * through a bidirectional mapping. Injected delegates do the actual get and set by
 * PropertyEnumName. A missing native value reads as false with null. A mapped value reads as true
 * with the mapped enum. An unmapped value is logged and still reads as true, with
 * default(TCoEnum). On write, an unmapped value is logged and nothing is stored.
 */
using System;
using System.Collections.Generic;
using ALLATO.Framework;
using ALLATO.Framework.Collections;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.CrossPlatformWrapping {
    internal class McPropertyEnumWithMapping<TMcEnum, TCoEnum> : McProperty where TMcEnum : struct {
        private readonly Func<IMcDictionary, int, TMcEnum?> m_getFunc;
        private readonly Action<IMcDictionary, int, TMcEnum> m_setFunc;
        private readonly BidirectionalDictionary<TMcEnum, TCoEnum> m_enumMapping;

        public McPropertyEnumWithMapping(int argPropertyEnumName, Func<IMcDictionary, int, TMcEnum?> argGetFunc, Action<IMcDictionary, int, TMcEnum> argSetFunc,
            BidirectionalDictionary<TMcEnum, TCoEnum> argEnumMapping)
            : base(argPropertyEnumName)
        {
            m_getFunc = argGetFunc;
            m_setFunc = argSetFunc;
            m_enumMapping = argEnumMapping;
        }

        public override bool TryGetValue(IMcDictionary argMcLayer, Dictionary<string, object> argNotCrossPlatformLayer, out object argValue)
        {
            // The getter returns null when the dictionary holds no value for this property.
            var v = m_getFunc(argMcLayer, PropertyEnumName);
            if (!v.HasValue)
            {
                argValue = null;
                return false;
            }

            TCoEnum enumValue;
            if (m_enumMapping.TryGetByKey(v.Value, out enumValue))
            {
                argValue = enumValue;
                return true;
            }

            // The caller still gets true, so an unknown native entry looks like a present value
            // equal to the default of TCoEnum.
            Log.LogLineAndDebugFail("Error: unknown enum entry in McPropertyEnumWithMapping GetValue");
            argValue = default(TCoEnum);
            return true;
        }

        public override void SetValue(IMcDictionary argMcLayer, Dictionary<string, object> argNotCrossPlatformLayer, object argValue)
        {
            TMcEnum enumValue;
            // argValue must be a TCoEnum; the cast throws for any other type.
            if (m_enumMapping.TryGetByValue((TCoEnum) argValue, out enumValue))
            {
                m_setFunc(argMcLayer, PropertyEnumName, enumValue);
            }
            else
            {
                Log.LogLineAndDebugFail("Error: unknown enum entry in McPropertyEnumWithMapping SetValue");
            }
        }
    }
}
