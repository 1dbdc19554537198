namespace ALLATO.Core.Interfaces
{
  #region Using Directives

  using System;
  using System.Collections.ObjectModel;

  #endregion

  /// <summary>
  /// Describes a type that provies management capabilities over a menu items collection.
  /// </summary>
  /// <typeparam name="T">Menu item type.</typeparam>
  public interface IMenuItemsCollectionEditor<T>
  {
    /// <summary>
    /// Gets readonly offs-stream list of menu items.
    /// </summary>
    ObservableCollection<T> MenuItemsList { get; }

    /// <summary>
    /// Removes all items from the collection.
    /// </summary>
    void ClearMenuItems();

    /// <summary>
    /// Adds a new menu item to the collection.
    /// </summary>
    /// <param name="argMenuItem">Menu item.</param>
    void AddMenuItem(T argMenuItem);

    /// <summary>
    /// Inserts menu item on the given index.
    /// </summary>
    /// <param name="argIndex">Index.</param>
    /// <param name="argMenuItem">Menu item.</param>
    void InsertMenuItemAtIndex(int argIndex, T argMenuItem);

    /// <summary>
    /// Replaces menu item with another one in the collection.
    /// </summary>
    /// <param name="argOldItem">Item to replace.</param>
    /// <param name="argNewItem">New item.</param>
    void ReplaceMenuItem(T argOldItem, T argNewItem);

    /// <summary>
    /// Invokes an action that contribute to a sub-item addition.
    /// Calls will be performed before <see cref="AddMenuItem"/> and between <see cref="ClearMenuItems"/>.
    /// </summary>
    /// <param name="argAddSubItemAction">Action to be invoked to add a sub-item associated with an item that will be added.</param>
    void AddChildToParentGroup(Action argAddSubItemAction);
  }
}
