namespace ALLATO.Core.Interfaces
{
  #region Using Directives

  using System;
  using ALLATO.Framework.Messaging;
  using GARTARO.ResharperAnnotations;

  #endregion

  /// <summary>
  /// IDocumentObserver
  /// </summary>
  public interface IDocumentObserver : IDisposable
  {
    /// <summary>
    /// Gets the message bus.
    /// </summary>
    /// <value>The message bus.</value>
    [NotNull]
    IMessageBus MessageBus { get; }
  }
}
