/*
 * Checks playback of a clip: a local MP4 file playing with its duration, a trim range stored with
 * the clip and reused on the next play, an alert for a file that cannot be played, and which of a
 * watch page's streams is played at a given video quality. Helpers build a minimal MP4 from
 * big-endian boxes so the player reads a known duration and size. A local HTTP server serves the
 * watch page and its two streams.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace WhatNote.Tests
{
	/// <summary>
	/// Playing a clip (VideoPlayerPage through WSVideoViewRenderer and the stand-in
	/// MediaPlayer, which reads only the MP4 header), its trim, and the stream that
	/// YouTubeDownloader picks by the video quality setting.
	/// </summary>
	public class PlayerTests
	{
		/// <summary>
		/// A minimal MP4 file: ftyp and moov with mvhd (duration in ms) and one trak/tkhd (size).
		/// </summary>
		static byte[] Mp4(int durationMs, int width, int height)
		{
			// mvhd in version 0: version and flags, creation and modification times, timescale
			// 1000 so the duration counts milliseconds, then the duration and 80 zero bytes for
			// the remaining fields.
			var mvhd = new MemoryStream();
			Write(mvhd, 0, 0, 0, 1000, (uint)durationMs);
			mvhd.Write(new byte[80], 0, 80);
			var tkhd = new MemoryStream();
			// tkhd in version 0 with flags 3: two times, track id 1, a reserved word and the
			// duration, then 52 zero bytes before the size.
			Write(tkhd, 3, 0, 0, 1, 0, (uint)durationMs);
			tkhd.Write(new byte[52], 0, 52);
			// Width and height are 16.16 fixed-point numbers, hence the shift by 16: 640 is
			// written as 640 << 16.
			Write(tkhd, (uint)width << 16, (uint)height << 16);
			return Box("ftyp", Encoding.ASCII.GetBytes("isom\0\0\0\0isom"))
				.Concat(Box("moov", Box("mvhd", mvhd.ToArray()).Concat(Box("trak", Box("tkhd", tkhd.ToArray()))).ToArray())).ToArray();
		}

		static void Write(Stream stream, params uint[] values)
		{
			foreach (uint value in values)
			{
				// Writes each value as 4 bytes, most significant first, as MP4 fields are
				// big-endian.
				stream.Write(new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value }, 0, 4);
			}
		}

		static byte[] Box(string type, byte[] body)
		{
			var box = new MemoryStream();
			// A box starts with its total size, 8 header bytes plus the body, then its 4-letter
			// type.
			Write(box, (uint)(8 + body.Length));
			box.Write(Encoding.ASCII.GetBytes(type), 0, 4);
			box.Write(body, 0, body.Length);
			return box.ToArray();
		}

		[Fact]
		public void ALocalClipPlaysAndItsTrimIsStoredAndUsedNextTime()
		{
			var host = TestDevice.StartPreloaded();
			try
			{
				string video = Path.Combine(Environment.GetEnvironmentVariable("WHATNOTE_DEVICE"), "sdcard", "DCIM", "rumba.mp4");
				Directory.CreateDirectory(Path.GetDirectoryName(video));
				File.WriteAllBytes(video, Mp4(20000, 640, 360));
				host.Do("tap New");
				host.Do("tap import");
				host.Do("answer Video on Device");
				host.Do("result " + video);

				// Tapping the picture starts playback; the total of 20.0s comes from the 20000 ms
				// written in the file.
				Assert.Matches(@"\[1\] video: playing \d+\.\ds / 20\.0s " + Regex.Escape(video), host.Do("tap 8"));
				string controls = host.Do("tap 1");
				Assert.Contains("box: pause", controls);
				Assert.Contains("\n100%\n", controls);
				Assert.Contains("[13] range left: 0 (0..131072)", host.Do("tap timezoom"));
				// The range runs 0..131072, so 32768 is a quarter: 0.25 × 20 s = 5.0 s.
				Assert.Contains("video: paused 5.0s", host.Do("slide 13 32768"));
				// 98304 is three quarters of 131072, so the right handle sits at 15.0 s and the
				// trim shows On.
				string trimmed = host.Do("slide 14 98304");
				Assert.Contains("video: paused 15.0s", trimmed);
				Assert.Contains("\nOn\n", trimmed);
				Assert.Contains("== VideoDetailsPage ==", host.Do("tap close"));
				host.Do("back");
				host.Do("answer ADD");

				host.Do("tap rumba");
				// Playback of the stored clip starts near the trim start of 5 s, not at zero.
				Assert.Matches(@"video: playing [56]\.\ds / 20\.0s", host.Do("tap 8"));
				Assert.Contains("\nOn\n", host.Do("tap 1"));
				string range = host.Do("tap timezoom");
				// Both handles come back with the values stored when the clip was added.
				Assert.Contains("[13] range left: 32768 (0..131072)", range);
				Assert.Contains("[14] range right: 98304 (0..131072)", range);
				host.Do("tap close");

				// A video that can't be prepared says so and closes the player.
				File.WriteAllBytes(video, new byte[16]);
				// Sixteen zero bytes are no MP4, so playing the clip raises an alert and the
				// player closes.
				Assert.Contains("== alert: Can't play video ==", host.Do("tap 8"));
				Assert.Contains("== VideoDetailsPage ==", host.Do("answer OK"));
				Assert.Empty(host.Errors);
			}
			finally
			{
				host.Stop();
			}
		}

		[Fact]
		public void TheStreamPlayedIsTheLargestNotAboveTheVideoQualityElseTheSmallest()
		{
			using (var server = new LocalServer())
			{
				string link = server.Url("youtube.com/watch?v=abcdefghijk");
				// The page lists two MP4 streams, 720 and 480 high, each with its own URL, type
				// and height.
				server.Add("youtube.com/watch?v=abcdefghijk", "text/html",
					"<html><head>\n<meta itemprop=\"name\" content=\"Salsa Basic Step\">\n" +
					"<meta property=\"og:video:url\" content=\"" + server.Url("v/s720.mp4") + "\">\n" +
					"<meta property=\"og:video:type\" content=\"video/mp4\">\n<meta property=\"og:video:height\" content=\"720\">\n" +
					"<meta property=\"og:video:url\" content=\"" + server.Url("v/s480.mp4") + "\">\n" +
					"<meta property=\"og:video:type\" content=\"video/mp4\">\n<meta property=\"og:video:height\" content=\"480\">\n" +
					"</head><body></body></html>");
				// The two durations differ, so the duration on screen tells which stream plays.
				server.Add("v/s720.mp4", "video/mp4", Mp4(12000, 1280, 720));
				server.Add("v/s480.mp4", "video/mp4", Mp4(11000, 854, 480));

				var host = TestDevice.StartPreloaded();
				try
				{
					host.Do("tap New");
					((Android.Content.ClipboardManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.ClipboardService)).PrimaryClip = null;
					host.Do("tap import");
					Assert.DoesNotContain("== alert", host.Do("answer Clipboard"));
					host.Do("clip " + link);
					host.Do("tap import");
					Assert.Contains("[5] entry: Salsa Basic Step", host.Do("answer Clipboard"));
					// No stream is at or below the default quality (360): the smallest plays.
					Assert.Contains("/ 11.0s " + server.Url("v/s480.mp4"), host.Do("tap 8"));
					host.Do("tap 1");
					Assert.Contains("== VideoDetailsPage ==", host.Do("tap close"));
					host.Do("back");
					host.Do("answer ADD");

					host.Do("tap Settings");
					host.Do("answer Video Quality");
					host.Do("answer 720");
					host.Do("tap Salsa Basic Step");
					// At quality 720 the 720 stream is the largest not above it, and its 12.0s
					// duration shows it plays.
					Assert.Contains("/ 12.0s " + server.Url("v/s720.mp4"), host.Do("tap 8"));
					host.Do("tap 1");
					Assert.Contains("== VideoDetailsPage ==", host.Do("tap close"));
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
