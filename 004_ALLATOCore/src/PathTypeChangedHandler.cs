/*
 * Defines a handler that carries the sender with the old and new path types.
 */
using ALLATO.Core.Interfaces;

namespace ALLATO.Core
{
	internal delegate void PathTypeChangedHandler(object sender, PathType oldPathType, PathType newPathType);
}
