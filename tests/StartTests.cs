/*
 * Checks the first start on a fresh device and a second start on the same folder. On the first
 * start the app shows what's new, then a trial note, then the preload page. On the second start
 * the list shows each preloaded clip once. A separate test starts a different named activity and
 * checks its placeholder text.
 */
using Android.Host;
using Xunit;

namespace WhatNote.Tests
{
	public class StartTests
	{
		[Fact]
		public void FirstStartPreloadsTheListsAndASecondStartKeepsThemOnce()
		{
			TestDevice.Fresh();
			var host = AndroidHost.Start();
			try
			{
				Assert.Contains("What's new in WhatNote", host.Screen);
				Assert.Contains("trial", host.Do("tap Got it"));
				string preload = host.Do("tap Got it");
				Assert.Contains("Violin", preload);
				string list = host.Do("tap preload");
				Assert.Contains("Vivaldi Spring Excerpt", list);
				Assert.Contains("Level 1 | Rating 4", list);
				Assert.Contains("12 videos found", host.Do("menu"));
			}
			finally
			{
				host.Stop();
			}

			host = AndroidHost.Start();
			try
			{
				Assert.DoesNotContain("What's new", host.Screen);
				string list = host.Do("tap Got it");
				// Exactly one line names the clip, so the second start does not preload again.
				Assert.Single(list.Split('\n'), line => line.Contains("Vivaldi Spring Excerpt"));
				Assert.Empty(host.Errors);
			}
			finally
			{
				host.Stop();
			}
		}

		[Fact]
		public void TheLibrarysOwnActivityShowsItsPlaceholderPage()
		{
			TestDevice.Fresh();
			// Only the activity name differs from the default start.
			var host = AndroidHost.Start("MelroLix.Droid.MainActivity");
			try
			{
				Assert.Contains("Welcome to Xamarin Forms!", host.Screen);
			}
			finally
			{
				host.Stop();
			}
		}
	}
}
