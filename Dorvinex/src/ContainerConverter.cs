/*
 * Parses the words of an instrument reply into numeric arrays, with one extension for each element
 * type.
 */
using System;
using System.Globalization;
using System.Linq;

namespace Dorvinex
{
	/// <summary>
	/// Converts the words of an instrument reply to numbers.
	/// </summary>
	public static class ContainerConverter
	{
		/// <summary>
		/// Invariant culture keeps '.' as the decimal point whatever the thread culture is; any
		/// word that does not parse throws, so no partial array is returned.
		/// </summary>
		public static int[] ToIntArray(this string[] words) { return words.Select(w => int.Parse(w, CultureInfo.InvariantCulture)).ToArray(); }
		public static uint[] ToUintArray(this string[] words) { return words.Select(w => uint.Parse(w, CultureInfo.InvariantCulture)).ToArray(); }
		public static float[] ToFloatArray(this string[] words) { return words.Select(w => float.Parse(w, CultureInfo.InvariantCulture)).ToArray(); }
		public static double[] ToDoubleArray(this string[] words) { return words.Select(w => double.Parse(w, CultureInfo.InvariantCulture)).ToArray(); }
	}
}
