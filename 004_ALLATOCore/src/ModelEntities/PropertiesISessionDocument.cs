/*
 * Collects session-document property names as string constants. Each value equals its constant's
 * name without the Property suffix, except HaveLoadedCollectionsProperty, whose value is
 * MarkedAsLoadedCollections, so search by value when renaming.
 */
namespace ALLATO.Core.ModelEntities
{
    public abstract class PropertiesISessionDocument
    {
        public const string RecentCollectionsProperty = "RecentCollections";
        public const string FavoriteFoldersProperty = "FavoriteFolders";
        public const string CaptureFolderCollectionProperty = "CaptureFolderCollection";
        public const string OutputFolderCollectionProperty = "OutputFolderCollection";
        public const string SelectsFolderCollectionProperty = "SelectsFolderCollection";
        public const string TrashFolderCollectionProperty = "TrashFolderCollection";
        public const string HaveLoadedCollectionsProperty = "MarkedAsLoadedCollections";
    }
}
