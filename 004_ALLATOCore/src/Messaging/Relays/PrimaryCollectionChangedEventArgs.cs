namespace ALLATO.Core.Messaging.Relays
{
	using ALLATO.Core.ModelEntities;

	/// <summary>
	///     Event args for the PrimaryCollectionChanged event.
	/// </summary>
	public sealed class PrimaryCollectionChangedEventArgs
	{
		/// <summary>
		/// 	Initializes a new instance of the <see cref="PrimaryCollectionChangedEventArgs" /> class.
		/// </summary>
		/// <param name="argOldPrimaryCollection">The old primary collection.</param>
		/// <param name="argNewPrimaryCollection">The new primary collection.</param>
		/// <param name="argDocument">The document.</param>
		public PrimaryCollectionChangedEventArgs(ICollection argOldPrimaryCollection, ICollection argNewPrimaryCollection, IBriviVelDocument argDocument)
		{
			// Either collection may be null. The document relay sends a null old collection when a
			// document becomes current, and a null new collection when that document is replaced
			// or cleared.
			OldPrimaryCollection = argOldPrimaryCollection;
			NewPrimaryCollection = argNewPrimaryCollection;
			Document = argDocument;
		}

		/// <summary>
		///     Gets the old primary collection
		/// </summary>
		public ICollection OldPrimaryCollection { get; }

		/// <summary>
		///     Gets the new primary collection
		/// </summary>
		public ICollection NewPrimaryCollection { get; }

		/// <summary>
		///     Gets the document
		/// </summary>
		public IBriviVelDocument Document { get; }
	}
}
