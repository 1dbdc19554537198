/*
 * Exposes one named property of a document as a typed Value through reflection, and relays that
 * property's change notifications as PropertyChanged for "Value". Registration uses
 * PropertyChangedEventManager filtered by the property name, so Dispose must be called to remove
 * the handler.
 */
#region Usings

using System.ComponentModel;
using System.Runtime.CompilerServices;
using ALLATO.Framework.Settings;
using GARTARO.ResharperAnnotations;

using System;

#endregion

namespace ALLATO.Core.ModelEntities.Internals.Document
{
  public class DocumentSettingsProvider<T> : ISettingsProvider<T>, INotifyPropertyChanged, IDisposable
  {
    #region Fields

    [NotNull]
    private readonly IBriviVelDocument m_document;

    [NotNull]
    private readonly string m_propertyName;

    #endregion

    #region Ctor

    public DocumentSettingsProvider(
      [NotNull] IBriviVelDocument argSettings,
      [NotNull] string argPropertyName)
    {
      m_document = argSettings;
      m_propertyName = argPropertyName;

      // Only changes to m_propertyName reach the handler, which raises a notification for "Value"
      // rather than for the document's property name.
      PropertyChangedEventManager.AddHandler(m_document, DocumentSettingsOnPropertyChanged, m_propertyName);
    }

    #endregion

    #region Private functions

    private void DocumentSettingsOnPropertyChanged(object argSender, PropertyChangedEventArgs argPropertyChangedEventArgs)
    {
      OnPropertyChanged("Value");
    }

    public void Dispose()
    {
      PropertyChangedEventManager.RemoveHandler(m_document, DocumentSettingsOnPropertyChanged, m_propertyName);
    }
    #endregion

    #region Properties

    public T Value
    {
      // The property is looked up on the runtime type each time. If it is missing, the getter
      // yields null, which fails to convert for a non-nullable value type T, and the setter does
      // nothing.
      get { return (T)m_document.GetType().GetProperty(m_propertyName)?.GetValue(m_document); }
      set { m_document.GetType().GetProperty(m_propertyName)?.SetValue(m_document, value); }
    }
    #endregion

    #region INotifyPropertyChanged Members

    public event PropertyChangedEventHandler PropertyChanged;
    #endregion

    [NotifyPropertyChangedInvocator]
    protected virtual void OnPropertyChanged([CallerMemberName]string argPropertyName = null)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(argPropertyName));
    }
  }
}
