// Stand-in for Xam.Plugins.Settings (Plugin.Settings, Plugin.Settings.Abstractions): string settings
// kept in settings.xml in the app's files folder of the device stand-in, read anew at every call so
// that a later start of the app sees the values stored before.
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings
{
	public static class CrossSettings
	{
		public static ISettings Current { get; } = new FileSettings();
	}

	internal class FileSettings : ISettings
	{
		static readonly object _gate = new object();

		static string FilePath => Path.Combine(Android.DeviceFolder.Files, "settings.xml");

		static XDocument Load() => File.Exists(FilePath) ? XDocument.Load(FilePath) : new XDocument(new XElement("settings"));

		static XElement Find(XDocument doc, string key) => doc.Root.Elements("value").FirstOrDefault(e => (string)e.Attribute("key") == key);

		public string GetValueOrDefault(string key, string defaultValue)
		{
			lock (_gate)
			{
				var entry = Find(Load(), key);
				return entry == null ? defaultValue : entry.Value;
			}
		}

		public bool AddOrUpdateValue(string key, string value)
		{
			lock (_gate)
			{
				var doc = Load();
				Find(doc, key)?.Remove();
				if (value != null)
				{
					doc.Root.Add(new XElement("value", new XAttribute("key", key), value));
				}
				doc.Save(FilePath);
				return true;
			}
		}
	}
}

namespace Plugin.Settings.Abstractions
{
	public interface ISettings
	{
		string GetValueOrDefault(string key, string defaultValue);
		bool AddOrUpdateValue(string key, string value);
	}
}
