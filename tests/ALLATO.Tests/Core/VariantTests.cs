/*
 * Exercises Variant both on its own and through persistence. It covers keyword list edits and
 * their change events, IPTC properties and the settings keys they use, and property changes
 * recorded as undo steps. It also checks variants and local adjustment layers kept in an image's
 * settings file, adjustments kept in a catalog database across reopening, and the lens light
 * fall-off values packed into one text. The catalog test takes its temporary folder and
 * CreateDocument from the DocumentHost base.
 */
using System;
using PointF = System.Drawing.PointF;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using ALLATO.Common;
using ALLATO.Core;
using ALLATO.Core.ModelEntities;
using ALLATO.Core.UndoSupport;
using ALLATO.ModelEntities;
using ALLATO.Tests.Document;
using GARTARO.ModelCoreWrapper;
using Xunit;

namespace ALLATO.Tests.Core
{
    public class VariantTests : DocumentHost
    {
        [Fact]
        public void KeywordsChangeAsAListAndAreReportedAsMetadata()
        {
            // A variant with an empty id and null collaborators is enough for checking values and
            // metadata without any image or document.
            var variant = new Variant(null, Guid.Empty, CoProcessingEngine.engine9, null, null);
            var changed = new System.Collections.Generic.List<string>();
            variant.MetadataPropertyChanged += (s, e) => changed.Add(e.PropertyName);

            Assert.True(variant.AddKeyword("Paris"));
            // A duplicate add returns false. AddKeywords still returns true although Paris is
            // already present, and after it the list is Paris, Anna, without a second Paris.
            Assert.False(variant.AddKeyword("Paris"));
            Assert.True(variant.AddKeywords(new[] { "Anna", "Paris" }));
            Assert.True(variant.ReplaceKeywordAt(1, "Bob"));
            // With two entries, Paris and Bob, index 2 is past the end, so removal fails and the
            // list is unchanged.
            Assert.False(variant.RemoveKeywordAt(2));
            Assert.True(variant.InsertKeyword(0, "France"));

            // Traced: Paris, then Paris and Anna, Anna replaced by Bob, then France inserted in
            // front.
            Assert.Equal(new[] { "France", "Paris", "Bob" }, variant.Keywords);
            Assert.Contains(nameof(ICoreVariant.Keywords), changed);
        }

        [Fact]
        public void IptcValuesAreTheOnesStoredUnderTheModelsKeys()
        {
            var variant = new Variant(null, Guid.Empty, CoProcessingEngine.engine9, null, null);
            var changed = new System.Collections.Generic.List<string>();
            variant.MetadataPropertyChanged += (s, e) => changed.Add(e.PropertyName);

            // As the import sets its copyright and caption.
            var values = new PropertySet();
            // These keys are where the IPTC properties store their values, so setting the keys
            // directly must be visible through the properties.
            values.SetValue("IptcStatusCopyRightNotice", "(c) me");
            values.SetValue("IptcContentDescription", "Caption");
            // This path writes values without an undo step, and the getters below read them back.
            variant.Settings.SetAdjustmentsNotUndo(values);
            Assert.Equal("(c) me", variant.IptcCopyrightNotice);
            Assert.Equal("Caption", variant.IptcDescription);

            variant.IptcHeadline = "Headline";
            // Setting the property writes its settings key. The change event reports that key
            // name, not the property name.
            Assert.Equal("Headline", variant.Settings.GetValue<string>("IptcContentHeadline"));
            Assert.Contains("IptcContentHeadline", changed);

            // The lists too, under the keys the search filters read.
            variant.AddIptcSubjectCode("01000000");
            // IPTC list values are stored as IReadOnlyList<string> under their own key.
            Assert.Equal(new[] { "01000000" }, variant.Settings.GetValue<System.Collections.Generic.IReadOnlyList<string>>("IptcContentSubjectCode"));
        }

        [Fact]
        public void ValuesChangeThroughTheUndoManager()
        {
            var undo = new UndoManager(null);
            // With an undo manager, each property set becomes its own undo step. They undo in
            // reverse order, Rotation first and then Exposure, and IsModified turns false only
            // after both.
            var variant = new Variant(null, Guid.Empty, CoProcessingEngine.engine9, null, undo);

            variant.Exposure = 1.5f;
            variant.Rotation = 90f;
            Assert.True(variant.IsModified);

            undo.Undo();
            Assert.Equal(0f, variant.Rotation);
            undo.Undo();
            Assert.Equal(0f, variant.Exposure);
            Assert.False(variant.IsModified);

            undo.Redo();
            Assert.Equal(1.5f, variant.Exposure);
            // Rotation is classed as a property that affects geometry.
            Assert.Equal(VariantSettingsLayer.PropertyAffects.Geometry, Variant.WhatDoesThePropertyAffect(nameof(ICoreVariant.Rotation)));
        }

