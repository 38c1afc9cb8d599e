// Stand-in for Android.Preferences of Mono.Android: the default shared preferences, kept as
// Android keeps them, in an XML file (files/shared_prefs/PACKAGE_preferences.xml of the device
// folder), so they outlive a restart.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;

namespace Android.Preferences
{
	public static class PreferenceManager
	{
		public static ISharedPreferences GetDefaultSharedPreferences(Context context)
		{
			return new FileSharedPreferences(Path.Combine(DeviceFolder.Files, "shared_prefs", AppManifest.Package + "_preferences.xml"));
		}
	}

	internal class FileSharedPreferences : Java.Lang.Object, ISharedPreferences
	{
		static readonly object s_lock = new object();
		readonly string _file;

		public FileSharedPreferences(string file)
		{
			_file = file;
		}

		Dictionary<string, object> Load()
		{
			var values = new Dictionary<string, object>();
			if (File.Exists(_file))
			{
				foreach (var element in XDocument.Load(_file).Root.Elements())
				{
					string name = (string)element.Attribute("name");
					if (element.Name == "boolean")
					{
						values[name] = (bool)element.Attribute("value");
					}
					else
					{
						values[name] = element.Value;
					}
				}
			}
			return values;
		}

		void Save(Dictionary<string, object> values)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(_file));
			var map = new XElement("map", values.Select(v => v.Value is bool
				? new XElement("boolean", new XAttribute("name", v.Key), new XAttribute("value", (bool)v.Value ? "true" : "false"))
				: new XElement("string", new XAttribute("name", v.Key), v.Value)));
			new XDocument(map).Save(_file);
		}

		public bool Contains(string key)
		{
			lock (s_lock)
			{
				return Load().ContainsKey(key);
			}
		}

		public string GetString(string key, string defValue)
		{
			lock (s_lock)
			{
				// A stored boolean gives defValue in this stub, unlike Android, which throws
				// ClassCastException.
				return Load().TryGetValue(key, out object value) && value is string text ? text : defValue;
			}
		}

		public bool GetBoolean(string key, bool defValue)
		{
			lock (s_lock)
			{
				return Load().TryGetValue(key, out object value) && value is bool flag ? flag : defValue;
			}
		}

		public ISharedPreferencesEditor Edit()
		{
			return new Editor(this);
		}

		class Editor : Java.Lang.Object, ISharedPreferencesEditor
		{
			readonly FileSharedPreferences _preferences;
			readonly Dictionary<string, object> _changes = new Dictionary<string, object>();

			public Editor(FileSharedPreferences preferences)
			{
				_preferences = preferences;
			}

			public ISharedPreferencesEditor PutString(string key, string value)
			{
				_changes[key] = value;
				return this;
			}

			public ISharedPreferencesEditor PutBoolean(string key, bool value)
			{
				_changes[key] = value;
				return this;
			}

			/// <summary>
			/// In this stub the file is written before Apply returns, unlike Android, whose Apply
			/// updates memory at once and writes to disk in the background.
			/// </summary>
			public void Apply()
			{
				lock (s_lock)
				{
					var values = _preferences.Load();
					foreach (var change in _changes)
					{
						values[change.Key] = change.Value;
					}
					_preferences.Save(values);
				}
			}
		}
	}
}
