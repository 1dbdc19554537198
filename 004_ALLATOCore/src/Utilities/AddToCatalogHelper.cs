/*
 * Decides whether images can be inserted into a collection, and inserts file-based images into
 * catalog and session documents. AddImageToCollection turns a file path into an image that has at
 * least one variant through GetOrCreateImageWithVariantFromPath. It then passes the image to
 * AddIfNotAlreadyIncluded, which skips any file path the collection already holds.
 */
using System;
using ALLATO.Core.ModelEntities;
using ALLATO.ImageCoreWrapper;
using ALLATO.Core.Interfaces;
using ALLATO.ImageCoreWrapper.ImageCore;
using ALLATO.ImageCoreWrapper.Interfaces;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.Utilities;

public static class AddToCatalogHelper
{
    public enum CanAddToCurrentCollection
    {
        Yes,
        No,
        NoNeedToInsert
    }

    /// <summary>
    /// Checks run in a fixed order: first the document's all-images and trash collections, then
    /// recent and smart collections, then folder-like collections, with Yes for anything else. For
    /// example, a catalog's trash returns No before any type check is reached.
    /// </summary>
    public static CanAddToCurrentCollection CanOrShouldInsertImagesInCollection(ICollection argCollToAddTo, IBriviVelDocument argDoc)
    {
        if (argDoc is ICatalogDocument catDoc)
        {
            if (catDoc.AllImagesCollection == argCollToAddTo)
            {
                return CanAddToCurrentCollection.NoNeedToInsert;
            }

            if (catDoc.TrashCollection == argCollToAddTo)
            {
                return CanAddToCurrentCollection.No;
            }
        }
        else if (argDoc is ISessionDocument sessionDoc)
        {
            if (sessionDoc.TrashFolderCollection == argCollToAddTo)
            {
                return CanAddToCurrentCollection.No;
            }
        }

        if (argCollToAddTo is IRecentCollection || argCollToAddTo is ISmartCollection)
        {
            return CanAddToCurrentCollection.No;
        }

        // Folder-like collections return NoNeedToInsert rather than No, which keeps them apart
        // from the refused cases above.
        if (argCollToAddTo is IFolderCollection ||
            argCollToAddTo is ICatalogInternalsFolderCollection ||
            argCollToAddTo is ICatalogFolderCollection)
        {
            return CanAddToCurrentCollection.NoNeedToInsert;
        }

        return CanAddToCurrentCollection.Yes;
    }

    /// <summary>
    /// 	Does not check whether we should add to this collection, just adds to collection.
    /// 	So check for this with
    /// 	<see cref ="CanOrShouldInsertImagesInCollection"/>
    /// </summary>
    public static bool AddImageToCollection(IBriviVelDocument argDocument, string argFilePath,
        ICollection? argCollectionToAddTo, IImageCoreService argImageCore)
    {
        // Files the image core cannot handle are rejected before any image is created in the
        // document.
        if (!argImageCore.CanHandle(argFilePath, out uint _))
        {
            return false;
        }

        IImage? newImg = GetOrCreateImageWithVariantFromPath(argDocument, argFilePath, false,
            VariantEnumTranslationUtils.TranslateICProcEngineToAppProcEngine(ProcessingEngine.EngineXT));
        if (newImg == null)
        {
            return false;
        }

        // In a catalog the image is injected even when no collection is given, and that still
        // counts as success. A session document needs a collection, otherwise the method returns
        // false.
        if (argDocument is ICatalogDocument catDoc)
        {
            catDoc.InjectImage(newImg);
            if (argCollectionToAddTo != null)
            {
                AddIfNotAlreadyIncluded(newImg, argCollectionToAddTo);
            }

            return true;
        }

        if (argDocument is ISessionDocument && argCollectionToAddTo != null)
        {
            AddIfNotAlreadyIncluded(newImg, argCollectionToAddTo);
            return true;
        }

        return false;
    }

    public static IImage? GetOrCreateImageWithVariantFromPath(IBriviVelDocument argDocument, string argFilePath,
        bool argIsCapture, CoProcessingEngine argEngineForNewVariant,
        bool argDisableDefaultLensCorrectionForNewVariant = false)
    {
        IImage? newImg = argDocument.CreateIImage(argFilePath, argIsCapture);

        if (newImg == null)
        {
            return null;
        }

        // A variant is created only when the image has none, so the engine and lens-correction
        // arguments have no effect on images that already have variants.
        if (newImg.Variants.Count == 0)
        {
            newImg.CreateVariant(argEngineForNewVariant, null, argDisableDefaultLensCorrectionForNewVariant);
        }

        return newImg;
    }

    public static void AddIfNotAlreadyIncluded(IImage argNewImg, ICollection argSelectedColl)
    {
        IImportedCollection? impColl = argSelectedColl as IImportedCollection;

        // Must never add duplicates
        foreach (IImage imgInCollection in argSelectedColl.Images)
        {
            // Duplicates are found by absolute file-system path rather than object identity, so a
            // second image object for the same file is skipped without error.
            if (imgInCollection.AbsoluteFileSystemPath == argNewImg.AbsoluteFileSystemPath)
            {
                /* already exists */
                return;
            }
        }

        // Adding variants is tried first. Imported collections fall back to adding the whole
        // image, and any other collection throws.
        if (argSelectedColl.CanAddVariants(argNewImg.Variants))
        {
            argSelectedColl.AddVariants(argNewImg.Variants);
        }
        else if (impColl != null)
        {
            impColl.AddImportedImage(argNewImg);
        }
        else
        {
            throw new InvalidOperationException("Collection " + argSelectedColl.Name + " does not support adding images.");
        }
    }
}
