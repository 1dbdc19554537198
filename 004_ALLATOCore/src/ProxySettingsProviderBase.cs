using System.ComponentModel;
using ALLATO.Core.UndoSupport;
using ALLATO.Framework;
using ALLATO.ModelEntities;

namespace ALLATO.Core;

/// <summary>
/// Base of the objects whose values live in a settings store (<see cref="Settings"/>): it keeps the
/// store and the undo manager, and raises the store's change notifications with itself as sender.
/// Assigning another store moves the subscriptions to it.
/// </summary>
public abstract class ProxySettingsProviderBase<TSettings> : Disposable, IUndo
	where TSettings : class, IPropertySetWithOldNewChangeNotification
{
	private TSettings m_settings;

	protected ProxySettingsProviderBase(IUndoManager argUndoManager)
	{
		UndoManager = argUndoManager;
	}

	public virtual IUndoManager UndoManager { get; set; }

	public event PropertyChangedEventHandler PropertyChanged;

	public event PropertyChangedEventHandlerWithOldValue PropertyChangedOldNewVal;

	/// <summary>
	/// The store the values are read from and written to; null until one is given.
	/// </summary>
	public TSettings Settings
	{
		get => m_settings;
		protected set
		{
			if (ReferenceEquals(m_settings, value))
			{
				return;
			}

			if (m_settings != null)
			{
				m_settings.PropertyChanged -= OnSettingsPropertyChanged;
				m_settings.PropertyChangedOldNewVal -= OnSettingsPropertyChangedOldNewVal;
			}

			m_settings = value;
			if (m_settings != null)
			{
				m_settings.PropertyChanged += OnSettingsPropertyChanged;
				m_settings.PropertyChangedOldNewVal += OnSettingsPropertyChangedOldNewVal;
			}
		}
	}

	protected virtual void OnSettingsPropertyChanged(object argSender, PropertyChangedEventArgs argEventArgs)
	{
		OnPropertyChanged(argEventArgs);
	}

	protected virtual void OnSettingsPropertyChangedOldNewVal(object argSender, string argPropertyName, object argOldValue, object argNewValue)
	{
		PropertyChangedOldNewVal?.Invoke(this, argPropertyName, argOldValue, argNewValue);
	}

	protected virtual void OnPropertyChanged(PropertyChangedEventArgs argEventArgs)
	{
		PropertyChanged?.Invoke(this, argEventArgs);
	}

	protected override void ReleaseManagedResources()
	{
		Settings = null;
		base.ReleaseManagedResources();
	}
}
