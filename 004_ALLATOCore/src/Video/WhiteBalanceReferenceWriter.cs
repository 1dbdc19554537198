/*
 * Saves a variant's video style-transfer session to a file through the native image core library,
 * as a white balance reference. It creates the target directory, reads the variant's native image
 * handle and process settings, and calls the native save. A missing handle or a non-OK native
 * result becomes an exception.
 */
using System;
using ImgCore;
using ALLATO.Framework.IO;
using ALLATO.ImageCoreWrapper;

namespace ALLATO.Core.Video
{
    public sealed class WhiteBalanceReferenceWriter : IWhiteBalanceReferenceWriter
    {
        private readonly IDirectoryServices m_directoryServices;
        public WhiteBalanceReferenceWriter(IDirectoryServices argDirectoryServices)
        {
            m_directoryServices = argDirectoryServices;
        }

        /// <inheritdoc />
        public void Write(ICoreVariant argVariant, FilePath argFilePath)
        {
            // This runs before the handle check, so the directory can exist even when the write
            // then fails.
            m_directoryServices.CreateDirectory(argFilePath.Directory);
            var icImage = argVariant.CoreImage.Handle;
            if (icImage == null)
            {
                throw new NullReferenceException("The variant does not contain any image handle.");
            }

            IC_ProcessSettings settings = argVariant.GetICProcessSettings();
            // The settings are passed by ref to the native call, which is why they are held in a
            // local first.
            IC_Result result = ImgCoreDll.IC_SaveVideoStyleTransferSessionToFile(icImage.Handle, ref settings, argFilePath.FullFilePath);
            if (result != IC_Result.resOK)
            {
                throw new IcException(nameof(ImgCoreDll.IC_SaveVideoStyleTransferSessionToFile), result, "Error creating white balance reference.");
            }
        }
    }
}
