/*
 * Turns a caller-supplied hash function's output into a success or failure result, and copies an
 * image's stored hashes into a database model. A null or empty hash counts as failure, with a
 * message naming the path and whether full or quick hashing was requested. UpdateDBModel stamps
 * the model with local time and returns what the image's OnUpdateHashesForImage returns.
 */
using System;
using ALLATO.Core.Import.Steps;
using ALLATO.Core.ModelEntities.Persistency;
using ALLATO.ModelEntities.FeatureSpecific;

namespace ALLATO.Core.Import.Hashing
{
    public class FileHashingDuplicateCheck
    {
        public static DuplicateCheckHashGenerationResult ReadFileAndGenerateHash(
            bool argGenerateFullHash,
            string argFilePath,
            Func<bool, string, string> argGenerateHashForFile)
        {
            var generatedHash = string.Empty;

            generatedHash = argGenerateHashForFile(argGenerateFullHash, argFilePath);
            
            // With HashGeneratorStream.GenerateSHAFromStream as the function, an unreadable file
            // yields an empty string and so ends here as a failure.
            if(string.IsNullOrEmpty(generatedHash))
            {
                return DuplicateCheckHashGenerationResult.CreateHashGenerationFailed($"{nameof(FileHashingDuplicateCheck)}.{nameof(ReadFileAndGenerateHash)} failed for image in path: {argFilePath}, {LogTypeOfHashing(argGenerateFullHash)}");
            }

            return DuplicateCheckHashGenerationResult.CreateHashGenerationSuccess(generatedHash);
        }

        private static string LogTypeOfHashing(bool argFullHash)
        {
            return argFullHash ? "Full Hash" : "Quick Hash";
        }

        internal static bool UpdateDBModel(IDuplicatesCheckerDBModel argModelToUpdate, IPersistencyImage argImage)
        {
            argModelToUpdate.DataBaseID = argImage.DataBaseId;
            argModelToUpdate.FullHash = argImage.RawImageFullHash;
            argModelToUpdate.QuickHash = argImage.RawImageQuickHash;
            // Local time from DateTime.Now, not UTC.
            argModelToUpdate.HashDate = DateTime.Now;

            return argImage.OnUpdateHashesForImage(argModelToUpdate);
        }
    }
}
