/*
 * Holds a white balance either as a temperature and tint pair or as a last-resort RGB value, and
 * pastes it into variants and style layers. Copying from a variant also records its LCC info.
 * Copying from a property set uses the RGB "WhiteBalance" when temperature and tint are missing or
 * both zero. That RGB is turned into temperature and tint when a variant is given, and otherwise
 * kept as the last-resort value. On paste, the last-resort RGB wins. Otherwise temperature and
 * tint are converted to RGB, scaled by the ratio of LCC channel means when both LCC infos share a
 * formatVersion.
 */
using System.Linq;

using ALLATO.Common;
using ALLATO.Core.LocalAdjustments;
using ALLATO.ModelEntities;

using ImgCore;



namespace ALLATO.Core.Adjustments.Entries;

public class AdjustmentsClipboardWhiteBalanceEntry : AdjustmentsClipboardEntry
{
    public AdjustmentsClipboardWhiteBalanceEntry() : base("WhiteBalance")
    {
    }

    public override IEnumerable<string> AffectedProperties => new [] {"WhiteBalanceTemperature", "WhiteBalanceTint", "WhiteBalance"};

    /// <summary>
    /// Local adjustment support depends only on whether "WhiteBalance" is registered as a supported
    /// layer property.
    /// </summary>
    public override bool SupportsLocalAdjustments => LocalAdjustmentsSupport.AllAdjustmentLayerSupportedProperties.ContainsKey("WhiteBalance");

    public override void Copy(ICoreVariant argV)
    {
        temperature = argV.WhiteBalanceTemperature;
        tint = argV.WhiteBalanceTint;
        tempSet = tintSet = true;
        // Clearing the fallback makes every paste path use temperature and tint.
        lastResortWhitebalance = emptyWB;
        lcc = argV.GetVariantLCCInfo();
        IsDefaultValue = !argV.Settings.Contains("WhiteBalance", false);
    }

    public override void Copy(ICoreVariant argV, IReadOnlyPropertySet argPs)
    {
        // A property set gives no LCC info, so values copied this way are never scaled by channel
        // means.
        lcc = null;
        lastResortWhitebalance = emptyWB;
        tempSet = !DefaultCopy(argPs, "WhiteBalanceTemperature", out temperature);
        tintSet = !DefaultCopy(argPs, "WhiteBalanceTint", out tint);
        // DefaultCopy returning true is taken as "not set", so a missing temperature or tint makes
        // the entry default.
        IsDefaultValue = !tempSet || !tintSet;

        // No temperature and tint is to support old files saved with ToolNetPoints
        if (!IsDefaultValue && (temperature != 0 || tint != 0)) return;

        // The RGB fallback is only tried when "WhiteBalance" is set; otherwise IsDefaultValue
        // keeps the value computed above.
        if(DefaultCopy(argPs,"WhiteBalance",out ColorRGB white))
            return;
        // All-zero RGB equals the empty marker, so it is treated as no value.
        if(white.B==0&&white.G==0&&white.R==0)
            return;
        if(argV!=null)
        {
            argV.CoreImage.Handle.ConvertRedGreenBlueToTemperatureAndTint(white.R, white.G, white.B, out temperature, out tint);
            tempSet = tintSet = true;
            lastResortWhitebalance = emptyWB;
        }
        else
        {
            // With no variant to convert through, the RGB is stored as is; being nonzero, it takes
            // priority in every paste.
            lastResortWhitebalance = white;
        }
        
        IsDefaultValue = false;


    }

    private float temperature;
    private float tint;
    private IC_LCCInfo? lcc = null;

    private bool tempSet;
    private bool tintSet;
    /// <summary>
    /// All-zero marker that means no last-resort value; a real colour must have some nonzero
    /// channel.
    /// </summary>
    private ColorRGB emptyWB = new ColorRGB(0, 0, 0);
    private ColorRGB lastResortWhitebalance = new ColorRGB(0, 0, 0);


    public override void PasteToStylePropertySet(IPropertySet argTargetLayer, bool argAddStandAloneStyleData)
    {
        // Unlike the other paste paths, this one can write the RGB value and the temperature and
        // tint together.
        if(!lastResortWhitebalance.Equals(emptyWB))
        {
            argTargetLayer.SetValue("WhiteBalance", lastResortWhitebalance);
        }
        if(tempSet)
            argTargetLayer.SetValue("WhiteBalanceTemperature", temperature);
        if(tintSet)
            argTargetLayer.SetValue("WhiteBalanceTint", tint);
    }

    public override void PasteToStyleLayer(ICoreVariant argReadOnlyVariant, IPropertySet argTargetLayer,AdjustmentsClipboard.PasteOperation argOperation)
    {
        if(!lastResortWhitebalance.Equals(emptyWB))
        {
            argTargetLayer.SetValue("WhiteBalance", lastResortWhitebalance);
        }
        else
        {
            // With only one of temperature or tint set, nothing is written to the layer.
            if(tempSet&&tintSet)
            {
                argReadOnlyVariant.CoreImage.Handle.ConvertTemperatureAndTintToRedGreenBlue(temperature, tint, out var red, out var green, out var blue);

                var lccVariant = argReadOnlyVariant.GetVariantLCCInfo();
                // Example: a copied redMean of 0.5 against a destination redMean of 0.25 doubles
                // red; mismatched format versions skip the scaling.
                if (lcc.HasValue && lccVariant.HasValue && lcc.Value.formatVersion == lccVariant.Value.formatVersion)
                {
                    red *= lcc.Value.redMean / lccVariant.Value.redMean;
                    green *= lcc.Value.greenMean / lccVariant.Value.greenMean;
                    blue *= lcc.Value.blueMean / lccVariant.Value.blueMean;
                }
                argTargetLayer.SetValue("WhiteBalance", new ColorRGB(red, green, blue));
            }
        }
    }

    public override void Paste(ICoreVariant argV, AdjustmentsClipboard.PasteOperation argOperation)
    {
        if(!lastResortWhitebalance.Equals(emptyWB))
        {
            argV.WhiteBalance = lastResortWhitebalance;
            return;
        }

        if(tempSet && tintSet)
        {
            var lccVariant = argV.GetVariantLCCInfo();
            if (lcc.HasValue && lccVariant.HasValue && lcc.Value.formatVersion == lccVariant.Value.formatVersion)
            {
                argV.CoreImage.Handle.ConvertTemperatureAndTintToRedGreenBlue(temperature, tint,
                    out var red, out var green, out var blue);

                red *= lcc.Value.redMean / lccVariant.Value.redMean;
                green *= lcc.Value.greenMean / lccVariant.Value.greenMean;
                blue *= lcc.Value.blueMean / lccVariant.Value.blueMean;

                argV.WhiteBalance = new ColorRGB(red, green, blue);
            }
            else // otherwise, never set WB before LWB - instead, deal with blend mode for LWB after other parameters
            {
                // Without matching LCC info, temperature and tint are set directly instead of
                // going through RGB.
                argV.WhiteBalanceTemperature = temperature;
                argV.WhiteBalanceTint = tint;
            }
        }
    }
}
