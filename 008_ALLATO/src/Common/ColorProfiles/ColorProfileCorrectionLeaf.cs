using System;
using System.Collections.Generic;

namespace ALLATO.Common.ColorProfiles
{
    public static class ColorProfileCorrectionLeaf
    {
        /// <summary>
        /// Maps old profile ids to the names that replace them; several old ids share one new name.
        /// </summary>
        public static readonly Dictionary<string, string> DeprecatedIDsAndTheirNewNames = new Dictionary<string, string>
        {
            // Leaf II to Leaf III
            {"LeafAFiII6", "LeafLF2"},
            {"LeafAFiII7", "LeafLF2"},
            {"LeafAptusII5", "LeafLF2"},
            {"LeafAptusII6", "LeafLF2"},
            {"LeafAptusII7", "LeafLF2"},
            {"MamiyaDM22", "LeafLF2"},
            {"MamiyaDM28", "LeafLF2"},
            {"MamiyaDM33", "LeafLF2"},
            // Leaf III to Leaf IV names changed!
            {"LeafAFiII10", "LeafLF3"},
            {"LeafAptusII10", "LeafLF3"},
            {"MamiyaDM56", "LeafLF3"}
        };


        /// <summary>
        /// See HL-613
        /// Correction of old leaf profile names that are transmitted by file name through retouch and vice versa. 
        /// The problem is that profiles that aren't available in Clarity but are the same as an old Leaf profile
        /// simply wasn't recognized by Clarity and thus weren't entered in meta data.
        /// In order to retain id's on files through Retouch we now simply use the new profile names to not jeopardize
        /// the product ids.
        /// </summary>
        /// <param name="profileName"></param>
        /// <param name="argCorrected"></param>
        public static string CorrectOldLeafProductID(string profileName, out bool argCorrected)
        {
            argCorrected = false;

            if (!string.IsNullOrEmpty(profileName))
            {
                // Name is the same but the new name has a postfix number  (e.g. -1 or -2)
                // Remove it before compare
                string[] tokens = profileName.Split(new[] { '-' });
                string name = tokens[0];
                string newName;
                if (tokens.Length == 2 && !string.IsNullOrEmpty(name) && DeprecatedIDsAndTheirNewNames.TryGetValue(name, out newName))
                {
                    profileName = newName + "-" + tokens[1];
                    argCorrected = true;
                    return profileName;
                }
            }

            return profileName;
        }
    }
}
