/*
 * Writes a photo-editing variant and its per-layer settings into an SQLite store through prepared
 * commands. SetVariantLayerValue turns one property of a property set into the value of one named
 * command parameter, choosing the encoding by property name or, failing that, by the column's
 * DbType. InsertVariant inserts the variant row and has its layers written with the new key. It
 * then updates the same row with the layer keys the variant now carries and writes one layer row
 * per style. InsertVariantStyles reuses existing style rows, adds new ones and deletes rows of
 * styles no longer present. The smaller methods delete a layer and its metadata row, move or
 * rename image records, each through a clone of a shared prepared command.
 */
using ALLATO.Common;
using ALLATO.Common.ImageCore;
using ALLATO.Common.OpenCore;
using ALLATO.Core.Correspondence;
using Spot = ALLATO.Core.SpotRemovalList.Spot;
using ALLATO.Core;
using ALLATO.Core.Extensions;
using ALLATO.Core.LocalAdjustments;
using ALLATO.Core.ModelEntities;
using ALLATO.Core.ModelEntities.Persistency;
using ALLATO.FileSystem;
using ALLATO.Framework;
using GARTARO.ModelCoreWrapper;
using ALLATO.ModelEntities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Drawing;
using static ALLATO.Core.ModelEntities.ModelEntitiesErrors;
using static ALLATO.Framework.Log;

