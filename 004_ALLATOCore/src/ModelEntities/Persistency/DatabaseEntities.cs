namespace ALLATO.Core.ModelEntities.Persistency
{
	/// <summary>
	/// A class that holds constants with the names of the possible database collection types names
	/// </summary>
	public class DatabaseEntities
	{
		#region Constants

		/// <summary>
		/// The album.
		/// </summary>
		public const string Album = "AlbumCollection";

		/// <summary>
		/// The cloud.
		/// </summary>
		public const string Cloud = "CloudCollection";

		/// <summary>
		/// The folder.
		/// </summary>
		public const string Folder = "FolderCollection";

		/// <summary>
		/// The temp folder.
		/// </summary>
		public const string TempFolder = "TempFolderCollection";

		/// <summary>
		/// The smart.
		/// </summary>
		public const string Smart = "SmartCollection";

		/// <summary>
		/// The project.
		/// </summary>
		public const string Project = "ProjectCollection";

		/// <summary>
		/// The virtual folder.
		/// </summary>
		public const string VirtualFolder = "VirtualFolderCollection";

		/// <summary>
		/// The trash.
		/// </summary>
		public const string Trash = "TrashCollection";

		/// <summary>
		/// Default layer variant (the thumb is white in the database)
		/// </summary>
		public const string VariantDefaultLayer = "VariantDefaultLayer";

		/// <summary>
		/// Adjustments layer variant (the thumb is black in the database)
		/// </summary>
		public const string VariantAdjustmentLayer = "VariantAdjustmentLayer";

		/// <summary>
		/// Styles layer variant (the thumb is grey in the database)
		/// </summary>
		public const string VariantStyleLayer = "VariantStyleLayer";

		/// <summary>
		/// Combined adjustments and styles layer variant (the thumb is a mix of black and grey in the database)
		/// </summary>
		public const string VariantCombinedLayer = "VariantCombinedLayer";

		/// <summary>
		/// LocalAdjustmentsLayer layer variant.
		/// </summary>
		public const string LocalAdjustmentsLayer = "LocalAdjustmentsLayer";

		/// <summary>
		/// RetouchingLayer layer variant
		/// </summary>
		public const string RetouchingLayer = "CoreRetouchingLayer";

		/// <summary>
		/// CloneLayer layer variant
		/// </summary>
		public const string CloneLayer = "CloneLayer";

		/// <summary>
		/// LocalAdjustmentsStyleLayer layer variant.
		/// </summary>
		public const string LocalAdjustmentsStyleLayer = "LocalAdjustmentsStyleLayer";

		/// <summary>
		/// The stack.
		/// </summary>
		public const string Stack = "Stack";

		/// <summary>
		/// The image.
		/// </summary>
		public const string Image = "Image";

		/// <summary>
		/// The face.
		/// </summary>
		public const string Face = "Face";

		/// <summary>
		/// Variant metadata as it occur in export aspect example.
		/// </summary>
		public const string VariantMetadata = "VariantMetadata";

		/// <summary>
		/// The variant.
		/// </summary>
		public const string Variant = "Variant";

		/// <summary>
		/// the stack image link
		/// </summary>
		public const string StackImageLink = "StackImageLink";

		/// <summary>
		/// The enabled output recipe.
		/// </summary>
		public const string EnabledOutputRecipe = "EnabledOutputRecipe";

		/// <summary>
		/// The catalog folder.
		/// </summary>
		public const string CatalogFolder = "CatalogFolderCollection";

		/// <summary>
		/// The catalog folder collection.
		/// </summary>
		public const string CatalogFolderCollection = "CatalogFolderCollection";

		/// <summary>
		/// The path location.
		/// </summary>
		public const string PathLocation = "PathLocation";

		/// <summary>
		/// The catalog internal images collection.
		/// </summary>
		public const string CatalogInternalImagesCollection = "CatalogInternalImagesCollection";

		/// <summary>
		/// The catalog all images collection.
		/// </summary>
		public const string CatalogAllImagesCollection = "CatalogAllImagesCollection";

		/// <summary>
		/// The document setting.
		/// </summary>
		public const string DocumentSetting = "DocumentSetting";

		/// <summary>
		/// The image in collection.
		/// </summary>
		public const string ImageInCollection = "ImageInCollection";

		/// <summary>
		/// Link between a variant and a collection
		/// </summary>
		public const string VariantInCollection = "VariantInCollection";

		/// <summary>
		/// The image in collection properties.
		/// </summary>
		public const string ImageInCollectionProperties = "ImageInCollectionProperties";

		/// <summary>
		/// The SESSION_FOLDER_COLLECTION.
		/// </summary>
		public const string SessionFolderCollection = "SessionFolderCollection";

		/// <summary>
		/// The stack expanded.
		/// </summary>
		public const string stackExpanded = "Expanded";

		/// <summary>
		/// The stack collapsed.
		/// </summary>
		public const string stackCollapsed = "Collapsed";

		#endregion
	}
}
