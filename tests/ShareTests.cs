/*
 * Covers sharing, importing, backing up and deleting clip lists through view and send intents.
 * LocalServer serves made-up pages, playlists and a picture at local URLs, and the tests pass
 * those URLs in as if they were links. Playlist is a format string whose {0} slot fills the VidPic
 * attribute. It gets an empty string when no picture is wanted, or the served picture's URL.
 * Temporary files and folders are made under the system temp path and deleted in finally blocks.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Android.Host;
using SkiaSharp;
using Xunit;

namespace WhatNote.Tests
{
	/// <summary>
	/// Sharing, backing up and deleting clip lists, and the intents the list page handles.
	/// </summary>
	public class ShareTests
	{
		/// <summary>
		/// {0} is the only placeholder and the only brace pair in the text, which string.Format
		/// needs here.
		/// </summary>
		const string Playlist = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<PlayList>\n  <MetaData Product=\"WhatNote\" Created=\"01 Jan 2020\" Videos=\"1\" />\n"
			+ "  <Video Title=\"Served Bossa Groove\" DateC=\"02 Apr 2019\" Level=\"2\" Rating=\"5\" YoutubeKey=\"https://www.youtube.com/watch?v=srvBossa001\" VidDuration=\"0\" VidOffset=\"0\" VidEnd=\"0\" Key=\"3\" Mode=\"1\" VidPic=\"{0}\" VidPicOffset=\"0\" Com=\"served\">\n"
			+ "    <Tags>\n      <Name>Bossa</Name>\n    </Tags>\n  </Video>\n</PlayList>\n";

		[Fact]
		public void AnExportedListImportsWithItsTagsOnAnotherDeviceOnce()
		{
			var host = TestDevice.StartPreloaded();
			string attached;
			try
			{
				host.Do("tap Share");
				host.Do("tap Piano Basics Lesson One");
				// Tapping one of the 12 preloaded clips clears its tick, so 11 are shared.
				Assert.Contains("share 11 videos, online videos only", host.Do("tap Send"));
				string sent = host.Do("answer OK");
				Assert.Contains("started: Choose an App", sent);
				Assert.Contains("subject: WhatNote: A friend just sent you video play list", sent);
				// The group takes the rest of the line after "attached: "; Trim drops any trailing
				// carriage return.
				attached = Regex.Match(sent, "attached: (.*)").Groups[1].Value.Trim();
				Assert.EndsWith(Path.Combine("sdcard", "WhatNote", "WhatNoteCurrentPlaylist.wst"), attached);
			}
			finally
			{
				host.Stop();
			}

			// A fresh device folder stands for the second device; the attached file stays under
			// the old folder and can still be read.
			TestDevice.Fresh();
			// The import starts through a view intent given at launch rather than a command after
			// start.
			host = AndroidHost.Start(AndroidHost.DefaultActivity, AndroidHost.ViewIntent(attached));
			try
			{
				Assert.Contains("11 new videos", host.Screen);
				string list = host.Do("answer OK");
				Assert.Contains("Vivaldi Spring Excerpt", list);
				Assert.DoesNotContain("Piano Basics Lesson One", list);
				string filter = host.Do("menu");
				Assert.Contains("11 videos found", filter);
				// Only tags of the shared clips arrive: Piano counts 2, and Scales is absent.
				Assert.Contains("Piano | (2)", filter);
				Assert.DoesNotContain("Scales", filter);
				host.Do("back");
				// Importing the same file again finds 0 new clips, so duplicates are skipped.
				Assert.Contains("0 new videos", host.Do("intent view " + attached));
				Assert.Empty(host.Errors);
			}
			finally
			{
				host.Stop();
			}
		}

		[Fact]
		public void ALinkSharedWhileAClipIsOpenClosesItAndOpensTheNewClip()
		{
			using (var server = new LocalServer())
			{
				// The served page gives the title and publication date in meta tags and the
				// description in a paragraph; the test checks that the title and description reach
				// the details page.
				server.Add("youtube.com/watch?v=bossaNova01", "text/html", "<html><head>\n<meta itemprop=\"name\" content=\"Shared Bossa Nova Groove\">\n"
					+ "<meta itemprop=\"datePublished\" content=\"2019-04-02\">\n</head><body>\n<p id=\"eow-description\">A groove for guitar</p>\n</body></html>");
				var host = TestDevice.StartPreloaded();
				try
				{
					Assert.Contains("First steps on the keys", host.Do("tap Piano Basics Lesson One"));
					// Sharing while a clip is open replaces it with a details page for the new
					// link.
					string details = host.Do("intent send " + server.Url("youtube.com/watch?v=bossaNova01"));
					Assert.Contains("entry: Shared Bossa Nova Groove", details);
					Assert.Contains("A groove for guitar", details);
					string list = host.Do("back");
					Assert.Contains("== VideoListPage", list);
					Assert.Contains("You are about to add a new video", list);
					Assert.Contains("Shared Bossa Nova Groove", host.Do("answer ADD"));

					// A link whose page is gone says so and leaves the new clip open.
					Assert.Contains("== alert: Import video failed ==", host.Do("intent send " + server.Url("youtube.com/watch?v=goneVideo01")));
					Assert.Contains("== VideoDetailsPage ==", host.Do("answer OK"));
					Assert.Empty(host.Errors);
				}
				finally
				{
					host.Stop();
				}
			}
		}

		[Fact]
		public void PlaylistLinksAndFilesImportOrSayWhyNot()
		{
			using (var server = new LocalServer())
			{
				// An empty VidPic means the served clip has no picture.
				server.Add("lists/bossa.wst", "application/xml", string.Format(Playlist, string.Empty));
				// A random name keeps parallel runs apart; the content is plain text, not XML.
				string textFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".wst");
				File.WriteAllText(textFile, "just some text");
				var host = TestDevice.StartPreloaded();
				try
				{
					Assert.Contains("1 new videos", host.Do("intent view " + server.Url("lists/bossa.wst")));
					Assert.Contains("Served Bossa Groove", host.Do("answer OK"));
					// gone.wst is not registered on the server.
					Assert.Contains("Playlist not found", host.Do("intent view " + server.Url("lists/gone.wst")));
					host.Do("answer OK");
					Assert.Contains("Can't import file", host.Do("intent view " + textFile));
					host.Do("answer OK");
					Assert.Empty(host.Errors);
				}
				finally
				{
					host.Stop();
					File.Delete(textFile);
				}
			}
		}

		[Fact]
		public void ASharedVideoFileIsANewClipAndOnlyWebClipsAreShared()
		{
			string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			string video = Path.Combine(folder, "salsa.turn.mp4");
			// Sixteen zero bytes are enough for a file the app treats as a local video.
			File.WriteAllBytes(video, new byte[16]);
			var host = TestDevice.StartPreloaded();
			try
			{
				// The title is the file name without its last extension: salsa.turn.mp4 gives
				// salsa.turn.
				Assert.Contains("entry: salsa.turn", host.Do("intent view " + video));
				Assert.Contains("You are about to add a new video", host.Do("back"));
				// A local clip starts at Level 0 and Rating 0 with today's date in dd MMM yyyy
				// form.
				Assert.Contains("salsa.turn | Level 0 | Rating 0 | created " + DateTime.Now.ToString("dd MMM yyyy"), host.Do("answer ADD"));

				host.Do("tap Share");
				// Select All / None clears every tick here, so Send has nothing to send.
				host.Do("tap Select All / None");
				Assert.Contains("please select at least one video", host.Do("tap Send"));
				host.Do("answer OK");
				host.Do("tap Share");
				// Of the 13 clips, the local file is left out, which leaves 12.
				Assert.Contains("share 12 videos, online videos only", host.Do("tap Send"));
				host.Do("answer CANCEL");

				// The backup holds every clip, also while the list shows only some.
				host.Do("menu");
				// With the filter on, the list shows only the salsa clip, but the backup below
				// still holds 13 clips: 12 preloaded plus salsa.
				host.Do("type 1 salsa");
				Assert.Single(TestDevice.Titles(host.Do("back")));
				host.Do("tap Settings");
				string backup = host.Do("answer Backup");
				Assert.Contains("Backing up your videos", backup);
				Assert.Contains("attached: ", host.Do("answer Yes"));
				string backupXml = File.ReadAllText(Path.Combine(Environment.GetEnvironmentVariable("WHATNOTE_DEVICE"), "sdcard", "WhatNote", "WhatNote_backup.wst"));
				Assert.Equal(13, Regex.Matches(backupXml, "<Video ").Count);
				Assert.Empty(host.Errors);
			}
			finally
			{
				host.Stop();
				Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void DeleteAsksForEachTickedClipRemovesItsPicturesAndStopsOnCancel()
		{
			using (var server = new LocalServer())
			using (var bitmap = new SKBitmap(32, 24))
			{
				// A 32 by 24 orange bitmap is encoded as JPEG at quality 80 and served as the
				// clip's picture.
				bitmap.Erase(SKColors.Orange);
				server.Add("pic.jpg", "image/jpeg", SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Jpeg, 80).ToArray());
				server.Add("pics.wst", "application/xml", string.Format(Playlist, server.Url("pic.jpg")));
				var host = TestDevice.StartPreloaded();
				try
				{
					host.Do("intent view " + server.Url("pics.wst"));
					host.Do("answer OK");
					string pictures = Path.Combine(Environment.GetEnvironmentVariable("WHATNOTE_DEVICE"), "files", "thumbnails");
					// The test expects two files in the thumbnails folder once the picture clip is
					// imported.
					Assert.Equal(2, Directory.GetFiles(pictures).Length);

					host.Do("tap Delete");
					host.Do("tap Select All / None");
					host.Do("tap Served Bossa Groove");
					Assert.Contains("Delete selected Videos?", host.Do("tap 11"));
					Assert.DoesNotContain("Served Bossa Groove", host.Do("answer OK"));
					// Deleting the one clip with a picture leaves the thumbnails folder empty.
					Assert.Empty(Directory.GetFiles(pictures));

					host.Do("tap Delete");
					host.Do("tap Select All / None");
					host.Do("tap Vivaldi Spring Excerpt");
					host.Do("tap Violin Bow Hold");
					host.Do("tap 11");
					host.Do("answer OK");
					// CANCEL on the second prompt stops the deletion, so exactly one of the two
					// ticked clips remains.
					string list = host.Do("answer CANCEL");
					Assert.Single(new[] { "Vivaldi Spring Excerpt", "Violin Bow Hold" }, t => list.Contains(t));
					// 12 preloaded plus 1 imported is 13; minus the two deleted clips, 11 remain.
					Assert.Contains("11 videos found", host.Do("menu"));
					Assert.Empty(host.Errors);
				}
				finally
				{
					host.Stop();
				}
			}
		}
	}
}
