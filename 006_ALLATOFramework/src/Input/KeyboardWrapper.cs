/*
 * Forwards key-state and modifier queries to Keyboard behind IKeyboardWrapper, so callers can use
 * a substitute.
 */
using System.Windows.Forms;
using JetBrains.Annotations;

namespace ALLATO.Framework.Input
{
    public class KeyboardWrapper : IKeyboardWrapper
    {
        public bool IsKeyDown(Keys argKeys)
        {
            return Keyboard.IsKeyDown(argKeys);
        }

        public Keys Modifiers => Keyboard.Modifiers;
    }
}
