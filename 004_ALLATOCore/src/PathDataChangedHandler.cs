/*
 * Defines a handler that carries the sender and the path data change arguments.
 */
namespace ALLATO.Core
{
	internal delegate void PathDataChangedHandler(object sender, PathDataChangedEventArgs args);
}
