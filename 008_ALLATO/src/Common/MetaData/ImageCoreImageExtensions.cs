/*
 * Copies camera metadata from an image's metadata info block, read for the BriviVel7 engine, into
 * string arguments the caller passes by ref. Each entry is found by its block name. Aperture,
 * focal length and shutter speed are parsed as floats and written back in the invariant culture,
 * while ISO, location, serial and date are copied as text. An entry whose value is null or fails
 * to parse leaves its argument as it was passed in, so callers can set defaults first.
 */
namespace ALLATO.Common.MetaData
{
    using ImageCore;

    public static class ImageCoreImageExtensions
    {
        public static void ExtractNamingMetadataProperties(
            this ALLATO.Common.ImageCore.ImageCoreImage argImage,
            ref string argMetadataAperture,
            ref string argMetadataFocalLength,
            ref string argMetadataIso,
            ref string argMetadataShutterSpeed,
            ref string argMetadataImageLocation,
            ref string argMetadataCameraSerial,
            ref string argMetadataDateTaken)
        {
            // Reads the metadata block as interpreted by the BriviVel7 processing engine. If the
            // block is missing, none of the ref arguments is touched.
            var collection = argImage.ReadInfoBlock(ImgCore.IC_InfoBlockType.infbMetaData, ALLATO.Common.ImageCore.ProcessingEngine.BriviVel7);
            if (collection != null)
            {
                // FirstOrDefault takes the first entry with this name, so a later entry with the
                // same name is ignored.
                var val = System.Linq.Enumerable.FirstOrDefault(collection, (ImageCoreImage.InfoBlockEntry x) => x.BlockName == "IB_F_EXP_APERTURE").BlockValue;
                float aperture;
                // Both parsing and printing use the invariant culture, which normalizes the text:
                // "5.60" becomes "5.6". NumberStyles.Float also accepts an exponent form, so
                // "5.6E0" comes out as "5.6".
                if (val != null && float.TryParse(val, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out aperture))
                {
                    argMetadataAperture = aperture.ToString(System.Globalization.CultureInfo.InvariantCulture);
                }
                val = System.Linq.Enumerable.FirstOrDefault(collection, (ImageCoreImage.InfoBlockEntry x) => x.BlockName == "IB_F_EXP_FOCALLENGTH").BlockValue;
                float focalLength;
                if (val != null && float.TryParse(val, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out focalLength))
                {
                    argMetadataFocalLength = focalLength.ToString(System.Globalization.CultureInfo.InvariantCulture);
                }
                // ISO is copied as it is stored, with no parsing or culture conversion, unlike the
                // three float fields.
                val = System.Linq.Enumerable.FirstOrDefault(collection, (ImageCoreImage.InfoBlockEntry x) => x.BlockName == "IB_I_ISO").BlockValue;
                if (val != null)
                {
                    argMetadataIso = val;
                }
                val = System.Linq.Enumerable.FirstOrDefault(collection, (ImageCoreImage.InfoBlockEntry x) => x.BlockName == "IB_F_EXP_SHUTTERSPEED").BlockValue;
                float shutterSpeed;
                // A fraction such as "1/125" does not parse under NumberStyles.Float, so text like
                // that leaves the shutter-speed argument unchanged.
                if (val != null && float.TryParse(val, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out shutterSpeed))
                {
                    argMetadataShutterSpeed = shutterSpeed.ToString(System.Globalization.CultureInfo.InvariantCulture);
                }
                val = System.Linq.Enumerable.FirstOrDefault(collection, (ImageCoreImage.InfoBlockEntry x) => x.BlockName == "IB_S_IMAGE_LOCATION").BlockValue;
                if (val != null)
                {
                    argMetadataImageLocation = val;
                }
                val = System.Linq.Enumerable.FirstOrDefault(collection, (ImageCoreImage.InfoBlockEntry x) => x.BlockName == "IB_S_CAMERA_SERIAL").BlockValue;
                if (val != null)
                {
                    argMetadataCameraSerial = val;
                }
                // The date string is passed on as stored, without parsing.
                val = System.Linq.Enumerable.FirstOrDefault(collection, (ImageCoreImage.InfoBlockEntry x) => x.BlockName == "IB_S_EXP_DATE").BlockValue;
                if (val != null)
                {
                    argMetadataDateTaken = val;
                }
            }
        }
    }
}