namespace ALLATO.Core.ModelEntities.Persistency
{
	internal partial class PersistencyLayerCommands : PersistencyLayerCommandsBase
	{
		/// <summary>
		/// Sets the parameter named by vlfi.DatabaseKey from the property chosen by
		/// vlfi.VariantPropertyName. Most named branches write only when the value exists, or is
		/// non-empty for strings, and otherwise leave the parameter as it was. Unnamed properties
		/// fall to the DbType switch at the end, the only path where includeDefaults has an effect.
		/// </summary>
		private void SetVariantLayerValue(SQLiteCommand cmd, IReadOnlyPropertySet pps, VariantFieldInfo vlfi, bool includeDefaults)
		{
			string variantPropertyName = vlfi.VariantPropertyName;
			// The StyleProcessingEngine, StyleSource and UUID branches read Style members
			// directly, so for any pps that is not a Style they write nothing.
			if (variantPropertyName == "StyleProcessingEngine")
			{
				Style style = pps as Style;
				if (style != null)
				{
					cmd.Parameters[vlfi.DatabaseKey].Value = (int)style.ProcessingEngine;
				}
			}
			else if (variantPropertyName == "Name")
			{
				// Name is the one Style branch with a fallback: a non-Style set still supplies its
				// "Name" property, which is written even when absent or null.
				Style style = pps as Style;
				if (style != null)
				{
					cmd.Parameters[vlfi.DatabaseKey].Value = style.StyleName;
				}
				else
				{
					string name = pps.GetValue<string>("Name");
					cmd.Parameters[vlfi.DatabaseKey].Value = name;
				}
			}
			else if (variantPropertyName == "StyleSource")
			{
				Style style = pps as Style;
				if (style != null)
				{
					cmd.Parameters[vlfi.DatabaseKey].Value = style.StyleSource;
				}
			}
			else if (variantPropertyName == "UUID")
			{
				Style style = pps as Style;
				if (style != null)
				{
					// Style UUIDs keep the default lower-case "D" format, while variant UUIDs at
					// 432 and lens IDs at 283 are upper-cased.
					cmd.Parameters[vlfi.DatabaseKey].Value = style.UUID.ToString("D");
				}
			}
			else if (variantPropertyName == "LensLightFalloff")
			{
				string lightFalloff = ImagePersistency.LensLightFallOffStr(pps);
				if (!string.IsNullOrEmpty(lightFalloff))
				{
					cmd.Parameters[vlfi.DatabaseKey].Value = lightFalloff;
				}
			}
			else if (variantPropertyName == "LensShiftXY")
			{
				ImmutablePoint immutablePoint;
				if (pps.TryGetValue<ImmutablePoint>("LensShiftXY", out immutablePoint))
				{
					cmd.Parameters[vlfi.DatabaseKey].Value = ImagePersistency.StrFloatPair_3(immutablePoint.X, immutablePoint.Y);
				}
			}
			else if (variantPropertyName == "LensChromaFringing")
			{
				string chromaFringing = ImagePersistency.LensChromaFringingStr(pps);
				if (!string.IsNullOrEmpty(chromaFringing))
				{
					cmd.Parameters[vlfi.DatabaseKey].Value = chromaFringing;
				}
			}
			else if (variantPropertyName == "ColorCorrections")
			{
				// Basic, advanced and skin corrections are concatenated in that order into one
				// list. A property that exists but is null still counts: a null basic list
				// contributes Default8SliceBasicCorrection and a null advanced or skin list
				// contributes nothing. Nothing is written if all three are missing or the result
				// is empty.
				List<ColorCorrection> list = new List<ColorCorrection>();
				ColorCorrectionList colorCorrectionList;
				if (pps.TryGetValue<ColorCorrectionList>("BasicColorCorrection", out colorCorrectionList))
				{
					list.AddRange(colorCorrectionList ?? ToolDefaults.ColorEditor.Default8SliceBasicCorrection);
				}
				if (pps.TryGetValue<ColorCorrectionList>("AdvancedColorCorrections", out colorCorrectionList))
				{
					list.AddRange(colorCorrectionList ?? ColorCorrectionList.Empty);
				}
				if (pps.TryGetValue<ColorCorrectionList>("SkinColorCorrections", out colorCorrectionList))
				{
					list.AddRange(colorCorrectionList ?? ColorCorrectionList.Empty);
				}
				if (list.Count > 0)
				{
					cmd.Parameters[vlfi.DatabaseKey].Value = ImagePersistency.StrColorCorrections(list);
				}
			}
			else if (variantPropertyName == "LensGeoAbr")
			{
				string geometricAberration = ImagePersistency.LensGeometricAberrationStr(pps);
				// Only null is skipped here and at 305, so an empty string from
				// LensGeometricAberrationStr or LensVignettingStr is still written.
				if (geometricAberration != null)
				{
					cmd.Parameters[vlfi.DatabaseKey].Value = geometricAberration;
				}
			}
			else if (variantPropertyName == "Enabled")
			{
				bool value;
				if (pps.TryGetValue<bool>("Enabled", out value))
				{
					cmd.Parameters[vlfi.DatabaseKey].Value = value;
				}
			}
			else if (variantPropertyName == "LayerOpacity")
			{
				float layerOpacity;
				if (pps.TryGetValue<float>("LayerOpacity", out layerOpacity))
				{
					cmd.Parameters[vlfi.DatabaseKey].Value = layerOpacity;
				}
			}
			else if (variantPropertyName == "MaskUUID")
			{
				LocalAdjustmentsMask localAdjustmentsMask;
				if (pps.TryGetValue<LocalAdjustmentsMask>("LocalAdjustmentsMask", out localAdjustmentsMask) && localAdjustmentsMask != null)
				{
					cmd.Parameters[vlfi.DatabaseKey].Value = localAdjustmentsMask.GUID;
				}
			}
			else if (variantPropertyName == "SpotRemovalList" || variantPropertyName == "RelativeDust" || variantPropertyName == "RelativeSpots")
			{
				ImmutableList<Spot> spots;
				// The three spot names share one branch, and each is read under its own name, so
				// the column and the property key always match.
				if (pps.TryGetValue<ImmutableList<Spot>>(vlfi.VariantPropertyName, out spots))
				{
					cmd.Parameters[vlfi.DatabaseKey].Value = ImagePersistency.StrSpots(spots, -1);
				}
			}
			else if (variantPropertyName == "ChromaticAberrationOrigin")
			{
				ChromaticAberrationOrigin chromaticAberrationOrigin;
				if (pps.TryGetValue<ChromaticAberrationOrigin>("ChromaticAberrationOrigin", out chromaticAberrationOrigin))
				{
					cmd.Parameters[vlfi.DatabaseKey].Value = ((int)chromaticAberrationOrigin).ToString();
				}
			}
			else if (variantPropertyName == "AllowCropOutsideOfImage")
			{
				bool allowCropOutsideOfImage;
				if (pps.TryGetValue<bool>("AllowCropOutsideOfImage", out allowCropOutsideOfImage))
				{
					cmd.Parameters[vlfi.DatabaseKey].Value = allowCropOutsideOfImage;
				}
			}
			else if (variantPropertyName == "ColorBalance" || variantPropertyName == "ColorBalanceShadow" || variantPropertyName == "ColorBalanceMidtone" || variantPropertyName == "ColorBalanceHighlight" || variantPropertyName == "WhiteBalance" || variantPropertyName == "DehazeColor" || variantPropertyName == "CalculatedDehazeColor" || variantPropertyName == "DehazeLevelLow" || variantPropertyName == "DehazeLevelHigh")
			{
				ColorRGB color;
				// Every colour name in this branch is both the property key and the value written,
				// encoded by StrColorRGB.
				if (pps.TryGetValue<ColorRGB>(vlfi.VariantPropertyName, out color))
				{
					cmd.Parameters[vlfi.DatabaseKey].Value = ImagePersistency.StrColorRGB(color);
				}
			}
			else if (variantPropertyName == "FilmCurve")
			{
				string filmCurve;
				if (pps.TryGetValue<string>("FilmCurve", out filmCurve) && !string.IsNullOrWhiteSpace(filmCurve))
				{
					cmd.Parameters[vlfi.DatabaseKey].Value = filmCurve;
				}
			}
			else if (variantPropertyName == "LensOpticCenter")
			{
				ImmutablePoint opticCenter;
				if (pps.TryGetValue<ImmutablePoint>("LensOpticCenter", out opticCenter))
				{
					// The optic centre is stored as two StrFloat6 values joined by '|', a
					// different format from LensShiftXY, which goes through StrFloatPair_3.
					cmd.Parameters[vlfi.DatabaseKey].Value = ImagePersistency.StrFloat6(opticCenter.X) + "|" + ImagePersistency.StrFloat6(opticCenter.Y);
				}
			}
			else if (variantPropertyName == "LensRadialBlur")
			{
				string radialBlur = ImagePersistency.LensRadialBlurPersistencyStr(pps);
				if (!string.IsNullOrEmpty(radialBlur))
				{
					cmd.Parameters[vlfi.DatabaseKey].Value = radialBlur;
				}
			}
			else if (variantPropertyName == "Shadow")
			{
				// Shadow, TargetShadow and Midtone pass 0f as the last XrgbToString argument;
				// Highlight and TargetHighlight pass 1f. Blank or whitespace-only results are not
				// written.
				string shadow = ImagePersistency.XrgbToString(pps, "ShadowRGB", "ShadowR", "ShadowG", "ShadowB", 0f);
				if (!string.IsNullOrWhiteSpace(shadow))
				{
					cmd.Parameters[vlfi.DatabaseKey].Value = shadow;
				}
			}
			else if (variantPropertyName == "Highlight")
			{
				string highlight = ImagePersistency.XrgbToString(pps, "HighlightRGB", "HighlightR", "HighlightG", "HighlightB", 1f);
				if (!string.IsNullOrWhiteSpace(highlight))
				{
					cmd.Parameters[vlfi.DatabaseKey].Value = highlight;
				}
			}
			else if (variantPropertyName == "TargetShadow")
			{
				string targetShadow = ImagePersistency.XrgbToString(pps, "TargetShadowRGB", "TargetShadowR", "TargetShadowG", "TargetShadowB", 0f);
				if (!string.IsNullOrWhiteSpace(targetShadow))
				{
					cmd.Parameters[vlfi.DatabaseKey].Value = targetShadow;
				}
			}
			else if (variantPropertyName == "Midtone")
			{
				string midtone = ImagePersistency.XrgbToString(pps, "MidtoneRGB", "MidtoneR", "MidtoneG", "MidtoneB", 0f);
				if (!string.IsNullOrWhiteSpace(midtone))
				{
					cmd.Parameters[vlfi.DatabaseKey].Value = midtone;
				}
			}
			else if (variantPropertyName == "TargetHighlight")
			{
				string targetHighlight = ImagePersistency.XrgbToString(pps, "TargetHighlightRGB", "TargetHighlightR", "TargetHighlightG", "TargetHighlightB", 1f);
				if (!string.IsNullOrWhiteSpace(targetHighlight))
				{
					cmd.Parameters[vlfi.DatabaseKey].Value = targetHighlight;
				}
			}
			else if (variantPropertyName == "GeometryKeystoneTiltX")
			{
				float keystoneTiltX;
				// The column names carry a "Geometry" prefix, but the values come from the
				// KeystoneTiltX and KeystoneTiltY properties.
				if (pps.TryGetValue<float>("KeystoneTiltX", out keystoneTiltX))
				{
					cmd.Parameters[vlfi.DatabaseKey].Value = keystoneTiltX;
				}
			}
			else if (variantPropertyName == "GeometryKeystoneTiltY")
			{
				float keystoneTiltY;
				if (pps.TryGetValue<float>("KeystoneTiltY", out keystoneTiltY))
				{
					cmd.Parameters[vlfi.DatabaseKey].Value = keystoneTiltY;
				}
			}
			else if (variantPropertyName == "TargetEnable")
			{
				// TargetEnable is always written as 1, whatever pps holds.
				cmd.Parameters[vlfi.DatabaseKey].Value = 1;
			}
			else if (variantPropertyName == "Moire")
			{
				float moireAmount = 0f;
				int moirePattern = 0;
				// The non-short-circuit '|' makes both reads run, so both out variables are set
				// even when the first read succeeds. If either property exists, both values are
				// written as "amount;pattern", e.g. "<StrFloat3 of amount>;2" for pattern 2.
				if (pps.TryGetValue<float>("MoireAmount", out moireAmount) | pps.TryGetValue<int>("MoirePattern", out moirePattern))
				{
					cmd.Parameters[vlfi.DatabaseKey].Value = ImagePersistency.StrFloat3(moireAmount) + ";" + moirePattern.ToString();
				}
			}
			else if (variantPropertyName == "ChromaticAberrationLens" || variantPropertyName == "ChromaticAberrationCustom")
			{
				ChromaticAberration chromaticAberration;
				if (pps.TryGetValue<ChromaticAberration>(vlfi.VariantPropertyName, out chromaticAberration))
				{
					cmd.Parameters[vlfi.DatabaseKey].Value = ImagePersistency.StrChromaticAberration(chromaticAberration);
				}
			}
			else if (variantPropertyName == "LensId" || variantPropertyName == "LensRevisionId")
			{
				Guid lensId;
				if (pps.TryGetValue<Guid>(vlfi.VariantPropertyName, out lensId))
				{
					// Lens and lens-revision GUIDs are stored in upper-case "D" form, matching the
					// variant UUID column.
					cmd.Parameters[vlfi.DatabaseKey].Value = lensId.ToString("D").ToUpperInvariant();
				}
			}
			else if (variantPropertyName == "GradationCurve" || variantPropertyName == "GradationCurveRed" || variantPropertyName == "GradationCurveGreen" || variantPropertyName == "GradationCurveBlue" || variantPropertyName == "GradationCurveY")
			{
				PointF[] curvePoints;
				if (pps.TryGetValue<PointF[]>(vlfi.VariantPropertyName, out curvePoints))
				{
					cmd.Parameters[vlfi.DatabaseKey].Value = ImagePersistency.StrGradationCurve(curvePoints);
				}
			}
			else if (variantPropertyName == "CropRawUnconstrained")
			{
				CropRectangle cropRectangle;
				if (pps.TryGetValue<CropRectangle>(vlfi.VariantPropertyName, out cropRectangle))
				{
					cmd.Parameters[vlfi.DatabaseKey].Value = ImagePersistency.StrCrop(cropRectangle);
				}
			}
			else if (variantPropertyName == "Vignetting")
			{
				string vignetting = ImagePersistency.LensVignettingStr(pps);
				if (vignetting != null)
				{
					cmd.Parameters[vlfi.DatabaseKey].Value = vignetting;
				}
			}
			else if (variantPropertyName == "CorrespondingPoints")
			{
				ImmutableList<CorrespondingPoint> correspondingPoints;
				if (pps.TryGetValue<ImmutableList<CorrespondingPoint>>("CorrespondingPoints", out correspondingPoints))
				{
					cmd.Parameters[vlfi.DatabaseKey].Value = ImagePersistency.CorrespondingPointsStr(correspondingPoints);
				}
			}
			else if (variantPropertyName == "AllowDistortedCorners")
			{
				CanvasClip canvasClip;
				if (pps.TryGetValue<CanvasClip>("AllowDistortedCorners", out canvasClip))
				{
					// The CanvasClip value is stored as a 64-bit integer.
					cmd.Parameters[vlfi.DatabaseKey].Value = (long)canvasClip;
				}
			}
			else if (variantPropertyName == "LayerSelectPoint")
			{
				PointF layerSelectPoint;
				if (pps.TryGetValue<PointF>("LayerSelectPoint", out layerSelectPoint))
				{
					cmd.Parameters[vlfi.DatabaseKey].Value = ImagePersistency.StrPointF(layerSelectPoint);
				}
			}
			else if (variantPropertyName == "FilmGrainType")
			{
				FilmGrainType filmGrainType;
				if (pps.TryGetValue<FilmGrainType>("FilmGrainType", out filmGrainType))
				{
					cmd.Parameters[vlfi.DatabaseKey].Value = (int)filmGrainType;
				}
			}
			else if (variantPropertyName == "UnsharpMaskMethod")
			{
				UsmMethod unsharpMaskMethod;
				if (pps.TryGetValue<UsmMethod>("UnsharpMaskMethod", out unsharpMaskMethod))
				{
					// Whenever the property exists, this column gets 0, whatever UnsharpMaskMethod
					// value was read.
					cmd.Parameters[vlfi.DatabaseKey].Value = 0;
				}
			}
			else if (variantPropertyName == "ClarityMethod")
			{
				ClarityMethod clarityMethod;
				if (pps.TryGetValue<ClarityMethod>("ClarityMethod", out clarityMethod))
				{
					cmd.Parameters[vlfi.DatabaseKey].Value = (int)clarityMethod;
				}
			}
			else if (variantPropertyName == "SurfaceSmoothnessAmount" || variantPropertyName == "NoiseDetailsAmount")
			{
				int amount;
				if (pps.TryGetValue<int>(vlfi.VariantPropertyName, out amount))
				{
					// The amount is read as an int and stored as a float.
					cmd.Parameters[vlfi.DatabaseKey].Value = (float)amount;
				}
			}
			else if (variantPropertyName == "TechnicalProcessingMethod")
			{
				TechnicalProcessingMethod technicalProcessingMethod;
				if (pps.TryGetValue<TechnicalProcessingMethod>("TechnicalProcessingMethod", out technicalProcessingMethod))
				{
					// Unlike the other enum branches, this one passes the enum value itself, not
					// an int cast.
					cmd.Parameters[vlfi.DatabaseKey].Value = technicalProcessingMethod;
				}
			}
			else if (variantPropertyName == "LccidForPersistency" || variantPropertyName == "ColorProfileForPersistency")
			{
				McSideCarID sideCarId;
				if (pps.TryGetValue<McSideCarID>(vlfi.VariantPropertyName, out sideCarId))
				{
					// Only the FileName of the side-car ID is stored.
					cmd.Parameters[vlfi.DatabaseKey].Value = sideCarId.FileName;
				}
			}
			else
			{
				object obj = null;
				// Every integer DbType reads the property as int, and any type without its own
				// case reads it as string. Only the Single case checks Contains first and leaves
				// obj null when the property is missing.
				switch (vlfi.Type)
				{
				case DbType.Boolean:
					obj = pps.GetValue<bool>(vlfi.VariantPropertyName);
					break;
				case DbType.Int16:
				case DbType.Int32:
				case DbType.Int64:
					obj = pps.GetValue<int>(vlfi.VariantPropertyName);
					break;
				case DbType.Single:
					if (pps != null && pps.Contains(vlfi.VariantPropertyName))
					{
						obj = pps.GetValue<float>(vlfi.VariantPropertyName);
					}
					break;
				default:
					obj = pps.GetValue<string>(vlfi.VariantPropertyName);
					break;
				}
				// Without includeDefaults, a property missing from pps is written as null, even if
				// the switch above read a value for it.
				if (!includeDefaults && !pps.Contains(vlfi.VariantPropertyName))
				{
					obj = null;
				}
				cmd.Parameters[vlfi.DatabaseKey].Value = obj;
			}
		}

