/*
 * Drives the app through text commands on an AndroidHost ("tap", "answer", "intent", "menu") and
 * asserts on the screen text each command returns. Tests that check what lasts across restarts
 * stop the host and call AndroidHost.Start again without TestDevice.Fresh, so the second run
 * reuses the same device folder. Between the two runs, the helpers write playlist files into the
 * device's sdcard folder and rewrite the shared preferences XML. The purchase test registers a
 * purchase before the first start and consumes it in an outer finally, so the purchase covers both
 * runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android;
using Android.Host;
using Xamarin.InAppBilling;
using Xunit;

namespace WhatNote.Tests
{
	/// <summary>
	/// The Settings sheet (Video Quality, Factory Reset), the trial limit and a purchase.
	/// </summary>
	public class SettingsTests
	{
		/// <summary>
		/// The same id is used to add the test purchase and to consume it afterwards, so the two
		/// must stay equal.
		/// </summary>
		const string Product = "unlimited_amount_of_video_clips";

		/// <summary>A playlist file of 8 more clips: with the 12 preloaded ones the list holds 20.</summary>
		static string EightClipsList()
		{
			// Range(1, 8) gives titles "Extra Clip 1" to "Extra Clip 8" and keys ending
			// eXtraClip01 to eXtraClip08, so each clip is distinct.
			string videos = string.Concat(Enumerable.Range(1, 8).Select(i =>
				"<Video Title=\"Extra Clip " + i + "\" YoutubeKey=\"https://www.youtube.com/watch?v=eXtraClip0" + i + "\" Level=\"1\" Rating=\"2\"></Video>"));
			// Rewriting extra8.wst each time keeps the helper usable in more than one test on the
			// same device.
			return WriteList("extra8.wst", videos);
		}

		static string WriteList(string name, string videos)
		{
			string path = Path.Combine(DeviceFolder.SdCard, name);
			// The videos are wrapped in a Videos root after an XML declaration; WriteAllText
			// replaces any earlier file of the same name.
			File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"utf-8\"?><Videos>" + videos + "</Videos>");
			return path;
		}

		/// <summary>Sets the install date kept in the shared preferences 31 days back.</summary>
		static void EndTheFirstMonth()
		{
			// Single throws unless exactly one InstallDate entry exists, so the app must have run
			// once on this device before this is called.
			string file = Path.Combine(DeviceFolder.Files, "shared_prefs", "com.whatnote.app_preferences.xml");
			var prefs = XDocument.Load(file);
			// ToString uses the current culture's date format.
			prefs.Root.Elements("string").Single(e => (string)e.Attribute("name") == "InstallDate").Value = DateTime.Now.AddDays(-31).ToString();
			prefs.Save(file);
		}

		[Fact]
		public void VideoQualityIsKeptAfterARestart()
		{
			var host = TestDevice.StartPreloaded();
			try
			{
				Assert.Contains("answer: WhatsNew | Buy | Pre-load videos | Video Quality | Backup | About | Factory Reset | Cancel", host.Do("tap Settings"));
				Assert.Contains("Current Video Quality = 360", host.Do("answer Video Quality"));
				host.Do("answer 720");
			}
			finally
			{
				host.Stop();
			}

			// Start without Fresh keeps the folder where 720 was saved; on a second start only one
			// "Got it" is tapped.
			host = AndroidHost.Start();
			try
			{
				host.Do("tap Got it");
				host.Do("tap Settings");
				Assert.Contains("Current Video Quality = 720", host.Do("answer Video Quality"));
				Assert.Empty(host.Errors);
			}
			finally
			{
				host.Stop();
			}
		}

		[Fact]
		public void FactoryResetDeletesTheListThumbnailsAndPlaylistsAndOpensThePreloadPage()
		{
			var host = TestDevice.StartPreloaded();
			try
			{
				// A backup writes the playlists folder; a thumbnail is there from earlier clips.
				host.Do("tap Settings");
				host.Do("answer Backup");
				host.Do("answer Cancel");
				string playlists = Path.Combine(DeviceFolder.Files, "videoplaylists");
				string thumbnails = Path.Combine(DeviceFolder.Files, "thumbnails");
				Assert.True(Directory.Exists(playlists));
				// The thumbnail is made by hand so its removal by the reset can be checked.
				Directory.CreateDirectory(thumbnails);
				File.WriteAllBytes(Path.Combine(thumbnails, "old_1_thumbnail.jpg"), new byte[] { 1 });
				string database = Path.Combine(DeviceFolder.Files, "video.db");

				host.Do("tap Settings");
				Assert.Contains("Deleting entire database", host.Do("answer Factory Reset"));
				string preload = host.Do("answer YES");
				Assert.Contains("== PreloadPage", preload);
				Assert.False(Directory.Exists(thumbnails));
				Assert.False(Directory.Exists(playlists));
				// The database file stays; only its clips go, as the "0 videos found" below shows.
				Assert.True(File.Exists(database));

				string list = host.Do("tap maybe later");
				Assert.Contains("(empty list)", list);
				Assert.Contains("0 videos found", host.Do("menu"));
				Assert.Empty(host.Errors);
			}
			finally
			{
				host.Stop();
			}
		}

		[Fact]
		public void AfterTheFirstMonthTwentyClipsAreTheLimitAndTheRefusedPurchaseAddsNothing()
		{
			var host = TestDevice.StartPreloaded();
			try
			{
				host.Do("intent view " + EightClipsList());
				// The 12 preloaded clips plus the 8 from the file make 20.
				Assert.Equal(20, TestDevice.Titles(host.Do("answer OK")).Count);
				// Within the first month a clip may be added beyond 20.
				Assert.Contains("== VideoDetailsPage", host.Do("tap New"));
				host.Do("back");
			}
			finally
			{
				host.Stop();
			}

			// The install date is moved while no host runs, between the two sessions.
			EndTheFirstMonth();
			string oneMore = WriteList("one.wst", "<Video Title=\"One More\" YoutubeKey=\"https://www.youtube.com/watch?v=oNeMoreClip1\"></Video>");
			host = AndroidHost.Start();
			try
			{
				Assert.Contains("trial", host.Screen);
				host.Do("tap Got it");
				Assert.Contains("Your first month is over", host.Do("tap New"));
				// Yes returns to the list with no further alert.
				string list = host.Do("answer Yes");
				Assert.Contains("== VideoListPage", list);
				Assert.DoesNotContain("alert", list);

				host.Do("tap Settings");
				// Buy does not add a clip: the list still has 20 titles.
				Assert.Equal(20, TestDevice.Titles(host.Do("answer Buy")).Count);

				// Both a viewed playlist and a shared link are refused at the limit, and the count
				// stays 20.
				Assert.Contains("Your first month is over", host.Do("intent view " + oneMore));
				host.Do("answer Yes");
				Assert.Contains("Your first month is over", host.Do("intent send https://www.youtube.com/watch?v=sHaReDLink1"));
				Assert.Equal(20, TestDevice.Titles(host.Do("answer Not right now")).Count);
				Assert.Contains("20 videos found", host.Do("menu"));
				Assert.Empty(host.Errors);
			}
			finally
			{
				host.Stop();
			}
		}

		[Fact]
		public void APurchaseRemovesBuyAndTheSplashScreenAndLiftsTheLimit()
		{
			// The purchase must exist before the first start so that Settings already hides Buy.
			InAppBillingService.AddPurchaseForTest(Product, "test-order-1");
			try
			{
				var host = TestDevice.StartPreloaded();
				try
				{
					Assert.DoesNotContain("Buy", host.Do("tap Settings"));
					host.Do("answer Cancel");
					host.Do("intent view " + EightClipsList());
					Assert.Equal(20, TestDevice.Titles(host.Do("answer OK")).Count);
				}
				finally
				{
					host.Stop();
				}

				EndTheFirstMonth();
				host = AndroidHost.Start();
				try
				{
					// The month is over, yet no trial text shows and New still opens a clip beyond
					// 20.
					Assert.DoesNotContain("trial", host.Screen);
					Assert.Contains("== VideoDetailsPage", host.Do("tap New"));
					Assert.Empty(host.Errors);
				}
				finally
				{
					host.Stop();
				}
			}
			finally
			{
				// The account's purchase would outlive this test in the process.
				new InAppBillingHandler().ConsumePurchase(new Purchase { ProductId = Product, OrderId = "test-order-1" });
			}
		}
	}
}
