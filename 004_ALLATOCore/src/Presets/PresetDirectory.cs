using System.Collections.Generic;
using System.Linq;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Presets;

/// <summary>
/// A generic directory container that may hold instances of preset descriptions and other sub-directories, 
/// for creating hierarchical directory/pset structures. 
/// </summary>
/// <typeparam name="T">Generic class type of preset object that will be persisted to disk.</typeparam>
public class PresetDirectory<T> where T : PresetBase
{
    /// <summary>
    /// Node of a preset folder tree. Sub-folders and presets are kept in insertion order.
    /// </summary>
    public string DirName;
    [NotNull]
    public readonly List<PresetDirectory<T>> SubDirs;

    [NotNull]
    public readonly List<T> Presets;

    public PresetDirectory(string argDirName)
    {
        DirName = argDirName;
        SubDirs = new List<PresetDirectory<T>>();
        Presets = new List<T>();
    }

    /// <summary>
    /// Names are compared with ordinal, case-sensitive equality, and the first match wins. Returns
    /// null when the folder is absent and creation is off. A created folder is appended to the end
    /// of SubDirs.
    /// </summary>
    public PresetDirectory<T> GetSubDir(string argDirName, bool argCreateDirIfNotThere)
    {
        PresetDirectory<T> retDir = SubDirs.FirstOrDefault(subDir => subDir.DirName == argDirName);
        if (retDir == null && argCreateDirIfNotThere)
        {
            retDir = new PresetDirectory<T>(argDirName);
            SubDirs.Add(retDir);
        }

        return retDir;
    }
}