		/// <summary>
		/// Returns Error without touching the database for a null variant, one from another
		/// document or one whose image is not an IPersistencyImage. Otherwise it inserts the row,
		/// writes its layers, rewrites the row with the layer keys and then writes style layers.
		/// </summary>
		internal override DbResult InsertVariant(IPersistentDocument document, IPersistencyVariant v, long index)
		{
			if (v == null || v.Document != document || !(v.Image is IPersistencyImage))
			{
				DebugLine(false, TraceLevel.Default, TraceTag.Save, "Invalid variant, unable to persist...");
				return DbResult.Error;
			}
			// The canvas size is computed once outside the locks, and its text is reused by both
			// the insert and the update.
			SizeF canvasSize = VariantGeometryTransformer.FromVariant(v).CanvasSize;
			long firstStyleIndex = 0L;
			object obj;
			double? lastMetadataModificationDate;
			double? rawMetadataModificationDate;
			double? xmpMetadataModificationDate;
			string canvasSizeText;
			lock (mInsertVariant)
			{
				// The command object is shared, so its parameters are cleared first to drop values
				// left from an earlier call.
				ClearAllParameterValues(mInsertVariant);
				mInsertVariant.Parameters["Z_ENT"].Value = GetEntityID(ctVariant);
				mInsertVariant.Parameters["ZINDEX"].Value = index;
				mInsertVariant.Parameters["ZVARIANTUUID"].Value = v.UUID.ToString("D").ToUpperInvariant();
				mInsertVariant.Parameters["ZIMAGE"].Value = ((IPersistencyImage)v.Image).DataBaseId;
				// Each date is converted once and kept, so the insert and the later update store
				// the same values.
				lastMetadataModificationDate = Date2Single(v.LastMetadataModificationDate);
				mInsertVariant.Parameters["ZLASTMETADATAMODIFICATIONDATE"].Value = lastMetadataModificationDate;
				rawMetadataModificationDate = Date2Single(v.RAWMetadataModificationDate);
				mInsertVariant.Parameters["ZRAWMETADATAMODIFICATIONDATE"].Value = rawMetadataModificationDate;
				xmpMetadataModificationDate = Date2Single(v.XMPMetadataModificationDate);
				mInsertVariant.Parameters["ZXMPMETADATAMODIFICATIONDATE"].Value = xmpMetadataModificationDate;
				mInsertVariant.Parameters["ZISMODIFIED"].Value = v.IsModified;
				canvasSizeText = ImagePersistency.StrFloatPair_3(canvasSize.Width, canvasSize.Height);
				mInsertVariant.Parameters["ZCANVASSIZE"].Value = canvasSizeText;
				mInsertVariant.Parameters["ZANNOTATION"].Value = v.Annotations.SerializeToString();
				mInsertVariant.Parameters["ZPROCESSINGENGINE"].Value = (int)v.ProcessingEngine;
				mInsertVariant.Parameters["ZOFFLINEPROPERTIES"].Value = v.Settings.OfflineProperties;
				// The shared connection is also locked during execution, so it is not used by
				// another command at the same time.
				lock (mInsertVariant.Connection)
				{
					obj = mInsertVariant.CO_ExecuteScalar(this);
				}
				// A null key returns Error before any layer or style row is written for the
				// variant.
				if (obj == null)
				{
					LogLineAndDebugFail("Error: InsertVariant: newPK is null after mInsertVariant.CO_ExecuteScalar");
					return DbResult.Error;
				}
			}
			long variantPk = (long)obj;
			// Layers need the new variant key, so they can only be written after the insert has
			// returned it.
			InsertOrUpdateVariantLayers(document, v, variantPk, false);
			// This update runs after InsertOrUpdateVariantLayers, and it reads the adjustment,
			// combined and default layer IDs from v only at this point, to store them with the
			// variant.
			lock (mUpdateVariant)
			{
				ClearAllParameterValues(mUpdateVariant);
				mUpdateVariant.Parameters["ZINDEX"].Value = index;
				mUpdateVariant.Parameters["Z_PK"].Value = obj;
				mUpdateVariant.Parameters["ZLASTMETADATAMODIFICATIONDATE"].Value = lastMetadataModificationDate;
				mUpdateVariant.Parameters["ZRAWMETADATAMODIFICATIONDATE"].Value = rawMetadataModificationDate;
				mUpdateVariant.Parameters["ZXMPMETADATAMODIFICATIONDATE"].Value = xmpMetadataModificationDate;
				mUpdateVariant.Parameters["ZADJUSTMENTLAYER"].Value = v.AdjustmentsLayerDataBaseID;
				mUpdateVariant.Parameters["ZCOMBINEDSETTINGS"].Value = v.CombinedLayerDataBaseID;
				mUpdateVariant.Parameters["ZDEFAULTLAYER"].Value = v.DefaultLayerDatabaseID;
				mUpdateVariant.Parameters["ZISMODIFIED"].Value = v.IsModified;
				mUpdateVariant.Parameters["ZCANVASSIZE"].Value = canvasSizeText;
				mUpdateVariant.Parameters["ZANNOTATION"].Value = v.Annotations.SerializeToString();
				mUpdateVariant.Parameters["ZPROCESSINGENGINE"].Value = (int)v.ProcessingEngine;
				mUpdateVariant.Parameters["ZOFFLINEPROPERTIES"].Value = v.Settings.OfflineProperties;
				mUpdateVariant.CO_ExecuteNonQuery(this);
			}
			// The variant's key is assigned only after both the insert and the update have
			// executed.
			v.DatabaseId = variantPk;
			// firstStyleIndex stays 0 here, so style layer indexes start at 0.
			InsertVariantStyles(document, v, variantPk, firstStyleIndex);
			return DbResult.Ok;
		}

