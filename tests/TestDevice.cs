using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Host;

namespace WhatNote.Tests
{
	/// <summary>
	/// A fresh device folder for each test, and the app started on it with the five lists preloaded.
	/// </summary>
	public static class TestDevice
	{
		public static void Fresh()
		{
			Environment.SetEnvironmentVariable("WHATNOTE_DEVICE", Path.Combine(Path.GetTempPath(), "whatnote-tests", Guid.NewGuid().ToString("N")));
		}

		public static AndroidHost StartPreloaded()
		{
			Fresh();
			var host = AndroidHost.Start();
			host.Do("tap Got it");
			host.Do("tap Got it");
			host.Do("tap preload");
			return host;
		}

		/// <summary>The titles of the list page's rows, in the order shown.</summary>
		public static List<string> Titles(string screen)
		{
			return screen.Split('\n').Where(line => line.Contains("] row: (image) | "))
				.Select(line => line.Split(new[] { " | " }, StringSplitOptions.None)[1]).ToList();
		}
	}
}
