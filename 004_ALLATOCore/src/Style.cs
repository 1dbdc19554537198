using System.Collections.Generic;
using ALLATO.Core.ModelEntities;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core
{
	/// <summary>
	/// A style in a variant's style stack (or a copy of one), with the database row id it has in
	/// each document.
	/// </summary>
	public class Style : StyleBase
	{
		private readonly Dictionary<IBriviVelDocument, long> m_databaseIds = new Dictionary<IBriviVelDocument, long>();

		public Style(McVariantLayer argLayer, StyleOrigins argOrigin)
			: base(argLayer, argOrigin)
		{
		}

		public Style(IStyle argStyle)
			: base(argStyle)
		{
			if (argStyle is Style style)
			{
				InstanceId = style.InstanceId;
				foreach (var id in style.m_databaseIds)
				{
					m_databaseIds[id.Key] = id.Value;
				}
			}
		}

		public ulong InstanceId { get; set; }

		public static Style StyleFromPropertySet(IReadOnlyPropertySet argValues, CoProcessingEngine argEngine, StyleOrigins argOrigin)
		{
			var style = new Style(new McVariantLayer(), argOrigin);
			style.SetValues(argValues);
			style.ProcessingEngine = argEngine;
			return style;
		}

		/// <summary>
		/// -1 while the style has no row in the document.
		/// </summary>
		public long GetDatabaseId(IBriviVelDocument argDocument)
		{
			lock (m_databaseIds)
			{
				return argDocument != null && m_databaseIds.TryGetValue(argDocument, out var id) ? id : -1;
			}
		}

		public void SetDataBaseId(IBriviVelDocument argDocument, long argId)
		{
			lock (m_databaseIds)
			{
				m_databaseIds[argDocument] = argId;
			}
		}
	}
}
