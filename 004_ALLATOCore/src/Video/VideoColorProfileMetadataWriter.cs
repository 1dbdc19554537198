/*
 * Writes a small fixed JSON document with a format magic string and a version into the package's
 * metadata file. It creates the target directory first and gets the text writer from an injected
 * factory that takes the full path.
 */
using System;
using System.IO;
using System.Text;
using ALLATO.Framework;
using ALLATO.Framework.IO;

namespace ALLATO.Core.Video;

/// <summary>
/// Writes the metadata file of a video color profile package.
/// </summary>
public sealed class VideoColorProfileMetadataWriter
{
    private const string c_formatMagic = "covcp";
    private const string c_formatVersion = "1";
        
    private readonly Func<string, TextWriter> m_createWriter;

    private readonly IDirectoryServices m_directoryServices;

    public VideoColorProfileMetadataWriter(IDirectoryServices argDirectoryServices, Func<string, TextWriter> argCreateWriter)
    {
        m_directoryServices = argDirectoryServices;
        m_createWriter = argCreateWriter;
    }

    public void Write(FilePath argFilePath)
    {
        var content = FormatMetadata();

        m_directoryServices.CreateDirectory(argFilePath.Directory);

        // The writer is disposed when the method ends, which closes the file.
        using var writer = m_createWriter.Invoke(argFilePath.FullFilePath);
        writer.Write(content);
    }

    /// <summary>
    /// Builds the JSON by hand over four lines; the doubled brace in the last interpolated string
    /// gives a single closing brace. Both values are constants, so no escaping is needed.
    /// </summary>
    private static string FormatMetadata()
    {
        var builder = new StringBuilder();
        builder.AppendLine("{");
        builder.AppendLine($"  \"magic\": \"{c_formatMagic}\",");
        builder.AppendLine($"  \"version\": \"{c_formatVersion}\"");
        builder.AppendLine($"}}");
        var output = builder.ToString();
        return output;
    }
}
