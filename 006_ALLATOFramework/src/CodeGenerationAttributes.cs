using System;

namespace ALLATO.Framework
{
	/// <summary>Marks a member whose value is left out of the logged state of its object.</summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Method)]
	public sealed class SkipLoggingAttribute : Attribute
	{
	}

	/// <summary>Marks a member for which no property code is generated.</summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public sealed class IgnoreGeneratePropertyCodeAttribute : Attribute
	{
	}

	/// <summary>Marks a member or class whose value is often null, so every use must check for it.</summary>
	[AttributeUsage(AttributeTargets.All)]
	public sealed class CheckForNullAttribute : Attribute
	{
	}

	/// <summary>Marks a model class that holds a collection of entities; with notifyCollectionChanged it reports changes of that collection.</summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class EntityCollectionAttribute : Attribute
	{
		public EntityCollectionAttribute(bool notifyCollectionChanged = false)
		{
			NotifyCollectionChanged = notifyCollectionChanged;
		}

		public bool NotifyCollectionChanged { get; }
	}
}
