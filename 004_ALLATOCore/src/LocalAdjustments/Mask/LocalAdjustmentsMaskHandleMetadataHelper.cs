using ImgCore;
using System;
using System.Runtime.InteropServices;
using System.Text;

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
        public static bool SetGuidInfo(LocalAdjustmentsMaskHandle argMaskHandle, Guid argGuid)
        {
            // A null or invalid handle returns false without any native call.
            if (argMaskHandle == null || argMaskHandle.IsInvalid)
            {
                return false;
            }

            // Stored as the UTF-8 text of Guid.ToString(), which is 36 bytes in the default
            // format, with no terminator. TryGetGuidInfo parses the same text.
            byte[] valueBytes = Encoding.UTF8.GetBytes(argGuid.ToString());

            // Pinned so the address stays fixed during the native call. It is freed in finally
            // even if the call throws.
            GCHandle pinnedValue = GCHandle.Alloc(valueBytes, GCHandleType.Pinned);
            try
            {
				// Set the property on the just-created mask
                return ImgCoreDll.IC_MaskSetInfo(
                    argMaskHandle,
                    valueBytes.Length,
                    pinnedValue.AddrOfPinnedObject()) == IC_Result.resOK;
            }
            finally
            {
                pinnedValue.Free();
            }
        }

        /// <summary>
        /// Retrieves a GUID value from the mask handle's metadata, if it exists
        /// </summary>
        /// <param name="argMaskHandle">Mask to retreive metadata from</param>
        /// <param name="argGuid">Guid object to store the resulting metadata into</param>
        /// <returns>False if the function failed or no GUID property existed on the layer, otherwise true</returns>
        public static bool TryGetGuidInfo(LocalAdjustmentsMaskHandle argMaskHandle, out Guid argGuid)
        {
            argGuid = Guid.Empty;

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

                string guidString = Encoding.UTF8.GetString(valueBytes, 0, numValueBytes);
                // TryParse leaves Guid.Empty on failure, so every false return from this method
                // yields Guid.Empty.
                return Guid.TryParse(guidString, out argGuid);
            }
            finally
            {
                pinnedValue.Free();
            }
        }
    }
}
