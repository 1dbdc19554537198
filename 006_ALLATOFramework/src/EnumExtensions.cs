using System;

namespace ALLATO.Framework
{
	public static class EnumExtensions
	{
		/// <summary>The stored number as TEnum, or argFallback when TEnum has no such value.</summary>
		public static TEnum Convert<TEnum>(long argValue, TEnum argFallback) where TEnum : struct
		{
			var value = (TEnum)Enum.ToObject(typeof(TEnum), argValue);
			return Enum.IsDefined(typeof(TEnum), value) ? value : argFallback;
		}
	}
}
