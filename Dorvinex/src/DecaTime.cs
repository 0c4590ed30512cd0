using System;

namespace Dorvinex
{
	/// <summary>
	/// Converts the instruments' second counter (seconds since 2000-01-01) to and from DateTime.
	/// </summary>
	public static class DecaTime
	{
		private static readonly DateTime _Epoch = new DateTime(2000, 1, 1);

		public static DateTime GetDotNetTime(long seconds)
		{
			return _Epoch.AddSeconds(seconds);
		}

		public static long GetAldatorTime(DateTime time)
		{
			return (long)(time - _Epoch).TotalSeconds;
		}
	}
}
