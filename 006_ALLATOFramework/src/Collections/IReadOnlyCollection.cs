/*
 * Declares a covariant enumerable collection exposing its count and an untyped Contains check.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace ALLATO.Framework.Collections
{
	public interface IReadOnlyCollection<out T> : IEnumerable<T>, IEnumerable
	{
		int Count { get; }
		bool Contains(Object item);
	}
}