		/// <summary>
		/// Writes one ZVARIANTLAYER row per style of the variant, with indexes counting up from
		/// index. It then deletes every other style-layer row of the variant, so the stored styles
		/// match the current list.
		/// </summary>
		private void InsertVariantStyles(IPersistentDocument document, IPersistencyVariant argVariant, long argVariantPk, long index)
		{
			var kept = new List<long>();
			foreach (Style item in argVariant.Settings.GetStylesDeepCopy(false))
			{
				// Finds an existing style-layer row for this variant and style UUID, if there is
				// one.
				SQLiteCommand sQLiteCommand = SQLiteCommandFactory.create("SELECT Z_PK FROM ZVARIANTLAYER " + "WHERE ZVARIANT = @variantPk " + "AND ZSTYLEUUID = @styleUuid " + "AND Z_ENT = @entityId", Connection);
				sQLiteCommand.Parameters.AddWithValue("@variantPk", argVariantPk);
				sQLiteCommand.Parameters.AddWithValue("@styleUuid", item.UUID.ToString("D").ToUpperInvariant());
				sQLiteCommand.Parameters.AddWithValue("@entityId", GetEntityID(ctVariantStyleLayer));
				long databaseId = item.GetDatabaseId(document);
				long existingLayerPk = -1L;
				object obj = sQLiteCommand.CO_ExecuteScalar(this);
				if (obj != null)
				{
					existingLayerPk = Convert.ToInt64(obj);
					// An existing row for the style takes precedence over the ID the style reports
					// for this document, so the row is updated rather than duplicated.
					if (existingLayerPk != databaseId)
					{
						databaseId = existingLayerPk;
					}
				}
				// index++ gives each style the next index, e.g. start 0 with three styles gives 0,
				// 1 and 2.
				long layerPk = UpdateVariantLayer(document, argVariant, item, argVariantPk, ctVariantStyleLayer, index++, databaseId);
				// When UpdateVariantLayer returns a different key, for instance a newly inserted
				// row, it is stored on the style for this document.
				if (databaseId != layerPk)
				{
					item.SetDataBaseId(document, layerPk);
				}
				kept.Add(layerPk);
			}
			// The rows of styles taken off the stack go, so that they are not loaded again.
			using (SQLiteCommand delete = SQLiteCommandFactory.create("DELETE FROM ZVARIANTLAYER WHERE ZVARIANT = @variantPk AND Z_ENT = @entityId AND Z_PK NOT IN (" + string.Join(", ", kept.Select((k, i) => "@kept" + i)) + ")", Connection))
			{
				delete.Parameters.AddWithValue("@variantPk", argVariantPk);
				delete.Parameters.AddWithValue("@entityId", GetEntityID(ctVariantStyleLayer));
				// Each kept key is bound as its own @keptN parameter, matching the placeholders
				// built into the statement text. With no styles the list is empty, SQLite accepts
				// "NOT IN ()", and every style-layer row of the variant is deleted.
				for (int i = 0; i < kept.Count; i++)
				{
					delete.Parameters.AddWithValue("@kept" + i, kept[i]);
				}
				delete.CO_ExecuteNonQuery(this);
			}
		}

