namespace ALLATO.Core.Messaging.Relays
{
	using System;
	using System.ComponentModel;

	using ALLATO.Core.Interfaces;
	using ALLATO.Core.ModelEntities;
	using ALLATO.Common;
	using ALLATO.Framework;

	/// <summary>
	///     Message relay that relays document changed events
	///     Intended to be a singleton.
	///     This class is not thread safe.  Use only on the UI thread.
	/// </summary>
	public class DocumentChangedRelay : IDocumentChangedRelay, IDisposable
	{
		/// <summary>
		/// Owned by this relay. A new one is created for each current document, and it is disposed
		/// when that document is replaced.
		/// </summary>
		private PrimaryCollectionChangedRelay m_primaryCollectionChangedRelay;
		#region Fields

		private readonly IDocumentProvider m_documentProvider;
		private IBriviVelDocument m_document;
		private readonly ILog m_logger;

		#endregion

		/// <summary>
		/// 	Initializes a new instance of the <see cref="DocumentChangedRelay" /> class.
		/// </summary>
		/// <param name="argDocumentProvider">The document provider.</param>
		/// <param name="argLogger">The logger.</param>
		public DocumentChangedRelay(IDocumentProvider argDocumentProvider, ILog argLogger = null)
		{
			m_documentProvider = argDocumentProvider;
			// PropertyChangedEventManager holds the handler weakly, so the provider does not keep
			// this relay alive. The provider must implement INotifyPropertyChanged or this cast
			// throws.
			ALLATO.PropertyChangedEventManager.AddHandler((INotifyPropertyChanged)m_documentProvider, OnProviderDocumentChanged, nameof(IDocumentProvider.Document));
			m_logger = argLogger;

			// No handlers can be attached yet, so this only sets up the collection relay and
			// raises nothing.
			Document = m_documentProvider.Document;
		}

		private void OnProviderDocumentChanged(object sender, PropertyChangedEventArgs e)
		{
			Document = m_documentProvider.Document;
		}

		#region IDocumentChangedRelay members

		/// <summary>
		///     Occurs when an active collection changes
		/// </summary>
		public event EventHandler<PrimaryCollectionChangedEventArgs> ActiveCollectionChanged;

		/// <summary>
		///     Occurs when the document changes
		/// </summary>
		public event EventHandler<DocumentChangedEventArgs> DocumentChanged;

		/// <summary>
		///     Gets the collection that is currently selected in the Browser Panel
		///     This is the collection we want to show as selected on the Library Panel.
		/// </summary>
		public ICollection ActiveCollection => ((ISelectedCollectionsProvider)m_document)?.PrimarySelectedCollection;

		/// <summary>
		///     Gets the document
		/// </summary>
		/// <value>The document.</value>
		public IBriviVelDocument Document
		{
			get => m_document;
			private set
			{
				IBriviVelDocument oldDocument = m_document;
				// The same reference raises no events and keeps the existing collection relay.
				if (value == m_document)
				{
					return;
				}

				// The old relay is unhooked and disposed first, so changes in the old document are
				// no longer forwarded.
				if (oldDocument != null
				    && m_primaryCollectionChangedRelay != null)
				{
					m_primaryCollectionChangedRelay.PrimaryCollectionChanged -= OnPrimaryCollectionChanged;
					m_primaryCollectionChangedRelay.Dispose();
					m_primaryCollectionChangedRelay = null;
				}

				m_document = value;
				if (m_document != null)
				{
					m_primaryCollectionChangedRelay = new PrimaryCollectionChangedRelay(m_document, m_logger);
					m_primaryCollectionChangedRelay.PrimaryCollectionChanged += OnPrimaryCollectionChanged;
				}

				// Raised in this order: DocumentChanged, then old collection to null, then null to
				// new collection. Each document must implement ISelectedCollectionsProvider or
				// these casts throw.
				DocumentChanged?.Invoke(this, new DocumentChangedEventArgs(oldDocument, m_document));
				oldDocument.IfNotNull(
					doc => ActiveCollectionChanged?.Invoke(
						this,
						new PrimaryCollectionChangedEventArgs(
							((ISelectedCollectionsProvider)doc).PrimarySelectedCollection,
							null,
							doc)));

				m_document.IfNotNull(doc => ActiveCollectionChanged?.Invoke(
					this, 									new PrimaryCollectionChangedEventArgs(
						null,
						((ISelectedCollectionsProvider)doc).PrimarySelectedCollection,
						doc)));
			}
		}

		private void OnPrimaryCollectionChanged(object argSender, PrimaryCollectionChangedEventArgs argEventArgs)
		{
			// The inner relay's sender is passed on unchanged, not this relay.
			ActiveCollectionChanged?.Invoke(argSender, argEventArgs);
		}

		#endregion

		/// <summary>
		///     Implements <see cref="IDisposable.Dispose" />.
		/// </summary>
		public void Dispose()
		{
			ALLATO.PropertyChangedEventManager.RemoveHandler((INotifyPropertyChanged)m_documentProvider, OnProviderDocumentChanged, nameof(IDocumentProvider.Document));
			// The document is cleared before the handlers are dropped, so subscribers still get
			// the final change to null.
			Document = null;
			ActiveCollectionChanged = null;
			DocumentChanged = null;
		}
	}
}
