/*
 * Contract for applying a style to a variant and for overriding variant defaults in a property
 * set.
 */
using ALLATO.Core;

namespace ALLATO.Core.Import
{
    public interface IImportStyleSetter
    {
        void SetStyle(IStyle argStyle, IVariant argVariant);
        void OverrideVariantDefaults(ICoreVariant argV, IPropertySet argTarget);
    }
}
