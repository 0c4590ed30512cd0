using System;

namespace Dorvinex
{
	/// <summary>
	/// Checks values against inclusive limits; out of range gives false, or throws once ThrowException is set.
	/// </summary>
	public static class RangeChecker
	{
		public static bool ThrowException { get; set; }

		public static bool InRange(uint value, uint max)
		{
			return Check(value <= max, value, "0 to " + max);
		}

		public static bool InRange(float value, float min, float max)
		{
			return Check(value >= min && value <= max, value, min + " to " + max);
		}

		private static bool Check(bool inRange, object value, string range)
		{
			if (!inRange && ThrowException)
				throw new ArgumentOutOfRangeException("value", value, "Value must be " + range + ".");
			return inRange;
		}
	}
}
