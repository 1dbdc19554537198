using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ALLATO.Framework.Input
{
	/// <summary>The current keyboard state (user32 GetKeyState; modifiers from Windows Forms).</summary>
	public static class Keyboard
	{
		public static bool IsKeyDown(Keys argKey) => (GetKeyState((int)(argKey & Keys.KeyCode)) & 0x8000) != 0;

		public static Keys Modifiers => Control.ModifierKeys;

		[DllImport("user32.dll")]
		private static extern short GetKeyState(int argVirtualKey);
	}
}
