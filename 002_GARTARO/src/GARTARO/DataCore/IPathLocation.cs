using System;

namespace GARTARO.DataCore
{
	/// <summary>
	/// A stored path: the Windows and Mac roots, the path below them, and whether it is relative to the document.
	/// </summary>
	public interface IPathLocation : IDisposable
	{
		string WinRoot { get; }

		string MacRoot { get; }

		string RelativePath { get; }

		bool IsRelative { get; }

		string Volume { get; }

		string WinAttribute { get; }
	}
}
