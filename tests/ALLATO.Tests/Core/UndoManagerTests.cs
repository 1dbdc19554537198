/*
 * Drives UndoManager with a small action that writes one list slot. A group undoes and redoes as
 * one step, and undo and redo messages reach a handler on the bus. IsUndoing changes are observed
 * through PropertyChanged, and a new action clears the redo history. The second test covers the
 * grouping modes: no undo, keep the first action, and keep the last action.
 */
using System;
using System.Collections.Generic;
using ALLATO.Core;
using ALLATO.Core.UndoSupport;
using ALLATO.Framework.Messaging;
using Xunit;

namespace ALLATO.Tests.Core
{
    public class UndoManagerTests
    {
        /// <summary>
        /// Do reads the slot's current value before overwriting it, and Undo writes that value
        /// back. Each instance must therefore be done before it is undone, or Undo restores the
        /// default zero.
        /// </summary>
        private sealed class SetValue : UndoableAction
        {
            private readonly List<int> m_target;
            private readonly int m_value;
            private int m_old;

            public SetValue(List<int> argTarget, int argValue)
            {
                m_target = argTarget;
                m_value = argValue;
            }

            public override void Do()
            {
                m_old = m_target[0];
                m_target[0] = m_value;
            }

            public override void Undo() => m_target[0] = m_old;

            public override string Name => "Set " + m_value;
        }

        /// <summary>
        /// A bus handler that stores every UndoRedoMessage in arrival order, so the test can
        /// compare the sequence of actions.
        /// </summary>
        private sealed class Recorder : IHandleMessage<UndoRedoMessage>
        {
            public readonly List<UndoRedoMessage> Messages = new List<UndoRedoMessage>();
            public Guid Id { get; } = Guid.NewGuid();
            public void Handle(UndoRedoMessage argMessage) => Messages.Add(argMessage);
        }

        [Fact]
        public void GroupedAndSingleActionsUndoAndRedoInSteps()
        {
            var bus = new StandardMessageBus();
            var recorder = new Recorder();
            bus.Subscribe(recorder);
            var manager = new UndoManager(bus);
            var value = new List<int> { 0 };
            var undoingSeen = new List<bool>();
            // Records the value of IsUndoing each time the manager reports that property as
            // changed.
            manager.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(UndoManager.IsUndoing)) undoingSeen.Add(manager.IsUndoing); };

            using (manager.UndoGroupingKeepAllScope("Drag"))
            {
                manager.Do(new SetValue(value, 1));
                manager.Do(new SetValue(value, 2));
            }
            manager.Do(new SetValue(value, 3));

            // The first undo reverts only the single action that set 3, leaving 2. The second undo
            // reverts the whole Drag group, from 2 back past 1 to 0.
            manager.Undo();
            Assert.Equal(2, value[0]);
            manager.Undo();
            Assert.Equal(0, value[0]);
            Assert.False(manager.CanUndo);
            Assert.Equal("Drag", manager.TryGetRedoActionName);

            manager.Redo();
            Assert.Equal(2, value[0]);
            Assert.Equal(new[] { true, false, true, false }, undoingSeen);
            Assert.Equal(new[] { DoAction.Undo, DoAction.Undo, DoAction.Redo }, recorder.Messages.ConvertAll(m => m.Action).ToArray());

            // A new action after an undo drops the redo history, so CanRedo is false and Redo
            // throws.
            manager.Do(new SetValue(value, 4));
            Assert.False(manager.CanRedo);
            Assert.Throws<InvalidOperationException>(() => manager.Redo());
        }

        [Fact]
        public void GroupingModesKeepTheActionsTheyName()
        {
            // The manager is built with a null bus, and no messages are checked in this test.
            var manager = new UndoManager(null);
            var value = new List<int> { 0 };

            using (manager.NoUndoScope())
            {
                manager.Do(new SetValue(value, 5));
            }
            Assert.Equal(5, value[0]);
            Assert.False(manager.CanUndo);

            // Only the first action is kept, and its stored old value is 5. One undo therefore
            // goes straight from 7 to 5.
            using (manager.UndoGroupingKeepFirstActionOnlyScope("First"))
            {
                manager.Do(new SetValue(value, 6));
                manager.Do(new SetValue(value, 7));
            }
            manager.Undo();
            Assert.Equal(5, value[0]);

            // This is the Begin/End form of grouping. GroupingLevel stays at one until
            // EndUndoGrouping closes the group.
            manager.BeginUndoGroupingKeepLastActionOnly("Last");
            manager.Do(new SetValue(value, 8));
            manager.Do(new SetValue(value, 9));
            Assert.Equal(1, manager.GroupingLevel);
            manager.EndUndoGrouping();
            // Only the last action is kept, and it saw 8 as the old value. Undo therefore restores
            // 8 rather than 7.
            manager.Undo();
            Assert.Equal(8, value[0]);
        }
    }
}
