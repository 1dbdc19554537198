/*
 * Loads recipe XML files from disk into destination settings, orders them, and writes them back.
 * User recipes live in subfolders of the user root. Each subfolder becomes a RecipeFolder whose
 * position is stored in a small JSON settings file. The app-default and last-settings folders are
 * read as flat lists. Each file is parsed with migration, turned into a
 * DestinationProcessingSettings, given its color profile, display-ready token strings and
 * watermark; a file that fails is logged and skipped. The path properties must be set before the
 * loaders run.
 */
using GARTARO.ResharperAnnotations;
using ALLATO.Common.ColorProfiles;
using ALLATO.Common.DestinationNaming;
using ALLATO.Framework;
using ALLATO.Framework.Collections;
using ALLATO.Common;
using ALLATO.Localization;
using GARTARO.ModelCoreWrapper;
using ALLATO.Core.Resources;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace ALLATO.Core.DestinationProcessing
{
	public static class DestinationSerializer
	{
		public const string C_EXTENSION = ".xml";
		public const string C_DEFAULTRECIPE = "TIFF - Adobe RGB (1998) (8bit)";
		public const string C_LASTSETTINGSFOLDER = "LastSettings";
		public const string C_RECIPEFOLDERSETTINGSFILENAME = "FolderSettings.json";

		/// <summary>
		/// These are the root paths the loaders read. The app and last-settings paths hold null
		/// whenever the assigned directory did not exist.
		/// </summary>
		private static string s_userRecipesPath, s_appRecipesPath, s_lastSettingsRecipesPath;

		/// <summary>
		/// set only, may be null
		/// </summary>
		public static string LastSettingsRecipesPath
		{
			// Only an existing directory is kept. Anything else, null included, stores null, so
			// LoadLastSettingsDefaultRecipes then returns an empty collection.
			set { s_lastSettingsRecipesPath = Directory.Exists(value) ? value : null; }
			get { return s_lastSettingsRecipesPath; }
		}

		public static string AppRecipesPath
		{
			set { s_appRecipesPath = Directory.Exists(value) ? value : null; }
			get { return s_appRecipesPath; }
		}

		public static string UserRecipesRootPath
		{
			get
			{
				return s_userRecipesPath;
			}

			// Unlike the other two paths, the value is stored as given and the directory is
			// created when absent, so the loaders can enumerate it straight away.
			set
			{
				s_userRecipesPath = value;

				if (!Directory.Exists(s_userRecipesPath))
				{
					Directory.CreateDirectory(s_userRecipesPath);
				}
			}

		}

		/// <summary>
		/// Builds one RecipeFolder per immediate subfolder of the user root. Each folder gets its
		/// recipes from the top-level XML files inside it and its position from its
		/// FolderSettings.json.
		/// </summary>
		public static SortableCollection<RecipeFolder> LoadRecipeFolders(
			IColorProfileLibrary argLibrary,
			string argFullProofProfileForWatermarkPath,
			McRecipeMigrationData argDestMigrationData)
		{
			// This only logs; execution continues into the enumeration below.
			if (!Directory.Exists(UserRecipesRootPath))
				Log.LogLineAndDebugFail("no root path?");

			var destinationFolders = new SortableCollection<RecipeFolder>();

			foreach (string subFolder in Directory.GetDirectories(UserRecipesRootPath))
			{
				var argName = System.IO.Path.GetFileName(subFolder);

				// The last-settings folder sits under the user root but is excluded from the
				// folder list by its name.
				if (argName == C_LASTSETTINGSFOLDER)
					continue;

				var argDirectory = subFolder;

				// A missing or unreadable settings file gives index 0, so such folders tie and are
				// ordered by name among themselves.
				int argSortIndex = GetFolderIndexFromFile(argDirectory);

				var argDestination = LoadRecipesFromFolder(argDirectory, argLibrary, argFullProofProfileForWatermarkPath,false,
					argDestMigrationData);

				var destinationFolder = new RecipeFolder(argName, argDirectory, argDestination, argSortIndex);

				//Make sure all the recipes point to their correct folder name
				foreach (var dest in destinationFolder.RecipeList)
				{
					// The folder's directory name overwrites whatever folder value each loaded
					// recipe carried.
					dest.Folder = destinationFolder.Name;
				}

				destinationFolders.Add(destinationFolder);
			}

			// Sorting also rewrites every SortIndex to its list position, which removes gaps and
			// duplicates read from the JSON files.
			ReorderRecipeFolders(destinationFolders);

			return destinationFolders;
		}

		public static SortableCollection<IDestinationProcessingSettings> LoadUserRecipes(IColorProfileLibrary argLibrary,
			string argFullProofProfileForWatermarkPath,
			McRecipeMigrationData argDestMigrationData)
		{
			// Reads only the XML files directly in the root, not those in subfolders, and leaves
			// names unlocalized.
			return LoadRecipesFromFolder(UserRecipesRootPath, argLibrary, argFullProofProfileForWatermarkPath, false,
				argDestMigrationData);
		}


		public static SortableCollection<IDestinationProcessingSettings> LoadAppDefaultRecipes(
			IColorProfileLibrary argLibrary,
			string argFullProofProfileForWatermarkPath,
			McRecipeMigrationData argDestMigrationData)
		{
			// App defaults are the only source loaded with name localization switched on.
			return LoadRecipesFromFolder(AppRecipesPath, argLibrary, argFullProofProfileForWatermarkPath, true,
				argDestMigrationData);
		}

		public static SortableCollection<IDestinationProcessingSettings> LoadLastSettingsDefaultRecipes(
			IColorProfileLibrary argLibrary,
			string argFullProofProfileForWatermarkPath,
			McRecipeMigrationData argDestMigrationData)
		{
			return LoadRecipesFromFolder(LastSettingsRecipesPath, argLibrary, argFullProofProfileForWatermarkPath, false,
				argDestMigrationData);
		}

		/// <summary>
		/// Shared loader. A null path yields an empty collection. Otherwise every top-level *.xml
		/// file is loaded, then the result is sorted and reindexed.
		/// </summary>
		private static SortableCollection<IDestinationProcessingSettings> LoadRecipesFromFolder(string argPath, IColorProfileLibrary argLibrary,
			string argFullProofProfileForWatermarkPath, bool argLocalizeName,
			McRecipeMigrationData argDestMigrationData)
		{
			var destinations = new SortableCollection<IDestinationProcessingSettings>();

			if (argPath == null)
				return destinations;

			foreach (string outputFile in Directory.GetFiles(argPath, "*" + C_EXTENSION, SearchOption.TopDirectoryOnly))
			{
				AddDestination(destinations, outputFile, argLibrary, argFullProofProfileForWatermarkPath, argLocalizeName, argDestMigrationData);
			}

			ReorderDestinations(destinations);

			return destinations;
		}

		/// <summary>
		/// Side-effecting: reorders the destinations list
		/// </summary>
		public static void ReorderDestinations(SortableCollection<IDestinationProcessingSettings> argDestinations)
		{
			// ordering logic first by SortIndex then by (culture-aware compare with numbers) name. For compatibility with shared esn.

			argDestinations.Sort(
				(s, t) =>
				{
					// Example: indexes 2 and 5 give -3, so the first item sorts earlier. Only
					// equal indexes fall through to the name comparison.
					int comp = s.SortIndex - t.SortIndex;

					if (comp != 0)
					{
						return comp;
					}
					return StringLogicalComparer.CompareStrings(s.Name, t.Name);
				});

			// set the sortindexes
			for (int i = 0; i < argDestinations.Count; i++)
			{
				// Example: stored indexes 0, 0 and 7 become 0, 1 and 2 once sorted, so each index
				// equals the item's position.
				argDestinations[i].SortIndex = i;
			}
		}

		/// <summary>
		/// Side-effecting: reorders the recipe folders list
		/// </summary>
		public static void ReorderRecipeFolders(SortableCollection<RecipeFolder> argFolders)
		{
			// ordering logic first by SortIndex then by (culture-aware compare with numbers) name. For compatibility with shared esn.

			argFolders.Sort(
				(s, t) =>
				{
					// This uses the same rule as the recipe comparer: stored index first, then
					// name on a tie.
					int comp = s.SortIndex - t.SortIndex;

					if (comp != 0)
					{
						return comp;
					}
					return StringLogicalComparer.CompareStrings(s.Name, t.Name);
				});

			// set the sortindexes
			for (int i = 0; i < argFolders.Count; i++)
			{
				// After sorting, each folder's index becomes its position in the list.
				argFolders[i].SortIndex = i;
			}
		}

		/// <summary>
		///Migrates older C1Destinations to be backward compatible and returns the loaded settings
		/// </summary>
		///<param name="argFile">Will be the full path of the file,
		/// can be virtual path on disk (eg Dropbox path but just a few megabytes)</param>
		public static IDestinationProcessingSettings LoadDestinationProcessingSettings(
			string argFile,
			IColorProfileLibrary argLibrary,
			string argFullProofProfileForWatermarkPath,
			McRecipeMigrationData argDestMigrationData)
		{
			// Reads the whole file and delegates with a fresh CapabilitiesProvider, so this
			// overload always uses the default capabilities.
			var content = File.ReadAllText(argFile);

			return LoadDestinationProcessingSettings(argFile, content, argLibrary, argFullProofProfileForWatermarkPath,
				new CapabilitiesProvider(), argDestMigrationData);
		}


		/// <summary>
		///Migrates older C1Destinations to be backward compatible and returns the loaded settings
		/// </summary>
		/// <param name="argCapabilities">Can be supplied in non-Windows environments for migration</param>
		/// <param name="argFile">Can be null, will be null for in-memory-only destinations. Will be the full path of the file,
		/// can be virtual path on disk (eg Dropbox path but just a few megabytes)</param>
		public static IDestinationProcessingSettings LoadDestinationProcessingSettings(
			string argFile,
			string argRecipeContent,
			IColorProfileLibrary argLibrary,
			string argFullProofProfileForWatermarkPath,
			ICapabilities argCapabilities,
			McRecipeMigrationData argDestMigrationData)
		{
			// A null file name is reported as "In memory", and null migration data is replaced by
			// an empty instance before the content is parsed into a McRecipe.
			McRecipePersistency.ReadFromString(argRecipeContent, argFile ?? "In memory", argDestMigrationData ?? new McRecipeMigrationData("", ""), out McRecipe recipe);
			// The name is the file name without its extension, or empty for in-memory recipes. For
			// example, a path ending in Web.xml gives Web.
			var destinationProcessingSettings = new DestinationProcessingSettings(recipe, argCapabilities){

				Name = string.IsNullOrWhiteSpace(argFile) ? string.Empty : Path.GetFileNameWithoutExtension(argFile),
				Filename  = argFile
			};

			// The color profile path is resolved against the supplied library only after the
			// settings object exists.
			destinationProcessingSettings.RefreshColorProfilePath(argLibrary);
			// Settings read from content are flagged as not being default values.
			destinationProcessingSettings.DefaultValues = false;

			#region Convert filename serialized tokens to name representation for the UI

			// The recipe keeps its token strings in serialized form. The UI-facing filename,
			// subfolder and watermark text receive the name representation built from those
			// serialized values.
			destinationProcessingSettings.DestinationFilename = TokenStringSerializedToNameRepresentation(destinationProcessingSettings.DestinationFilenameSerialized);
			destinationProcessingSettings.DestinationSubFolder =
				TokenStringSerializedToNameRepresentation(destinationProcessingSettings.DestinationSubFolderSerialized);
			destinationProcessingSettings.WatermarkText =
				TokenStringSerializedToNameRepresentation(destinationProcessingSettings.WatermarkTextSerialized);

			#endregion

			// The watermark is loaded last, after its text has been converted above.
			destinationProcessingSettings.LoadWatermark(argFullProofProfileForWatermarkPath);



			return destinationProcessingSettings;
		}

		/// <summary>
		/// First tries to parse the serialized token format. If that gives null, blank input
		/// returns an empty string, and any other text is wrapped as a new DestinationName and
		/// rendered.
		/// </summary>
		private static string TokenStringSerializedToNameRepresentation(string argSerialized)
		{
			var t = DestinationName.Deserialize(argSerialized);

			// Casting to object makes this a plain reference null test that bypasses any
			// overloaded equality operator.
			if ((object)t != null)
				return t.TokenNameRepresentation;

			if (string.IsNullOrWhiteSpace(argSerialized))
				return string.Empty;

			t = new DestinationName(argSerialized, null);

			return t.TokenNameRepresentation;
		}

		/// <summary>
		/// Loads one file and adds it to the collection. Any exception is logged with the path and
		/// that file is skipped, so one bad recipe does not stop the rest from loading.
		/// </summary>
		private static void AddDestination(ICollection<IDestinationProcessingSettings> argDestinations,
			string argFile, IColorProfileLibrary argLibrary,
			string argFullProofProfileForWatermarkPath,
			bool argLocalizeName,
			McRecipeMigrationData argDestMigrationData)
		{
			try
			{
				var destinationProcessingSettings = LoadDestinationProcessingSettings(argFile, argLibrary, argFullProofProfileForWatermarkPath, argDestMigrationData);

				if (argLocalizeName)
				{
					// Localizing happens after loading, so it replaces the file-derived name.
					destinationProcessingSettings.Name = LocalizeDefaultRecipeName(destinationProcessingSettings.Name);
				}
				argDestinations.Add(destinationProcessingSettings);
			}
			catch (Exception e)
			{
				Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.DevelopperRecipes, "Could not load output recipe: " + argFile + " error: " + e);
			}
		}

		/// <summary>
		/// Maps the English names of the shipped default recipes to localized text. Any name not
		/// listed, including a user's own, becomes the untitled-recipe label.
		/// </summary>
		public static string LocalizeDefaultRecipeName(string argRecipeName)
		{
			switch (argRecipeName)
			{
				case "JPEG - 2048px for web use": return Localize.DEFAULT_RECIPE_JPEG_2048_FOR_WEB;
				case "JPEG - Full size, highest quality": return Localize.DEFAULT_RECIPE_JPEG_FULL_SIZE_HQ;
				case "JPEG - Instagram optimized": return Localize.DEFAULT_RECIPE_JPEG_INSTAGRAM_OPTIMIZED;
				case "JPEG - QuickProof (preview size)": return Localize.DEFAULT_RECIPE_JPEG_QUICKPROOF;
				case "TIFF - A3 Print (300 dpi)": return Localize.DEFAULT_RECIPE_TIFF_A3_PRINT;
				case "PSD - Adobe RGB (1998) (16bit)": return Localize.DEFAULT_RECIPE_PSD_ADOBERGB_16BIT;
				case "Copy original files": return Localize.DEFAULT_RECIPE_ORIGINALS;
				case C_DEFAULTRECIPE: return Localize.DEFAULT_RECIPE_TIFF_ADOBERGB_8BIT;
				default: return Localize.UNTITLED_RECIPE;
			}
		}

		/// <summary>
		/// Serializes the recipe copy and writes it to Filename, creating the parent directory
		/// first and replacing the file atomically. Any failure is logged rather than thrown.
		/// </summary>
		public static void SerializeToXml([NotNull] IDestinationProcessingSettings argDestination)
		{
			try
			{
				string output;
				McRecipePersistency.WriteToString(out output, argDestination.McRecipeCopy);

				Directory.CreateDirectory(Path.GetDirectoryName(argDestination.Filename));
				FileHelpers.CreateOrReplaceFileAtomically(output, argDestination.Filename);
			}
			catch (Exception e)
			{
				Log.LogException(Log.TraceLevel.Error, Log.TraceTag.DevelopperRecipes, e, "Failed to save destination: " + argDestination?.Filename);
			}
			
		}

		#region RecipeFolder sorting

		/// <summary>
		/// Reads the integer sortIndex property from the folder's JSON settings. A missing file,
		/// unparsable JSON, a missing property or a non-integer value all result in 0.
		/// </summary>
		private static int GetFolderIndexFromFile(string argFolderDirectory)
		{
			var argFilePath = System.IO.Path.Combine(argFolderDirectory, C_RECIPEFOLDERSETTINGSFILENAME);

			if (!File.Exists(argFilePath))
			{
				Log.LogLineAndDebugFail("Could not find settings file for recipe folder. Defaulting to index 0. Path: of file expected " + argFolderDirectory);
				return 0;
			}
				
			try
			{
				// The JsonDocument is disposed when the try block exits.
				using var argJsonDocument = JsonDocument.Parse(System.IO.File.ReadAllText(argFilePath));
				var root = argJsonDocument.RootElement;

				if (root.TryGetProperty("sortIndex", out var prop) &&
				    prop.TryGetInt32(out var idx))
				{
					return idx;
				}
			}
			catch
			{
				Log.LogLineAndDebugFail("Could not read index for recipe folder at: " + argFolderDirectory);
			}

			return 0;
		}

		/// <summary>
		/// Overwrites the settings file with only the sort index; for example, 3 is written as
		/// {"sortIndex":3}. Write errors are logged, not thrown.
		/// </summary>
		public static void CreateFolderSettingsJsonFile(string argDirectory, int argSortIndex)
		{
			var json = JsonSerializer.Serialize(new { sortIndex = argSortIndex });

			var path = System.IO.Path.Combine(argDirectory, C_RECIPEFOLDERSETTINGSFILENAME);
			try
			{
				File.WriteAllText(path, json);
			}
			catch (Exception e)
			{
				Log.LogLineAndDebugFail("Error creating folder settings file. Exception: " + e.Message);
			}
		}

		/// <summary>
		/// Creates the file when it is absent. Otherwise any other properties already in it are
		/// kept and only sortIndex changes.
		/// </summary>
		public static void UpdateFolderSettingsJsonFileSortIndex(string argRecipeFolderFilePath, int argSortIndex)
		{
			var path = System.IO.Path.Combine(argRecipeFolderFilePath, DestinationSerializer.C_RECIPEFOLDERSETTINGSFILENAME);

			if (!File.Exists(path))
			{
				DestinationSerializer.CreateFolderSettingsJsonFile(argRecipeFolderFilePath, argSortIndex);
				return;
			}

			var existingJson = File.ReadAllText(path);

			Dictionary<string, object> dict;

			try
			{
				dict =
					JsonSerializer.Deserialize<Dictionary<string, object>>(existingJson) ??
					new Dictionary<string, object>();
			}
			catch
			{
				// If the existing JSON cannot be read as an object, the update starts from an
				// empty one, so only sortIndex survives.
				dict = new Dictionary<string, object>();
			}

			// Update only our property
			dict["sortIndex"] = argSortIndex;

			try
			{
				var newJson = JsonSerializer.Serialize(dict);
				// The whole file is rewritten; a failed write is logged and the old file's state
				// is not restored.
				File.WriteAllText(path, newJson);
			}
			catch (Exception e)
			{
				Log.LogLineAndDebugFail("Error updating folder settings file. Exception: " + e.Message);
			}
		}


		#endregion
	}
}
