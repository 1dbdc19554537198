/*
 * Attaches a display text to an enum value and can be placed only on fields.
 */
using System;

namespace ALLATO.Framework
{
	/// <summary>Display text of an enum value.</summary>
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class EnumDescriptionAttribute : Attribute
	{
		public EnumDescriptionAttribute(string argDescription)
		{
			Description = argDescription;
		}

		public string Description { get; }
	}
}
