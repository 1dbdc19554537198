using System;
using System.IO;
using System.Reflection;
using System.Resources;
using ALLATO.Common.ImageCore;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Common.ColorProfiles
{
    /// <summary>
    /// Class describing a color profile available for use on the computer.
    /// </summary>
    [Serializable]
    [System.Diagnostics.DebuggerDisplay("ColorProfile, DisplayName={DisplayName}")]
    public abstract class ColorProfile : IFileWithDisplayName
    {
        readonly string m_path;
        readonly string m_fileName;

        /// <summary>
        /// Created once on first translation and shared by all instances.
        /// </summary>
        static ResourceManager s_resourceMan; // This is used to look up English stuff in the show-via-setting language.

        protected ColorProfile()
        {
        }

        /// <summary>
        /// Creator of  instances
        /// </summary>
        /// <param name="argPath"></param>
        /// <param name="argProfileType">Profile Type RGB|CMYK|GRAY|RGBandCMYK|OTHER</param>
        protected ColorProfile(string argPath, ProfileColorSpace argProfileType)
        {
            m_path = argPath;
            m_fileName = System.IO.Path.GetFileName(m_path);
            ProfileType = argProfileType;
        }


        ///<summary>RGB|CMYK|GRAY|RGBandCMYK|OTHER</summary>
        public ProfileColorSpace ProfileType { get; private set; }

        /// <summary> 
        /// The full path of the profile. 
        /// </summary>
        public string Path { get { return m_path; } }

        /// <summary>
        /// The file name of the profile. This is different from Path in that Path is the full file path, including folder.  
        /// </summary>
        public virtual string FileName { get { return m_fileName; } }

        /// <summary>
        /// Returns the name to display in the name picker.
        /// </summary>
        public virtual string DisplayName
        {
            get
            {
                string result = System.IO.Path.GetFileNameWithoutExtension(m_fileName) ?? string.Empty;
                // A single & would be read as a mnemonic marker in menus and labels, so it is
                // doubled to show literally.
                result = result.Replace("&", "&&");
                return result;
            }
        }



        /// <summary>
        /// Looks up a translation for color profile names based on within which culture this application runs.
        /// </summary>
        /// <param name="argEnglish">Color profile name in english, e.g. "adobergb1998"</param>
        /// <returns></returns>
        protected static string TranslateColorProfileName(string argEnglish)
        {
            // If we don't have an english name, just return empty
            if (string.IsNullOrWhiteSpace(argEnglish))
            {
                return string.Empty;
            }

            if (s_resourceMan == null)
            {
                s_resourceMan = new ResourceManager("ALLATO.Common.Resources.I18N", typeof(ResourceStrings).Assembly);
            }

            string colorProfileNameAndLinkToOnlineHelp =
                ImageCoreI18N.ResourceSuffixFromEnglish(argEnglish);

            string translated = s_resourceMan.GetString(
                "ICC_" + colorProfileNameAndLinkToOnlineHelp);

            return (string.IsNullOrEmpty(translated)) ? argEnglish : translated;
        }

        /// <summary>
        /// returns true if this ap profile is ch (cultural heritage). Works for the predefined profiles. 
        /// </summary>
        public static bool IsCh(McICCProfile argProfile)
        {
            // Local profiles are never counted as cultural heritage, and a null profile gives
            // false.
            if (argProfile == null || argProfile.isLocal)
            {
                return false;
            }

            return ColorProfileLibrary.IsCulturalHeritageProfile(argProfile.FilePathInLibrary);
        }
    }
}
