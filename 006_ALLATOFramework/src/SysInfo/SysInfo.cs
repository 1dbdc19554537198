/*
 * Defines a delegate type for handlers that take one string argument and return nothing.
 */
namespace SysInfo
{
    public delegate void OnInfoEvent(string info);
}