		/// <summary>
		/// Deletes the layer row and then its metadata row by their own keys. Each delete has its
		/// own try/catch, so a failure is logged and the other delete still runs; no exception
		/// leaves the method.
		/// </summary>
		private void DeleteLayer(long argVariantLayerId, long argVariantLayerZMETADATAId)
		{
			try
			{
				// The shared prepared command is cloned, so setting Z_PK does not change the
				// parameters of the shared instance.
				using (SQLiteCommand deleteLayerCommand = (SQLiteCommand)m_deleteVariantLayer.Clone())
				{
					deleteLayerCommand.Parameters["Z_PK"].Value = argVariantLayerId;
					deleteLayerCommand.CO_ExecuteNonQuery(this);
				}
			}
			catch (Exception)
			{
				LogLineAndDebugFail("Failed to remove layer from database, pk: " + argVariantLayerId);
			}
			try
			{
				using (SQLiteCommand deleteMetadataCommand = (SQLiteCommand)m_deleteVariantMetadata.Clone())
				{
					deleteMetadataCommand.Parameters["Z_PK"].Value = argVariantLayerZMETADATAId;
					deleteMetadataCommand.CO_ExecuteNonQuery(this);
				}
			}
			catch (Exception)
			{
				LogLineAndDebugFail("Failed to remove row from ZMETADATA database, pk: " + argVariantLayerZMETADATAId);
			}
		}

