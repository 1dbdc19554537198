/*
 * Kind of local layer: Adjustment is 0 and the default, and Repair is 1.
 */
using ALLATO.Common;
using ALLATO.Core.Database;
using ALLATO.Framework;
namespace ALLATO.Core.LocalAdjustments.Wrapper.Types {
    public enum CoreLayerMode {
        Adjustment,
        Repair
    }
}
