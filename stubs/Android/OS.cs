// Stand-in for Android.OS of Mono.Android: the saved-state bundle (a fresh start has none), the
// build's model and API level, and the external storage (the device folder's sdcard/).
namespace Android.OS
{
	public class Bundle : Java.Lang.Object
	{
	}

	public enum BuildVersionCodes
	{
		P = 28
	}

	public static class Build
	{
		public static string Model => "AndroidHost";

		public static class VERSION
		{
			public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
		}
	}

	public static class Environment
	{
		public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(DeviceFolder.SdCard);
	}
}
