/*
 * Keeps four incoming strings (a file string, a YouTube link, a video file and a playlist URL) in
 * static fields shared by the whole process, so one caller can store them and another read them
 * later. Each setter overwrites the previous value without checking it. HasIntentBeenReceived
 * reports whether any of the four is set. ResetIntents nulls all four, after which that check
 * returns false until a setter stores a non-null value.
 */
namespace MelroLix
{
    public static class AppIntents
    {
        static string IntentFileString;
        static string IntentYoutubeLink;
        static string IntentVideoFile;
        static string IntentPlaylistURL;

        public static string GetVideoFile()
        {
            return IntentVideoFile;
        }

        public static string GetYoutubeString()
        {
            return IntentYoutubeLink;
        }

        public static string GetFileString()
        {
            return IntentFileString;
        }
        public static string GetPlaylistURL()
        {
            return IntentPlaylistURL;
        }

        public static void SetVideoFile(string videoFile)
        {
            IntentVideoFile = videoFile;
        }

        public static void SetYoutubeString(string youtubeLink)
        {
            IntentYoutubeLink = youtubeLink;
        }

        public static void SetFileString(string fileString)
        {
            IntentFileString = fileString;
        }

        public static void SetPlaylistURL(string playlistURL)
        {
            IntentPlaylistURL = playlistURL;
        }

        public static void ResetIntents()
        {
            IntentFileString = null;
            IntentYoutubeLink = null;
            IntentVideoFile = null;
            IntentPlaylistURL = null;
        }

        public static bool HasIntentBeenReceived()
        {
            // Only null counts as absent, so an empty string in any one field is enough to report
            // an intent as received.
            if (IntentFileString == null && IntentYoutubeLink == null && IntentVideoFile == null && IntentPlaylistURL == null)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
    }
}
