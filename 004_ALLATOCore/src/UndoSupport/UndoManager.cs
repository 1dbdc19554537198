using System;
using System.Collections.Generic;
using System.ComponentModel;
using ALLATO.Core.UndoSupport.Grouping;
using ALLATO.Framework.Messaging;

namespace ALLATO.Core.UndoSupport
{
    /// <summary>
    /// Keeps the undo and redo histories of a document. Actions go through <see cref="Do"/>; while
    /// a grouping is open they are gathered into it, and the outermost grouping becomes one step
    /// of the history when it ends. Each undo and redo is posted on the bus as an
    /// <see cref="UndoRedoMessage"/>.
    /// </summary>
    public sealed class UndoManager : IUndoManager
    {
        private static readonly string[] s_stateProperties =
        {
            nameof(CanUndo), nameof(CanRedo), nameof(TryCanUndo), nameof(TryCanRedo),
            nameof(TryGetUndoActionName), nameof(TryGetRedoActionName), nameof(GroupingLevel)
        };

        private readonly IMessageBus m_messageBus;
        private readonly Stack<IUndoableAction> m_undoActions = new Stack<IUndoableAction>();
        private readonly Stack<IUndoableAction> m_redoActions = new Stack<IUndoableAction>();
        private readonly Stack<ActionGrouping> m_openGroupings = new Stack<ActionGrouping>();
        private bool m_isUndoing;
        private bool m_isRedoing;

