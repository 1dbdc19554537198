/*
 * Stores a path as an interned directory prefix plus a separate file name, so paths of files in
 * one directory share a single directory string; implicit conversions turn a string into this form
 * and back, rebuilding the full text on each read.
 */
namespace ALLATO.FileSystem.Core {
    using System;
    using System.IO;

    internal class DirectoryCompressingString
    {
        private readonly string m_filename;
        private readonly string m_directoryName;

        public DirectoryCompressingString(string argFullFilePath)
        {
            m_filename = null;
            m_directoryName = null;
            if (argFullFilePath != null)
            {
                var lastIndexOfDirectorySeparator = Math.Max(argFullFilePath.LastIndexOf(Path.DirectorySeparatorChar), argFullFilePath.LastIndexOf(Path.AltDirectorySeparatorChar));
                if (lastIndexOfDirectorySeparator > -1)
                {
                    m_directoryName = argFullFilePath.Substring(0, lastIndexOfDirectorySeparator + 1);
                    // A path ending in a separator keeps a null file name, so converting back
                    // yields just the directory part.
                    if (argFullFilePath.Length - (lastIndexOfDirectorySeparator + 1) > 0)
                    {
                        m_filename = argFullFilePath.Substring(lastIndexOfDirectorySeparator + 1);
                    }

                    m_directoryName = string.Intern(m_directoryName);
                }
                else
                {
                    // Without any separator the whole string is kept as the directory part,
                    // uninterned.
                    m_directoryName = argFullFilePath;    
                }
            }
        }

        public static implicit operator DirectoryCompressingString(string argValue)
        {
            return new DirectoryCompressingString(argValue);
        }
        
        public static implicit operator string(DirectoryCompressingString argValue)
        {
            if (argValue.m_directoryName == null)
            {
                return null;
            }

            if (argValue.m_filename == null)
            {
                return argValue.m_directoryName;
            }

            return argValue.m_directoryName + (argValue.m_filename ?? string.Empty);
        }

        public override string ToString()
        {
            return (string)this;
        }

        public override int GetHashCode()
        {
            return ToString()?.GetHashCode() ?? 0;
        }
    }
}
