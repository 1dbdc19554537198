using System;
using System.Windows;

using ALLATO.Framework;
using ALLATO.Core.UndoSupport;

namespace ALLATO.Core
{

    /// <summary>
    /// Base class from which all objects that support the UndoManager should derive.<br/>
    /// Inside the system most entities do derive from it.
    /// If you have a custom entity or object to which you need to provide undo functionality, please inherit from this class too.
    /// </summary>
    public class UndoBase : Disposable, IUndo, IWeakEventListener
    {
        /// <summary>
        /// Null unless set; the Do helper below runs actions directly while it is null.
        /// </summary>
        private IUndoManager undoManager;

        public UndoBase()
        {
        }

        /// <summary>
        /// Sets the undo manager through <see cref="UndoManager"/>, so its change hooks run.
        /// </summary>
        protected UndoBase(IUndoManager argUndoManager)
        {
            UndoManager = argUndoManager;
        }


        /// <summary>
        /// The undo manager optionally used by some entities. Can be null.
        /// </summary>
        public virtual IUndoManager UndoManager
        {
            get { return undoManager; }
            set
            {
                // Assigning the same manager again runs neither hook.
                if (undoManager == value) return;
                // OnUndoManagerChanging runs while the old manager is still set, and
                // OnUndoManagerChanged runs after the new one is in place.
                OnUndoManagerChanging();
                undoManager = value;
                OnUndoManagerChanged();
            }
        }

        /// <summary>
        /// Perform an Undo-able action locally
        /// </summary>
        /// <param name="argAction">Undo action to perform</param>
        protected void Do(IUndoableAction argAction)
        {
            // With a manager the action is recorded for undo. Without one it runs once and cannot
            // be undone.
            if (this.UndoManager != null)
            {
                this.UndoManager.Do(argAction);
                return;
            }

            argAction.Do();
        }
        /// <summary>
        /// A hook tracking the Undo Manager got set up in an instance of this class
        /// </summary>
        /// <remarks>
        /// Don't confuse this with <see cref="OnUndoManagerChanging"/> that's tracking the being-changed from one to another.
        /// </remarks>
        protected virtual void OnUndoManagerChanged() { }

        /// <summary>
        /// A hook tracking the Undo Manager is being changed from one to another
        /// </summary>
        protected virtual void OnUndoManagerChanging() { }
        #region Implementation of IWeakEventListener

        bool IWeakEventListener.ReceiveWeakEvent(Type argManagerType, object argSender, EventArgs argE)
        {
            return OnReceiveWeakEvent(argManagerType, argSender, argE);
        }

        /// <summary>
        /// A hook invoked on receiving a weak event. By default returns true
        /// </summary>
        protected virtual bool OnReceiveWeakEvent(Type argManagerType, object argSender, EventArgs argE)
        {
            // Returning true tells the WeakEventManager the event was handled.
            return true;
        }
        #endregion

        /// <inheritdoc />
        protected override void ReleaseManagedResources()
        {
            // Disposing resets the attached manager, if any, but leaves it attached.
            UndoManager?.Reset();
        }
    }
}
