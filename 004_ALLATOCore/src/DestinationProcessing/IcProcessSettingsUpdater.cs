/*
 * Adjusts an image core process-settings struct, passed by ref, for a destination process. It does
 * so in three ways: by cloning local adjustment and retouching layers and writing the clones' data
 * into the struct, by adding proof, sRGB or monitor profiles to the color profile list, and by
 * replacing the crop with the full canvas. Each method changes only the struct fields it names and
 * leaves the rest as they arrive. The cloning methods take an undo manager for the clone, so the
 * caller's own layer collections stay separate from the copies used for processing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using ImgCore;
using ALLATO.ModelEntities;
using ALLATO.Core.LocalAdjustments;
using ALLATO.Core.LocalAdjustments.Drawing;
using ALLATO.Core.UndoSupport;
using ALLATO.Core.Retouching;
using ALLATO.Common;
using ALLATO.Core;
using ALLATO.Framework;

namespace ALLATO.Core.DestinationProcessing
{
    public static class IcProcessSettingsUpdater
    {
        /// <summary>
        /// Returns a fast clone of the local adjustment layers and writes the clone's layer
        /// settings and mask handles into argIcProcessSettings. Buffered drawing operations are
        /// flushed into the image before the clone is taken, so the clone sees strokes that were
        /// still pending.
        /// </summary>
        public static ILocalAdjustmentsLayerCollection CloneLocalAdjustments(ICoreVariant argVariant, ILocalAdjustmentsLayerCollection argLocalAdjustments, IUndoManager argUndoManagerForTheClone, ref IC_ProcessSettings argIcProcessSettings)
        {
            foreach (CoreLocalAdjustmentsLayer layer in argLocalAdjustments)
            {
                if (layer.HasBufferedDrawingOperations())
                {
                    // The image handle is read once per layer with pending operations. If it is
                    // null, the loop stops and later layers keep their buffered operations, but
                    // the clone and the settings fill below still run.
                    var icImgHandle = argVariant.CoreImage.Handle?.Handle;
                    if (icImgHandle == null)
                    {
                        Log.LogLineAndDebugFail("icImgHandle is null, when trying to PerformBufferedDrawingOperations in CloneLocalAdjustments()");
                        break;
                    }
                    // The index passed on is the layer's position in the whole collection, found
                    // through the read-only interface, not its position among enabled layers.
                    var layerIndex = ((IReadOnlyLocalAdjustmentsLayerCollection)argLocalAdjustments).IndexOf(layer, false);
                    layer.PerformBufferedDrawingOperations(icImgHandle, layerIndex, noBlockingDrawingOperation, ref argIcProcessSettings);
                }
            }
            // The clone is taken after the flush so that it carries the drawn results; the name of
            // this class is passed as the clone's label.
            var fastCloneLocalAdjustments = argLocalAdjustments.FastClone(argUndoManagerForTheClone, nameof(IcProcessSettingsUpdater));
            //The IC_ProcessSettings passed in as an argument is not supposed to be changed, but credcore can't do its local adjustment analysis unless the local adjustment handle is in that struct
            ProcessSettingsFiller.FillLayersSettings(ref argIcProcessSettings, argVariant.CoreImage, argVariant, false, fastCloneLocalAdjustments);

            return fastCloneLocalAdjustments;

            // Drawing callback that ignores the blocking parameters and runs the draw action at
            // once on the calling thread, so every flush finishes before the clone is taken.
            void noBlockingDrawingOperation(Action draw, ExecuteBlockingDrawOperationParameters parms)
            {
                draw();
            }
        }

        /// <summary>
        /// Clones the retouching layers for the given undo manager and writes the clone's masks
        /// into argIcProcessSettings. Which layers are written depends on the indices in
        /// argUsedRetouchingLayers.
        /// </summary>
        public static IRetouchingLayerCollection CloneRetouchingLayers(ICoreVariant argVariant, IRetouchingLayerCollection argRetouchingLayers, IUndoManager argUndoManagerForTheClone, List<int> argUsedRetouchingLayers, ref IC_ProcessSettings argIcProcessSettings)
        {
            var fastCloneRetouchingLayers = argRetouchingLayers.FastClone(argUndoManagerForTheClone, nameof(IcProcessSettingsUpdater));
            //The IC_ProcessSettings passed in as an argument is not supposed to be changed, but credcore can't do its retouching analysis unless retouching masks are in that struct
            ProcessSettingsFiller.FillRetouchingLayersMasks(ref argIcProcessSettings, fastCloneRetouchingLayers, argUsedRetouchingLayers);

            return fastCloneRetouchingLayers;
        }

        /// <summary>
        /// Builds up colorProfileList, where count says how many of profile1..profile3 are in use.
        /// Example: with count 1, a proof profile sets profile2 and raises count to 2;
        /// ApplyMonitorProfile then puts the monitor profile in profile3 and raises count to 3.
        /// Without a proof profile, ApplyMonitorProfile uses profile2 and count becomes 2.
        /// </summary>
        public static void UpdateColorProfileICProcessSettings(ColorProfileUpdateSettings argUpdateSettings, Func<string, string> argGetFullProofProfilePath, string argSrgbProfilePath, ref IC_ProcessSettings argSettings)
        {
            if (!string.IsNullOrEmpty(argUpdateSettings.ProofProfile))
            {
                var path = argGetFullProofProfilePath(argUpdateSettings.ProofProfile);
                argSettings.colorProfileList.profile2 = Utf8Marshaled_IC_MAX_PATH.Create(path);
                // The count is raised only from 1, so if the list already holds two entries it is
                // not raised a second time; profile2 is still overwritten.
                if (argSettings.colorProfileList.count == 1)
                {
                    argSettings.colorProfileList.count++;
                }
            }

            // With the sRGB option, profile2 becomes the sRGB profile and replaces any proof
            // profile set above, so count stays at 2.
            if (argUpdateSettings.ProcessOptions == ColorProfileProcessOptions.sRGB_formerly_known_as_WebContactSheetProfile)
            {
                if (argSettings.colorProfileList.count == 1)
                {
                    argSettings.colorProfileList.count++;
                }

                argSettings.colorProfileList.profile2 = Utf8Marshaled_IC_MAX_PATH.Create(argSrgbProfilePath);
            }
            else if (argUpdateSettings.ProcessOptions == ColorProfileProcessOptions.ApplyMonitorProfile)
            {
                if (argSettings.colorProfileList.count == 1)
                {
                    argSettings.colorProfileList.profile2 = Utf8Marshaled_IC_MAX_PATH.Create(argUpdateSettings.MonitorProfile);
                }
                else
                {
                    argSettings.colorProfileList.profile3 = Utf8Marshaled_IC_MAX_PATH.Create(argUpdateSettings.MonitorProfile);
                }

                // Unlike the other branches, this raises the count whatever its value, because the
                // monitor profile goes into a new slot.
                argSettings.colorProfileList.count++;
            }
            else
            {
                // With any other option, a list that holds only profile1 is emptied (count 0). A
                // list already raised to 2 by a proof profile is kept.
                if (argSettings.colorProfileList.count == 1)
                {
                    argSettings.colorProfileList.count = 0;
                }
            }
        }

        /// <summary>
        /// Changes the crop only when the whole canvas is to be shown; otherwise the struct is left
        /// as it came.
        /// </summary>
        public static void UpdateCrop(IGeometryTransformer argGeometry, bool argShowCanvasInsteadOfJustCrop, ref IC_ProcessSettings argSettings)
        {
            if (argShowCanvasInsteadOfJustCrop)
            {
                var canvasSize = argGeometry.CanvasSize;

                argSettings.cropWidth = canvasSize.Width;
                argSettings.cropHeight = canvasSize.Height;

                // Crop size and center are taken from the canvas. Example: for a 4000 x 3000
                // canvas the center (2000, 1500) in canvas coordinates is mapped through
                // Canvas2Raw, and the raw point becomes cropCenterX/Y.
                var canvasCenter = new System.Windows.Point(argSettings.cropWidth / 2d, argSettings.cropHeight / 2d);

                var rawCropCenter = ((ICoordinateTransformerWpf)argGeometry).Canvas2Raw(new[] { canvasCenter })[0];

                argSettings.cropCenterX = (float)rawCropCenter.X;
                argSettings.cropCenterY = (float)rawCropCenter.Y;
            }
        }
    }
}
