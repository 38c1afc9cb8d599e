/*
 * Checks how a clip gets its video and pictures: importing from a YouTube watch page served by a
 * local HTTP server, picking a file through the device's media picker, and the files kept in the
 * device's thumbnails folder. Helpers build the watch page with a generated JPEG thumbnail, list
 * the thumbnail files by suffix, and run the import flow on the details page. The tests follow
 * those files through adding, discarding, saving as new and removing clips, and assert that each
 * clip keeps its own pair.
 */
using System;
using System.IO;
using System.Linq;
using Android.Host;
using SkiaSharp;
using Xunit;

namespace WhatNote.Tests
{
	/// <summary>
	/// Giving a clip its video (import on the details page) and its thumbnail files
	/// (VideoRecordings, ThumbNails), with the watch page and its thumbnail served locally.
	/// </summary>
	public class MediaTests
	{
		/// <summary>
		/// Returns a running server the caller must dispose, plus the watch link it serves; two
		/// identical 320×180 JPEGs are served so a later page can point to a different picture.
		/// </summary>
		static LocalServer WatchPage(out string link)
		{
			var server = new LocalServer();
			link = server.Url("youtube.com/watch?v=abcdefghijk");
			// The bold tag in the description lets a test check that the stored notes hold the
			// text without markup.
			AddWatchPage(server, "thumb.jpg", "Learn the <b>basic</b> step.");
			using (var bitmap = new SKBitmap(320, 180))
			using (var image = SKImage.FromBitmap(bitmap))
			using (var jpeg = image.Encode(SKEncodedImageFormat.Jpeg, 90))
			{
				server.Add("thumb.jpg", "image/jpeg", jpeg.ToArray());
				server.Add("thumb2.jpg", "image/jpeg", jpeg.ToArray());
			}
			return server;
		}

		static void AddWatchPage(LocalServer server, string thumbnail, string description)
		{
			// Putting the same path again replaces the page, so a test can change the thumbnail of
			// an already imported link.
			server.Add("youtube.com/watch?v=abcdefghijk", "text/html",
				"<html><head>\n<meta itemprop=\"name\" content=\"Salsa Basic Step\">\n" +
				"<meta itemprop=\"datePublished\" content=\"2016-03-05\">\n" +
				"<link itemprop=\"thumbnailUrl\" href=\"" + server.Url(thumbnail) + "\">\n" +
				"</head><body>\n<p id=\"eow-description\">" + description + "</p>\n</body></html>");
		}

		/// <summary>
		/// The thumbnails folder lies under the device folder given by the WHATNOTE_DEVICE
		/// environment variable.
		/// </summary>
		static string Thumbnails => Path.Combine(Environment.GetEnvironmentVariable("WHATNOTE_DEVICE"), "files", "thumbnails");

		static string[] Files(string suffix)
		{
			// Returns the sorted file names ending in the suffix, or an empty array while the
			// folder does not exist yet.
			return Directory.Exists(Thumbnails) ? Directory.GetFiles(Thumbnails, "*" + suffix).Select(Path.GetFileName).OrderBy(f => f).ToArray() : new string[0];
		}

		/// <summary>
		/// Opens the YouTube import, whose web view starts at the YouTube home page, browses to the
		/// link and imports it, returning the resulting screen, which may be an alert.
		/// </summary>
		static string ImportFromYouTube(AndroidHost host, string link)
		{
			host.Do("tap import");
			Assert.Contains("[2] web: https://www.youtube.com", host.Do("answer YouTube"));
			host.Do("open " + link);
			return host.Do("tap import video");
		}

		[Fact]
		public void YouTubeImportFillsTheClipAndShowsItsDownloadedThumbnail()
		{
			using (var server = WatchPage(out string link))
			{
				var host = TestDevice.StartPreloaded();
				try
				{
					host.Do("tap New");
					host.Do("tap import");
					host.Do("answer YouTube");
					// Importing while the web view still shows the home page, with no watch link
					// opened, is refused.
					Assert.Contains("== alert: Couldn't detect link ==", host.Do("tap import video"));
					Assert.Contains("== VideoDetailsPage ==", host.Do("answer OK"));

					host.Do("type 5 My Salsa");
					// A title typed before the import triggers an alert; answering NO keeps the
					// typed title while the notes still come from the page.
					Assert.Contains("== alert: Overwriting Existing Title ==", ImportFromYouTube(host, link));
					string details = host.Do("answer NO");
					Assert.Contains("== VideoDetailsPage ==", details);
					Assert.Contains("[5] entry: My Salsa", details);
					Assert.Contains("[14] editor: Learn the basic step.", details);
					// Before the clip is stored its picture files carry "_-1_" in their names.
					Assert.Contains("_-1_preview.jpg", details.Split('\n').Single(l => l.StartsWith("[8] image: ")));
					using (var preview = SKBitmap.Decode(Path.Combine(Thumbnails, Files("_-1_preview.jpg").Single())))
					using (var small = SKBitmap.Decode(Path.Combine(Thumbnails, Files("_-1_thumbnail.jpg").Single())))
					{
						// From the 320-pixel source a 480-wide preview and a 160-wide thumbnail
						// are made.
						Assert.Equal(480, preview.Width);
						Assert.Equal(160, small.Width);
					}
					// The page's datePublished becomes the clip's creation date.
					Assert.Contains("[2] date: 2016-03-05", host.Do("tap Details"));
					host.Do("back");

					Assert.Contains("== alert: You are about to add a new video ==", host.Do("back"));
					string row = host.Do("answer ADD").Split('\n').Single(l => l.Contains("| My Salsa |"));
					// Once added, no "_-1_" preview remains and the row shows the clip's own
					// thumbnail file.
					Assert.Empty(Files("_-1_preview.jpg"));
					Assert.Contains("(" + Files("_thumbnail.jpg").Single() + ")", row);

					// The same link imported again with only a new picture: a change to be saved.
					AddWatchPage(server, "thumb2.jpg", "Learn the basic step.");
					host.Do("tap My Salsa");
					host.Do("tap import");
					// For a stored clip the web view opens at the clip's own link instead of the
					// YouTube home page.
					Assert.Contains("[2] web: " + link, host.Do("answer YouTube"));
					host.Do("tap import video");
					host.Do("answer NO");
					Assert.Contains("== action sheet: Saving Video ==", host.Do("back"));
					row = host.Do("answer save to current video").Split('\n').Single(l => l.Contains("| My Salsa |"));
					// A single thumbnail file remains, so the new picture replaced the old one
					// instead of adding a second.
					Assert.Contains("(" + Files("_thumbnail.jpg").Single() + ")", row);
					Assert.Empty(host.Errors);
				}
				finally
				{
					host.Stop();
				}
			}
		}

