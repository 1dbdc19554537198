namespace ALLATO.Framework.Collections;

/// <summary>
///  An unordered list where remove is very fast at the cost of fragmentation.
/// 
///  Items will become "unordered". ie items [A] [B] [C] are added and [B] is
///  removed the unordered list becomes [A] [C].
/// </summary> 
public sealed class UnorderedList<T> : ListBase<T>
{
	public UnorderedList(int argCapacity) : base(argCapacity)
	{
	}

	/// <summary>
	/// Removes only the first match; null entries are skipped and are never matched.
	/// </summary>
	public bool Remove(T argItem)
	{
		for (int i = 0; i < m_used; i++)
		{
			if (m_items[i] != null && m_items[i].Equals(argItem))
			{
				RemoveAt(i);
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Constant time: the last item fills the gap, so order is not kept. Example: removing B from
	/// [A,B,C] gives [A,C]; removing A gives [C,B].
	/// </summary>
	public void RemoveAt(int argIndex)
	{
		int last = m_used - 1;
		if (argIndex < last)
		{
			m_items[argIndex] = m_items[last]; 
		}
		// Clears the vacated slot so the array holds no reference to the moved or removed item.
		m_items[last] = default;
		m_used--;
	}

	/// <inheritdoc/>
	public override string ToString()
	{
		return "UnorderedList, count: " + Count;
	}
}
