using System;

namespace ALLATO.Framework.Extensions
{
	public static class DateTimeExtensions
	{
		/// <summary>The latest date a stored value may stand for; later ones are clamped to it.</summary>
		public static readonly DateTime MaxSupportedDateTime = DateTime.MaxValue;
	}
}
