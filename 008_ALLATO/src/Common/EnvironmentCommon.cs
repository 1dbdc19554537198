using ALLATO.Common.ColorProfiles;

namespace ALLATO.Common
{
	/// <summary>
	/// Holds process-wide services of the common layer, reached through the shared Default instance.
	/// </summary>
	public class EnvironmentCommon
	{
		public static readonly EnvironmentCommon Default = new EnvironmentCommon();

		/// <summary>
		/// The colour profile library the program found at start.
		/// </summary>
		public ColorProfileLibrary ColorProfileLibrary
		{
			get;
			private set;
		}

		public void Initialize(ColorProfileLibrary argColorProfileLibrary)
		{
			ColorProfileLibrary = argColorProfileLibrary;
		}
	}
}
