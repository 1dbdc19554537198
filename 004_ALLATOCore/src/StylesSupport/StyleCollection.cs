/*
 * Keeps a list of Style objects and a parallel McStyleList in step. It inserts and deletes at the
 * same index in both under a lock on m_layers. Enumeration hands out a snapshot copy, so iterating
 * is not affected by later changes. GetLock wraps the same lock object in a SimpleDisposableLock.
 */
using System.Collections;
using System.Collections.Generic;
using ALLATO.Framework.Threading;
using GARTARO.ModelCoreWrapper;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.StylesSupport {
	class StyleCollection:IEnumerable<Style>
	{
		[NotNull]
		internal McStyleList McList { get; } = new McStyleList ();

		[NotNull]
		readonly List<Style> m_layers = new List<Style>();

		public StyleCollection()
		{
		}

		/// <summary>
		/// Builds one Style for each item of argMcList and tags it with stylesInstanceID. Add then
		/// inserts each new Style's McLayer into the freshly created McList, so argMcList itself is
		/// not stored.
		/// </summary>
		public StyleCollection(McStyleList argMcList, StyleOrigins argOrigin, ulong stylesInstanceID)
		{
			m_layers = new List<Style>();
			McList = new McStyleList();

			for (var i = 0; i < argMcList.Length(); i++)
			{
				var newLayer = new Style(argMcList.GetItem(i), argOrigin) {InstanceId = stylesInstanceID};
				Add(newLayer);
			}
		}

		public void Add(Style argStyle)
		{
			lock (m_layers)
			{
				Insert(m_layers.Count, argStyle);
			}
		}

		public void Insert(int argIndex, Style argLayer)
		{
			lock (m_layers)
			{
				m_layers.Insert(argIndex, argLayer);
				// Must follow the managed insert at the same index so position i in McList always
				// matches m_layers[i].
				McList.InsertLayer(argIndex, (McVariantLayer)(argLayer).McLayer);
			}
		}

		public SimpleDisposableLock GetLock()
		{
			return new SimpleDisposableLock(m_layers);
		}

		public void Clear()
		{
			lock (m_layers)
			{
				// count is captured once and index 0 is removed on every pass. This empties both
				// lists from the front while keeping their indexes aligned.
				for (int i = 0, count = m_layers.Count; i < count; i++)
				{
					m_layers.RemoveAt(0);
					McList.DeleteLayer(0);
				}
			}
		}

		public void RemoveAt(int argIndex)
		{
			lock (m_layers)
			{
				m_layers.RemoveAt(argIndex);
				McList.DeleteLayer(argIndex);
			}
		}

		#region IEnumerable<Style> implementation

		IEnumerator<Style> IEnumerable<Style>.GetEnumerator()
		{
			lock (m_layers)
            {
                // The copy is taken under the lock, so the returned enumerator sees the collection
                // as it was at this moment.
                var savedLayers = new List<Style>(m_layers);
                return savedLayers.GetEnumerator();
            }
		}

		#endregion

		#region IEnumerable implementation

		IEnumerator IEnumerable.GetEnumerator()
		{
			lock (m_layers)
			{
                var savedLayers = new List<Style>(m_layers);
                return savedLayers.GetEnumerator();
            }
		}

		#endregion

		public int Count
		{
			get
			{
				lock (m_layers)
				{
					return m_layers.Count;
				}
			}
		}

		public Style this[int argIndex]
		{
			get
			{
				lock (m_layers)
				{
					return m_layers[argIndex];
				}
			}
		}
	}
}
