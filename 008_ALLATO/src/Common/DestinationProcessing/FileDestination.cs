/*
 * FileDestination holds the settings for writing one output image file, persisted as XML, and
 * turns them into the structures the ImgCore layer uses. It can be filled by XmlSerializer or
 * through its setters. LoadWatermark copies watermark values from an
 * IDestinationProcessingSettings and divides the scale by Scale, so Scale must be set first.
 * GetICFileDestination builds an IC_FileDestination with format options and IPTC metadata filtered
 * by the Include flags. OverrideSettings patches an IC_ProcessSettings with sharpening, crop,
 * colour profile, watermark and scale values. CheckAutoOpen opens FileName in AutoOpenProgram when
 * AutoOpen is true.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using ALLATO.Common;
using ALLATO.Common.MetaData;
using ALLATO.Common.RecipeProcessing;
using ALLATO.Framework;
using ALLATO.Framework.Extensions;
using GARTARO.ModelCore;
using GARTARO.ModelCore.Project;
using P1CaptureCoreEnumNet;
using ImgCore;
using ImageCoreBitmapHandle = ImgCore.ImageCoreBitmapHandle;

namespace ALLATO.Common.DestinationProcessing
{
    /// <summary>
    /// Each XmlElement name below is the element name used in stored XML, so renaming a property is
    /// safe but changing the string would stop existing XML values from loading into it.
    /// </summary>
    [Serializable]
    public class FileDestination
    {
        #region Instance

        /// <summary>
        /// The watermark handle is excluded from both XML and binary serialization, so after
        /// deserialization it is null until LoadWatermark or the WatermarkImage setter assigns it.
        /// </summary>
        [XmlIgnore, NonSerialized, IgnoreGeneratePropertyCode]
        private ImageCoreBitmapHandle watermarkImageRef = null;
        #endregion

        #region Base
        /// <summary>
        /// XmlSerializer needs this parameterless constructor; every property starts at its default
        /// (0, false or null), so Scale is 0 until it is set.
        /// </summary>
        public FileDestination()
        {
        }
        #endregion

        #region Class Properties

        [XmlElement("AutoImportToAlbum")]
        [SkipLogging]
        public int AutoImportToAlbum { get; set; }

        [XmlElement("AutoOpenProgram")]
        [SkipLogging]
        public string AutoOpenProgram { get; set; }

        [XmlElement("AutoOpen")]
        [SkipLogging]
        public bool AutoOpen { get; set; }

        [XmlElement("DestinationName")]
        [SkipLogging]
        public string DestinationName { get; set; }

        [XmlElement("DestinationProfileOverride")]
        [SkipLogging]
        public string DestinationProfileOverride { get; set; }

        /// <summary>
        /// Stored as a double but truncated to int in GetICFileDestination, so 299.9 is sent as
        /// 299.
        /// </summary>
        [XmlElement("Resolution")]
        [SkipLogging]
        public double Resolution { get; set; }
        
        [XmlElement("ResolutionUnit")]
        [SkipLogging]
        public IC_ResolutionUnit ResolutionUnit { get; set; }

        #endregion

        #region Metadata properties

        [XmlElement("Copyright"), IPTCField]
        [SkipLogging]
        public string Copyright { get; set; }

        [XmlElement("Caption"), IPTCField]
        [SkipLogging]
        public string Caption { get; set; }

        [XmlElement("Title"), IPTCField]
        [SkipLogging]
        public string Title { get; set; }

        [XmlElement("Category"), IPTCField]
        [SkipLogging]
        public string Category { get; set; }

        [XmlElement("SupplementalCategories"), IPTCField]
        [SkipLogging]
        public string SupplementalCategories { get; set; }

        [XmlElement("Keywords"), IPTCField]
        [SkipLogging]
        public string Keywords { get; set; }

        [XmlElement("Instructions"), IPTCField]
        [SkipLogging]
        public string Instructions { get; set; }

        /// <summary>
        /// Date and time are kept as free strings and passed on only after UTF-8 conversion, with
        /// no parsing or validation here.
        /// </summary>
        [XmlElement("DateCreated"), IPTCField]
        [SkipLogging]
        public string DateCreated { get; set; }

        [XmlElement("TimeCreated"), IPTCField]
        [SkipLogging]
        public string TimeCreated { get; set; }

        [XmlElement("Author"), IPTCField]
        [SkipLogging]
        public string Author { get; set; }

        [XmlElement("AuthorsPosition"), IPTCField]
        [SkipLogging]
        public string AuthorsPosition { get; set; }

        [XmlElement("City"), IPTCField]
        [SkipLogging]
        public string City { get; set; }

        [XmlElement("State"), IPTCField]
        [SkipLogging]
        public string State { get; set; }

        [XmlElement("Country"), IPTCField]
        [SkipLogging]
        public string Country { get; set; }

        [XmlElement("CountryCode"), IPTCField]
        [SkipLogging]
        public string CountryCode { get; set; }

        [XmlElement("Location"), IPTCField]
        [SkipLogging]
        public string Location { get; set; }

        [XmlElement("TransmissionReference"), IPTCField]
        [SkipLogging]
        public string TransmissionReference { get; set; }

        [XmlElement("Headline"), IPTCField]
        [SkipLogging]
        public string Headline { get; set; }

        [XmlElement("Credit"), IPTCField]
        [SkipLogging]
        public string Credit { get; set; }

        [XmlElement("Source"), IPTCField]
        [SkipLogging]
        public string Source { get; set; }

        [XmlElement("DescriptionWriter"), IPTCField]
        [SkipLogging]
        public string DescriptionWriter { get; set; }

        [XmlElement("EditStatus"), IPTCField]
        [SkipLogging]
        public string EditStatus { get; set; }

        [XmlElement("SubjectReference"), IPTCField]
        [SkipLogging]
        public string SubjectReference { get; set; }

        [XmlElement("FixtureIdentifier"), IPTCField]
        [SkipLogging]
        public string FixtureIdentifier { get; set; }

        [XmlElement("Contact"), IPTCField]
        [SkipLogging]
        public string Contact { get; set; }
        
        [XmlElement("CiAdrExtadr"), IPTCField]
        [SkipLogging]
        public string CiAdrExtadr { get; set; }

        [XmlElement("CiAdrCity"), IPTCField]
        [SkipLogging]
        public string CiAdrCity { get; set; }

        [XmlElement("CiAdrCtry"), IPTCField]
        [SkipLogging]
        public string CiAdrCtry { get; set; }

        [XmlElement("CiAdrRegion"), IPTCField]
        [SkipLogging]
        public string CiAdrRegion { get; set; }

        [XmlElement("CiAdrPcode"), IPTCField]
        [SkipLogging]
        public string CiAdrPcode { get; set; }

        [XmlElement("CiTelWork"), IPTCField]
        [SkipLogging]
        public string CiTelWork { get; set; }

        [XmlElement("CiEmailWork"), IPTCField]
        [SkipLogging]
        public string CiEmailWork { get; set; }

        [XmlElement("CiUrlWork"), IPTCField]
        [SkipLogging]
        public string CiUrlWork { get; set; }

        [XmlElement("Scene"), IPTCField]
        [SkipLogging]
        public string Scene { get; set; }

        [XmlElement("IntellectualGenre"), IPTCField]
        [SkipLogging]
        public string IntellectualGenre { get; set; }

        [XmlElement("RightsUsageTerms"), IPTCField]
        [SkipLogging]
        public string RightsUsageTerms { get; set; }

        [XmlElement("GettyOriginalFilename"), IPTCField]
        [SkipLogging]
        public string GettyOriginalFilename { get; set; }

        [XmlElement("GettyPersonality"), IPTCField]
        [SkipLogging]
        public string GettyPersonality { get; set; }

        [XmlElement("GettyParentMEID"), IPTCField]
        [SkipLogging]
        public string GettyParentMEID { get; set; }

        #endregion

        #region File Settings

        [XmlElement("FileName")]
        [SkipLogging]
        public string FileName
        {
            get { return mFileName; }
            set { mFileName = value; }
        }
        /// <summary>
        /// The FileName property and this public field share one value, so code may write either
        /// one and both see the change.
        /// </summary>
        public string mFileName = null;

        [XmlElement("FileType")]
        [SkipLogging]
        public IC_FileType FileType { get; set; }

        [XmlElement("TiffCompression")]
        [SkipLogging]
        public IC_TiffCompression TiffCompression { get; set; }

        [XmlElement("TileDimension")]
        [SkipLogging]
        public int TileDimension { get; set; }

        /// <summary>
        /// Converted to the native 1 or 0 flag in GetICFileDestination.
        /// </summary>
        [XmlElement("SkipThumbnail")]
        [SkipLogging]
        public bool SkipThumbnail { get; set; }

        [XmlElement("Bits")]
        [SkipLogging]
        public int Bits { get; set; }

        [XmlElement("JpegQuality")]
        [SkipLogging]
        public int JpegQuality { get; set; }

        #endregion

        #region Process Settings
        [XmlElement("Scale")]
        [SkipLogging]
        public double Scale { get; set; }

        [XmlElement("DisableSharpening")]
        [SkipLogging]
        public bool DisableSharpening { get; set; }

        [XmlElement("IgnoreCrop")]
        [SkipLogging]
        public bool IgnoreCrop { get; set; }

        //Metadata properties

        [XmlElement("IncludeHiddenMetadata")]
        [SkipLogging]
        public bool IncludeHiddenMetadata { get; set; }

        /// <summary>
        /// Passed directly to includeCameraMetadata; it does not gate any of the IPTC fields.
        /// </summary>
        [XmlElement("IncludeCameraMetadata")]
        [SkipLogging]
        public bool IncludeCameraMetadata { get; set; }

        [XmlElement("IncludeGPSMetadata")]
        [SkipLogging]
        public bool IncludeGPSMetadata { get; set; }
        
        /// <summary>
        /// This one flag controls Rating, Urgency and Label together; when it is false all three
        /// are sent as their empty markers.
        /// </summary>
        [XmlElement("IncludeRatingMetadata")]
        [SkipLogging]
        public bool IncludeRatingMetadata { get; set; }

        [XmlElement("IncludeCopyrightMetadata")]
        [SkipLogging]
        public bool IncludeCopyrightMetadata { get; set; }

        [XmlElement("IncludeOtherMetadata")]
        [SkipLogging]
        public bool IncludeOtherMetadata { get; set; }

        /// <summary>
        /// Sent unchanged when included, otherwise -1.
        /// </summary>
        [XmlElement("Rating")]
        [SkipLogging]
        public int Rating { get; set; }
        /// <summary>
        /// Converted with ColorTag.ColorTagToAdobe before it is stored in the IPTC block.
        /// </summary>
        [XmlElement("Urgency")]
        [SkipLogging]
        public int Urgency { get; set; }
        [XmlElement("Label")]
        [SkipLogging]
        public string Label { get; set; }
        #endregion

        #region Watermarking
        #pragma warning disable 1591
        [XmlElement("UseQuickProof")]
        [SkipLogging]
        public bool UseQuickProof { get; set; }
        #pragma warning restore 1591

        /// <summary>
        /// Never returns null: an unset handle reads as ImageCoreBitmapHandle.Empty, so
        /// OverrideSettings can always copy it.
        /// </summary>
        [XmlIgnore]
        [IgnoreGeneratePropertyCode]
        public ImageCoreBitmapHandle WatermarkImage
        {
            get { return watermarkImageRef ?? ImageCoreBitmapHandle.Empty; }
            set { watermarkImageRef = value; }
        }
        /// <summary>
        /// Copied from the destination in LoadWatermark and not read anywhere else in this class.
        /// </summary>
        [XmlElement("WatermarkImageSize")]
        [SkipLogging]
        public Size WatermarkImageSize { get; set; }
        [XmlElement("WatermarkHorizontalPosition")]
        [SkipLogging]
        public float WatermarkHorizontalPosition { get; set; }
        
        [XmlElement("WatermarkVerticalPosition")]
        [SkipLogging]
        public float WatermarkVerticalPosition { get; set; }
        
        /// <summary>
        /// Holds the destination's watermark scale already divided by Scale, not the raw value.
        /// </summary>
        [XmlElement("WatermarkProportionalScale")]
        [SkipLogging]
        public float WatermarkProportionalScale { get; set; }

        [XmlElement("WatermarkOpacity")]
        [SkipLogging]
        public float WatermarkOpacity { get; set; }
        
        /// <summary>
        /// Sent to the native settings as watermarkImageCacheId.
        /// </summary>
        [XmlElement("watermarkID")]
        [SkipLogging]
        [IgnoreGeneratePropertyCode]
        public int watermarkID { get; set; }

        /// <summary>
        /// Copies the handle, id and size for any watermark type, then takes opacity, placement and
        /// scale from either the image set or the text set. Scale must be set before the call
        /// because the scale is divided by it.
        /// </summary>
        public void LoadWatermark(IDestinationProcessingSettings destination)
        {
            // A null destination leaves every watermark field as it was.
            if (destination != null)
            {
                WatermarkImage = destination.WatermarkICRef;
                watermarkID = destination.WatermarkID;
                WatermarkImageSize = destination.WatermarkImageSize;
                // Only the Image type uses the image values; every other type falls through to the
                // text values.
                if (destination.WatermarkType == DeveloperWatermarkType.Image)
                {
                    this.WatermarkOpacity = destination.WatermarkImageOpacity;
                    this.WatermarkHorizontalPosition = destination.WatermarkHImagePlacement;
                    this.WatermarkVerticalPosition = destination.WatermarkVImagePlacement;
                    // Divides by the output Scale: an image scale of 0.5 with Scale 0.25 stores
                    // 2.0. OverrideSettings later writes Scale to cropScale.
                    this.WatermarkProportionalScale = destination.WatermarkImageScale / (float)this.Scale;
                }
                else
                {
                    this.WatermarkOpacity = destination.WatermarkTextOpacity;
                    this.WatermarkHorizontalPosition = destination.WatermarkHTextPlacement;
                    this.WatermarkVerticalPosition = destination.WatermarkVTextPlacement;
                    this.WatermarkProportionalScale = destination.WatermarkTextScale / (float)this.Scale;
                }
            }
        }
        #endregion

        #region Methods
        // Try to open the file with the specified external program,
        // return true if success else false.
        public static bool OpenWithExternalProgram(string argAutoOpenProgram, string FileName)
        {
            // Any failure, including a null program path failing on ToLower or a launch error, is
            // logged and turns into a false result.
            try
            {
                ProcessStartInfo inf = new ProcessStartInfo();

                // The match is case-insensitive and uses the invariant culture. The DLL viewers
                // are started through rundll32 with the DLL path quoted, followed by the entry
                // point and an unquoted file name.
                if (argAutoOpenProgram.ToLower(CultureInfo.InvariantCulture).EndsWith("shimgvw.dll"))
                {
                    inf.FileName = "rundll32.exe";
                    inf.Arguments = "\"" + argAutoOpenProgram + "\"";
                    inf.Arguments += ",ImageView_Fullscreen " + FileName;
                }
                else if (argAutoOpenProgram.ToLower(CultureInfo.InvariantCulture).EndsWith("photoviewer.dll"))
                {
                    inf.FileName = "rundll32.exe";
                    inf.Arguments = "\"" + argAutoOpenProgram + "\"";
                    inf.Arguments += ", ImageView_Fullscreen " + FileName;
                }
                else
                {
                    // An ordinary program is run directly, with its path and the file path each
                    // quoted so that spaces in either path stay inside one argument.
                    inf.FileName = "\"" + argAutoOpenProgram + "\"";
                    inf.Arguments = "\"" + FileName + "\"";
                }

                // Uses the output file's folder as the working directory of the launched program.
                inf.WorkingDirectory = System.IO.Path.GetDirectoryName(FileName);

                // Process.Start does not wait, so true means only that the launch was started, not
                // that the program opened the file.
                Process.Start(inf);
                return true;
            }
            catch (Exception ex)
            {
                Log.LogLine(Log.TraceLevel.Message, Log.TraceTag.TRACE_IMPORT_EXPORT_EDIT,
                    "Exception Autoopen Processed variant - " + ex.ToString());
            }

            return false;
        }

        /// <summary>
        /// Ignores the result of OpenWithExternalProgram; a failed launch is only logged.
        /// </summary>
        public void CheckAutoOpen()
        {
            if (AutoOpen)
                OpenWithExternalProgram(AutoOpenProgram, FileName);
        }

        /// <summary>
        /// Builds a new native file destination on every call from the current property values, and
        /// it does not change this object.
        /// </summary>
        public IC_FileDestination GetICFileDestination()
        {
            IC_FileDestination fd;
            fd = new IC_FileDestination();
            
            fd.TileDim = TileDimension;
            fd.SkipThumbnail = SkipThumbnail ? 1 : 0;
            fd.bits = Bits;
            // Both paths go through the UTF-8 marshaling helper to get the native path form.
            fd.destinationProfileOverride = Utf8Marshaled_IC_MAX_PATH_TEMP_HELPER.Create(DestinationProfileOverride);
            fd.fileName = Utf8Marshaled_IC_MAX_PATH_TEMP_HELPER.Create(FileName);
            fd.fileType = FileType;
            fd.jpegQuality = JpegQuality;
            fd.resolution = (int)Resolution;
            fd.resolutionUnit = ResolutionUnit;
            fd.tiffCompression = TiffCompression;

            // IncludeOtherMetadata does two jobs: it sets includeNonDisplayedMetadata and it gates
            // the whole IPTC block below.
            fd.includeNonDisplayedMetadata = IncludeOtherMetadata;
            fd.includeGPSMetadata = IncludeGPSMetadata;
            fd.includeCameraMetadata = IncludeCameraMetadata;

            // A fresh IPTC block is created every time, so when the flags are off its fields keep
            // their defaults instead of values from an earlier call.
            fd.iptc = new IC_IPTC_Fields();

            if (IncludeOtherMetadata)
            {
                // Caption maps to the native Description field; the other fields map by the same
                // name.
                fd.iptc.Description = Caption.ConvertUnicodeToUTF8();
                fd.iptc.Author = Author.ConvertUnicodeToUTF8();
                fd.iptc.AuthorsPosition = AuthorsPosition.ConvertUnicodeToUTF8();
                fd.iptc.Title = Title.ConvertUnicodeToUTF8();
                fd.iptc.Category = Category.ConvertUnicodeToUTF8();
                fd.iptc.SupplementalCategories = SupplementalCategories.ConvertUnicodeToUTF8();
                fd.iptc.Keywords = Keywords.ConvertUnicodeToUTF8();
                fd.iptc.Instructions = Instructions.ConvertUnicodeToUTF8();
                fd.iptc.DateCreated = DateCreated.ConvertUnicodeToUTF8();
                fd.iptc.TimeCreated = TimeCreated.ConvertUnicodeToUTF8();
                fd.iptc.City = City.ConvertUnicodeToUTF8();
                fd.iptc.State = State.ConvertUnicodeToUTF8();
                fd.iptc.Country = Country.ConvertUnicodeToUTF8();
                fd.iptc.CountryCode = CountryCode.ConvertUnicodeToUTF8();
                fd.iptc.Location = Location.ConvertUnicodeToUTF8();
                fd.iptc.TransmissionReference = TransmissionReference.ConvertUnicodeToUTF8();
                fd.iptc.Headline = Headline.ConvertUnicodeToUTF8();
                fd.iptc.Credit = Credit.ConvertUnicodeToUTF8();
                fd.iptc.Source = Source.ConvertUnicodeToUTF8();
                fd.iptc.DescriptionWriter = DescriptionWriter.ConvertUnicodeToUTF8();
                fd.iptc.EditStatus = EditStatus.ConvertUnicodeToUTF8();
                fd.iptc.SubjectReference = SubjectReference.ConvertUnicodeToUTF8();
                fd.iptc.FixtureIdentifier = FixtureIdentifier.ConvertUnicodeToUTF8();
                fd.iptc.Contact = Contact.ConvertUnicodeToUTF8();
                fd.iptc.CiAdrExtadr = CiAdrExtadr.ConvertUnicodeToUTF8();
                fd.iptc.CiAdrCity = CiAdrCity.ConvertUnicodeToUTF8();
                fd.iptc.CiAdrCtry = CiAdrCtry.ConvertUnicodeToUTF8();
                fd.iptc.CiTelWork = CiTelWork.ConvertUnicodeToUTF8();
                fd.iptc.CiEmailWork = CiEmailWork.ConvertUnicodeToUTF8();
                fd.iptc.CiUrlWork = CiUrlWork.ConvertUnicodeToUTF8();
                fd.iptc.CiAdrPcode = CiAdrPcode.ConvertUnicodeToUTF8();
                fd.iptc.CiAdrRegion = CiAdrRegion.ConvertUnicodeToUTF8();
                fd.iptc.Scene = Scene.ConvertUnicodeToUTF8();
                fd.iptc.IntellectualGenre = IntellectualGenre.ConvertUnicodeToUTF8();
                fd.iptc.RightsUsageTerms = RightsUsageTerms.ConvertUnicodeToUTF8();
                fd.iptc.GettyOriginalFilename = GettyOriginalFilename.ConvertUnicodeToUTF8();
                fd.iptc.GettyParentMEID = GettyParentMEID.ConvertUnicodeToUTF8();
                fd.iptc.GettyPersonality = GettyPersonality.ConvertUnicodeToUTF8();
            }

            fd.iptc.CopyrightNotice = IncludeCopyrightMetadata ? Copyright.ConvertUnicodeToUTF8() : null;
            fd.iptc.Rating = IncludeRatingMetadata ? Rating : -1;
            fd.iptc.Urgency = IncludeRatingMetadata ? ColorTag.ColorTagToAdobe(Urgency) : -1;
            fd.iptc.Label = IncludeRatingMetadata ? Label.ConvertUnicodeToUTF8() : null;
            return fd;
        }

        /// <summary>
        /// Returns the adjusted settings. Callers should use the returned value rather than assume
        /// their argument was changed in place.
        /// </summary>
        public IC_ProcessSettings OverrideSettings(IC_ProcessSettings argSettings)
        {
            // Setting USMAmount to 0 turns sharpening off only when DisableSharpening is true;
            // otherwise the incoming amount is kept.
            if (DisableSharpening)
                argSettings.USMAmount = 0;

            // IC_ResetCrop receives the settings by ref, so the crop reset happens on the copy
            // that is returned.
            if (IgnoreCrop)
                ImgCoreDll.IC_ResetCrop(ref argSettings);

            // A non-empty override replaces profile2. A count of 1 is raised to 2 so the second
            // slot is used; any other count is left as it is. For example, count 2 keeps 2 but now
            // carries the new profile.
            if (!string.IsNullOrEmpty(DestinationProfileOverride))
            {
                argSettings.colorProfileList.profile2 = Utf8Marshaled_IC_MAX_PATH_TEMP_HELPER.Create(DestinationProfileOverride);
                if (argSettings.colorProfileList.count == 1)
                    argSettings.colorProfileList.count += 1;
            }

            // The watermark values are written on every call. With no watermark loaded, this sends
            // the Empty handle and the default id, opacity and positions.
            argSettings.watermarkImageReference = WatermarkImage;
            argSettings.watermarkImageCacheId = this.watermarkID;
            argSettings.watermarkOpacity = this.WatermarkOpacity;
            argSettings.watermarkProportionalScale = this.WatermarkProportionalScale;
            argSettings.watermarkVerticalPosition = this.WatermarkVerticalPosition;
            argSettings.watermarkHorizontalPosition = this.WatermarkHorizontalPosition;
            // Scale is narrowed to float for cropScale, and it is the same divisor LoadWatermark
            // applied to WatermarkProportionalScale.
            argSettings.cropScale = (float)Scale;

            return argSettings;
        }
        #endregion
    }
}
