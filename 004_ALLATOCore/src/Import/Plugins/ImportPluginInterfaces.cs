using System.Collections.Generic;
using System.Threading.Tasks;
using GARTARO.ResharperAnnotations;
using ALLATO.Core.Interfaces;
using ALLATO.Core.ModelEntities;
using ALLATO.Framework;
using ALLATO.PluginContracts;

namespace ALLATO.Core.Import.Plugins {
	/// <summary>
	/// Contract for running a catalog import plugin against an open document; implementations allow
	/// only one import at a time.
	/// </summary>
	public interface IImportHandler
	{
		#region Properties

		/// <summary>
		/// Returns true if an import task is currently being processed.
		/// </summary>
		bool IsImportTaskRunning { get; }

		#endregion Properties

		#region Methods

		/// <summary>
		/// Executes the given import plugin's workflow
		/// </summary>
		/// <param name="argPlugin">The plugin to invoke</param>
		/// <param name="argDocument">The document to import into</param>
		/// <param name="argSettings">Settings overrides active for import.</param>
		/// <returns>The counts of imported, partially imported, failed and incompatible items</returns>
		[NotNull]
		Task<ImportResult> ImportAsync(
			[NotNull] ICatalogImportPlugin argPlugin, 
			[NotNull] IBriviVelDocument argDocument, 
			[NotNull] ImportSettings argSettings
			);
		
		#endregion Methods
	}

	/// <summary>
	/// Settings applied to variants while importing a catalog
	/// </summary>
	[NotNull]
	public sealed record ImportSettings(
		Engine Engine, 
		[CanBeNull] IVariantDefaultsOverrider VariantDefaultsOverrider, 
		[NotNull] IReadOnlyList<Core.Geometry.RectD> CropAspectRatios,
		bool DisableDefaultLensCorrection)
	{
	}
}
