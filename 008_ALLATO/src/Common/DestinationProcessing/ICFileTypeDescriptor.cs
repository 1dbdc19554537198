using ImgCore;
using System;
using System.Collections.Generic;
using System.Linq;
using ALLATO.Common.Resources;
using ALLATO.Framework;

namespace ALLATO.Common.DestinationProcessing
{
    /// <summary>
    /// Class to encapsulate knowledge of each file type that we support.
    /// </summary>
    public class ICFileTypeDescriptor
    {
        /// <summary>
        /// Get a descriptor for the specified file type.
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        static public ICFileTypeDescriptor GetDescriptor(ImgCore.IC_FileType type)
        {
            ICFileTypeDescriptor descriptor;
            // Fallback behaviour matches DeveloperFileTypeDescriptor.GetDescriptor: an unknown
            // type is logged and mapped to JPEG rather than returning null or throwing.
            if (sFileTypeDescriptorsByIC_FileType.Value.TryGetValue(type, out descriptor))
            {
                return descriptor;
            }
            Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.Global,
                $"Error - unknown {nameof(IC_FileType)}: {type} - falling back to jpeg");
            // Requires an ftJPEG entry in Descriptors, or this indexer throws.
            return sFileTypeDescriptorsByIC_FileType.Value[IC_FileType.ftJPEG];
        }

        /// <summary>
        /// Describe the supported file types.
        /// </summary>        
        static public readonly ICFileTypeDescriptor[] Descriptors = new ICFileTypeDescriptor[]
        {
            new ICFileTypeDescriptor
            {
                // Type is also the dictionary key, so each IC_FileType may appear only once here
                // or building the lookup throws.
                Type = IC_FileType.ftDNG,
                mOutputDescription = (FileDestination _) => { return "DNG"; }
            },
            new ICFileTypeDescriptor
            {
                Type = IC_FileType.ftJPEG,
                mOutputDescription = (FileDestination d) => { return "JPEG " + I18N.AT_QUALITY + " " + d.JpegQuality.ToString(); }
            },
            new ICFileTypeDescriptor
            {
                Type = IC_FileType.ftJPEG2000,
                mOutputDescription = (FileDestination d) => { return "JPEG 2000 " + I18N.AT_QUALITY + " " + d.JpegQuality.ToString(); }
            },
            new ICFileTypeDescriptor
            {
                Type = IC_FileType.ftJPEGXR,
                mOutputDescription = (FileDestination d) => { return "JPEG XR " + I18N.AT_QUALITY + " " + d.JpegQuality.ToString(); }
            },
            new ICFileTypeDescriptor
            {
                Type = IC_FileType.ftPNG,
                mOutputDescription = (FileDestination _) => { return "PNG"; }
            },
            new ICFileTypeDescriptor
            {
                Type = IC_FileType.ftPSD,
                mOutputDescription = (FileDestination _) => { return "PSD"; }
            },
            new ICFileTypeDescriptor
            {
                Type = IC_FileType.ftTIFF,
                mOutputDescription = (FileDestination d) =>
                    {
                        // Only LZW and Zip add a suffix; any other compression value leaves just
                        // "TIFF", for example "TIFF @ LZW" versus "TIFF".
                        string fileTypeString = "TIFF";
                        switch (d.TiffCompression)
                        {
                            case IC_TiffCompression.tcLZW: fileTypeString += " @ LZW"; break;
                            case IC_TiffCompression.tcZip: fileTypeString += " @ Zip"; break;
                        }
                        return fileTypeString;                        
                    },
            },
        };

        /// <summary>
        /// Keyed by Type, which has a public setter; changing Type after the lookup is built leaves
        /// the entry under its old key.
        /// </summary>
        static Lazy<Dictionary<IC_FileType, ICFileTypeDescriptor>> sFileTypeDescriptorsByIC_FileType 
            = new Lazy<Dictionary<IC_FileType, ICFileTypeDescriptor>>(() => Descriptors.ToDictionary(v => v.Type));

        /// <summary>
        /// Default constructor.  Not publicly available - use GetDescriptor to get a known instance.
        /// </summary>
        private ICFileTypeDescriptor()
        {
        }
        /// <summary>
        /// Get the IC_FileType that this describes.
        /// </summary>
        public IC_FileType Type { get; set; }

        Func<FileDestination, string> mOutputDescription;

        /// <summary>
        /// Get a description of a file of this type with the specified options.
        /// ex: "JPEG @ Quality N"
        /// </summary>
        /// <param name="dest"></param>
        /// <returns></returns>
        public string GetFileOutputDescription(FileDestination dest)
        {
            // Every entry in Descriptors sets mOutputDescription; the private constructor leaves
            // it null otherwise, and Invoke would then throw.
            return mOutputDescription.Invoke(dest);
        }
    }
}
