using System;
using System.Collections.Generic;
using ALLATO.Core.UndoSupport;
using ALLATO.Core.UndoSupport.Grouping;

namespace ALLATO.Core
{
    /// <summary>
    /// A compound undo action used to perform and undo a collection of undo actions...<br/>
    /// Think of it as a transaction. You do lots of stuff at once and a single Do() and/or single Undo() does it all.
    /// </summary>
    internal class ActionGrouping : IUndoableActionGrouping
    {
        private readonly string m_name;
        private readonly GroupingMode m_mode;
        private readonly List<IUndoableAction> m_actions = new List<IUndoableAction>();

        /// <summary>
        /// Contructs a new ActionGrouping with the specified name.
        /// </summary>
        /// <param name="argName">The name of this action</param>
        /// <param name="argMode">Which of the added actions are kept in the group</param>
        public ActionGrouping(string argName, GroupingMode argMode = GroupingMode.KeepAll)
        {
            // Name and ToString both return this value as given, including null.
            m_name = argName;
            m_mode = argMode;
        }

        /// <summary>
        /// returns the name of this action group
        /// </summary>
        public string Name { get { return m_name; } }

        public GroupingMode Mode { get { return m_mode; } }

        public bool CanUndo { get { return true; } }

        /// <summary>
        /// converts this object into its string representation. Just returns the name of this action group
        /// </summary>
        public override string ToString()
        {
            return m_name;
        }

        /// <summary>
        /// Add a new Action to this group
        /// </summary>
        /// <param name="argAction">Action to add to the group</param>
        public void Add(IUndoableAction argAction)
        {
            // In keep-first mode, later actions are dropped silently; three Adds give Count 1.
            // Keep-none keeps none, keep-last only the latest.
            if (m_mode == GroupingMode.KeepNone || (m_mode == GroupingMode.KeepFirstOnly && m_actions.Count > 0))
                return;
            if (m_mode == GroupingMode.KeepLastOnly)
                m_actions.Clear();

            m_actions.Add(argAction);
        }
        
        /// <summary>
        /// Gets number of added actions
        /// </summary>
        public int Count { get { return m_actions.Count; } }

        /// <summary>
        /// Drops the added actions
        /// </summary>
        public void Clear()
        {
            m_actions.Clear();
        }

        /// <summary>
        /// Performs this compound undo actions
        /// </summary>
        public void Do()
        {
            // Runs the actions in the order they were added.
            foreach (IUndoableAction action in m_actions)
                action.Do();
        }

        /// <summary>
        /// Undoes this compound undo action
        /// </summary>
        public void Undo()
        {
            // Undoes them in reverse so each action is undone against the state it produced. A, B,
            // C are undone as C, B, A.
            for (int i = m_actions.Count - 1; i >= 0; i--)
                m_actions[i].Undo();
        }
    }

    /// <summary>
    /// Which of the actions added to an <see cref="ActionGrouping"/> it keeps.
    /// </summary>
    internal enum GroupingMode
    {
        KeepAll,
        KeepFirstOnly,
        KeepLastOnly,
        KeepNone
    }
}
