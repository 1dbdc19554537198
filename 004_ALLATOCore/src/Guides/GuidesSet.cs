using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ALLATO.Core.Guides
{
  /// <summary>
  /// Represents a set of n guides
  /// </summary>
  [Serializable]
  public class GuidesSet
  {
    /// <summary>
    /// Only this class changes the list. Callers get a read-only view that still raises
    /// collection-change notifications.
    /// </summary>
    private readonly ObservableCollection<GuideData> m_innerCollection;
    /// <summary>
    /// Creates a new instance of the <see cref="GuidesSet"/> class.
    /// </summary>
    public GuidesSet()
    {
      m_innerCollection = new ObservableCollection<GuideData>();
      Guides = new ReadOnlyObservableCollection<GuideData>(m_innerCollection);
    }

    /// <summary>
    /// Adds a new guide.
    /// </summary>
    public void AddGuide(GuideData argNewGuide)
    {
      // There is no null or duplicate check, so the same instance can be added twice.
      m_innerCollection.Add(argNewGuide);
    }

    /// <summary>
    /// Removes a guide.
    /// </summary>
    /// <param name="argGuideId">The argument guide identifier.</param>
    /// <returns>True on success.</returns>
    public bool RemoveGuide(GuideData argGuideId)
    {
      // Removes only the first matching entry. Returns false when the guide is not in the set.
      return m_innerCollection.Remove(argGuideId);
    }

    /// <summary>
    /// Removes all the guides.
    /// </summary>
    public void Clear()
    {
      m_innerCollection.Clear();
    }

    /// <summary>
    /// Gets the guides.
    /// </summary>
    public ReadOnlyObservableCollection<GuideData> Guides { get; }
  }
}
