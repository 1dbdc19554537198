/*
 * Exercises a store of variant settings addressed by key. It covers values set and read back by
 * type, the per-key metadata of what a setting affects and its default range, the combining of
 * keys into one key that reports its strongest effect, and the flagging of unrecognized entries.
 */
using ALLATO.Common;
using Xunit;

namespace ALLATO.Tests.Common
{
    public class VariantSettingsLayerTests
    {
        [Fact]
        public void SettingsAreStoredAndDescribedByTheirKeys()
        {
            var layer = new VariantSettingsLayer();
            // A fresh layer starts empty; the shared EmptyInstance carries its own flag.
            Assert.True(layer.IsEmpty);
            Assert.True(VariantSettingsLayer.EmptyInstance.IsEmptyInstance);

            layer.SetValue(VariantSettingsLayer.ExposureKey, 1.5f);
            layer.SetValue(VariantSettingsLayer.WhiteBalanceKey, new ColorRGB(1f, 0.9f, 0.8f));

            Assert.False(layer.IsEmpty);
            Assert.Equal(1.5f, layer.GetValue<float>(VariantSettingsLayer.ExposureKey));
            Assert.Equal(new ColorRGB(1f, 0.9f, 0.8f), layer.GetValue<ColorRGB>(VariantSettingsLayer.WhiteBalanceKey));
            // A key that was never set reports IsValueSet false, even after other keys were set.
            Assert.False(layer.IsValueSet(VariantSettingsLayer.ContrastKey));
            Assert.Equal(VariantSettingsLayer.PropertyAffects.Color, VariantSettingsLayer.GetPropertyAffects(VariantSettingsLayer.ExposureKey));
            Assert.Equal(new Range(-2.5f, 2.5f), VariantSettingsLayer.GetDefaultPropertyRange(VariantSettingsLayer.ExposureKey));
        }

        [Fact]
        public void AKeySetAffectsWhatItsStrongestKeyAffects()
        {
            // Exposure alone affects Color, so Geometry here means Rotation ranks above Color;
            // Clarity in the next pair ranks no higher than Color, and Rating alone affects
            // Nothing.
            Assert.Equal(VariantSettingsLayer.PropertyAffects.Geometry, VariantSettingsLayer.GetMaxPropertyAffects(
                VariantSettingsLayer.CreateMultiPropertyKey(VariantSettingsLayer.ExposureKey, VariantSettingsLayer.RotationKey)));
            Assert.Equal(VariantSettingsLayer.PropertyAffects.Color, VariantSettingsLayer.GetMaxPropertyAffects(
                VariantSettingsLayer.CreateMultiPropertyKey(VariantSettingsLayer.ExposureKey, VariantSettingsLayer.ClarityKey)));
            Assert.Equal(VariantSettingsLayer.PropertyAffects.Nothing, VariantSettingsLayer.GetMaxPropertyAffects(
                VariantSettingsLayer.CreateMultiPropertyKey(VariantSettingsLayer.RatingKey)));
        }

        [Fact]
        public void AnUnknownItemMarksTheLayerAsHoldingUnrecognizedSettings()
        {
            var layer = new VariantSettingsLayer();
            int source = VariantSettingsLayer.RegisterUnknownSettingsSource();
            // The number from RegisterUnknownSettingsSource tags each entry; only an entry added
            // with the last argument true flags the layer.
            layer.AddUnknowSettingEntry(source, "Known", 1, false);
            Assert.False(layer.HasUnrecognizedSettings);

            layer.AddUnknowSettingEntry(source, "Future", 2, true);
            Assert.True(layer.HasUnrecognizedSettings);
        }
    }
}
