/*
 * Picks one pressed button from a StylusMouseEventArgs, checking left, right, middle, X1 and X2 in
 * that order.
 */
using System.Windows.Input;
using ALLATO.Common;

namespace ALLATO.Framework.Input
{
    public static class StylusMouseEventArgsExtensions
    {
        // ReSharper disable once InconsistentNaming
        public static MouseButton? GetButton(this StylusMouseEventArgs argThis)
        {
            // When several buttons are held, only the first in this order is reported, so left
            // plus right gives Left. With no button pressed the result is null.
            if (argThis.LeftButton == MouseButtonState.Pressed)
            {
                return MouseButton.Left;
            }
            if (argThis.RightButton == MouseButtonState.Pressed)
            {
                return MouseButton.Right;
            }
            if (argThis.MiddleButton == MouseButtonState.Pressed)
            {
                return MouseButton.Middle;
            }
            if (argThis.XButton1 == MouseButtonState.Pressed)
            {
                return MouseButton.XButton1;
            }
            if (argThis.XButton2 == MouseButtonState.Pressed)
            {
                return MouseButton.XButton2;
            }

            return null;
        }
    }
}