		/// <summary>
		/// Forwards to InsertVariantStyles, so inserts and updates write style layers the same way,
		/// including the deletion of rows for removed styles.
		/// </summary>
		private void InsertOrUpdateVariantStyles(IPersistentDocument document, IPersistencyVariant v, long argVariantPk, long layerIndex)
		{
			InsertVariantStyles(document, v, argVariantPk, layerIndex);
		}

		/// <summary>
		/// Runs the cloned image-path command for one image row; either path key may be null and is
		/// passed as is.
		/// </summary>
		internal override void UpdateImagePath(long ImagedatabaseID, long? oldPathPK, long? newPathPK)
		{
			using (SQLiteCommand sQLiteCommand = (SQLiteCommand)m_updateImagePath.Clone())
			{
				sQLiteCommand.Parameters["Z_PK"].Value = ImagedatabaseID;
				sQLiteCommand.Parameters["OLDPATH_PK"].Value = oldPathPK;
				sQLiteCommand.Parameters["NEWPATH_PK"].Value = newPathPK;
				sQLiteCommand.CO_ExecuteNonQuery(this);
			}
		}

		/// <summary>
		/// A moved image is handled by the same path update as any other path change.
		/// </summary>
		internal override void UpdateImagePathWhenMoved(long imageDatabaseID, long? oldPathPK, long? newPathPK)
		{
			UpdateImagePath(imageDatabaseID, oldPathPK, newPathPK);
		}

		/// <summary>
		/// Sets ZIMAGEFILENAME on the image row with key databaseID through a clone of the shared
		/// rename command.
		/// </summary>
		internal override void RenameImage(long databaseID, string fileName)
		{
			using (SQLiteCommand sQLiteCommand = (SQLiteCommand)mRenameImage.Clone())
			{
				sQLiteCommand.Parameters["ZIMAGEFILENAME"].Value = fileName;
				sQLiteCommand.Parameters["Z_PK"].Value = databaseID;
				sQLiteCommand.CO_ExecuteNonQuery(this);
			}
		}
	}
}
