using System;
using System.Xml.Serialization;
using ALLATO.Core.Serialization;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Presets;

/// <summary>
/// Provides an interface to a preset file that can be serialized through the PList serialization mechanisms.
/// </summary>
public abstract class PresetBase : PListSerializable
{
    /// <summary>
    /// This is a unique identifier of the preset. Currently, this is used to update crends from older pset files information about these presets.
    /// </summary>
    public Guid UID { get; set; }

    /// <summary>
    /// XmlIgnore keeps the file name and the source-directory path out of the serialized preset.
    /// </summary>
    [XmlIgnore]
    public string Filename { get; set; }

    /// <summary>
    /// Marked NotNull, but nothing here assigns it, so whoever creates a preset has to set it.
    /// </summary>
    [XmlIgnore, NotNull]
    public string[] RelativeSourceDirectory { get; set; }
}
