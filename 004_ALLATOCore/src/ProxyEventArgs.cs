/*
 * Event data pairing the HandledEventArgs handled flag with a ProxyAndRawState value.
 */
using System.ComponentModel;
using ALLATO.ModelEntities;
using ALLATO.Core.UndoSupport;

namespace ALLATO.Core;

public class ProxyEventArgs(bool argHandled, ProxyAndRawState argState) : HandledEventArgs(argHandled)
{
	public ProxyAndRawState State { get; } = argState;
}
