using System;

namespace GARTARO.DataCore
{
	/// <summary>
	/// The capture, output, selects and trash folders of a session.
	/// </summary>
	public interface ISessionStandardLocations : IDisposable
	{
		IPathLocation CaptureLocation { get; }

		IPathLocation OutputLocation { get; }

		IPathLocation SelectsLocation { get; }

		IPathLocation TrashLocation { get; }
	}
}
