using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ALLATO.Framework.Input
{
	/// <summary>
	/// The current keyboard state (user32 GetKeyState; modifiers from Windows Forms), and key events
	/// of the application's message loop, seen through a message filter added on first subscription.
	/// </summary>
	public static class Keyboard
	{
		public static bool IsKeyDown(Keys argKey) => (GetKeyState((int)(argKey & Keys.KeyCode)) & 0x8000) != 0;

		public static Keys Modifiers => Control.ModifierKeys;

		public static event KeyEventHandler KeyDown
		{
			add { EnsureMessageFilter(); s_keyDown += value; }
			remove { s_keyDown -= value; }
		}

		public static event KeyEventHandler KeyUp
		{
			add { EnsureMessageFilter(); s_keyUp += value; }
			remove { s_keyUp -= value; }
		}

		private static void EnsureMessageFilter()
		{
			lock (s_lock)
			{
				if (!s_isFilterAdded)
				{
					Application.AddMessageFilter(new KeyMessageFilter());
					s_isFilterAdded = true;
				}
			}
		}

		private sealed class KeyMessageFilter : IMessageFilter
		{
			private const int WM_KEYDOWN = 0x0100;
			private const int WM_KEYUP = 0x0101;
			private const int WM_SYSKEYDOWN = 0x0104;
			private const int WM_SYSKEYUP = 0x0105;

			public bool PreFilterMessage(ref Message argMessage)
			{
				var keyHandler = argMessage.Msg == WM_KEYDOWN || argMessage.Msg == WM_SYSKEYDOWN ? s_keyDown
					: argMessage.Msg == WM_KEYUP || argMessage.Msg == WM_SYSKEYUP ? s_keyUp
					: null;
				keyHandler?.Invoke(null, new KeyEventArgs((Keys)(int)argMessage.WParam | Control.ModifierKeys));
				// The message always goes on to its window.
				return false;
			}
		}

		[DllImport("user32.dll")]
		private static extern short GetKeyState(int argVirtualKey);

		private static readonly object s_lock = new object();
		private static bool s_isFilterAdded;
		private static KeyEventHandler s_keyDown;
		private static KeyEventHandler s_keyUp;
	}
}
