/*
 * Connects one Command to one ToolStripItem in both directions. The constructor subscribes to the
 * command's PropertyChanged and the item's Click, then copies the command's text, tooltip, image,
 * availability, check state and shortcut text onto the item through UpdateItem. After that, each
 * property change updates only the matching item field, and a click calls Execute on the command.
 * The Command property is virtual, so subclasses can choose which command is shown and run at any
 * moment. Dispose removes both subscriptions.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace ALLATO.Common
{
    /**
     * Binds to a ToolStripItem in one of a few ways
     * This is separated into its own class rather than being part 
     * of the Command class so that Command does not need to know about 
     * ToolStripItem or Forms.
     **/
    public class CommandBinding : IDisposable
    {
        private Command _command;
        protected ToolStripItem _item;

        public CommandBinding(Command command, ToolStripItem item)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            _command = command;
            _item = item;
            // Subscribing before the first UpdateItem means later changes are picked up from the
            // start; the item starts out matching the command's current state.
            _command.PropertyChanged += OnCommandPropertyChanged;
            _item.Click += OnItemClick;
            UpdateItem();
        }

        public virtual Command Command => _command;

        /// <summary>
        /// Stored here but only acted on through OnAlternateSwapChanged, which does nothing in this
        /// class.
        /// </summary>
        protected bool alternateSwap;
        public bool AlternateSwap
        {
            get => alternateSwap;
            set
            {
                if (alternateSwap != value)
                {
                    alternateSwap = value;
                    OnAlternateSwapChanged();
                }
            }
        }

        protected virtual void OnAlternateSwapChanged() { }

        /// <summary>
        /// Copies command state onto the item through the virtual Command property. Text containing
        /// '&lt;' is not copied, a null tooltip leaves the item's tooltip as it is, and an image is
        /// only set when the item has none yet. The item's Enabled follows CanExecute. Menu items
        /// also get the shortcut text and check state; buttons get the check state and the text
        /// with '&amp;' removed, which replaces the text set earlier in this method.
        /// </summary>
        protected void UpdateItem()
        {
            Command command = Command;
            ToolStripButton button = _item as ToolStripButton;
            ToolStripMenuItem menu = _item as ToolStripMenuItem;
            if (!command.Text.Contains("<"))
            {
                _item.Text = command.Text;
            }
            if (command.ToolTip != null)
            {
                _item.ToolTipText = command.ToolTip;
            }
            if (command.Image != null && _item.Image == null)
            {
                _item.Image = command.Image;
            }
            _item.Enabled = command.CanExecute;

            if (menu != null)
            {
                menu.ShortcutKeyDisplayString = ShortcutToText(command.PrimaryShortcutKeys);
                menu.Checked = command.Checked;
            }

            if (button != null)
            {
                button.Checked = command.Checked;
                _item.Text = command.Text.Replace("&", "");
            }
        }

        /// <summary>
        /// Keys.None gives an empty string so the menu shows no shortcut; any other value goes
        /// through the Keys type converter's string form.
        /// </summary>
        public static string ShortcutToText(Keys shortcutKeys)
        {
            if (shortcutKeys == Keys.None)
                return string.Empty;

            return TypeDescriptor.GetConverter(typeof(Keys)).ConvertToString(shortcutKeys);
        }

        /// <summary>
        /// Resolves Command at click time, so a subclass that swaps commands runs whichever one is
        /// current.
        /// </summary>
        protected virtual void OnItemClick(object sender, EventArgs e)
        {
            Command.Execute();
        }

        /// <summary>
        /// The sender is ignored and the current Command is read again, so a change raised by any
        /// subscribed command refreshes the item from the command currently in effect. Property
        /// names not listed, such as Enabled or DisplayText, leave the item unchanged.
        /// </summary>
        protected void OnCommandPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ToolStripButton button = _item as ToolStripButton;
            ToolStripMenuItem menu = _item as ToolStripMenuItem;
            Command command = Command;

            switch (e.PropertyName)
            {
                case Command.TextProperty:
                    if (button != null)
                    {
                        _item.Text = command.Text.Replace("&", "");
                    }
                    else
                    {
                        _item.Text = command.Text;
                    }

                    break;
                case Command.CanExecuteProperty:
                    _item.Enabled = command.CanExecute;
                    break;
                case Command.CheckedProperty:
                    if (button != null)
                    {
                        button.Checked = command.Checked;
                    }
                    if (menu != null)
                    {
                        menu.Checked = command.Checked;
                    }
                    break;
                case Command.ImageProperty:
                    _item.Image = command.Image;
                    break;
                case Command.ToolTipProperty:
                // Tooltip and shortcut changes take the full refresh path, which also re-applies
                // text, image and check state.
                case nameof(command.PrimaryShortcutKeys):
                    UpdateItem();
                    break;

            }
        }

        #region IDisposable Support
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Each field is unsubscribed and nulled behind a null check, so calling Dispose a second
        /// time does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_command != null)
                {
                    _command.PropertyChanged -= OnCommandPropertyChanged;
                    _command = null;
                }
                if (_item != null)
                {
                    _item.Click -= OnItemClick;
                    _item = null;
                }
            }
        }
        #endregion
    }
}
