namespace ALLATO.Core.Messaging.Relays
{
	using System;

	using ALLATO.Core.ModelEntities;

	/// <summary>
	///     Event args for document changed events
	/// </summary>
	public class DocumentChangedEventArgs : EventArgs
	{
		/// <summary>
		/// 	Initializes a new instance of the <see cref="DocumentChangedEventArgs" /> class.
		/// </summary>
		/// <param name="argOldDocument">The old document.</param>
		/// <param name="argNewDocument">The new document.</param>
		public DocumentChangedEventArgs(IBriviVelDocument argOldDocument, IBriviVelDocument argNewDocument)
		{
			// Either document may be null. The relay passes a null old document when the first
			// document arrives, and a null new document when it is cleared or disposed.
			OldDocument = argOldDocument;
			NewDocument = argNewDocument;
		}

		/// <summary>
		/// 	Gets the old document.
		/// </summary>
		/// <value>The old document.</value>
		public IBriviVelDocument OldDocument { get; }

		/// <summary>
		/// 	Gets the new document.
		/// </summary>
		/// <value>The new document.</value>
		public IBriviVelDocument NewDocument { get; }
	}
}
