using ALLATO.ImageCoreWrapper;
using ALLATO.Common.ImageCore;

namespace ALLATO.Core.ModelEntities
{
	/// <summary>
	/// State checks on one image, each answering whether some variant meets the condition.
	/// </summary>
	public interface ICoreImageAvailabilityChecker
	{
		/// <summary>
		///		Availability check returning variants that are not:
		///		- marked as deleted,
		///		- marked as old version
		/// </summary>
		/// <param name="argImage">
		///		the image object to check the state for
		/// </param>
		/// <returns>
		///		true if there exist variants matching the criteria
		/// </returns>
		bool IsImageAvailable(ICoreImage argImage);

		/// <summary>
		/// Online variant is a reference and the file of this reference is missing.
		/// </summary>
		/// <param name="argImage">
		///		the image object to check the state for
		/// </param>
		/// <returns>
		///		true if there exist variants matching the criteria
		/// </returns>
		bool IsImageOffline(ICoreImage argImage);

		/// <summary>
		///		Check that image file is capture/import package,
		///		Package are not a real image
		/// </summary>
		/// <param name="argImage">
		///		the image object to check the state for
		/// </param>
		/// <returns>
		///		true if image is not package
		/// </returns>
		bool IsImagePackageProcessable(ICoreImage argImage);

		/// <summary>
		///		Availability check returning variants that are not:
		///		- processable to disk
		///		by the default rules the process is involving output recipe high (that is default for all exports)
		/// </summary>
		/// <param name="argImage">
		///		the image object to check the state for
		/// </param>
		/// <param name="argFilter">
		///		the file type filter
		/// </param>
		/// <param name="argRequiredQuality">
		///		OPTIONAL param, the required quality to be processable to disk
		/// </param>
		/// <returns>
		///		true if there exist variants matching the criteria
		/// </returns>
		// ReSharper disable once InconsistentNaming
		bool IsImageProcessableToDisk(ICoreImage argImage,
									  FilteredFileTypes argFilter,
									  DeveloperQuality argRequiredQuality = DeveloperQuality.High);

		/// <summary>
		///		Availability check returning variants that are not:
		///		- ready to an edit process
		/// </summary>
		/// <param name="argImage">
		///		the image object to check the state for
		/// </param>
		/// <param name="argFilter">
		///		the file type filter
		/// </param>
		/// <returns>
		///		true if there exist variants matching the criteria
		/// </returns>
		bool IsImageEditable(ICoreImage argImage, FilteredFileTypes argFilter);

		/// <summary>
		///		Availability check returning variants that are not:
		///		- that have any attached writable sidecars
		/// </summary>
		/// <param name="argImage">
		///		the image object to check the state for
		/// </param>
		/// <returns>
		///		true if there exist variants matching the criteria
		/// </returns>
		bool IsImageWritable(ICoreImage argImage);
	}

}
