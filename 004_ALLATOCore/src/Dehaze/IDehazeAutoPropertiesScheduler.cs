using System;
using ALLATO.Core.Messaging.ModelMessages;
using ALLATO.Framework;
using ALLATO.Framework.Messaging;

namespace ALLATO.Core.Dehaze
{
    /// <summary>
    /// Listens on a document's bus for loaded image settings and explicit recalculation requests,
    /// and queues the automatic haze colour and levels for them.
    /// </summary>
    public interface IDehazeAutoPropertiesScheduler : IHandleMessage<ImageSettingsLoadedMessage>, IHandleMessage<CalculateDehazeAutoColorMessage>, IDisposable
    {
    }
}