		[Fact]
		public void TheMediaPickersFileBecomesTheClipsVideoAndTitle()
		{
			var host = TestDevice.StartPreloaded();
			try
			{
				string video = Path.Combine(Environment.GetEnvironmentVariable("WHATNOTE_DEVICE"), "sdcard", "DCIM", "salsa.turn.mp4");
				Directory.CreateDirectory(Path.GetDirectoryName(video));
				// Sixteen zero bytes are enough here since only the picked path and name are
				// checked, not the content.
				File.WriteAllBytes(video, new byte[16]);
				host.Do("tap New");
				host.Do("tap import");
				// Choosing the device import waits for the result of a PICK intent; cancelling
				// leaves the page as it was.
				Assert.Contains("== waiting for a result: android.intent.action.PICK", host.Do("answer Video on Device"));
				string cancelled = host.Do("result cancel");
				Assert.Contains("[5] entry: New Video", cancelled);
				Assert.DoesNotContain("== alert", cancelled);

				host.Do("tap import");
				host.Do("answer Video on Device");
				string picked = host.Do("result " + video);
				// The title is the file name without its last extension, so only ".mp4" is dropped
				// from "salsa.turn.mp4".
				Assert.Contains("[5] entry: salsa.turn", picked);
				Assert.Contains("[8] image: image", picked);
				Assert.Contains("[3] editor: " + video, host.Do("tap Details"));
				Assert.Empty(host.Errors);
			}
			finally
			{
				host.Stop();
			}
		}

		[Fact]
		public void DiscardingSavingAsNewAndRemovingKeepEachClipsOwnThumbnailFiles()
		{
			using (var server = WatchPage(out string link))
			{
				var host = TestDevice.StartPreloaded();
				try
				{
					host.Do("tap New");
					ImportFromYouTube(host, link);
					// An import makes two files, the preview and the thumbnail.
					Assert.Equal(2, Files(".jpg").Length);
					host.Do("back");
					host.Do("answer DISCARD");
					// Discarding an unsaved clip deletes its pictures.
					Assert.Empty(Files(".jpg"));

					// Saved with the button, then a later change discarded: the pictures stay.
					host.Do("tap New");
					ImportFromYouTube(host, link);
					host.Do("tap save");
					host.Do("answer ADD");
					host.Do("slide 9 3");
					host.Do("back");
					host.Do("answer discard changes and close");
					// The clip added with the save button keeps its pictures after a later change
					// is discarded.
					string saved = Files("_preview.jpg").Single();
					Assert.Contains("[8] image: " + saved, host.Do("tap Salsa Basic Step"));
					host.Do("type 5 Salsa Copy");
					host.Do("back");
					string list = host.Do("answer save as new video");
					// Saving as new gives the copy its own preview file, different from the
					// original's.
					string copy = Files("_preview.jpg").Single(f => f != saved);
					Assert.Contains("(" + copy.Replace("_preview", "_thumbnail") + ") | Salsa Copy |", list);
					Assert.Contains("(" + saved.Replace("_preview", "_thumbnail") + ") | Salsa Basic Step |", list);

					// The copy's own changes are saved; made like the other clip, it keeps its
					// pictures when the change is discarded.
					host.Do("tap Salsa Copy");
					host.Do("slide 9 2");
					Assert.Contains("== action sheet: Saving Video ==", host.Do("back"));
					host.Do("answer save to current video");
					host.Do("tap Salsa Copy");
					host.Do("pick 7 minor");
					host.Do("back");
					host.Do("answer save to current video");
					host.Do("tap Salsa Copy");
					host.Do("pick 7 any mode");
					// Setting the mode back to any mode makes the copy match the original on link,
					// key and mode, so leaving reports a duplicate.
					Assert.Contains("Already exists in your collection", host.Do("back"));
					host.Do("answer discard video");
					Assert.Contains("[8] image: " + copy, host.Do("tap Salsa Copy"));
					host.Do("tap Remove");
					host.Do("answer yes");
					// Removing the copy deletes only its own two files, leaving the original's
					// preview and thumbnail.
					Assert.Equal(new[] { saved }, Files("_preview.jpg"));
					Assert.Equal(2, Files(".jpg").Length);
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
