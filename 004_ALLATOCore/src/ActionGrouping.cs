using System;
using System.Collections.Generic;

namespace ALLATO.Core
{
    /// <summary>
    /// A compound undo action used to perform and undo a collection of undo actions...<br/>
    /// Think of it as a transaction. You do lots of stuff at once and a single Do() and/or single Undo() does it all.
    /// </summary>
    internal class ActionGrouping : Action
    {
        private readonly string m_name;
        private readonly bool m_trackFirstActionOnly;
        private readonly List<Action> m_actions = new List<Action>();

        /// <summary>
        /// Contructs a new ActionGrouping with the specified name.
        /// </summary>
        /// <param name="argName">The name of this action</param>
        /// <param name="argTrackFirstActionOnly">If true, only the first added action is kept in the group</param>
        public ActionGrouping(string argName, bool argTrackFirstActionOnly = false)
        {
            // Name and ToString both return this value as given, including null.
            m_name = argName;
            m_trackFirstActionOnly = argTrackFirstActionOnly;
        }

        /// <summary>
        /// returns the name of this action group
        /// </summary>
        public override string Name { get { return m_name; } }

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
        public void Add(Action argAction)
        {
            // In track-first-only mode, later actions are dropped silently; three Adds give Count
            // 1.
            if (m_trackFirstActionOnly && m_actions.Count > 0)
                return;

            m_actions.Add(argAction);
        }
        
        /// <summary>
        /// Gets number of added actions
        /// </summary>
        public int Count { get { return m_actions.Count; } }

        /// <summary>
        /// Performs this compound undo actions
        /// </summary>
        public override void Do()
        {
            // Runs the actions in the order they were added.
            foreach (Action action in m_actions)
                action.Do();
        }

        /// <summary>
        /// Undoes this compound undo action
        /// </summary>
        public override void Undo()
        {
            // Undoes them in reverse so each action is undone against the state it produced. A, B,
            // C are undone as C, B, A.
            for (int i = m_actions.Count - 1; i >= 0; i--)
                m_actions[i].Undo();
        }
    }
}
