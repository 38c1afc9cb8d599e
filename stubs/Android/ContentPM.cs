// Stand-in for Android.Content.PM of Mono.Android: the package manager answers from the app's
// AndroidManifest.xml (copied beside the program by WhatNote.Droid), and the activity flags.
using System;
using System.IO;
using System.Xml.Linq;

namespace Android.Content.PM
{
	[Flags]
	public enum ConfigChanges
	{
		Orientation = 0x80,
		ScreenSize = 0x400
	}

	public enum LaunchMode
	{
		Multiple = 0,
		SingleTask = 2
	}

	public class PackageManager : Java.Lang.Object
	{
		public PackageInfo GetPackageInfo(string packageName, int flags)
		{
			if (packageName != AppManifest.Package)
			{
				throw new InvalidOperationException("Package not installed: " + packageName);
			}
			return new PackageInfo(AppManifest.VersionName, AppManifest.VersionCode);
		}
	}

	public class PackageInfo : Java.Lang.Object
	{
		internal PackageInfo(string versionName, int versionCode)
		{
			VersionName = versionName;
			VersionCode = versionCode;
		}

		public string VersionName { get; }

		public int VersionCode { get; }
	}

	/// <summary>
	/// The installed app's manifest: AndroidManifest.xml in the program's folder.
	/// </summary>
	internal static class AppManifest
	{
		static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
		static XElement s_manifest;

		static XElement Manifest
		{
			get
			{
				if (s_manifest == null)
				{
					s_manifest = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AndroidManifest.xml")).Root;
				}
				return s_manifest;
			}
		}

		public static string Package => (string)Manifest.Attribute("package");

		public static string VersionName => (string)Manifest.Attribute(AndroidNs + "versionName");

		public static int VersionCode => (int)Manifest.Attribute(AndroidNs + "versionCode");
	}
}
