/*
 * Exception that carries a message along with the CoreCloneMethod it was raised for, exposed
 * through MaskType.
 */
using ALLATO.Core.LocalAdjustments;

namespace ALLATO.Core.Adjustments.Entries;

internal class IncompatibleMaskTypeException : Exception
{
    public IncompatibleMaskTypeException(CoreCloneMethod argMaskType, string argString)
        : base(argString)
    {
        MaskType = argMaskType;
    }

    public CoreCloneMethod MaskType { get; }
}
