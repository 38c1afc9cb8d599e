// Stand-in for Android.Content.Res of Mono.Android: the app's assets (the Assets/ folder copied
// beside the program), the display's metrics and the configuration a renderer is told of.
using System;
using System.IO;
using Android.Util;

namespace Android.Content.Res
{
	public class AssetManager : Java.Lang.Object
	{
		public Stream Open(string fileName)
		{
			return File.OpenRead(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets", fileName));
		}
	}

	public class Resources : Java.Lang.Object
	{
		public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();
	}

	public enum Orientation
	{
		Undefined = 0,
		Portrait = 1,
		Landscape = 2
	}

	public class Configuration : Java.Lang.Object
	{
		public Orientation Orientation { get; set; }
	}
}

namespace Android.Util
{
	/// <summary>
	/// The stand-in's display: a phone of 1080 x 1920 pixels at density 3 (360 x 640 units).
	/// </summary>
	public class DisplayMetrics : Java.Lang.Object
	{
		public int WidthPixels { get; } = 1080;

		public int HeightPixels { get; } = 1920;

		public float Density { get; } = 3f;
	}
}
