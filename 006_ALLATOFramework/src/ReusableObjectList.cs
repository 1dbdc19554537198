using System;
using System.Collections.Generic;

namespace ALLATO.Framework
{
	/// <summary>A pool of objects made by a factory; a wrapper hands one out and its Dispose returns it.</summary>
	public class ReusableObjectList<T>
	{
		public sealed class ReusableObjectWrapper : IDisposable
		{
			internal ReusableObjectWrapper(ReusableObjectList<T> argOwner, T argObject)
			{
				m_owner = argOwner;
				Object = argObject;
			}

			public T Object { get; }

			public void Dispose()
			{
				m_owner?.Return(Object);
				m_owner = null;
			}

			private ReusableObjectList<T> m_owner;
		}

		public ReusableObjectList(Func<T> argCreateObject)
		{
			m_createObject = argCreateObject;
		}

		public ReusableObjectWrapper GetOrCreateObject()
		{
			lock (m_freeObjects)
			{
				if (m_freeObjects.Count > 0)
				{
					return new ReusableObjectWrapper(this, m_freeObjects.Pop());
				}
			}

			return new ReusableObjectWrapper(this, m_createObject());
		}

		private void Return(T argObject)
		{
			lock (m_freeObjects)
			{
				m_freeObjects.Push(argObject);
			}
		}

		private readonly Func<T> m_createObject;
		private readonly Stack<T> m_freeObjects = new Stack<T>();
	}
}
