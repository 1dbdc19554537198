/*
 * Carries the outcome of one duplicate-check step and is built only through the static factories.
 * A success holds the matching candidate images and an empty warning list. A failure holds
 * warnings and an empty image list, so AnyDuplicates is false on every failure.
 */
using System.Collections.Generic;
using ALLATO.Core.Import.Hashing;
using ALLATO.Core.ModelEntities;
using ALLATO.Core.ModelEntities.Persistency;
using ALLATO.ModelEntities.FeatureSpecific;
using ALLATO.Core.Interfaces;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Import.Steps {
	public class DuplicateCheckResult {
		public readonly bool Success;
		public readonly IReadOnlyList<IImage> PotentialDuplicate;
		public readonly IReadOnlyList<string> WarningMessages;

		/// <summary>
		/// Gives each success a fresh empty warning list, so WarningMessages is not null on
		/// success.
		/// </summary>
		private DuplicateCheckResult(bool argSuccess, [NotNull] IReadOnlyList<IImage> argPotentialDuplicate) : this(
			argSuccess, argPotentialDuplicate, new List<string>()) {
		}

		private DuplicateCheckResult(bool argSuccess,
			[NotNull] IReadOnlyList<IImage> argPotentialDuplicate, [NotNull] IReadOnlyList<string> argWarningMessages) {
			Success = argSuccess;
			PotentialDuplicate = argPotentialDuplicate;
			WarningMessages = argWarningMessages;
		}

		public static DuplicateCheckResult CreateSuccess([NotNull] IReadOnlyList<IImage> argPotentialDuplicate) {
			return new DuplicateCheckResult(true, argPotentialDuplicate);
		}

		public static DuplicateCheckResult CreateFailed(string argWarningMessage) {
			return new DuplicateCheckResult(false, new List<IImage>(), new List<string>() { argWarningMessage });
		}

		public static DuplicateCheckResult CreateFailed(IReadOnlyList<string> argWarningMessages) {
			return new DuplicateCheckResult(false, new List<IImage>(), argWarningMessages);
		}

		/// <summary>
		/// Looks only at the image count and ignores Success.
		/// </summary>
		public bool AnyDuplicates() {
			return PotentialDuplicate.Count > 0;
		}
	}
}
