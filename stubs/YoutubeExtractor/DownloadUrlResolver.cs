// Stand-in for YoutubeExtractor: GetDownloadUrls fetches the watch page over HTTP and reads its
// Open Graph video tags: og:video:url (the download URL), og:video:type (the container) and
// og:video:height (the resolution). The audio type follows the container.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;

namespace YoutubeExtractor
{
	public enum VideoType
	{
		Mp4,
		WebM,
		Unknown
	}

	public enum AudioType
	{
		Aac,
		Vorbis,
		Unknown
	}

	public class VideoInfo
	{
		public string DownloadUrl { get; internal set; }
		public VideoType VideoType { get; internal set; } = VideoType.Unknown;
		public AudioType AudioType { get; internal set; } = AudioType.Unknown;
		public int Resolution { get; internal set; }
		public bool RequiresDecryption { get; internal set; }
	}

	public static class DownloadUrlResolver
	{
		/// <summary>
		/// decryptSignature is ignored and RequiresDecryption is never set, so no entry needs
		/// decrypting; YoutubeExtractor decrypts signed URLs when the flag is true.
		/// </summary>
		public static IEnumerable<VideoInfo> GetDownloadUrls(string videoUrl, bool decryptSignature)
		{
			string page;
			using (var client = new HttpClient())
			{
				page = client.GetStringAsync(videoUrl).GetAwaiter().GetResult();
			}
			var videos = new List<VideoInfo>();
			VideoInfo video = null;
			foreach (Match meta in Regex.Matches(page, @"<meta\b[^>]*>", RegexOptions.IgnoreCase))
			{
				string property = Attribute(meta.Value, "property");
				string content = Attribute(meta.Value, "content");
				if (property == null || content == null)
				{
					continue;
				}
				switch (property.ToLowerInvariant())
				{
					case "og:video:url":
						video = new VideoInfo { DownloadUrl = content };
						videos.Add(video);
						break;
					case "og:video:type":
						if (video != null)
						{
							video.VideoType = content.EndsWith("/mp4", StringComparison.OrdinalIgnoreCase) ? VideoType.Mp4
								: content.EndsWith("/webm", StringComparison.OrdinalIgnoreCase) ? VideoType.WebM : VideoType.Unknown;
							video.AudioType = video.VideoType == VideoType.Mp4 ? AudioType.Aac
								: video.VideoType == VideoType.WebM ? AudioType.Vorbis : AudioType.Unknown;
						}
						break;
					case "og:video:height":
						if (video != null && int.TryParse(content, out int height))
						{
							video.Resolution = height;
						}
						break;
				}
			}
			// A page without these tags gives an empty list here, where YoutubeExtractor throws a
			// parse exception.
			return videos;
		}

		/// <summary>
		/// The URLs read from the page are plain: there is nothing to decrypt.
		/// </summary>
		public static void DecryptDownloadUrl(VideoInfo videoInfo)
		{
		}

		static string Attribute(string tag, string name)
		{
			var match = Regex.Match(tag, @"\b" + name + @"\s*=\s*(""(?<v>[^""]*)""|'(?<v>[^']*)')", RegexOptions.IgnoreCase);
			return match.Success ? WebUtility.HtmlDecode(match.Groups["v"].Value) : null;
		}
	}
}
