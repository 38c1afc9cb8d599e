// Stand-in for Mono.Android's Java bridge: Java.Lang.Object (the base of Android's classes),
// java.io.File, Android.Runtime's JavaCast, and the namespaces that the Android parts import
// without using anything of them (Java.Lang beside its Object, Java.Util.Regex,
// Android.Animation, Android.Hardware.Camera2).
namespace Java.Lang
{
	public class Object : Android.Runtime.IJavaObject
	{
	}
}

namespace Java.IO
{
	public class File : Java.Lang.Object
	{
		public File(string path)
		{
			AbsolutePath = System.IO.Path.GetFullPath(path);
		}

		public string AbsolutePath { get; }
	}
}

namespace Android.Runtime
{
	public interface IJavaObject
	{
	}

	public static class Extensions
	{
		public static T JavaCast<T>(this IJavaObject instance) where T : class, IJavaObject
		{
			return (T)instance;
		}
	}
}

namespace Java.Util.Regex
{
	// Imported by YouTubeDownloader.cs; nothing of it is used.
	internal static class NamespaceMarker
	{
	}
}

namespace Android.Animation
{
	// Imported by MainActivity.cs of MelroLix.Droid; nothing of it is used.
	internal static class NamespaceMarker
	{
	}
}

namespace Android.Hardware.Camera2
{
	// Imported by WSMediaPicker.cs; nothing of it is used.
	internal static class NamespaceMarker
	{
	}
}
