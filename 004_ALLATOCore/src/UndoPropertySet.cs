/*
 * Wraps a property set so that writes go through an undo manager when one is present and the key
 * is undoable, while reads pass straight to the wrapped set. Change notifications from the wrapped
 * set are raised again as this object's own. While the manager reports undoing or redoing,
 * notifications are collected by name instead of raised. They are replayed once the flag that
 * changed last turns false. The manager is watched through weak PropertyChangedEventManager
 * listeners, which are moved whenever the manager changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using ALLATO.Framework;
using ALLATO.Framework.Extensions;
using System.Collections.ObjectModel;
using GARTARO.ResharperAnnotations;
using UndoInterfaces = ALLATO.Core.UndoSupport;

namespace ALLATO.Core
{
    public class UndoPropertySet : UndoBase, ALLATO.Core.IPropertySet
    {
        [NotNull]
        protected readonly ALLATO.Core.IPropertySet properties;
        [NotNull]
        private readonly List<string> aggregatedChangeEvents = new List<string>();
        /// <summary>
        /// Holds the manager the listeners were registered on, so they can be removed from that
        /// same object when the manager is replaced.
        /// </summary>
        private UndoInterfaces.IUndoManager mgr = null;
        private bool aggregateChangeEvents = false;
        /// <summary>
        /// Starts dirty; lastSoiled stays null until IsDirty is first assigned.
        /// </summary>
        private bool isDirty = true;
        protected DateTime? lastSoiled = null;

        /// <summary>
        /// Backs the wrapper with a fresh, empty PropertySet.
        /// </summary>
        protected UndoPropertySet(UndoInterfaces.IUndoManager argUndoManager) : this(new ALLATO.ModelEntities.PropertySet(), argUndoManager)
        {
        }

        public UndoPropertySet([NotNull] ALLATO.Core.IPropertySet properties, UndoInterfaces.IUndoManager argUndoManager) : base(argUndoManager)
        {
            if (properties == null)
            {
                throw new ArgumentNullException("properties");
            }
            this.properties = properties;
            // This is a strong subscription; ReleaseManagedResources removes it.
            this.properties.PropertyChanged += properties_PropertyChanged;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void properties_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(e);
        }

        protected void OnPropertyChanged(string propertyName, bool argSetAsDirty = true)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName), argSetAsDirty);
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs argE, bool argSetAsDirty = true)
        {
            // While collecting, the event is not raised and IsDirty is left alone. Names are kept
            // once each, and a null name is dropped. The replay uses the default argSetAsDirty of
            // true, so the object is marked dirty at replay even if the first call passed false.
            if (aggregateChangeEvents)
            {
                if (argE.PropertyName != null && !aggregatedChangeEvents.Contains(argE.PropertyName))
                {
                    aggregatedChangeEvents.Add(argE.PropertyName);
                }
                return;
            }
            PropertyChanged.RaiseEvent(this, argE);
            if (argSetAsDirty)
            {
                IsDirty = true;
            }
        }

        protected override void OnUndoManagerChanged()
        {
            base.OnUndoManagerChanged();
            if (mgr != null)
            {
                // Listeners on the previous manager are removed first, so a manager that is
                // swapped out cannot keep switching collecting on and off.
                PropertyChangedEventManager.RemoveListener(mgr, this, "IsUndoing");
                PropertyChangedEventManager.RemoveListener(mgr, this, "IsRedoing");
            }
            mgr = UndoManager;
            if (mgr == null)
            {
                return;
            }
            PropertyChangedEventManager.AddListener(mgr, this, "IsUndoing");
            PropertyChangedEventManager.AddListener(mgr, this, "IsRedoing");
        }

        protected override bool OnReceiveWeakEvent(Type argManagerType, object argSender, EventArgs argE)
        {
            // Returning true tells the weak event manager that the event was handled here.
            if (argManagerType != typeof(PropertyChangedEventManager))
            {
                return base.OnReceiveWeakEvent(argManagerType, argSender, argE);
            }
            UndoManager_PropertyChanged(argSender, argE as PropertyChangedEventArgs);
            return true;
        }
       
        private void UndoManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (UndoManager == null)
                {
                    Log.LogLineAndDebugFail("Why is the undomanager is null in UndoManager_PropertyChanged?");
                    return;
                }

                switch (e.PropertyName)
                {
                    case "IsUndoing":
                        // For example, IsUndoing turning true starts collecting; when it turns
                        // false, collecting stops and NotifyAggregatedEvents raises each collected
                        // name once.
                        aggregateChangeEvents = UndoManager.IsUndoing;
                        NotifyAggregatedEvents();
                        break;

                    case "IsRedoing":
                        aggregateChangeEvents = UndoManager.IsRedoing;
                        NotifyAggregatedEvents();
                        break;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so a failing handler does not propagate out
                // of the manager's property change.
                Log.LogLine(Log.TraceLevel.Info, Log.TraceTag.UndoManager, "An exception was caught in UndoManager/0PropertyChanged. Message: " + ex.Message);
            }
        }

        private void NotifyAggregatedEvents()
        {
            // Replays only when collecting is off. Each replayed OnPropertyChanged then raises
            // directly, and the list is cleared afterwards.
            if (!aggregateChangeEvents)
            {
                foreach (var propertyName in aggregatedChangeEvents)
                {
                    OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
                }
                aggregatedChangeEvents.Clear();
            }
        }

        public virtual TValue GetValue<TValue>(string argKey)
        {
            return properties.GetValue<TValue>(argKey);
        }

        public virtual TValue GetValue<TValue>(string argKey, TValue argDefault)
        {
            return properties.GetValue(argKey, argDefault);
        }

        public virtual object GetValueUntyped(string argKey)
        {
            return properties.GetValueUntyped(argKey);
        }

        public virtual object GetValueUntyped(string argKey, object argDefault)
        {
            return properties.GetValueUntyped(argKey, argDefault);
        }

        public ALLATO.Core.IReadOnlyPropertySet GetValues(params string[] argKeys)
        {
            return properties.GetValues(argKeys);
        }

        public virtual void SetValue<TValue>(string argKey, TValue argValue)
        {
            // Undoable keys become a SetValueAction on the undo stack. Other keys, or any key when
            // there is no manager, are written directly and cannot be undone.
            if (UndoManager != null && UndoKeySupport.KeyIsUndoable(argKey))
            {
                UndoManager.Do(new SetValueAction<TValue>(properties, argKey, argValue));
            }
            else
            {
                properties.SetValue(argKey, argValue);
            }
        }

        /// <summary>
        /// Skips the undo manager for every key, undoable or not.
        /// </summary>
        public void SetValuesNotUndo(ALLATO.Core.IReadOnlyPropertySet argValues)
        {
            properties.SetValues(argValues);
        }

        public virtual void SetValues(ALLATO.Core.IReadOnlyPropertySet argValues)
        {
            if (UndoManager != null)
            {
                // Splits the incoming keys. For example, with a undoable and b not: one
                // SetValuesAction holds a, b is written directly, and an undo restores only a.
                var undoableKeys = new List<string>();
                var nonUndoableKeys = new List<string>();
                foreach (var key in argValues.GetSetKeys())
                {
                    if (UndoKeySupport.KeyIsUndoable(key))
                    {
                        undoableKeys.Add(key);
                    }
                    else
                    {
                        nonUndoableKeys.Add(key);
                    }
                }
                var undoableValues = argValues.GetValues(undoableKeys.ToArray());
                var nonUndoableValues = argValues.GetValues(nonUndoableKeys.ToArray());
                if (undoableKeys.Count>0)
                {
                    // All undoable keys go into a single action, so one undo reverts them
                    // together.
                    UndoManager.Do(new SetValuesAction(properties, undoableValues));
                }
                if (nonUndoableKeys.Count>0)
                {
                     properties.SetValues(nonUndoableValues);
                }
            }
            else
            {
                properties.SetValues(argValues);
            }
        }

        public bool IsEmpty
        {
            get { return properties.IsEmpty; }
        }

        public bool TryGetValue<TValue>(string argKey, [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out TValue argValue)
        {
            return properties.TryGetValue(argKey, out argValue);
        }

        public void UnsetValue(string argKey)
        {
            // A non-undoable key, or a missing manager, falls through to a direct unset.
            if (UndoKeySupport.KeyIsUndoable(argKey))
            {
                if (UndoManager != null)
                {
                    UndoManager.Do(new UnsetValuesAction(properties, argKey));
                    return;
                }
            }
            properties.UnsetValue(argKey);
        }

        public void Clear()
        {
            if (UndoManager != null)
            {
                 // Clearing is recorded as one undoable action, whatever the undoability of the
                 // keys it removes.
                 UndoManager.Do(new ClearValuesAction(properties));
            }
            else
            {
                properties.Clear();
            }
        }

        public virtual bool IsDirty
        {
            get { return isDirty; }
            set
            {
                isDirty = value;
                // Set on every assignment, including to false, using local time.
                lastSoiled = DateTime.Now;
            }
        }

        protected override void ReleaseManagedResources()
        {
            base.ReleaseManagedResources();
            properties.PropertyChanged -= properties_PropertyChanged;
        }

        public bool Contains(string argKey)
        {
            return properties.Contains(argKey);
        }

        public ReadOnlyCollection<string> GetSetKeys()
        {
            return properties.GetSetKeys();
        }
    }
}
