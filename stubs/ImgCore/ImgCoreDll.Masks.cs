// Stand-in for the native image engine (ImgCoreDll.dll): local adjustment masks. See
// ImgCoreDll.cs. A mask keeps its size, its kind and parameters, its sub masks and composition,
// its cover settings, its metadata bytes and the next mask in a chain. Painting strokes are
// counted, not drawn; a mask computed from image pixels (colour range, refine) needs the renderer
// and answers resUnsupported.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace ImgCore
{
	public static partial class ImgCoreDll
	{
		private sealed class Mask
		{
			public int Width;
			public int Height;
			public IC_MaskType Type = IC_MaskType.Rasterized;
			public bool Inverted;
			public bool Filled;
			public float Density = 1f;
			public int Strokes;
			public bool InPath;
			public IC_LinearGradientParameters Linear;
			public IC_RadialGradientParameters Radial;
			public IC_MaskRangeParametersLuma Luma;
			public IC_MaskCompositionParameters Composition = new IC_MaskCompositionParameters { Enable = true, Opacity = 1f };
			public IC_MaskCoverParameters Cover;
			public byte[] Info = new byte[0];
			public Dictionary<IC_DrawBufUserBlockType, byte[]> DataBlocks = new Dictionary<IC_DrawBufUserBlockType, byte[]>();
			public Mask[] SubMasks = new Mask[0];
			public Mask Next;

			public Mask Copy()
			{
				var copy = (Mask)MemberwiseClone();
				copy.SubMasks = SubMasks.Select(m => m.Copy()).ToArray();
				copy.DataBlocks = new Dictionary<IC_DrawBufUserBlockType, byte[]>(DataBlocks);
				return copy;
			}
		}

		private static Mask GetMask(SafeHandle argHandle) => Get<Mask>(argHandle);

		private static LocalAdjustmentsMaskHandle NewMaskHandle(Mask argMask) => LocalAdjustmentsMaskHandle.FromHandle(Add(argMask), true);

		/// <summary>
		/// Runs argChange on a copy of the input mask and hands the copy out as a new mask.
		/// </summary>
		private static IC_Result Derive(LocalAdjustmentsMaskHandle argInput, out LocalAdjustmentsMaskHandle argOutput, Action<Mask> argChange)
		{
			argOutput = null;
			var mask = GetMask(argInput);
			if (mask == null)
				return IC_Result.resMaskHandleError;
			var copy = mask.Copy();
			argChange(copy);
			argOutput = NewMaskHandle(copy);
			return IC_Result.resOK;
		}

		private static IC_Result Change(LocalAdjustmentsMaskHandle argMask, Action<Mask> argChange)
		{
			var mask = GetMask(argMask);
			if (mask == null)
				return IC_Result.resMaskHandleError;
			argChange(mask);
			return IC_Result.resOK;
		}

		public static IC_Result IC_MaskCreate(int argWidth, int argHeight, out IntPtr argMask)
		{
			argMask = IntPtr.Zero;
			if (argWidth <= 0 || argHeight <= 0)
				return IC_Result.resInvalidParameter;
			argMask = Add(new Mask { Width = argWidth, Height = argHeight });
			return IC_Result.resOK;
		}

		public static IC_Result IC_MaskClone(LocalAdjustmentsMaskHandle argMask, out IntPtr argClone)
		{
			var mask = GetMask(argMask);
			argClone = mask == null ? IntPtr.Zero : Add(mask.Copy());
			return mask == null ? IC_Result.resMaskHandleError : IC_Result.resOK;
		}

		public static IC_Result IC_MaskCloneMove(LocalAdjustmentsMaskHandle argMask, out IntPtr argClone, int argMoveX, int argMoveY)
		{
			return IC_MaskClone(argMask, out argClone);
		}

		public static void IC_MaskFree(IntPtr argMask)
		{
			Remove(argMask);
		}

		public static IC_Result IC_MaskGetType(LocalAdjustmentsMaskHandle argMask, out IC_MaskType argType)
		{
			var mask = GetMask(argMask);
			argType = mask?.Type ?? IC_MaskType.Rasterized;
			return mask == null ? IC_Result.resMaskHandleError : IC_Result.resOK;
		}

		/// <summary>
		/// 1 when the mask has the image's size, so it can be used on it, 0 otherwise.
		/// </summary>
		public static int IC_MaskMatch(ImageCoreImageHandle argImage, LocalAdjustmentsMaskHandle argMask)
		{
			var image = Get<ImageFile>(argImage);
			var mask = GetMask(argMask);
			return image != null && mask != null && image.Width == mask.Width && image.Height == mask.Height ? 1 : 0;
		}

		public static IC_Result IC_MaskSetInfo(LocalAdjustmentsMaskHandle argMask, int argLength, IntPtr argData)
		{
			var bytes = new byte[Math.Max(0, argLength)];
			if (argLength > 0)
				Marshal.Copy(argData, bytes, 0, argLength);
			return Change(argMask, m => m.Info = bytes);
		}

		/// <summary>
		/// Gives the size of the stored metadata, and copies it when a buffer big enough is passed.
		/// </summary>
		public static IC_Result IC_MaskGetInfo(LocalAdjustmentsMaskHandle argMask, out int argLength, int argBufferSize, IntPtr argBuffer)
		{
			var mask = GetMask(argMask);
			argLength = mask?.Info.Length ?? 0;
			if (mask == null)
				return IC_Result.resMaskHandleError;
			if (argBuffer != IntPtr.Zero)
			{
				if (argBufferSize < mask.Info.Length)
					return IC_Result.resInvalidParameter;
				Marshal.Copy(mask.Info, 0, argBuffer, mask.Info.Length);
			}
			return IC_Result.resOK;
		}

		/// <summary>
		/// Keeps a copy of the caller's data block under its type.
		/// </summary>
		public static IC_Result IC_MaskSetDataBlock64(LocalAdjustmentsMaskHandle argMask, IC_DrawBufUserBlockType argType, ulong argLength, IntPtr argData)
		{
			var bytes = new byte[(int)argLength];
			if (argLength > 0)
				Marshal.Copy(argData, bytes, 0, bytes.Length);
			return Change(argMask, m => m.DataBlocks[argType] = bytes);
		}

		public static IC_Result IC_MaskCoverGetType(LocalAdjustmentsMaskHandle argMask, out IC_MaskCoverType argType)
		{
			var mask = GetMask(argMask);
			argType = mask?.Cover.type ?? IC_MaskCoverType.maskCoverNone;
			return mask == null ? IC_Result.resMaskHandleError : IC_Result.resOK;
		}

		public static IC_Result IC_MaskCoverSetType(LocalAdjustmentsMaskHandle argMask, out LocalAdjustmentsMaskHandle argResult, IC_MaskCoverType argType)
		{
			return Derive(argMask, out argResult, m => m.Cover.type = argType);
		}

		public static IC_Result IC_SetNextMask(LocalAdjustmentsMaskHandle argMask, LocalAdjustmentsMaskHandle argNext)
		{
			var next = GetMask(argNext);
			return Change(argMask, m => m.Next = next);
		}

		public static IC_Result IC_MaskInvert(LocalAdjustmentsMaskHandle argMask, out LocalAdjustmentsMaskHandle argResult) => Derive(argMask, out argResult, m => m.Inverted = !m.Inverted);

		public static IC_Result IC_MaskFill(LocalAdjustmentsMaskHandle argMask, out LocalAdjustmentsMaskHandle argResult) => Derive(argMask, out argResult, m => { m.Filled = true; m.Inverted = false; m.Strokes = 0; m.Type = IC_MaskType.Rasterized; });

		/// <summary>
		/// A painted mask with no strokes on it (empty, or filled and then homogenized) has one value
		/// everywhere: 0 empty, its density filled, the other way round when inverted.
		/// </summary>
		public static IC_Result IC_MaskIsConstant(LocalAdjustmentsMaskHandle argMask, out bool argIsConstant, out float argDensity)
		{
			var mask = GetMask(argMask);
			argIsConstant = mask != null && mask.Type == IC_MaskType.Rasterized && mask.SubMasks.Length == 0 && mask.Strokes == 0;
			var density = mask != null && mask.Filled ? mask.Density : 0f;
			argDensity = mask != null && mask.Inverted ? 1f - density : density;
			return mask == null ? IC_Result.resMaskHandleError : IC_Result.resOK;
		}

		public static IC_Result IC_MaskClear(LocalAdjustmentsMaskHandle argMask, out LocalAdjustmentsMaskHandle argResult)
		{
			return Derive(argMask, out argResult, m => { m.Filled = false; m.Inverted = false; m.Strokes = 0; m.Type = IC_MaskType.Rasterized; m.SubMasks = new Mask[0]; });
		}

		public static IC_Result IC_MaskHomogenize(LocalAdjustmentsMaskHandle argMask, out LocalAdjustmentsMaskHandle argResult, float argDensity)
		{
			return Derive(argMask, out argResult, m => m.Density = argDensity);
		}

		public static IC_Result IC_MaskFeather(LocalAdjustmentsMaskHandle argMask, out LocalAdjustmentsMaskHandle argResult, float argRadius)
		{
			return Derive(argMask, out argResult, m => { });
		}

		public static IC_Result IC_MaskRasterize(LocalAdjustmentsMaskHandle argMask, out LocalAdjustmentsMaskHandle argResult)
		{
			return Derive(argMask, out argResult, m => m.Type = IC_MaskType.Rasterized);
		}

		public static IC_Result IC_MaskLinearGradientMake(LocalAdjustmentsMaskHandle argMask, out LocalAdjustmentsMaskHandle argResult, ref IC_LinearGradientParameters argParameters)
		{
			var parameters = argParameters;
			return Derive(argMask, out argResult, m => { m.Type = IC_MaskType.LinearGradient; m.Linear = parameters; });
		}

		public static IC_Result IC_MaskLinearGradientGet(LocalAdjustmentsMaskHandle argMask, out IC_LinearGradientParameters argParameters)
		{
			var mask = GetMask(argMask);
			argParameters = mask?.Linear ?? default(IC_LinearGradientParameters);
			return mask?.Type == IC_MaskType.LinearGradient ? IC_Result.resOK : IC_Result.resMaskError;
		}

		public static IC_Result IC_MaskRadialGradientMake(LocalAdjustmentsMaskHandle argMask, out LocalAdjustmentsMaskHandle argResult, ref IC_RadialGradientParameters argParameters)
		{
			var parameters = argParameters;
			return Derive(argMask, out argResult, m => { m.Type = IC_MaskType.RadialGradient; m.Radial = parameters; });
		}

		public static IC_Result IC_MaskRadialGradientGet(LocalAdjustmentsMaskHandle argMask, out IC_RadialGradientParameters argParameters)
		{
			var mask = GetMask(argMask);
			argParameters = mask?.Radial ?? default(IC_RadialGradientParameters);
			return mask?.Type == IC_MaskType.RadialGradient ? IC_Result.resOK : IC_Result.resMaskError;
		}

		public static IC_Result IC_MaskDrawGradient(LocalAdjustmentsMaskHandle argMask, float argX1, float argY1, float argX2, float argY2, IntPtr argReserved)
		{
			return Change(argMask, m => m.Strokes++);
		}

		public static IC_Result IC_MaskRangeLumaCompute(LocalAdjustmentsMaskHandle argMask, out LocalAdjustmentsMaskHandle argResult, ImageCoreImageHandle argImage, ref IC_ProcessSettings argSettings, ref IC_MaskRangeParametersLuma argParameters, int argLocalAdjustmentIndex)
		{
			var parameters = argParameters;
			return Derive(argMask, out argResult, m => { m.Type = IC_MaskType.Luma; m.Luma = parameters; });
		}

		public static IC_Result IC_MaskRangeLumaGet(LocalAdjustmentsMaskHandle argMask, out IC_MaskRangeParametersLuma argParameters)
		{
			var mask = GetMask(argMask);
			argParameters = mask?.Luma ?? default(IC_MaskRangeParametersLuma);
			return mask?.Type == IC_MaskType.Luma ? IC_Result.resOK : IC_Result.resMaskError;
		}

		public static IC_Result IC_MaskCompositeBuild(LocalAdjustmentsMaskHandle[] argMasks, out LocalAdjustmentsMaskHandle argComposite)
		{
			argComposite = null;
			var masks = argMasks?.Select(GetMask).ToArray();
			if (masks == null || masks.Length == 0 || masks.Any(m => m == null))
				return IC_Result.resMaskHandleError;
			argComposite = NewMaskHandle(new Mask { Width = masks[0].Width, Height = masks[0].Height, Type = IC_MaskType.Composite, SubMasks = masks.Select(m => m.Copy()).ToArray() });
			return IC_Result.resOK;
		}

		public static IC_Result IC_MaskCompositeExtract(LocalAdjustmentsMaskHandle argComposite, out LocalAdjustmentsMaskHandle[] argMasks)
		{
			var mask = GetMask(argComposite);
			argMasks = mask == null ? new LocalAdjustmentsMaskHandle[0] : mask.SubMasks.Select(m => NewMaskHandle(m.Copy())).ToArray();
			return mask == null ? IC_Result.resMaskHandleError : IC_Result.resOK;
		}

		public static IC_Result IC_MaskCompositionGet(LocalAdjustmentsMaskHandle argMask, out IC_MaskCompositionParameters argParameters)
		{
			var mask = GetMask(argMask);
			argParameters = mask?.Composition ?? default(IC_MaskCompositionParameters);
			return mask == null ? IC_Result.resMaskHandleError : IC_Result.resOK;
		}

		public static IC_Result IC_MaskCompositionSet(LocalAdjustmentsMaskHandle argMask, out LocalAdjustmentsMaskHandle argResult, ref IC_MaskCompositionParameters argParameters)
		{
			var parameters = argParameters;
			return Derive(argMask, out argResult, m => m.Composition = parameters);
		}

		public static IC_Result IC_MaskCoverGet(LocalAdjustmentsMaskHandle argMask, out IC_MaskCoverParameters argParameters)
		{
			var mask = GetMask(argMask);
			argParameters = mask?.Cover ?? default(IC_MaskCoverParameters);
			return mask == null ? IC_Result.resMaskHandleError : IC_Result.resOK;
		}

		public static IC_Result IC_MaskCoverSet(LocalAdjustmentsMaskHandle argMask, ref IC_MaskCoverParameters argParameters)
		{
			var parameters = argParameters;
			return Change(argMask, m => m.Cover = parameters);
		}

		public static IC_Result IC_MaskBeginPath(LocalAdjustmentsMaskHandle argMask, IC_BrushMode argMode, ImageCoreImageHandle argImage, ref IC_MaskDrawParameters argParameters, ref IC_ProcessSettings argSettings, int argMaskIndex)
		{
			return Change(argMask, m => m.InPath = true);
		}

		public static IC_Result IC_MaskDrawPath(LocalAdjustmentsMaskHandle argMask, int argFlags, int argCount, IntPtr argBrushes, IntPtr argX, IntPtr argY, IntPtr argTimeStamps, IntPtr argDrawnCount)
		{
			return Change(argMask, m =>
			{
				m.Strokes += argCount;
				if (argDrawnCount != IntPtr.Zero)
					Marshal.WriteInt32(argDrawnCount, argCount);
			});
		}

		public static IC_Result IC_MaskEndPath(LocalAdjustmentsMaskHandle argMask) => Change(argMask, m => m.InPath = false);

		/// <summary>
		/// The brush outline as the cursor shows it: the outer radius, the radius of the hard core
		/// and the opacity.
		/// </summary>
		public static IC_Result IC_MaskGetBrushShapeTransitional(IntPtr argBrush, IC_BrushMode argMode, IntPtr argReserved, out int argShapeType, float[] argShape)
		{
			var brush = Marshal.PtrToStructure<IC_Brush>(argBrush);
			argShapeType = (int)(brush.hardness < 1f ? IC_BrushShape.IC_BRUSH_BLURRED_CIRCULAR : IC_BrushShape.IC_BRUSH_CIRCULAR);
			argShape[0] = brush.size / 2;
			argShape[1] = brush.size / 2 * brush.hardness;
			argShape[2] = brush.opacity;
			return IC_Result.resOK;
		}

		/// <summary>
		/// Gives the mask the new size.
		/// </summary>
		public static int IC_MaskReshape(LocalAdjustmentsMaskHandle argMask, int argWidth, int argHeight, int argMoveX, int argMoveY, IC_MaskReshapeTransform argTransform, IC_MaskReshapeMode argMode, out LocalAdjustmentsMaskHandle argResult)
		{
			return (int)Derive(argMask, out argResult, m => { m.Width = argWidth; m.Height = argHeight; });
		}

		public static IC_Result IC_MaskReshapePt(LocalAdjustmentsMaskHandle argMask, int argWidth, int argHeight, int argMoveX, int argMoveY, IC_MaskReshapeTransform argTransform, IC_MaskReshapeMode argMode, IC_POINTF argPoint, out IC_POINTF argResult)
		{
			var mask = GetMask(argMask);
			argResult = argPoint;
			if (mask == null)
				return IC_Result.resMaskHandleError;
			bool turned = argTransform == IC_MaskReshapeTransform.mrtRotate90 || argTransform == IC_MaskReshapeTransform.mrtRotate270;
			float sx = (float)argWidth / (turned ? mask.Height : mask.Width);
			float sy = (float)argHeight / (turned ? mask.Width : mask.Height);
			float x = argPoint.x, y = argPoint.y;
			switch (argTransform)
			{
				case IC_MaskReshapeTransform.mrtRotate90: argResult = new IC_POINTF { x = (mask.Height - y) * sx, y = x * sy }; break;
				case IC_MaskReshapeTransform.mrtRotate180: argResult = new IC_POINTF { x = (mask.Width - x) * sx, y = (mask.Height - y) * sy }; break;
				case IC_MaskReshapeTransform.mrtRotate270: argResult = new IC_POINTF { x = y * sx, y = (mask.Width - x) * sy }; break;
				case IC_MaskReshapeTransform.mrtFlipHorz: argResult = new IC_POINTF { x = (mask.Width - x) * sx, y = y * sy }; break;
				case IC_MaskReshapeTransform.mrtFlipVert: argResult = new IC_POINTF { x = x * sx, y = (mask.Height - y) * sy }; break;
				default: argResult = new IC_POINTF { x = x * sx, y = y * sy }; break;
			}
			return IC_Result.resOK;
		}

		public static IC_Result IC_MaskFromColorCorrections(LocalAdjustmentsMaskHandle argMask, ImageCoreImageHandle argImage, ref IC_ProcessSettings argSettings)
		{
			return GetMask(argMask) == null ? IC_Result.resMaskHandleError : IC_Result.resUnsupported;
		}

		public static IC_Result IC_MaskRefine(LocalAdjustmentsMaskHandle argMask, out LocalAdjustmentsMaskHandle argResult, ImageCoreImageHandle argImage, ref IC_ProcessSettings argSettings, ref IC_MaskRefineParam argParameters, int argMaskIndex)
		{
			return IC_MaskRefine(argMask, out argResult, argImage, ref argSettings, ref argParameters);
		}

		public static IC_Result IC_MaskRefine(LocalAdjustmentsMaskHandle argMask, out LocalAdjustmentsMaskHandle argResult, ImageCoreImageHandle argImage, ref IC_ProcessSettings argSettings, ref IC_MaskRefineParam argParameters)
		{
			argResult = null;
			return GetMask(argMask) == null ? IC_Result.resMaskHandleError : IC_Result.resUnsupported;
		}
	}
}
