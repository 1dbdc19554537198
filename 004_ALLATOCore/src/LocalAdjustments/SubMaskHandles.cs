/*
 * Splits a mask into a main part and an optional luma part, keeps each part's composition
 * settings, and rebuilds a composite from the parts. Instances come only from
 * ExtractSubMaskHandles; callers may then replace MainMask or LumaMask and call
 * CombineSubMasksToMask. Before the build, the saved parameters are reapplied to parts whose
 * handle was replaced, or to both parts when the source was not composite but a luma part has been
 * assigned since.
 */
using System.Linq;
using ImgCore;
using ALLATO.Framework;
using ALLATO.Framework.Collections;

namespace ALLATO.Core.LocalAdjustments;

public class SubMaskHandles
{
    public LocalAdjustmentsMaskHandle LumaMask;
    public LocalAdjustmentsMaskHandle MainMask;
    
    private static readonly IC_MaskCompositionParameters s_defaultCompositionParameters = new IC_MaskCompositionParameters()
    {
        BlendMode = IC_CompositeMaskBlendMode.AsRequested,
        Enable = true,
        Opacity = 1.0f,
        UserFlags = 0
    };
    
    /// <summary>
    /// Read once from the extracted parts, or the defaults when reading fails or the part is
    /// absent.
    /// </summary>
    private readonly IC_MaskCompositionParameters m_lumaMaskCompositionParameters, m_mainMaskCompositionParameters;
    
    /// <summary>
    /// Kept to tell, by reference, whether a part was replaced after extraction.
    /// </summary>
    private readonly LocalAdjustmentsMaskHandle m_originalLumaMask, m_originalMainMask;
    
    private readonly bool m_wasCompositeMask;

    private SubMaskHandles(LocalAdjustmentsMaskHandle argMainMask, LocalAdjustmentsMaskHandle argLumaMask, bool argWasCompositeMask)
    {
        m_originalMainMask = MainMask = argMainMask;
        m_originalLumaMask = LumaMask = argLumaMask;
        m_wasCompositeMask = argWasCompositeMask;
        
        // Falls back to the defaults (enabled, full opacity, AsRequested blend) so a rebuild
        // always has parameters to apply.
        IC_Result result = ImgCoreDll.IC_MaskCompositionGet(argMainMask, out m_mainMaskCompositionParameters);
        if (result != IC_Result.resOK)
        {
            m_mainMaskCompositionParameters = s_defaultCompositionParameters;
        }
        
        // A missing luma part also gets the defaults; they matter only if LumaMask is assigned
        // later.
        if (argLumaMask == null || ImgCoreDll.IC_MaskCompositionGet(argLumaMask, out m_lumaMaskCompositionParameters) != IC_Result.resOK)
        {
            m_lumaMaskCompositionParameters = s_defaultCompositionParameters;
        }
    }

    public static IC_Result ExtractSubMaskHandles(LocalAdjustmentsMaskHandle argMaskHandle, out SubMaskHandles argSubMaskHandles)
    {
        // A non-composite mask becomes the main part with no luma part and is flagged as not
        // composite.
        if (argMaskHandle.GetImageCoreMaskType(false) != IC_MaskType.Composite)
        {
            argSubMaskHandles = new SubMaskHandles(argMaskHandle, null, false);
            return IC_Result.resOK;
        }
        
        IC_Result result = ImgCoreDll.IC_MaskCompositeExtract(argMaskHandle, out LocalAdjustmentsMaskHandle[] maskHandles);

        if (result != IC_Result.resOK)
        {
            Log.LogLineAndDebugFail($"Error: IC failed extracting composite mask {result}");
            argSubMaskHandles = null;
            return result;
        }

        (IC_MaskType? MaskType, LocalAdjustmentsMaskHandle Mask)[] typedMaskHandles = maskHandles.NoNulls().Select(m => (MaskType: m.GetImageCoreMaskType(false), Mask: m)).ToArray();

        LocalAdjustmentsMaskHandle MaskHandleByType(IC_MaskType argMaskType, bool argInvert)
        {
            // XOR with argInvert flips the match: with false it picks the first handle of
            // argMaskType, with true the first of any other type. For a handle typed Luma followed
            // by one of another type, asking for Luma inverted returns the second. A handle whose
            // type is null never equals Luma, so it counts as main; no match yields a default
            // tuple whose Mask is null.
            return typedMaskHandles.FirstOrDefault(m => (m.MaskType == argMaskType) ^ argInvert).Mask;
        }
        
        LocalAdjustmentsMaskHandle mainMaskHandle = MaskHandleByType(IC_MaskType.Luma, true); 
        LocalAdjustmentsMaskHandle lumaMaskHandle = MaskHandleByType(IC_MaskType.Luma, false);

        // A composite holding only luma parts has no main part and is rejected.
        if (mainMaskHandle != null)
        {
            argSubMaskHandles = new SubMaskHandles(mainMaskHandle, lumaMaskHandle, true);
            return IC_Result.resOK;
        }

        Log.LogLineAndDebugFail("Error: Composite mask didn't contain a regular mask?");

        argSubMaskHandles = null;
        return IC_Result.resInvalidParameter;
    }

    public IC_Result CombineSubMasksToMask(out LocalAdjustmentsMaskHandle argCombinedMasks)
    {
        // Without a luma part nothing is built; MainMask is returned as is, even if it was
        // replaced.
        if (LumaMask == null)
        {
            argCombinedMasks = MainMask;
            return IC_Result.resOK;
        }
        
        // Parts taken unchanged from the original composite are used as they are; new handles, or
        // parts from a non-composite source, get their saved parameters set again.
        if (!m_wasCompositeMask || !ReferenceEquals(MainMask, m_originalMainMask))
        {
            UpdateCompositionForMask(ref MainMask, m_mainMaskCompositionParameters);
        }
        
        if (!m_wasCompositeMask || !ReferenceEquals(LumaMask, m_originalLumaMask))
        {
            UpdateCompositionForMask(ref LumaMask, m_lumaMaskCompositionParameters);
        }
        
        // Builds the composite from exactly two parts, main first and luma second.
        IC_Result result = ImgCoreDll.IC_MaskCompositeBuild([MainMask, LumaMask], out LocalAdjustmentsMaskHandle combinedMask);
        if (result != IC_Result.resOK)
        {
            Log.LogLineAndDebugFail($"Failed building composite mask {result}");
            argCombinedMasks = null;
            return result;
        }

        argCombinedMasks = combinedMask;
        return IC_Result.resOK;
    }

    /// <summary>
    /// Assigns the handle IC_MaskCompositionSet returns back through ref, so MainMask or LumaMask
    /// now refers to that returned handle.
    /// </summary>
    private static void UpdateCompositionForMask(ref LocalAdjustmentsMaskHandle argMask, IC_MaskCompositionParameters argParameters)
    {
        ImgCoreDll.IC_MaskCompositionSet(argMask, out argMask, ref argParameters);
    }
}
