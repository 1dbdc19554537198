/*
 * Applies a collection of styles to a variant, given the image's full path, once the proxy is
 * ready.
 */
using System.Collections.Generic;

namespace ALLATO.Core.StylesSupport
{
	public interface IProxyDelayedStyleSetter
	{
		void ApplyStylesOnProxyReady(IVariant argVariant, string argImageFullPath, IReadOnlyCollection<IStyleInLibrary> argStyles);
	}
}
