/*
 * Extends that read-only collection with a covariant indexer and an untyped IndexOf lookup by
 * item.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace ALLATO.Framework.Collections
{
	public interface IReadOnlyList<out T> : IReadOnlyCollection<T>, IEnumerable<T>, IEnumerable
	{
		T this[int index] { get; }
		int IndexOf(Object item);
	}
}
