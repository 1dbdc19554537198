using System.Collections.Generic;
using System.Linq;
using ALLATO.Framework;

namespace ALLATO.Core.Import.Metadata
{
    public class BasicMetadataUtility : IMetadataUtility
    {
        // Owner identifier to forwarded to settings migration and item processors while loading variants
        // This is important because in almost all cases the owner is needed for proper migration/upgrade support on load
        private readonly string m_ownerIdentifier;

        public BasicMetadataUtility(string argOwnerIdentifier)
        {
            m_ownerIdentifier = argOwnerIdentifier;
        }

        /// <summary>
        /// Only the first variant is considered. Returns false when the image or its saved settings
        /// have no variant, and true otherwise, even if nothing was copied.
        /// </summary>
        public bool ApplyMetadataFromSettings(ICoreImage argImg)
        {
            ICoreVariant origVariant = argImg.CoreVariants.FirstOrDefault();
            if (origVariant == null) return false;

            var errors = new List<ImagePersistency.SettingsParserError>();
            var imgSettings = ImagePersistency.LoadImageSettings(
                argImg,
                false,
                errors,
                new DocumentMigrationExtraData(new Dictionary<string, float>()),
                false,
                false
            );

            foreach (ImagePersistency.SettingsParserError error in errors)
            {
            }

            // The saved source filename only fills a gap and never replaces one already on the
            // image.
            if (argImg.SourceFilename == null && imgSettings.SourceFilename != null) argImg.SourceFilename = imgSettings.SourceFilename;

            // If the image settings don't reveal any settings, there is no need to apply anything
            VariantSettings variantSettings = imgSettings.Variants.FirstOrDefault();
            if (variantSettings == null) return false;

            // When loading an image we usually create a settings handler
            // but since we don't really want to display the variant we need to set it up here manually
            variantSettings.SetLccHandlerIfNotSet(argImg);

            // Take over user metadata if it has not been set already
            if (origVariant.ColorTagId == 0 && variantSettings.TryGetValue("ColorTagId", out int colorTag))
            {
                origVariant.ColorTagId = colorTag;
            }

            if (origVariant.Rating == 0 && variantSettings.TryGetValue("Rating", out int rating))
            {
                origVariant.Rating = rating;
            }

            return true;
        }
    }
}
