using System;

namespace ALLATO.Framework.BasicStructures;

/// <summary>
/// Simple IDisposable block which can be set to used and reset when exiting
/// scope. Makes it easy to do blocks that revert states at the end of the scope.
/// </summary>
public sealed class SimpleBlockScope : IDisposable
{
	/// <summary>
	/// True if in scope, false more.
	/// </summary>
	public bool InBlock { get; private set; }

	/// <summary>
	/// Starts the scope
	/// </summary>
	public IDisposable Start()
	{
		InBlock = true;
		return this;
	}

	/// <summary>
	/// Reuses the same instance, so nested Start calls do not nest: the first Dispose ends the
	/// block.
	/// </summary>
	public void Dispose()
	{
		InBlock = false;
	}
}