        [Fact]
        public void SettingsFileKeepsTheVariantsOfAnImage()
        {
            string directory = Path.Combine(Path.GetTempPath(), "allato-variant-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            try
            {
                string file = Path.Combine(directory, "photo.jpg");
                using (var bitmap = new System.Drawing.Bitmap(40, 30)) bitmap.Save(file, System.Drawing.Imaging.ImageFormat.Jpeg);

                // The first image gets an undo manager on a message bus, while the reopened image
                // below is created without one.
                var image = Image.CreateTemporary(file, null, undoManager: new UndoManager(new ALLATO.Framework.Messaging.StandardMessageBus()));
                image.LoadSettings();
                // A freshly loaded image with no saved settings has no variants.
                Assert.Empty(image.CoreVariants);
                var variant = (Variant)image.CreateCoreVariant(CoProcessingEngine.engine9);
                variant.Exposure = 0.75f;
                variant.Rating = 3;
                // The layer is added to the variant before its exposure is set. Name, value and
                // mask GUID must all come back from the file.
                var layer = ALLATO.Core.LocalAdjustments.CoreLocalAdjustmentsLayerFactory.CreateAdjustmentLayer(image, variant, "Sky");
                variant.LocalAdjustmentsLayers.Add(layer, image);
                layer.SetValue("Exposure", -1f);
                ImagePersistency.WriteToFile(image, "test");

                var reopened = Image.CreateTemporary(file, null);
                reopened.LoadSettings();
                var read = (Variant)Assert.Single(reopened.CoreVariants);
                Assert.Equal(0.75f, read.Exposure);
                Assert.Equal(3, read.Rating);
                var readLayer = Assert.Single(read.LocalAdjustmentsLayers);
                Assert.Equal("Sky", readLayer.Name);
                Assert.Equal(-1f, readLayer.GetValue<float>("Exposure"));
                Assert.Equal(layer.Mask.GUID, readLayer.Mask.GUID);
            }
            finally
            {
                Directory.Delete(directory, true);
            }
        }

        [Fact]
        public void CatalogVariantKeepsItsSharpeningAndLevelsAfterReopening()
        {
            // m_folder and CreateDocument come from DocumentHost.
            string path = Path.Combine(m_folder, "Values.cocatalogdb");
            string file = Path.Combine(m_folder, "a.jpg");
            using (var bitmap = new System.Drawing.Bitmap(40, 30)) bitmap.Save(file, System.Drawing.Imaging.ImageFormat.Jpeg);
            var catalog = (ICatalogDocument)CreateDocument(path, BriviVelDocumentType.Catalog);
            Assert.Equal(ModelEntitiesErrors.DbResult.Ok, catalog.LoadDocument());
            var image = catalog.CreateIImage(file, false);
            // The image gets a variant only if it has none, and it is injected into the catalog
            // before any variant value is edited.
            catalog.CreateVariantForImageIfNoVariantsInserted(image);
            Assert.True(catalog.InjectImage(image));
            var variant = (ICoreVariant)image.Variants.Single();
            variant.Exposure = 0.5f;
            variant.UnsharpMaskAmount = 150f;
            variant.UnsharpMaskRadius = 1.5f;
            variant.ShadowRGB = 0.1f;
            variant.MidtoneRGB = 0.3f;
            variant.HighlightRGB = 0.9f;
            variant.IptcImageCountry = "France";
            variant.NoiseReductionAmount = 50f;
            variant.NoiseDetailsAmount = 30;
            variant.SurfaceSmoothnessAmount = 40;
            variant.ClarityMethod = ClarityMethod.WarmDLO;
            // Dirty images are saved before the document is persisted. Dispose and ClearAllPools
            // then close the pooled SQLite connections before the file is opened again.
            catalog.SaveDirtyImages(new[] { image });
            Assert.Equal(ModelEntitiesErrors.DbResult.Ok, catalog.PersistDocument(false));
            catalog.Dispose();
            SQLiteConnection.ClearAllPools();

            var reopened = (ICatalogDocument)CreateDocument(path, BriviVelDocumentType.Catalog);
            Assert.Equal(ModelEntitiesErrors.DbResult.Ok, reopened.LoadDocument());
            // Collection loading must finish before the image is looked up by path.
            reopened.WaitForDocumentToCompleteCollectionLoading();
            var read = (ICoreVariant)reopened.GetImage(file).Variants.Single();
            Assert.Equal(new[] { 0.5f, 150f, 1.5f, 0.1f, 0.3f, 0.9f },
                new[] { read.Exposure, read.UnsharpMaskAmount, read.UnsharpMaskRadius, read.ShadowRGB, read.MidtoneRGB, read.HighlightRGB });
            Assert.Equal("France", read.IptcImageCountry);
            Assert.Equal(new[] { 50f, 30f, 40f }, new[] { read.NoiseReductionAmount, read.NoiseDetailsAmount, read.SurfaceSmoothnessAmount });
            Assert.Equal(ClarityMethod.WarmDLO, read.ClarityMethod);
            reopened.Dispose();
        }

        [Fact]
        public void LensValuesAreStoredAsOneTextAndReadBackByTheirTypes()
        {
            var values = new PropertySet();
            values.SetValue(nameof(ICoreVariant.LensLightFallOffValid), true);
            values.SetValue(nameof(ICoreVariant.LensLightFallOffAmount), 42f);
            values.SetValue(nameof(ICoreVariant.LensLightFallOffCurve), new[] { new PointF(0f, 0f), new PointF(1f, 0.5f) });

            // LensLightFallOffStr packs the valid flag, amount and curve into one string.
            // SetLensLightFallOff parses that string into separate typed entries, taking the
            // affected-curve flags by ref starting from None.
            string text = ImagePersistency.LensLightFallOffStr(values);
            var read = new PropertySet();
            var flags = VariantSettings.LensLayerSettingsAffectingCurves.None;
            ImagePersistency.SetLensLightFallOff(read, "LensLightFalloff", text, ref flags);

            Assert.True(read.GetValue<bool>(nameof(ICoreVariant.LensLightFallOffValid)));
            Assert.Equal(42f, read.GetValue<float>(nameof(ICoreVariant.LensLightFallOffAmount)));
            Assert.Equal(new[] { new PointF(0f, 0f), new PointF(1f, 0.5f) }, read.GetValue<PointF[]>(nameof(ICoreVariant.LensLightFallOffCurve)));
        }
    }
}
