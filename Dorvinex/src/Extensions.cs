/*
 * Adds Base64 round-tripping of UTF-8 text, and get-or-create helpers for registry values and
 * subkeys.
 */
using System;
using System.Text;
using Microsoft.Win32;

namespace Dorvinex
{
	/// <summary>
	/// Extension methods for strings and registry keys.
	/// </summary>
	public static class Extensions
	{
		public static string ToBase64(this string text)
		{
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
		}

		public static string FromBase64(this string text)
		{
			return Encoding.UTF8.GetString(Convert.FromBase64String(text));
		}

		/// <summary>
		/// A missing value is written with the default and that default is returned; an existing
		/// value is returned untouched, so the default never overwrites it.
		/// </summary>
		public static object GetOrCreateValue(this RegistryKey key, string name, object defaultValue)
		{
			object value = key.GetValue(name);
			if (value == null)
			{
				key.SetValue(name, defaultValue);
				value = defaultValue;
			}
			return value;
		}

		public static RegistryKey OpenOrCreateSubKey(this RegistryKey key, string name, bool writable)
		{
			return key.OpenSubKey(name, writable) ?? key.CreateSubKey(name);
		}
	}
}