        public UndoManager(IMessageBus argMessageBus)
        {
            m_messageBus = argMessageBus;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool CanUndo => m_undoActions.Count > 0;

        public bool CanRedo => m_redoActions.Count > 0;

        /// <summary>
        /// Raises its change while an action is undone, so listeners can gather the changes the
        /// undo makes.
        /// </summary>
        public bool IsUndoing
        {
            get => m_isUndoing;
            private set
            {
                m_isUndoing = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsUndoing)));
            }
        }

        public bool IsRedoing
        {
            get => m_isRedoing;
            private set
            {
                m_isRedoing = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsRedoing)));
            }
        }

        public bool TryCanUndo => CanUndo;

        public bool TryCanRedo => CanRedo;

        public string TryGetUndoActionName => CanUndo ? m_undoActions.Peek().Name : string.Empty;

        public string TryGetRedoActionName => CanRedo ? m_redoActions.Peek().Name : string.Empty;

        public int GroupingLevel => m_openGroupings.Count;

        /// <summary>
        /// Performs the action and records it: in the innermost open grouping, or else as a new
        /// step of the history, which drops the redo history. An action that cannot be undone is
        /// performed and not recorded.
        /// </summary>
        public void Do(IUndoableAction argAction)
        {
            argAction.Do();
            if (!argAction.CanUndo)
            {
                return;
            }

            if (m_openGroupings.Count > 0)
            {
                m_openGroupings.Peek().Add(argAction);
                return;
            }

            Record(argAction);
        }

        public void Undo(bool argAllowRedo = true)
        {
            Undo(false, argAllowRedo);
        }

        /// <summary>
        /// With argUndoCurrentGrouping true and an open grouping holding actions, those actions are
        /// undone as a unit and dropped from the grouping. Otherwise the last step of the history
        /// is undone; it goes to the redo history when argAllowRedo is true, else the redo history
        /// is cleared.
        /// </summary>
        public void Undo(bool argUndoCurrentGrouping, bool argAllowRedo = true)
        {
            if (argUndoCurrentGrouping && m_openGroupings.Count > 0 && m_openGroupings.Peek().Count > 0)
            {
                ActionGrouping current = m_openGroupings.Peek();
                RunUndo(current);
                current.Clear();
                return;
            }

            if (!CanUndo)
            {
                throw new InvalidOperationException("There is no action to undo.");
            }

            IUndoableAction action = m_undoActions.Pop();
            RunUndo(action);
            if (argAllowRedo)
            {
                m_redoActions.Push(action);
            }
            else
            {
                m_redoActions.Clear();
            }

            m_messageBus?.Post(new UndoRedoMessage(DoAction.Undo, action.Name));
            OnStateChanged();
        }

        public void Redo()
        {
            if (!CanRedo)
            {
                throw new InvalidOperationException("There is no action to redo.");
            }

            IUndoableAction action = m_redoActions.Pop();
            IsRedoing = true;
            try
            {
                action.Do();
            }
            finally
            {
                IsRedoing = false;
            }

            m_undoActions.Push(action);
            m_messageBus?.Post(new UndoRedoMessage(DoAction.Redo, action.Name));
            OnStateChanged();
        }

        /// <summary>
        /// Forgets both histories and every open grouping.
        /// </summary>
        public void Reset()
        {
            m_undoActions.Clear();
            m_redoActions.Clear();
            m_openGroupings.Clear();
            OnStateChanged();
        }

        public IGroupingActionCounter BeginUndoGroupingKeepAll(string argName)
        {
            return BeginGrouping(argName, GroupingMode.KeepAll);
        }

        public IGroupingActionCounter BeginUndoGroupingKeepFirstActionOnly(string argName)
        {
            return BeginGrouping(argName, GroupingMode.KeepFirstOnly);
        }

        public IGroupingActionCounter BeginUndoGroupingKeepLastActionOnly(string argName)
        {
            return BeginGrouping(argName, GroupingMode.KeepLastOnly);
        }

        /// <summary>
        /// Closes the innermost grouping. A grouping that gathered actions becomes one action of
        /// the grouping around it, or a step of the history when it was the outermost one; a
        /// grouping that keeps no actions is dropped.
        /// </summary>
        public void EndUndoGrouping()
        {
            if (m_openGroupings.Count == 0)
            {
                throw new InvalidOperationException("There is no open undo grouping to end.");
            }

            ActionGrouping ended = m_openGroupings.Pop();
            if (ended.Count > 0 && ended.Mode != GroupingMode.KeepNone)
            {
                if (m_openGroupings.Count > 0)
                {
                    m_openGroupings.Peek().Add(ended);
                }
                else
                {
                    Record(ended);
                    return;
                }
            }

            OnStateChanged();
        }

        public IGroupingScope UndoGroupingKeepAllScope(string argName)
        {
            return new GroupingScope(this, BeginUndoGroupingKeepAll(argName));
        }

        public IGroupingScope UndoGroupingKeepFirstActionOnlyScope(string argName)
        {
            return new GroupingScope(this, BeginUndoGroupingKeepFirstActionOnly(argName));
        }

        public IGroupingScope UndoGroupingKeepLastActionOnlyScope(string argName)
        {
            return new GroupingScope(this, BeginUndoGroupingKeepLastActionOnly(argName));
        }

        /// <summary>
        /// Actions done inside this scope are performed and not recorded.
        /// </summary>
        public IGroupingScope NoUndoScope(string argName = null)
        {
            return new GroupingScope(this, BeginGrouping(argName, GroupingMode.KeepNone));
        }

        private IGroupingActionCounter BeginGrouping(string argName, GroupingMode argMode)
        {
            var grouping = new ActionGrouping(argName, argMode);
            m_openGroupings.Push(grouping);
            OnStateChanged();
            return grouping;
        }

        private void Record(IUndoableAction argAction)
        {
            m_undoActions.Push(argAction);
            m_redoActions.Clear();
            OnStateChanged();
        }

        private void RunUndo(IUndoableAction argAction)
        {
            IsUndoing = true;
            try
            {
                argAction.Undo();
            }
            finally
            {
                IsUndoing = false;
            }
        }

        private void OnStateChanged()
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler == null)
            {
                return;
            }

            foreach (string property in s_stateProperties)
            {
                handler(this, new PropertyChangedEventArgs(property));
            }
        }

        /// <summary>
        /// Ends its grouping once, when disposed or when <see cref="EndScope"/> is called.
        /// </summary>
        private sealed class GroupingScope : IGroupingScope
        {
            private readonly UndoManager m_manager;
            private bool m_ended;

            public GroupingScope(UndoManager argManager, IGroupingActionCounter argCounter)
            {
                m_manager = argManager;
                GroupingActionCount = argCounter;
            }

            public IGroupingActionCounter GroupingActionCount { get; }

            public void EndScope()
            {
                if (m_ended)
                {
                    return;
                }

                m_ended = true;
                m_manager.EndUndoGrouping();
            }

            public void Dispose()
            {
                EndScope();
            }
        }
    }
}
