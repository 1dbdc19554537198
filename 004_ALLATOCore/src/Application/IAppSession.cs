/*
 * Reports whether the session is active and exposes a document change relay that is annotated as
 * non-null.
 */
using ALLATO.Core.Messaging.Relays;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Application
{
	public interface IAppSession
	{
		bool IsActive();

		[NotNull]
		IDocumentChangedRelay DocumentRelay { get; }
	}
}
