/*
 * Holds fixed defaults and limits for overlay tool settings as read-only static properties:
 * opacity, scaling, vertical and horizontal offset, the enabled and follow-crop flags, a cap on
 * recent overlays and a default file name.
 */
namespace ALLATO.Core.Overlay
{
	public static class OverlayToolConstProperties
	{
		/// <summary>
		/// Opacity runs from 0 to 100 with a default of 50.
		/// </summary>
		public static int OVERLAY_OPACITY_DEFAULT { get; } = 50;

		public static int OVERLAY_OPACITY_MAX { get; } = 100;

		public static int OVERLAY_OPACITY_MIN { get; } = 0;

		/// <summary>
		/// Scaling runs from 10 to 400 with 100 as its default.
		/// </summary>
		public static float OVERLAY_SCALING_DEFAULT { get; } = 100.0f;

		public static float OVERLAY_SCALING_MAX { get; } = 400.0f;

		public static float OVERLAY_SCALING_MIN { get; } = 10.0f;

		/// <summary>
		/// Both offsets are symmetric around the default of 0, from -50 to 50.
		/// </summary>
		public static float OVERLAY_VERTICAL_DEFAULT { get; } = 0.0f;

		public static float OVERLAY_VERTICAL_MAX { get; } = 50.0f;

		public static float OVERLAY_VERTICAL_MIN { get; } = -50.0f;

		public static float OVERLAY_HORIZONTAL_DEFAULT { get; } = 0.0f;

		public static float OVERLAY_HORIZONTAL_MAX { get; } = 50.0f;

		public static float OVERLAY_HORIZONTAL_MIN { get; } = -50.0f;


		public static bool OVERLAY_ENABLED_DEFAULT { get; } = false;

		public static bool OVERLAY_FOLLOWCROP_DEFAULT { get; } = false;

		public static uint OVERLAY_RECENT_OVERLAYS_COUNT_MAX { get; } = 10;

		public static string OVERLAY_FILENAME_DEFAULT { get; } = string.Empty;
	}
}
