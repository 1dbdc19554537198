/*
 * Defines a handler that carries the sender with the old and new path strings.
 */
namespace ALLATO.Core
{
	internal delegate void PathChangedHandler(object sender, string oldPath, string newPath);
}
