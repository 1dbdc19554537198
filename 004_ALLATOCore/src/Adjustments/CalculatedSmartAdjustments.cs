/*
 * Immutable result of a smart adjustments calculation that records whether a tool or a style
 * produced it; the private constructor allows creation only through the two factories.
 */
using System;

using ALLATO.ModelEntities;

namespace ALLATO.Core.Adjustments
{
    public class CalculatedSmartAdjustments
    {
        public Guid StyleId { get; }
        public SmartAdjustmentsMethod Method { get; }
        public IPropertySet Values { get; }

        /// <summary>
        /// Tool results use Guid.Empty, so StyleId is meaningful only when Method is SmartStyle.
        /// </summary>
        public static CalculatedSmartAdjustments CreateForTool(IPropertySet argCalculatedSmartAdjustments) =>
            new CalculatedSmartAdjustments(Guid.Empty, SmartAdjustmentsMethod.SmartAdjustmentsTool, argCalculatedSmartAdjustments);

        public static CalculatedSmartAdjustments CreateForStyle(IPropertySet argCalculatedSmartAdjustments, Guid argStyleId) =>
            new CalculatedSmartAdjustments(argStyleId, SmartAdjustmentsMethod.SmartStyle, argCalculatedSmartAdjustments);

        private CalculatedSmartAdjustments(Guid argStyleId, SmartAdjustmentsMethod argMethod, IPropertySet argCalculatedSmartAdjustments)
        {
            StyleId = argStyleId;
            Method = argMethod;
            Values = argCalculatedSmartAdjustments;
        }
    }
}
