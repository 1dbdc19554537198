/*
 * Serializes a variant with its own image and the author's engineering name, then writes the text
 * to the given path. The directory is created first, and the writer comes from an injected
 * factory.
 */
using System;
using System.IO;
using ALLATO.Framework;
using ALLATO.Framework.IO;

namespace ALLATO.Core.Video;

public sealed class VideoColorProfileWriter
{
    private readonly Func<string, TextWriter> m_createWriter;

    private readonly IDirectoryServices m_directoryServices;

    public VideoColorProfileWriter(IDirectoryServices argDirectoryServices, Func<string, TextWriter> argCreateWriter)
    {
        m_directoryServices = argDirectoryServices;
        m_createWriter = argCreateWriter;
    }

    public void Write(ICoreVariant argVariant, Interfaces.AuthorInfo argAuthorInfo, FilePath argFilePath)
    {
        var cps = ImagePersistency.SerializeImageAndVariant(argVariant.CoreImage, argVariant, argAuthorInfo.EngineeringName);

        // Write
        m_directoryServices.CreateDirectory(argFilePath.Directory);
        // Disposed at the end of the method, which closes the file.
        using var writer = m_createWriter(argFilePath.FullFilePath);
        writer.Write(cps);
    }
}
