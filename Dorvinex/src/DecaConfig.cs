using System.IO;
using System.Xml.Serialization;

namespace Dorvinex
{
	/// <summary>
	/// Settings kept as an XML file; a missing file loads as an empty instance.
	/// </summary>
	public class DecaConfig<T> where T : new()
	{
		public static T Load(string path)
		{
			if (!File.Exists(path))
				return new T();
			using (FileStream stream = File.OpenRead(path))
				return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
		}

		public void Save(string path)
		{
			using (FileStream stream = File.Create(path))
				new XmlSerializer(typeof(T)).Serialize(stream, this);
		}
	}
}
