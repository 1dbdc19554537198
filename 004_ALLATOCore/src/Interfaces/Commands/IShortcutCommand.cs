/*
 * Declares a command with change notification, a settable primary key combination and a non-null
 * list of shortcut keys.
 */
using System.ComponentModel;
using System.Windows.Forms;

using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Interfaces.Commands
{
	public interface IShortcutCommand : IBriviVelCommand, INotifyPropertyChanged
	{
		Keys PrimaryShortcutKeys { get; set; }

		[NotNull]
		IList<Keys> ShortcutKeys { get; }
	}
}
