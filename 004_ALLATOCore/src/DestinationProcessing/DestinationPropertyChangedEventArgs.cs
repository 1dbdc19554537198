/*
 * Event data naming the destination settings object that changed and the name of the changed
 * property. Both values are fixed at construction and exposed through read-only properties.
 */
using System;

namespace ALLATO.Core.DestinationProcessing
{
	/// <summary>
	/// Provides information about Property change on the destination.
	/// </summary>
	public class DestinationPropertyChangedEventArgs : EventArgs
	{
		private readonly IDestinationProcessingSettings destination;
		private readonly string propertyName;

		public DestinationPropertyChangedEventArgs(IDestinationProcessingSettings destination,string propertyName)
		{
			this.destination = destination;
			this.propertyName = propertyName;
		}

		public IDestinationProcessingSettings Destination { get { return destination; } }
		public string PropertyName { get { return propertyName; } }

	}
}
