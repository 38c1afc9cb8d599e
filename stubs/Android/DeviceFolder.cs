// Stand-in for the Android device's storage: one folder on this machine, named by the environment
// variable WHATNOTE_DEVICE (default: "WhatNoteDevice" under the user's local data folder).
// files/ holds the app's own files, sdcard/ stands for the external storage.
using System.IO;

namespace Android
{
	public static class DeviceFolder
	{
		public static string Root
		{
			get
			{
				var root = System.Environment.GetEnvironmentVariable("WHATNOTE_DEVICE");
				if (string.IsNullOrEmpty(root))
				{
					root = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "WhatNoteDevice");
				}
				return root;
			}
		}

		public static string Files => Create(Path.Combine(Root, "files"));

		public static string SdCard => Create(Path.Combine(Root, "sdcard"));

		static string Create(string path)
		{
			Directory.CreateDirectory(path);
			return path;
		}
	}
}
