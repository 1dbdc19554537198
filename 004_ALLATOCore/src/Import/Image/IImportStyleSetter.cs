/*
 * Applies a style to a variant during import, and overrides a core variant's defaults in a
 * property set.
 */
using System.Runtime.CompilerServices;
using ALLATO.Core.StylesSupport;
using ALLATO.ModelEntities;

namespace ALLATO.Core.Import.Image;

public interface IImportStyleSetter : IProxyDelayedStyleSetter
{
    void SetStyle(IStyle argStyle, IVariant argVariant);
    void OverrideVariantDefaults(ICoreVariant argV, IPropertySet argTarget);
    
}
