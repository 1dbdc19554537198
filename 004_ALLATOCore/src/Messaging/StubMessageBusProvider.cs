namespace ALLATO.Core.Messaging
{
	using ALLATO.Core.ModelEntities;
	using ALLATO.Framework.Messaging;

	/// <summary>
	/// A "stub" message bus provider
	/// </summary>
	public sealed class StubMessageBusProvider : IMessageBusProvider, IMessageBroadcaster
	{
		/// <summary>
		/// Singleton instance of the StubMessageBusProvider.  This usage
		/// is compatible with XAML referencing this instance.
		/// </summary>
		public static readonly IMessageBusProvider Instance = new StubMessageBusProvider();

		/// <summary>
		/// The constructor is private so Instance is the only object of this type, and XAML can
		/// refer to it by that static field.
		/// </summary>
		private StubMessageBusProvider()
		{
		}

		/// <summary>
		/// Gets the global bus
		/// </summary>
		public IMessageBus GlobalBus => StubMessageBus.Instance;

		/// <summary>
		/// Broadcast a message on the global bus.
		/// </summary>
		/// <param name="argMessage"></param>
		public void Broadcast<T>(T argMessage)
		{
		}

		/// <summary>
		/// Broadcast a message on the global bus with a given key
		/// </summary>
		/// <param name="argMessage"></param>
		/// <param name="argKey"></param>
		public void Broadcast<T, TKey>(T argMessage, TKey argKey)
		{
		}

		#region IMessageBusProvider members

		/// <summary>
		/// Gets a message bus for a document
		/// </summary>
		/// <param name="argDocument"></param>
		public IMessageBus GetForDocument(IBriviVelDocument argDocument)
		{
			// Every document, null included, gets the same shared bus that GlobalBus returns.
			return StubMessageBus.Instance;
		}

		#endregion
	}
}
