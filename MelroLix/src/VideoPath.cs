/*
 * Classifies a video path or URL by its source and pulls the key out of YouTube links. GetSourceID
 * does the classification that IsYouTubeSource and IsProtected build on, and IsInternetSource is
 * its first test.
 */
using System;
using System.Text.RegularExpressions;

namespace MelroLix
{
    public static class VideoPath
    {

        public enum SourceID
        {
            FileSystemAndroid=0, AssetiOS=1, YouTube=2, Vimeo=3,
            GoogleDrive=4, DropBox=5, GenericCloud=6, Unknown=7
        }

        public static bool IsYouTubeSource(string videoPath)
        {
            return GetSourceID(videoPath) == VideoPath.SourceID.YouTube;
        }

        public static bool IsInternetSource(string videoPath)
        {
            return videoPath.StartsWith("http",StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// True only for DropBox, YouTube and GoogleDrive sources; Vimeo, generic cloud, local,
        /// null and empty paths give false.
        /// </summary>
        public static bool IsProtected(string videoPath)
        {
            VideoPath.SourceID id=GetSourceID(videoPath);
            return (id == VideoPath.SourceID.DropBox)||
                   (id == VideoPath.SourceID.YouTube)||
                   (id == VideoPath.SourceID.GoogleDrive);
        }
        public static VideoPath.SourceID GetSourceID(string videoPath)
        {

            VideoPath.SourceID video_source_id = VideoPath.SourceID.Unknown;

            // Null and empty paths stop here, before the string calls below.
            if (string.IsNullOrEmpty(videoPath))
            {
                return VideoPath.SourceID.Unknown;
            }

            // Lowering the path first makes every Contains test below case-insensitive.
            videoPath = videoPath.ToLower();

            if (VideoPath.IsInternetSource(videoPath))
            {
                if ((videoPath.Contains("youtube.com") && videoPath.Contains("v=")) || videoPath.Contains("://youtu.be"))
                {
                    video_source_id = VideoPath.SourceID.YouTube;
                }
                else if (videoPath.Contains("drive.google.com"))
                {
                    video_source_id = VideoPath.SourceID.GoogleDrive;
                }
                else if (videoPath.Contains("dropbox.com"))
                {
                    video_source_id = VideoPath.SourceID.DropBox;
                }
                else if (videoPath.Contains("vimeo.com"))
                {
                    video_source_id = VideoPath.SourceID.Vimeo;
                }
                else
                {
                  video_source_id = VideoPath.SourceID.GenericCloud;
                }
            }
            else if (videoPath.Contains("assets-library"))
            {
                // Non-web paths that name assets-library are treated as iOS assets.
                video_source_id = VideoPath.SourceID.AssetiOS;
            }
            else
            {
                // Any other non-http path, including schemes such as ftp, counts as a local file.
                video_source_id = VideoPath.SourceID.FileSystemAndroid;
            }

            return video_source_id;
        }

        public static string GetYouTubeKey(string videoPath)
        {
            try
            {
                // These host tests use the path as given, so they are case-sensitive; only the
                // regexes ignore case.
                if (videoPath.Contains("v=") && videoPath.Contains("youtube"))
                {
                    // Captures exactly YouTube.YouTubeKeySize characters after v=; if fewer
                    // follow, the match fails and the empty string is returned.
                    return Regex.Match(videoPath, @"v=(?<MatchedString>.{" + YouTube.YouTubeKeySize + "})",
                                RegexOptions.IgnoreCase).Groups["MatchedString"].Value;
                }
                else if (videoPath.Contains("youtu.be"))
                {
                    // Same capture, taken after be/, for short youtu.be links.
                    return Regex.Match(videoPath, @"be\/(?<MatchedString>.{" + YouTube.YouTubeKeySize + "})",
                                    RegexOptions.IgnoreCase).Groups["MatchedString"].Value;
                }
                else
                {
                    // A youtube link without v=, such as a channel URL, gets this fixed text
                    // instead of a key.
                    return "unknown youtube link";
                }
            }
            catch (Exception)
            {
                // A null path throws on Contains and lands here, so null is returned unchanged.
                return videoPath;
            }
        }
    }
}
