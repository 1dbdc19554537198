// Stand-in for the model engine's reading and writing of output recipe files: the recipe format is
// the engine's own. This writes and reads an XML form of the recipe's values (see McSettingsXml);
// it reads only what it wrote, and the migration data is not needed for that.
using System.Xml.Linq;

namespace GARTARO.ModelCoreWrapper
{
    public static class McRecipePersistency
    {
        private const string c_root = "Recipe";

        /// <summary>
        /// Throws a FormatException naming argSourceName when the text is not a recipe.
        /// </summary>
        public static void ReadFromString(string argContent, string argSourceName, McRecipeMigrationData argMigrationData, out McRecipe argRecipe)
        {
            var root = McSettingsPersistency.Parse(argContent, argSourceName, c_root);
            argRecipe = McSettingsXml.ReadDictionary(root.Element("Values"), new McRecipe());
        }

        public static void WriteToString(out string argOutput, McRecipe argRecipe)
        {
            argOutput = new XElement(c_root, McSettingsXml.WriteDictionary("Values", argRecipe ?? new McRecipe())).ToString();
        }
    }
}
