/*
 * Contract for the video editing page that Pages.NewDetails creates for each video. The page loads
 * its content and takes in new video paths, thumbnails and media-picker results. It edits the tag
 * list by index or id, stops playback, closes pop-ups, and reports saving and restoring as
 * asynchronous steps.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelroLix
{
    public interface IVideoDetailsBasePage
    {
        Task InitializeContent();
        void NeedsUpdate(bool update);
        TblVideos GetCurrentVideo();
        Task OnNewVideo(string videoPath, string youtubeThumbnail = "");
        Task OnNewThumbNails(string videoSourcePath, int videoID, byte[] imageData);
        List<TblTags> GetAllTags();
        void ReceivedMediaPickerEvent(string originalVideoPath, string copyVideoPath);
        void StopYoutubePlay();
        bool HasTitleChanged();
        void PreviewImageStatus(bool busy);
        void RemoveTagAt(int index);
        void AddTag(int TagId, string Name);
        void UpdateContent();
        Task CloseAllPopUps();
        Task DoneSaving();
        Task RestoreCurrentVideo();
        List<int> GetAllTagIds();
        void StopVideoPlay();
    }
}
