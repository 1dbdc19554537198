using System;
using System.Windows;
using ALLATO.Core.Interfaces;
using ALLATO.Core.ModelEntities;
using ALLATO.FileSystem;
using ALLATO.ImageCoreWrapper.Interfaces;

namespace ALLATO.Core.Utilities
{
    using System.Collections.Generic;
    using GARTARO.ModelCoreWrapper;

    /// <summary>
    /// Helpers that decide whether images can be added to a collection, and that add them.
    /// </summary>
    public static class AddToCollectionHelper
    {
        /// <summary>
        /// Determines whether an image can be added to an ICollection directly or if/how it must be inserted in the current selection. The idea with this method is to make it possible to use the method even
        /// from a different thread due to all of the checks being type checks and does not require access to any actual UI data.
        /// </summary>
        /// <param name="argCollToAddTo">The collection the image should/should not be added to.</param>
        /// <param name="argDoc">The document in which the collections is part of.</param>
        /// <returns>The CanAddToCurrentCollection enum value that indicates the legal action.</returns>
        public static CanAddToCurrentCollection CanOrShouldInsertImagesInCollection(ICollection argCollToAddTo, IBriviVelDocument argDoc)
        {
            //Add to any album - unless its Trash or AllImages
            if (argDoc is ICatalogDocument doc)
            {
                // All Images already contains every catalog image, so inserting into it is
                // unnecessary.
                if (doc.AllImagesCollection == argCollToAddTo)
                    return CanAddToCurrentCollection.NoNeedToInsert;

                if (doc.TrashCollection == argCollToAddTo)
                    return CanAddToCurrentCollection.No;
            }

            //invalid to add to TrashInSession
            if (argDoc is ISessionDocument sesDoc && (sesDoc.TrashFolderCollection == argCollToAddTo))
                return CanAddToCurrentCollection.No;

            //CO-166345 recent collection also not valid
            if (argCollToAddTo is IRecentCollection || argCollToAddTo is ISmartCollection)
                return CanAddToCurrentCollection.No;

            // Folder-based collections show their contents from disk or the catalog, so the image
            // appears there without an explicit insert.
            if (argCollToAddTo is IFolderCollection || argCollToAddTo is ICatalogInternalsFolderCollection || argCollToAddTo is ICatalogFolderCollection)
                return CanAddToCurrentCollection.NoNeedToInsert;

            return CanAddToCurrentCollection.Yes;
        }

        /// <summary>
        /// Returns true when the image ends up in the document and collection, or when a session
        /// needs no collection. Returns false for unreadable files or unsupported document types.
        /// </summary>
        public static bool AddImageToCollection(IBriviVelDocument argDocument, string argFilePath, ICollection argCollectionToAddTo, IImageCoreService argImageCore)
        {
            var doc = argDocument as ISessionDocument;
            if (doc != null && argCollectionToAddTo == null)
                return true; //no need to add to any collection

            // Files the image core cannot handle are rejected before any image is created.
            if (!argImageCore.CanHandle(argFilePath, out _))
                return false;

            var newImage = GetOrCreateImageWithVariantFromPath(argDocument, argFilePath, false, ProcessingEngineHelper.CurrentVersionEngine, false, new Dictionary<string, float>());
            if (newImage == null)
                return false;

            // Catalogs need the image injected before it can be added to one of their collections.
            if (argDocument is ICatalogDocument catalogDocument)
            {
                catalogDocument.InjectImage(newImage);
                if (argCollectionToAddTo != null)
                    AddIfNotAlreadyIncluded(newImage, argCollectionToAddTo);
                return true;
            }

            if (doc != null && argCollectionToAddTo != null)
            {
                AddIfNotAlreadyIncluded(newImage, argCollectionToAddTo);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns null if the document cannot create the image. A variant is created only when the
        /// image has none, so existing variants are reused.
        /// </summary>
        public static IImage GetOrCreateImageWithVariantFromPath(IBriviVelDocument argDocument, string argFilePath, bool argIsCapture, CoProcessingEngine argEngineForNewVariant, bool argDisableDefaultLensCorrectionForNewVariant, Dictionary<string, float> argCropAspectRatios)
        {
            var newImg = argDocument.CreateIImage(argFilePath, argIsCapture);
            if (newImg == null)
                return newImg;
            if (newImg.Variants.Count == 0)
                newImg.CreateVariant(argEngineForNewVariant, null, argDisableDefaultLensCorrectionForNewVariant, argCropAspectRatios);
            return newImg;
        }

        /// <summary>
        /// Duplicates are detected by absolute file system path, not by reference. Collections that
        /// accept neither variants nor imported images throw.
        /// </summary>
        public static void AddIfNotAlreadyIncluded(IImage argNewImg, ICollection argSelectedColl)
        {
            foreach (var ix in argSelectedColl.Images)
            {
                if (ix.AbsoluteFileSystemPath == argNewImg.AbsoluteFileSystemPath)
                    return;
            }

            var importedCollection = argSelectedColl as IImportedCollection;

            // Adding variants is tried first; the imported-image path is only a fallback.
            if (argSelectedColl.CanAddVariants(argNewImg.Variants))
            {
                argSelectedColl.AddVariants(argNewImg.Variants);
            }
            else if (importedCollection != null)
            {
                importedCollection.AddImportedImage(argNewImg);
            }
            else
            {
                throw new InvalidOperationException(string.Format("Collection {0} does not support adding images.", argSelectedColl.Name));
            }
        }

        public enum CanAddToCurrentCollection
        {
            Yes,
            No,
            NoNeedToInsert
        }
    }

}
