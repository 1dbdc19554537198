/*
 * Choice of no cloning, clone or heal; None is 0, the default.
 */
using ALLATO.Common;
using ALLATO.Core.Database;
using ALLATO.Framework;
using System;
namespace ALLATO.Core.LocalAdjustments {
    [Serializable]
    public enum CoreCloneMethod {
        None,
        Clone,
        Heal
    }
}
