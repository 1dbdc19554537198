/*
 * Reads one variant row into an object whose properties are set only here, then loads the
 * variant's settings through the shared command set. LoadPartially creates VariantSettings on its
 * first call and fills it from the combined settings layer. LoadFully runs LoadPartially and then
 * only sets its own flag, so both calls give the same settings object. Each load raises
 * PropertyChanged for the flag it sets.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;
using ALLATO.Core.Interfaces;
using ALLATO.Core.StylesSupport;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.ModelEntities.Persistency
{
	/// <summary>
	/// One variant row of the document database: its keys, its layers' keys, and the loader of its
	/// settings from those layers.
	/// </summary>
	internal class DatabaseVariantData : ILoadVariantSettings
	{
		private readonly PersistencyLayerCommands m_commands;
		private readonly IStyleFileLoader m_stylesProvider;

		private DatabaseVariantData(PersistencyLayerCommands argCommands, IStyleFileLoader argStylesProvider)
		{
			m_commands = argCommands;
			m_stylesProvider = argStylesProvider;
		}

		/// <summary>
		/// Reads the variant at the reader's current row.
		/// </summary>
		public static DatabaseVariantData ReadDatabaseVariantData(SQLiteDataReader argReader, PersistencyLayerCommands argCommands, IStyleFileLoader argStylesProvider)
		{
			// The object initializer can use the private setters because it runs inside the class.
			// Columns are read by name, so the column order of SELECT * does not matter; ZINDEX
			// and ZPROCESSINGENGINE fall back to 0 when NULL.
			return new DatabaseVariantData(argCommands, argStylesProvider)
			{
				DatabaseID = PersistencyLayerCommandsBase.GetInt(argReader["Z_PK"]),
				ImageDatabaseID = PersistencyLayerCommandsBase.GetInt(argReader["ZIMAGE"]),
				Index = PersistencyLayerCommandsBase.GetInt(argReader["ZINDEX"], 0),
				UUID = PersistencyLayerCommandsBase.GetGuid(argReader["ZVARIANTUUID"]),
				IsModified = PersistencyLayerCommandsBase.GetBool(argReader["ZISMODIFIED"]),
				AdjustmentsLayerPK = PersistencyLayerCommandsBase.GetInt(argReader["ZADJUSTMENTLAYER"]),
				CombinedLayerPK = PersistencyLayerCommandsBase.GetInt(argReader["ZCOMBINEDSETTINGS"]),
				DefaultLayerPK = PersistencyLayerCommandsBase.GetInt(argReader["ZDEFAULTLAYER"]),
				LastMetadataModificationDate = PersistencyLayerCommandsBase.GetNullableDate(argReader["ZLASTMETADATAMODIFICATIONDATE"]),
				RawMetadataModificationDate = PersistencyLayerCommandsBase.GetNullableDate(argReader["ZRAWMETADATAMODIFICATIONDATE"]),
				XmpMetadataModificationDate = PersistencyLayerCommandsBase.GetNullableDate(argReader["ZXMPMETADATAMODIFICATIONDATE"]),
				Annotation = PersistencyLayerCommandsBase.GetString(argReader["ZANNOTATION"]),
				ProcessingEngine = PersistencyLayerCommandsBase.GetInt(argReader["ZPROCESSINGENGINE"], 0),
				OfflineProperties = PersistencyLayerCommandsBase.GetString(argReader["ZOFFLINEPROPERTIES"]),
			};
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public long DatabaseID { get; private set; }
		public long ImageDatabaseID { get; private set; }
		public long Index { get; private set; }
		public long AdjustmentsLayerPK { get; private set; }
		public long DefaultLayerPK { get; private set; }
		public long CombinedLayerPK { get; private set; }
		public Guid UUID { get; private set; }
		public bool IsModified { get; private set; }
		public DateTime? LastMetadataModificationDate { get; private set; }
		public DateTime? RawMetadataModificationDate { get; private set; }
		public DateTime? XmpMetadataModificationDate { get; private set; }
		public string Annotation { get; private set; }
		public long ProcessingEngine { get; private set; }
		public string OfflineProperties { get; private set; }

		public VariantSettings VariantSettings { get; private set; }

		public bool IsFullyLoaded { get; private set; }

		public bool IsPartiallyLoaded { get; private set; }

		/// <summary>
		/// The command set itself serves as the process history provider.
		/// </summary>
		public IProcessHistoryProvider GetProcessHistoryProvider() => m_commands;

		/// <summary>
		/// The combined layer and the local adjustment layers; the variant's own settings layers come with them.
		/// </summary>
		public bool LoadFully()
		{
			// LoadFully loads nothing beyond what LoadPartially loads and always returns true;
			// callers see the difference only in the IsFullyLoaded flag.
			LoadPartially();
			IsFullyLoaded = true;
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsFullyLoaded)));
			return true;
		}

		public void LoadPartially()
		{
			// Settings are loaded only once: later calls keep the same VariantSettings object and
			// only set the flag and raise the event again.
			if (VariantSettings == null)
			{
				VariantSettings = new VariantSettings();
				// Loads using the combined layer key read from ZCOMBINEDSETTINGS together with the
				// variant's own key.
				m_commands.LoadShallowIntoVariantSettings(CombinedLayerPK, null, DatabaseID, VariantSettings);
			}

			IsPartiallyLoaded = true;
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsPartiallyLoaded)));
		}

		public void Dispose()
		{
		}
	}
}
