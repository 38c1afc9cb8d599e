/*
 * Resolves a YouTube video address to a direct stream URL with YoutubeExtractor. It considers only
 * MP4 and WebM streams with known audio and a resolution of at least
 * VideoProperties.LowestVideoQuality. Among those, it prefers the highest resolution not above
 * VideoProperties.VideoQuality and decrypts that URL when required. If none fits that ceiling, it
 * falls back to the lowest qualifying resolution. Exceptions are logged, and the link found so
 * far, possibly null, is returned.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using YoutubeExtractor;
using Java.Util.Regex;

[assembly: Xamarin.Forms.Dependency(typeof(MelroLix.Droid.YouTubeDownloader))]
namespace MelroLix.Droid
{
	public class YouTubeDownloader : IYouTubeDownloader
    {
        public YouTubeDownloader() {}

        public string ConvertYoutubeKeyToRealPath(string youtubePath)
        {
            // A value of 0 means no stream within the quality range has been chosen yet.
            int largestResolution = 0;
            // Set above any expected resolution, so the first qualifying stream becomes the
            // smallest.
            int smallestResolution = 10000;
            VideoInfo smallestVideoInfo = null;
            string youtubeDownloadLink = null;
            try
            {
                IEnumerable<VideoInfo> videoInfos =
                    DownloadUrlResolver.GetDownloadUrls(youtubePath, false);

                foreach (VideoInfo videoInfo in videoInfos)
                {
                    if (videoInfo.VideoType == VideoType.Mp4 || videoInfo.VideoType == VideoType.WebM)
                    {
                        // Tracks the lowest qualifying stream, which is used only as the fallback.
                        if (videoInfo.Resolution < smallestResolution
                                && videoInfo.Resolution >= VideoProperties.LowestVideoQuality
                                 && videoInfo.AudioType != AudioType.Unknown)
                        {
                            smallestVideoInfo = videoInfo;
                            smallestResolution = smallestVideoInfo.Resolution;
                        }
                    }

                    if (videoInfo.VideoType == VideoType.Mp4 || videoInfo.VideoType == VideoType.WebM)
                    {
                        // For example, with VideoQuality 720 and LowestVideoQuality 240, streams
                        // of 360, 720 and 1080 leave 720 chosen: 1080 exceeds the ceiling, and 360
                        // is smaller.
                        if (videoInfo.Resolution <= VideoProperties.VideoQuality
                                && videoInfo.Resolution >= VideoProperties.LowestVideoQuality
                                 && videoInfo.AudioType != AudioType.Unknown && videoInfo.Resolution > largestResolution)
                        {
                            // Only the stream that is currently best is decrypted; a later, larger
                            // match replaces its link.
                            if (videoInfo.RequiresDecryption)
                            {
                                DownloadUrlResolver.DecryptDownloadUrl(videoInfo);
                            }
                            System.Console.WriteLine("YoutubeExtractor video link: {0}", videoInfo.DownloadUrl);

                            youtubeDownloadLink = videoInfo.DownloadUrl;
                            largestResolution = videoInfo.Resolution;
                        }
                    }
                }

                // No stream fits within the quality range, so the smallest qualifying stream above
                // the lower bound is used instead.
                if (largestResolution == 0)
                {
                    if (smallestVideoInfo != null && smallestVideoInfo.RequiresDecryption)
                    {
                        DownloadUrlResolver.DecryptDownloadUrl(smallestVideoInfo);
                    }

                    youtubeDownloadLink = smallestVideoInfo.DownloadUrl;
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Youtube downloader: {0}", ex.Message);
            }
            return youtubeDownloadLink;
        }
    }
}
