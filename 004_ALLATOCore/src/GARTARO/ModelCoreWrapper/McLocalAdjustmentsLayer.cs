using System.Drawing;
using System.Linq;

namespace GARTARO.ModelCoreWrapper
{
    /// <summary>
    /// Groups of values of a local adjustment layer that can be cleared at once.
    /// </summary>
    public enum MC_LOCALADJUSTMENTSLAYER_FIELD
    {
        /// <summary>
        /// Every point on the image (such as the layer's select point) other than the mask's, whose
        /// geometry the mask keeps; curves are values, not points on the image, and stay.
        /// </summary>
        MC_LOCALADJUSTMENTSLAYER_POINT_VALUES_EXECPT_MASK
    }

    /// <summary>
    /// The model dictionary of a local adjustment layer: its adjustments, mask id and brush settings
    /// by <see cref="McPropertyEnum"/> id.
    /// </summary>
    public class McLocalAdjustmentsLayer : McDictionary
    {
        public McLocalAdjustmentsLayer()
        {
        }

        public McLocalAdjustmentsLayer(McLocalAdjustmentsLayer argSource)
            : base(argSource)
        {
        }

        public McLocalAdjustmentsLayer DeepCopy()
        {
            return new McLocalAdjustmentsLayer(this);
        }

        /// <summary>
        /// Unsets the values of the given group. The mask is kept as its id (a Guid), so no point
        /// value of the layer belongs to it.
        /// </summary>
        public void UnSet(MC_LOCALADJUSTMENTSLAYER_FIELD argField)
        {
            if (argField != MC_LOCALADJUSTMENTSLAYER_FIELD.MC_LOCALADJUSTMENTSLAYER_POINT_VALUES_EXECPT_MASK)
                return;

            var pointIds = GetSetValues().Where(x => x.Value is PointF || x.Value is ImmutablePoint)
                                         .Select(x => x.Key)
                                         .ToList();
            foreach (int id in pointIds)
            {
                UnSet(id);
            }
        }
    }
}
