using System;
using System.Collections.Generic;

namespace GARTARO.DataCore
{
	/// <summary>
	/// The keywords of a keyword library, as full paths whose levels are separated by '|'.
	/// Changes stay in memory until a keyword library writer writes them.
	/// </summary>
	public interface IBriviVelKeywordLibraryContent : IDisposable
	{
		string Name { get; }

		Guid UUID { get; }

		IReadOnlyList<string> Keywords { get; }

		string GetPersistencyString();

		bool AddKeyword(string argKeyword);

		bool AddKeywords(IEnumerable<string> argKeywords);

		bool EditKeyword(string argOldKeyword, string argNewValue);

		bool MoveKeywords(IEnumerable<string> argPathsToMove, string argNewParentPath);

		bool RemoveKeyword(string argKeyword);

		bool RemoveKeywords(IEnumerable<string> argKeywords);

		bool ImportFromBriviVel(string argImportPath);

		bool ImportFromLightroom(string argImportPath);

		bool ImportFromMediaPro(string argImportPath);

		bool ExportToLightroom(string argExportPath, bool argOverwrite);
	}
}
