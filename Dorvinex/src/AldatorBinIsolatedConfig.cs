/*
 * Keeps a settings object as a binary-serialized file in the isolated store of the current user
 * and assembly. Save writes the instance itself and Load casts what it reads to T, so T is
 * expected to be the class deriving from this one.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Runtime.Serialization.Formatters.Binary;

namespace Dorvinex
{
	/// <summary>
	/// Settings kept as a binary file in the user's isolated storage.
	/// </summary>
	[Serializable]
	public class AldatorBinIsolatedConfig<T>
	{
		public static IsolatedStorageFile GetStore()
		{
			return IsolatedStorageFile.GetUserStoreForAssembly();
		}

		public static T Load(string filename)
		{
			IsolatedStorageFile store = GetStore();
			// A missing file throws instead of giving default settings.
			if (!store.FileExists(filename))
				throw new FileNotFoundException("No stored settings.", filename);
			using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream(filename, FileMode.Open, FileAccess.Read, store))
				return (T)new BinaryFormatter().Deserialize(stream);
		}

		public void Save(string filename)
		{
			using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream(filename, FileMode.Create, FileAccess.Write, GetStore()))
				new BinaryFormatter().Serialize(stream, this);
		}
	}
}
