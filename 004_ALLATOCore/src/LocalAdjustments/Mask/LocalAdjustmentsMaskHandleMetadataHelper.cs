using ImgCore;
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections.Generic;
using System.Text.Json;

namespace ALLATO.Core.LocalAdjustments.Mask
{
    /// <summary>
    /// Helper class for interfacing with mask metadata on LocalAdjustmentMaskHandle objects
    /// </summary>
    public static class LocalAdjustmentsMaskHandleMetadataHelper
    {
        /// <summary>
        /// Sets the provided mask handle's metadata to the provided GUID value
        /// </summary>
        /// <param name="argMaskHandle">A live mask handle</param>
		/// <param name="argGuid">GUID to be set on the mask handle's metadata</param>
        /// <returns>True if the set guid call succeeded, false if the input was invalid or the call failed</returns>
        private const string c_guidKey = "Guid";

        private static readonly JsonSerializerOptions s_jsonOptions = new JsonSerializerOptions { IncludeFields = true };

        /// <summary>
        /// The mask's GUID is one entry of its metadata, next to the submask name, the generator
        /// and the skin options.
        /// </summary>
        public static bool SetGuidInfo(LocalAdjustmentsMaskHandle argMaskHandle, Guid argGuid)
        {
            return UpdateMetadataValue(argMaskHandle, c_guidKey, argGuid.ToString());
        }

        public static bool TryGetGuidInfo(LocalAdjustmentsMaskHandle argMaskHandle, out Guid argGuid)
        {
            argGuid = Guid.Empty;
            // TryParse leaves Guid.Empty on failure, so every false return from this method
            // yields Guid.Empty.
            return TryGetMetadataValue(argMaskHandle, c_guidKey, out string guidString) && Guid.TryParse(guidString, out argGuid);
        }

        /// <summary>
        /// Reads one metadata entry. False when the handle is null or invalid, has no metadata, has
        /// no such key, or the stored value is not a T.
        /// </summary>
        public static bool TryGetMetadataValue<T>(this LocalAdjustmentsMaskHandle argMaskHandle, string argKey, out T argValue)
        {
            argValue = default;
            if (!TryReadMetadata(argMaskHandle, out Dictionary<string, JsonElement> metadata) || !metadata.TryGetValue(argKey, out JsonElement element))
            {
                return false;
            }

            try
            {
                argValue = element.Deserialize<T>(s_jsonOptions);
                return true;
            }
            catch (JsonException)
            {
                return false;
            }
        }

        /// <summary>
        /// Sets one metadata entry and keeps the others. False when the handle is null or invalid
        /// or the engine refuses the data.
        /// </summary>
        public static bool UpdateMetadataValue<T>(LocalAdjustmentsMaskHandle argMaskHandle, string argKey, T argValue)
        {
            if (argMaskHandle == null || argMaskHandle.IsInvalid)
            {
                return false;
            }

            if (!TryReadMetadata(argMaskHandle, out Dictionary<string, JsonElement> metadata))
            {
                metadata = new Dictionary<string, JsonElement>();
            }

            metadata[argKey] = JsonSerializer.SerializeToElement(argValue, s_jsonOptions);
            return WriteInfo(argMaskHandle, JsonSerializer.SerializeToUtf8Bytes(metadata, s_jsonOptions));
        }

        /// <summary>
        /// The metadata is a JSON object in the mask's info block. A block that holds only a GUID's
        /// text, as older masks have it, reads as that one entry.
        /// </summary>
        private static bool TryReadMetadata(LocalAdjustmentsMaskHandle argMaskHandle, out Dictionary<string, JsonElement> argMetadata)
        {
            argMetadata = null;
            if (!TryReadInfo(argMaskHandle, out byte[] valueBytes))
            {
                return false;
            }

            string text = Encoding.UTF8.GetString(valueBytes);
            if (Guid.TryParse(text, out _))
            {
                argMetadata = new Dictionary<string, JsonElement> { { c_guidKey, JsonSerializer.SerializeToElement(text) } };
                return true;
            }

            try
            {
                argMetadata = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(valueBytes, s_jsonOptions);
                return argMetadata != null;
            }
            catch (JsonException)
            {
                return false;
            }
        }

        private static bool WriteInfo(LocalAdjustmentsMaskHandle argMaskHandle, byte[] argValueBytes)
        {
            // Pinned so the address stays fixed during the native call. It is freed in finally
            // even if the call throws.
            GCHandle pinnedValue = GCHandle.Alloc(argValueBytes, GCHandleType.Pinned);
            try
            {
                return ImgCoreDll.IC_MaskSetInfo(
                    argMaskHandle,
                    argValueBytes.Length,
                    pinnedValue.AddrOfPinnedObject()) == IC_Result.resOK;
            }
            finally
            {
                pinnedValue.Free();
            }
        }

        private static bool TryReadInfo(LocalAdjustmentsMaskHandle argMaskHandle, out byte[] argValueBytes)
        {
            argValueBytes = null;

            if (argMaskHandle == null || argMaskHandle.IsInvalid)
            {
                return false;
            }

            // The first call passes no buffer, to learn the stored size. A size below one byte
            // means there is no metadata.
            int numValueBytes = 0;
            if (ImgCoreDll.IC_MaskGetInfo(
                    argMaskHandle,
                    out numValueBytes,
                    0,
                    IntPtr.Zero) != IC_Result.resOK || numValueBytes < 1)
            {
                return false;
            }

            byte[] valueBytes = new byte[numValueBytes];

            GCHandle pinnedValue = GCHandle.Alloc(valueBytes, GCHandleType.Pinned);
            try
            {
                int returnedBytes = 0;
                // A read that returns a different byte count is treated as failure rather than
                // parsed.
                if (ImgCoreDll.IC_MaskGetInfo(
                        argMaskHandle,
                        out returnedBytes,
                        numValueBytes,
                        pinnedValue.AddrOfPinnedObject()) != IC_Result.resOK || returnedBytes != numValueBytes)
                {
                    return false;
                }

                argValueBytes = valueBytes;
                return true;
            }
            finally
            {
                pinnedValue.Free();
            }
        }
    }
}
