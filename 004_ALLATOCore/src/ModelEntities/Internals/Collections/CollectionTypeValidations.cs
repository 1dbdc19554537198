/*
 * Classifies collection types at runtime through reflection. Most checks ask whether a type
 * implements a given collection interface, while the root-project and catalog-trash checks match
 * one concrete class or any subclass of it. A standard project type is any project-collection
 * implementer that is neither root kind, and a null type yields false throughout.
 */
#nullable enable

using System;
using System.Linq;
using ALLATO.Core.Filters;
using ALLATO.Core.ModelEntities.Internals.Document;

namespace ALLATO.Core.ModelEntities.Internals.Collections
{
	internal static class CollectionTypeValidations
	{

		public static bool IsStandardAlbumCollectionType(Type type)
        {
			return Implements(type, typeof(IAlbumCollection));
        }
        public static bool IsImportedAlbumCollection(Type type)
        {
	        return Implements(type, typeof(IImportedCollection));
        }

        public static bool IsCapturedAlbumCollection(Type type)
        {
			return Implements(type, typeof(ICapturedCollection));
        }

        public static bool IsSmartCollectionType(Type type)
        {
	        return Implements(type, typeof(ISmartCollection));
        }

        public static bool IsStandardProjectType(Type type)
        {
	        // A project type deriving from either root class is excluded here, so root projects
	        // never count as standard.
	        return Implements(type, typeof(IProjectCollection)) && !IsRootProjectType(type);
        }
        public static bool IsRootProjectType(Type type)
        {
	        return IsSessionRootProjectType(type) || IsCatalogRootProjectType(type);
        }
        public static bool IsCatalogRootProjectType(Type? type)
        {
	        if (type is null) return false;
	        var catalogRootType = typeof(CatalogRootProjectCollection);
	        // IsSubclassOf is false for the type itself, so the equality test is needed to accept
	        // the exact class.
	        return type == catalogRootType || type.IsSubclassOf(catalogRootType);
        }
        public static bool IsSessionRootProjectType(Type? type)
        {
	        if (type is null) return false;
	        var sessionRootType = typeof(SessionRootProjectCollection);
	        return type == sessionRootType || type.IsSubclassOf(sessionRootType);
        }
        public static bool IsCatalogTrashCollection(Type? type)
        {
	        if (type is null) return false;
	        var catalogTrashType = typeof(CatalogTrashCollection);
	        return type == catalogTrashType || type.IsSubclassOf(catalogTrashType);
        }

        public static bool IsVirtualFolderCollectionType(Type type)
        {
	        return Implements(type, typeof(IVirtualFolderCollection));
        }
        public static bool IsFolderCollection(Type type)
        {
	        return Implements(type, typeof(IFolderCollectionBase));
        }
        public static bool IsCatalogFolderCollection(Type collectionType)
        {
	        return Implements(collectionType, typeof(ICatalogFolderCollection));
        }
        private static bool Implements(Type? type, Type? interfaceType)
        {
	        if (type is null || interfaceType is null)
		        return false;

	        // GetInterfaces never lists a type as its own interface, so passing the interface
	        // itself as the type is matched here instead.
	        if (interfaceType == type ) // Parameters specified as closed types
		        return true;


	        // GetInterfaces also returns inherited interfaces, so indirect implementation counts;
	        // a generic interface matches only by exact type equality.
	        return type.GetInterfaces().Contains(interfaceType);
        }
	}
}
