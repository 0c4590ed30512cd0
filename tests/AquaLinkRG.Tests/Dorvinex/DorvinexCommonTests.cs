/*
 * Checks three shared helpers: a binary config class that saves a typed object to isolated storage
 * and loads it back, the range checker in both its returning and throwing modes, and the
 * converters that turn split instrument replies into numeric arrays. Tests that change global
 * state, the throw flag or the thread culture, put it back in a finally block.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using Dorvinex;
using Xunit;

namespace AquaLinkRG.Tests
{
	/// <summary>
	/// A minimal settings type that names itself as the generic argument, so Load returns
	/// StoredSettings directly; its two fields are what the round trip compares.
	/// </summary>
	[Serializable]
	public class StoredSettings : AldatorBinIsolatedConfig<StoredSettings>
	{
		public string Key;
		public DateTime End;
	}

	/// <summary>
	/// The common classes as their callers use them. RangeChecker.ThrowException is global, so
	/// these run apart from other collections.
	/// </summary>
	[Collection("Dorvinex")]
	public class DorvinexCommonTests
	{
		[Fact]
		public void BinIsolatedConfigSavesAndLoads()
		{
			// A fresh GUID makes the name unused, so the first Load must fail with
			// FileNotFoundException.
			string name = "settings-" + Guid.NewGuid().ToString("N") + ".bin";
			Assert.Throws<FileNotFoundException>(() => StoredSettings.Load(name));
			new StoredSettings { Key = "K-1", End = new DateTime(2030, 1, 2) }.Save(name);
			try
			{
				StoredSettings loaded = StoredSettings.Load(name);
				Assert.Equal("K-1", loaded.Key);
				Assert.Equal(new DateTime(2030, 1, 2), loaded.End);
			}
			finally
			{
				// Deletes through the same store that Load reads from, so repeated runs leave no
				// file behind.
				StoredSettings.GetStore().DeleteFile(name);
			}
		}

		[Fact]
		public void RangeCheckerTakesLimitsInclusiveAndThrowsWhenAsked()
		{
			// The flag is static and shared by every caller, so its value is kept here and
			// restored in finally.
			bool throwException = RangeChecker.ThrowException;
			try
			{
				RangeChecker.ThrowException = false;
				// With one limit the value is checked against an upper bound that counts as in
				// range: 25 passes, 26 fails.
				Assert.True(RangeChecker.InRange(25u, 25u));
				Assert.False(RangeChecker.InRange(26u, 25u));
				Assert.True(RangeChecker.InRange(15.0f, 15.0f, 50.0f) && RangeChecker.InRange(50.0f, 15.0f, 50.0f));
				Assert.False(RangeChecker.InRange(-4.5f, -4.0f, 4.0f));

				// DecaComm sets it, so out-of-range values sent to an instrument throw.
				RangeChecker.ThrowException = true;
				// Even in throwing mode an in-range value just returns true.
				Assert.True(RangeChecker.InRange(1440u, 1440u));
				Assert.Throws<ArgumentOutOfRangeException>(() => RangeChecker.InRange(1441u, 1440u));
				Assert.Throws<ArgumentOutOfRangeException>(() => RangeChecker.InRange(50.1f, 15.0f, 50.0f));
			}
			finally
			{
				RangeChecker.ThrowException = throwException;
			}
		}

		[Fact]
		public void ContainerConverterReadsInstrumentRepliesInAnyCulture()
		{
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			// de-DE uses a comma as its decimal separator, so a culture-bound parse would not read
			// "0.512" as 0.512; the converters must still give the period values.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				Assert.Equal(new[] { 12, -3, 0 }, "12 -3 0".Split(' ').ToIntArray());
				// 4000000000 is beyond int but within uint, so this exercises the unsigned
				// converter.
				Assert.Equal(new uint[] { 7, 4000000000 }, "7 4000000000".Split(' ').ToUintArray());
				Assert.Equal(new[] { 0.512f, 25.0f }, "0.512 25.0".Split(' ').ToFloatArray());
				Assert.Equal(new[] { 0.25, -1.5e-3 }, "0.25 -1.5e-3".Split(' ').ToDoubleArray());
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}
		}
	}
}
