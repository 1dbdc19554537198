/*
 * Collects appended keys and raises MessageStringFound with a key sequence when it finds a
 * message.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace ALLATO.Core.Barcode.Interfaces
{
	public interface IBarcodeStringBuilder
	{
		event Action<IReadOnlyList<Key>> MessageStringFound;

		void Append(Key argChar);

		bool IsBufferFullyProcessed { get; }
	}
}
