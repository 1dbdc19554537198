/*
 * Exposes an IPropertySetWithOldNewChangeNotification whose members all forward reads, writes, key
 * queries and clearing to the inherited Settings object, so the proxy holds no values of its own.
 * Each member is virtual, letting a subclass intercept individual calls while the others keep
 * forwarding.
 */
using System.Collections.ObjectModel;
using ALLATO.ModelEntities;
using ALLATO.Core.UndoSupport;

namespace ALLATO.Core;

public abstract class ProxyPropertySet : ProxySettingsProviderBase<IPropertySetWithOldNewChangeNotification>,
	IPropertySetWithOldNewChangeNotification
{
	#region Constructors

	/// <summary>
	/// Only hands the undo manager to the base class; no state is added here.
	/// </summary>
	public ProxyPropertySet(IUndoManager argUndoManager) : base(argUndoManager)
	{
	}

	#endregion Constructors

	#region IPropertySetWithOldNewChangeNotification Members

	public virtual TValue GetValue<TValue>(string argKey)
	{
		return Settings.GetValue<TValue>(argKey);
	}

	public virtual TValue GetValue<TValue>(string argKey, TValue argDefault)
	{
		return Settings.GetValue<TValue>(argKey, argDefault);
	}

	public virtual object GetValueUntyped(string argKey)
	{
		return Settings.GetValueUntyped(argKey);
	}

	public virtual object GetValueUntyped(string argKey, object argDefault)
	{
		return Settings.GetValueUntyped(argKey, argDefault);
	}

	public virtual IReadOnlyPropertySet GetValues(params string[] argKeys)
	{
		return Settings.GetValues(argKeys);
	}

	public virtual void SetValue<TValue>(string argKey, TValue argValue)
	{
		Settings.SetValue(argKey, argValue);
	}

	public virtual void SetValues(IReadOnlyPropertySet argValues)
	{
		Settings.SetValues(argValues);
	}

	public virtual bool TryGetValue<TValue>(string argKey, out TValue argValue)
	{
		return Settings.TryGetValue(argKey, out argValue);
	}

	public virtual void UnsetValue(string argKey)
	{
		Settings.UnsetValue(argKey);
	}

	public virtual void Clear()
	{
		Settings.Clear();
	}

	public virtual bool Contains(string argKey)
	{
		return Settings.Contains(argKey);
	}

	public virtual ReadOnlyCollection<string> GetSetKeys()
	{
		return Settings.GetSetKeys();
	}


	/// <summary>
	/// Evaluated on each read, so it reflects whatever Settings returns at that moment.
	/// </summary>
	public virtual bool IsEmpty => Settings.IsEmpty;

	#endregion
}
