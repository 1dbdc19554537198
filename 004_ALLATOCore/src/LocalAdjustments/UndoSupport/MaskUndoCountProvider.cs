using System;
using ImgCore;
using ALLATO.Framework;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.LocalAdjustments.UndoSupport
{
	/// <summary>
	/// Provides counting of undo actions based on the type of the mask that
	/// is being modified.
	/// </summary>
	public class MaskUndoCountProvider : IMaskUndoCounterProvider
	{
		/// <summary>
		/// Number of non-parametric operations supported by the app - this needs to be increased if more non-parametric operations are supported.
		/// </summary>
		public const int NUMBER_OF_NON_PARAMETRIC_OPERATIONS_SUPPORTED = 21;

		/// <summary>
		/// Number of parametric operations supported by the app - this needs to be increased if more parametric operations are supported.
		/// </summary>
		public const int NUMBER_OF_PARAMETRIC_OPERATIONS_SUPPORTED = 1000;

		/// <summary>
		/// Shared default used when UndoableMaskStateAction gets no provider: 1000 cheap states and
		/// 21 costly ones.
		/// </summary>
		[NotNull]
		public static IMaskUndoCounterProvider Instance = new MaskUndoCountProvider(NUMBER_OF_PARAMETRIC_OPERATIONS_SUPPORTED, NUMBER_OF_NON_PARAMETRIC_OPERATIONS_SUPPORTED);

		[NotNull]
		private readonly IUndoableMaskStateActionCounter m_nonParametricMaskStateInstanceCounter;

		[NotNull]
		private readonly IUndoableMaskStateActionCounter m_parametricMaskStateInstanceCounter;

		[NotNull]
		private static readonly IC_MaskType[] s_lowMemoryConsumptionMaskTypes = new[]
		{
			IC_MaskType.IC_MaskType_UNIFORM,
			IC_MaskType.Luma,
		};

		/// <summary>
		/// The two limits are the number of newer states after which an older state of that kind
		/// drops its undo.
		/// </summary>
		public MaskUndoCountProvider(int argLimitForParametricOperations, int argLimitForNonParametricMaskOperations)
		{
			m_parametricMaskStateInstanceCounter = new UndoableMaskStateActionCounter("Parametric", argLimitForParametricOperations);
			m_nonParametricMaskStateInstanceCounter = new UndoableMaskStateActionCounter("Non-parametric", argLimitForNonParametricMaskOperations);
		}

		/// <inheritdoc />
		[NotNull]
		public IUndoableMaskStateActionCounter GetActionCounterForMask(LocalAdjustmentsMaskHandle argMask)
		{
			// The default case is the parametric/low-memory mask, as this is what happens when trying to operate on a new layer
			if (argMask == null)
			{
				return m_parametricMaskStateInstanceCounter;
			}

			// If the type cannot be read the mask is counted as costly, which keeps fewer states
			// alive.
			var result = ImgCoreDll.IC_MaskGetType(argMask, out var type);
			if (result != IC_Result.resOK)
			{
				return m_nonParametricMaskStateInstanceCounter;
			}

			// Parametric or low memory consumption masks - not sure if any tone range masks will be low memory since they are uniform.
			if (Array.IndexOf(s_lowMemoryConsumptionMaskTypes, type) > -1)
			{
				return m_parametricMaskStateInstanceCounter;
			}

			return m_nonParametricMaskStateInstanceCounter;
		}
	}
}
