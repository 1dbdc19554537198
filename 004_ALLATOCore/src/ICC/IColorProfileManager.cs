/*
 * Makes a library color profile local and assigns it to a variant.
 */
using ALLATO.Common.ColorProfiles;

namespace ALLATO.Core.ICC;

public interface IColorProfileManager
{
    void MakeLocalAndAssign(ColorProfileInLibrary argProfile, ICoreVariant argTarget);
}
