// Stand-in for Android.Content of Mono.Android: the context with its system services (clipboard,
// window), intents, the clipboard, the content resolver (file:// URIs only) and shared
// preferences' interfaces.
using System.Collections.Generic;
using Android.Content.PM;
using Android.Content.Res;
using Android.Database;
using Android.Host;
using Android.Views;

namespace Android.Content
{
	public class Context : Java.Lang.Object
	{
		public const string ClipboardService = "clipboard";
		public const string WindowService = "window";

		public virtual Context ApplicationContext => this;

		public ContentResolver ContentResolver { get; } = new ContentResolver();

		public PackageManager PackageManager { get; } = new PackageManager();

		public string PackageName => AppManifest.Package;

		public Resources Resources { get; } = new Resources();

		public AssetManager Assets { get; } = new AssetManager();

		/// <summary>
		/// The services are the device's: one clipboard, one window manager.
		/// </summary>
		public Java.Lang.Object GetSystemService(string name)
		{
			switch (name)
			{
				case ClipboardService:
					return ClipboardManager.Device;
				case WindowService:
					return WindowManager.Device;
				default:
					return null;
			}
		}

		public void StartActivity(Intent intent)
		{
			AndroidHost.Current.StartActivity(intent);
		}
	}

	public class Intent : Java.Lang.Object
	{
		public const string ActionMain = "android.intent.action.MAIN";
		public const string ActionView = "android.intent.action.VIEW";
		public const string ActionSend = "android.intent.action.SEND";
		public const string ActionPick = "android.intent.action.PICK";
		public const string ActionChooser = "android.intent.action.CHOOSER";
		public const string ExtraSubject = "android.intent.extra.SUBJECT";
		public const string ExtraText = "android.intent.extra.TEXT";
		public const string ExtraEmail = "android.intent.extra.EMAIL";
		public const string ExtraStream = "android.intent.extra.STREAM";
		public const string ExtraIntent = "android.intent.extra.INTENT";
		public const string ExtraTitle = "android.intent.extra.TITLE";

		public Intent(string action)
		{
			Action = action;
		}

		public Intent(string action, Android.Net.Uri uri)
		{
			Action = action;
			Data = uri;
		}

		public string Action { get; set; }

		public Android.Net.Uri Data { get; set; }

		public string DataString => Data?.ToString();

		public string Type { get; private set; }

		internal Dictionary<string, object> Extras { get; } = new Dictionary<string, object>();

		public Intent SetType(string type)
		{
			Type = type;
			return this;
		}

		/// <summary>
		/// One overload for Android's typed ones (text, text array, char sequence, URI).
		/// </summary>
		public Intent PutExtra(string name, object value)
		{
			Extras[name] = value;
			return this;
		}

		public string GetStringExtra(string name)
		{
			Extras.TryGetValue(name, out object value);
			return value as string;
		}

		public static Intent CreateChooser(Intent target, string title)
		{
			return new Intent(ActionChooser).PutExtra(ExtraIntent, target).PutExtra(ExtraTitle, title);
		}
	}

	public class ClipboardManager : Java.Lang.Object
	{
		internal static readonly ClipboardManager Device = new ClipboardManager();

		public ClipData PrimaryClip { get; set; }
	}

	public class ClipData : Java.Lang.Object
	{
		readonly Item _item;

		ClipData(Item item)
		{
			_item = item;
		}

		public static ClipData NewPlainText(string label, string text)
		{
			// The label is dropped in this stub, unlike Android, which keeps it in the clip's
			// description.
			return new ClipData(new Item(text));
		}

		public Item GetItemAt(int index)
		{
			if (index != 0)
			{
				throw new System.IndexOutOfRangeException();
			}
			return _item;
		}

		public class Item : Java.Lang.Object
		{
			public Item(string text)
			{
				Text = text;
			}

			public string Text { get; }
		}
	}

	public class ContentResolver : Java.Lang.Object
	{
		/// <summary>
		/// Knows file:// URIs only: one row whose `_data` column is the file's path; null for any
		/// other URI, as for a provider that does not exist.
		/// </summary>
		public ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
		{
			if (uri == null || uri.Scheme != "file")
			{
				return null;
			}
			return new RowCursor(new[] { "_data" }, new[] { new[] { uri.Path } });
		}
	}

	public interface ISharedPreferences
	{
		bool Contains(string key);
		ISharedPreferencesEditor Edit();
		string GetString(string key, string defValue);
		bool GetBoolean(string key, bool defValue);
	}

	public interface ISharedPreferencesEditor
	{
		ISharedPreferencesEditor PutString(string key, string value);
		ISharedPreferencesEditor PutBoolean(string key, bool value);
		void Apply();
	}
}
