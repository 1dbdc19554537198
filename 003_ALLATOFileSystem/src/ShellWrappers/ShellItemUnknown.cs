/*
 * Concrete ShellItem that adds nothing to its base class.
 */
namespace ALLATO.FileSystem.ShellWrappers
{
	internal class ShellItemUnknown : ShellItem
	{
		public ShellItemUnknown(Pidl pidl)
			: base(pidl)
		{

		}
	}
}
