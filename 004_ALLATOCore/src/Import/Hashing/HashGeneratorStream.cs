using System;
using System.IO;
using System.Security.Cryptography;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Import.Hashing
{
  /// <summary>
  /// A helper class to generate a hash from a stream object
  /// </summary>
  public class HashGeneratorStream
  {
    #region Static class consts

    const int c_defaultArrayIndex = 0;
    /// <summary>
    /// The quick hash covers 64 KiB at each end of files larger than 128 KiB. Smaller files are
    /// always hashed whole.
    /// </summary>
    private const int c_bytesToRead = 65536;

    #endregion

    #region Protected methods

    /// <summary>
    /// Get the file length from stream, 
    /// returns 0 if the file was not accessed successfully
    /// </summary>
    /// <param name="argFilePath">path to the file</param>    
    /// <returns>the length of the file, 0 if no file was read successfully</returns>
    public static long GetCandidateFileLengthFromStream(string argFilePath)
    {
      try
      {
        using (var stream = File.OpenRead(argFilePath))
        {
          return stream.Length;
        }
      }
      catch(Exception)
      {
        // An unreadable file gives length 0, which cannot be told apart from an empty file.
        return 0;
      }
    }

    #endregion

    /// <summary>
    /// Generates a hash from the file content, 
    /// returns an empty string if the file was not accessed successfully
    /// </summary>
    /// <param name="argGenerateFullHash">true to hash the whole file, false to hash only parts of larger files</param>
    /// <param name="argFilePath">path tot the file</param>    
    /// <returns>the hash of the file content, an empty string if no file was read successfully</returns>
    public static string GenerateSHAFromStream(bool argGenerateFullHash, string argFilePath)
    {
        var outputHashValue = string.Empty;
        try
      {
        byte[] bufferArray = null;
        using (var stream = File.OpenRead(argFilePath))
        {
          // A file of exactly 131072 bytes takes the whole-file branch.
          if (!argGenerateFullHash && stream.Length > (c_bytesToRead * 2))
          {
            bufferArray = new byte[c_bytesToRead * 2];
            stream.Read(bufferArray, c_defaultArrayIndex, c_bytesToRead);

            // This seeks to the last 64 KiB of the file.
            stream.Seek((stream.Length - c_bytesToRead), SeekOrigin.Begin);
            // The tail goes into the second half of the buffer, after the head.
            stream.Read(bufferArray, c_bytesToRead, c_bytesToRead);
          }
          else
          {
            // The whole-file path sizes the buffer from the stream length, so large files are held
            // in memory at once.
            bufferArray = new byte[stream.Length];
            stream.Read(bufferArray, c_defaultArrayIndex, bufferArray.Length);
          }
        
          if (bufferArray != null)
          {
              outputHashValue = GenerateSHAFromStream(new MemoryStream(bufferArray));
          }
        }

        return outputHashValue;
      }
        catch (Exception)
        {
            // Any failure while reading or hashing returns an empty string; callers treat that as
            // a failed hash.
            return string.Empty; // File not read successfully
        }
    }    

    /// <summary>
    /// Computes the hash from a stream object
    /// </summary>
    /// <param name="stream">the stream object (must already be initialized)</param>
    /// <returns>the hashstring</returns>
    public static string GenerateSHAFromStream([NotNull] Stream stream)
    {
        const string hashsplitter = "-";

        using (var hasher = SHA256.Create())
        {
            // BitConverter gives the form "AB-CD-..."; with the dashes removed this is 64
            // uppercase hex characters for SHA-256.
            return BitConverter.ToString(hasher.ComputeHash(stream)).Replace(hashsplitter, string.Empty);
        }
    }
  }
}
