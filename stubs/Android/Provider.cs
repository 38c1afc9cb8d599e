// Stand-in for Android.Provider of Mono.Android: the device's ANDROID_ID (made once, kept in the
// device folder) and the media store's video collection.
using System;
using System.IO;
using Android.Content;

namespace Android.Provider
{
	public static class Settings
	{
		public static class Secure
		{
			public const string AndroidId = "android_id";

			public static string GetString(ContentResolver resolver, string name)
			{
				if (name != AndroidId)
				{
					return null;
				}
				string file = Path.Combine(DeviceFolder.Root, "android_id");
				if (!File.Exists(file))
				{
					File.WriteAllText(file, Guid.NewGuid().ToString("N").Substring(0, 16));
				}
				return File.ReadAllText(file).Trim();
			}
		}
	}

	public static class MediaStore
	{
		public static class Video
		{
			public static class Media
			{
				public static Android.Net.Uri ExternalContentUri => Android.Net.Uri.Parse("content://media/external/video/media");
			}
		}
	}
}
