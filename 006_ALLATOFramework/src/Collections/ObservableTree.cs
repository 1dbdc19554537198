/*
 * A base for tree nodes whose type parameter is the concrete node type, so Parent and Children
 * hold that type. Property changes raised by a node travel up as ChildPropertyChanged on each
 * ancestor, and changes to any Children collection travel up as DescendantCollectionChanged, both
 * keeping the original sender.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using ALLATO.Framework.Extensions;

namespace ALLATO.Framework.Collections;

public class ObservableTree<T> : INotifyPropertyChanged, IDisposable where T : ObservableTree<T>
{
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="argParent">The reference to the parent of this object instance, or null if it's the root node</param>
    public ObservableTree(T? argParent)
    {
        // Only the parent link is stored; adding this node to the parent's Children is left to the
        // caller.
        Parent = argParent;
        Children.CollectionChanged += NotifyDescendantCollectionChanged;
    }

    /// <summary>
    /// Collection of all child nodes attached to this instance
    /// </summary>
    public ObservableCollection<T> Children { get; } = new();

    /// <summary>
    /// Reference to the parent node object attached to this instance
    /// </summary>
    public T? Parent { get; private set; }

    public event PropertyChangedEventHandler? PropertyChanged;
    public event EventHandler<ChildPropertyChangedEventArgs>? ChildPropertyChanged;
    public event NotifyCollectionChangedEventHandler? DescendantCollectionChanged;

    protected void NotifyPropertyChanged(string argPropertyName)
    {
        PropertyChanged?.RaiseEvent(this, new PropertyChangedEventArgs(argPropertyName));
        Parent?.NotifyChildPropertyChanged(this, new ChildPropertyChangedEventArgs(argPropertyName));
    }

    private void NotifyChildPropertyChanged(object? argSender, ChildPropertyChangedEventArgs argS)
    {
        ChildPropertyChanged?.RaiseEvent(argSender, argS);
        Parent?.NotifyChildPropertyChanged(argSender, argS);
    }

    private void NotifyDescendantCollectionChanged(object? argSender, NotifyCollectionChangedEventArgs argE)
    {
        DescendantCollectionChanged?.RaiseEvent(argSender, argE);
        Parent?.NotifyDescendantCollectionChanged(argSender, argE);
    }

    public virtual void Dispose()
    {
        if (Parent == null)
            return;

        // A root returns above without touching its children. The loop ends only because each
        // child's Dispose removes it from this Children collection; each removal is raised as a
        // descendant change up the tree.
        while (Children.Any())
            Children[0]?.Dispose();

        Parent.Children.Remove((T)this);
        // With the parent cleared, a second Dispose returns at once.
        Parent = default;
    }

    public class ChildPropertyChangedEventArgs : EventArgs
    {
        public ChildPropertyChangedEventArgs(string argPropertyName)
        {
            PropertyName = argPropertyName;
        }

        public string? PropertyName { get; set; }
    }
}
