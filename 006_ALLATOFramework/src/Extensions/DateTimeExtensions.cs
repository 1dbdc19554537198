using System;

namespace ALLATO.Framework.Extensions
{
	public static class DateTimeExtensions
	{
		/// <summary>The latest date a stored value may stand for; later ones are clamped to it.</summary>
		public static readonly DateTime MaxSupportedDateTime = DateTime.MaxValue;

		private static readonly DateTime s_unixEpoch = new DateTime(1970, 1, 1);

		/// <summary>Seconds since 1970-01-01 (the date's own clock, no time zone change); null stays null.</summary>
		public static double? ToUnixTime(this DateTime? argDateTime) =>
			argDateTime.HasValue ? (argDateTime.Value - s_unixEpoch).TotalSeconds : (double?)null;

		/// <summary>The date that many seconds after 1970-01-01 stand for, the reverse of ToUnixTime.</summary>
		public static DateTime ToWinTime(this double argUnixTime) => s_unixEpoch.AddSeconds(argUnixTime);
	}
}
