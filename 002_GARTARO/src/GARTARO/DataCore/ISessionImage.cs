/*
 * One image of a session album: its file name and stored location.
 */
using System;

namespace GARTARO.DataCore
{
	public interface ISessionImage : IDisposable
	{
		string ImageFilename { get; }

		IPathLocation ImageLocation { get; }
	}
}
