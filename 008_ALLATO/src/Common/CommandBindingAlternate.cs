/*
 * Binds a primary and an alternate command to one ToolStripItem, with the alternate in effect
 * while Shift is held. The AlternateSwap flag reverses this, so the alternate shows when Shift is
 * not held. Shift key events and swap changes cause a full item refresh, and clicks and property
 * notifications go through the overridden Command property.
 */
using System;
using System.Windows.Forms;
using ALLATO.Framework.Input;

namespace ALLATO.Common
{
    public class CommandBindingAlternate : CommandBinding
    {
        private Command _alternate;

        public CommandBindingAlternate(Command command, Command alternate, ToolStripItem item)
            : base(command, item)
        {
            if (alternate == null)
            {
                throw new ArgumentNullException("alternate");
            }
            _alternate = alternate;
            _alternate.PropertyChanged += OnCommandPropertyChanged;
            Keyboard.KeyDown += OnKeyboardEvent;
            Keyboard.KeyUp += OnKeyboardEvent;
        }

        private void OnKeyboardEvent(object sender, KeyEventArgs e)
        {
            // KeyData equals Shift only when Shift is pressed or released with no other key or
            // modifier, so only those events refresh the item.
            if (e.KeyData == System.Windows.Forms.Keys.Shift)
            {
                UpdateItem();
            }
        }

        protected override void OnAlternateSwapChanged()
        {
            base.OnAlternateSwapChanged();
            UpdateItem();
        }

        public override Command Command
        {
            get
            {
                // The condition is Shift down XOR AlternateSwap: with swap off, holding Shift
                // picks the alternate; with swap on, the alternate is picked only while Shift is
                // not held.
                if (_alternate != null && (Keyboard.IsKeyDown(System.Windows.Forms.Keys.Shift) && !alternateSwap || !Keyboard.IsKeyDown(System.Windows.Forms.Keys.Shift) && alternateSwap))
                {
                    return _alternate;
                }
                return base.Command;
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (_alternate != null)
            {
                _alternate.PropertyChanged -= OnCommandPropertyChanged;
            }
            // The Keyboard events are static, so removing these handlers stops them from keeping
            // the binding alive.
            Keyboard.KeyDown -= OnKeyboardEvent;
            Keyboard.KeyUp -= OnKeyboardEvent;
        }
    }
}
