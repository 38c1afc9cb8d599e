/*
 * Platform hook that turns a YouTube key into a playable path.
 */
namespace MelroLix
{
    public interface  IYouTubeDownloader
    {
        string ConvertYoutubeKeyToRealPath(string youtubeKey);
    }
}
