// Missing part: the other half of PendingImportsHandler (its constructor), written from Initialize and the
// fields the first half reads.
using ALLATO.Core.FileLocations;
using ALLATO.Core.Messaging;
using ALLATO.Core.ModelEntities.Internals.Document;
using ALLATO.Core.Interfaces;

namespace ALLATO.Core.Import.Plugins
{
    public sealed partial class PendingImportsHandler
    {
        /// <summary>
        /// Keeps what finishing an offline import needs and subscribes on the global bus, which
        /// also gets every message broadcast to the document buses.
        /// </summary>
        private PendingImportsHandler(
            IImportParser argImportParser,
            IFileChecker argFileChecker,
            IVariantPropertiesInjector argPropertiesInjector,
            CanHandle argHandlingEvaluator,
            IUserLog argUserLog,
            IMessageBusProvider argMessageBusProvider)
        {
            m_importParser = argImportParser;
            m_fileChecker = argFileChecker;
            m_propertiesInjector = argPropertiesInjector;
            m_handlingEvaluator = argHandlingEvaluator;
            m_userLog = argUserLog;
            argMessageBusProvider.GlobalBus.Subscribe<PendingImportOnlineMessage>(this);
        }
    }
}
