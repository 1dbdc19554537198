using System;

namespace ALLATO.Tools.Viewer
{
    /// <summary>
    /// The id of a render target that the engine keeps its cached view for. Jobs hold it through a
    /// ReferenceCountedIDisposable while they pass m_id to the engine.
    /// </summary>
    public sealed class ImageCoreTargetID : IDisposable
    {
        public readonly int m_id;

        public ImageCoreTargetID(int argId)
        {
            m_id = argId;
        }

        public void Dispose()
        {
        }
    }
}
