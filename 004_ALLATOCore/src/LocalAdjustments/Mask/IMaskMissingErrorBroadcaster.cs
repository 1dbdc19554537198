/*
 * Posts a mask-missing error that names the affected image file.
 */
using System.Diagnostics.CodeAnalysis;

namespace ALLATO.Core.LocalAdjustments.Mask
{
	[SuppressMessage("ReSharper", "UnusedMember.Global")]
	public interface IMaskMissingErrorBroadcaster
	{
		void PostMaskMissingError(string argImageFileName);
	}
}
