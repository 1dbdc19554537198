/*
 * Reduces the button states of a stylus-driven mouse event to one button, checked in a fixed
 * order: Left, Right, Middle, XButton1, XButton2.
 */
using System.Windows.Input;

namespace ALLATO.Common
{
    public static class StylusMouseEventArgsExtensions
    {
        /// <summary>
        /// With left and right both pressed this returns Left; null means no button is pressed.
        /// </summary>
        public static MouseButton? GetButton(this StylusMouseEventArgs argThis)
        {
            if (argThis.LeftButton == MouseButtonState.Pressed) return MouseButton.Left;
            if (argThis.RightButton == MouseButtonState.Pressed) return MouseButton.Right;
            if (argThis.MiddleButton == MouseButtonState.Pressed) return MouseButton.Middle;
            if (argThis.XButton1 == MouseButtonState.Pressed) return MouseButton.XButton1;
            if (argThis.XButton2 == MouseButtonState.Pressed) return MouseButton.XButton2;

            return null;
        }
    }
}
