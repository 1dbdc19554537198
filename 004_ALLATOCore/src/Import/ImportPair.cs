/*
 * Holds one import unit of up to two source paths and builds a temporary image for each path only
 * when one is first requested. ImportProcess.PairFiles fills it with a main file and an optional
 * companion. Both TempImage getters go through ForceImagesGeneration, which builds every missing
 * image for a non-empty path in one pass, so asking for one image also builds the other. The pair
 * owns these images and releases them in Dispose.
 */
using System;
using ALLATO.Core.ModelEntities;
using ALLATO.Core.ModelEntities.Internals;
using ALLATO.Core.ModelEntities.Internals.Collections;

namespace ALLATO.Core.Import
{
    internal class ImportPair : IDisposable
    {
        /// <summary>
        /// Passed, together with the import time, to every temporary image this pair creates.
        /// </summary>
        private readonly IBriviVelDocument m_document;

        /// <summary>
        /// Index 0 is the main file and index 1 is the companion or null; PairFiles always supplies
        /// a two-element array.
        /// </summary>
        public string[] SourceFilePaths;

        public string[] DestFileNames;

        public string[] DestSubPaths;

        public bool IsRawPlusJpeg;

        private readonly DateTime m_importTime;

        private BriviVelImage m_tempImage;

        private BriviVelImage m_tempImage2;

        public ImportPair(IBriviVelDocument argDoc, DateTime argImportTime)
        {
            m_document = argDoc;
            m_importTime = argImportTime;
        }

        public string MainFilePath
        {
            get
            {
                // A null or empty array yields an empty string, which TempImage treats as nothing
                // to build and answers with null.
                if (SourceFilePaths == null || SourceFilePaths.Length < 1)
                {
                    return string.Empty;
                }
                return SourceFilePaths[0];
            }
        }

        public BriviVelImage TempImage
        {
            get
            {
                if (m_tempImage != null)
                {
                    return m_tempImage;
                }
                if (string.IsNullOrEmpty(MainFilePath))
                {
                    return null;
                }
                // Builds the companion image as well, if it has a path.
                ForceImagesGeneration();
                return m_tempImage;
            }
        }

        public BriviVelImage TempImage2
        {
            get
            {
                if (m_tempImage2 != null)
                {
                    return m_tempImage2;
                }
                if (string.IsNullOrEmpty(SourceFilePaths[1]))
                {
                    return null;
                }
                ForceImagesGeneration();
                return m_tempImage2;
            }
        }

        private void ForceImagesGeneration()
        {
            // The null checks keep an image that was already built from being replaced by a second
            // instance.
            if (!string.IsNullOrEmpty(SourceFilePaths[0]) && m_tempImage == null)
            {
                m_tempImage = TemporaryImageProvider.CreateTemporaryImage(m_document, MainFilePath, m_importTime, ProcessingEngineHelper.CurrentVersionEngine, null, false, false);
            }
            if (!string.IsNullOrEmpty(SourceFilePaths[1]) && m_tempImage2 == null)
            {
                m_tempImage2 = TemporaryImageProvider.CreateTemporaryImage(m_document, SourceFilePaths[1], m_importTime, ProcessingEngineHelper.CurrentVersionEngine, null, false, false);
            }
        }

        public void Dispose()
        {
            // Each disposal has its own try block, so a failure on the companion image does not
            // stop the main image from being released.
            if (m_tempImage2 != null)
            {
                try
                {
                    m_tempImage2.Dispose();
                }
                catch
                {
                }
            }
            if (m_tempImage != null)
            {
                try
                {
                    m_tempImage.Dispose();
                }
                catch
                {
                }
            }
        }
    }
}
