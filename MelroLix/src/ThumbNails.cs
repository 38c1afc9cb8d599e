using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MelroLix
{
    /// <summary>
    /// The pictures of the clips: a preview for the details page and a small one for the list,
    /// kept as JPEG files in the "thumbnails" folder of the local storage. A clip's files are
    /// named after its video path and its id; id -1 holds the pictures of a clip not saved yet.
    /// A picture is made from a downloaded picture of the clip or from a frame of its video.
    /// </summary>
    public class ThumbNails
    {
        public enum ImageType { Preview, Thumbnail }

        /// <summary>
        /// The embedded blank picture shown for a clip without picture files.
        /// </summary>
        public const string NoVideoResource = "MelroLix.Resources.novideo.png";

        private const string THUMBNAIL_FOLDER = "thumbnails";
        private const int UNSAVED_ID = -1;
        private const int PREVIEW_WIDTH = 480;
        private const int PREVIEW_HEIGHT = 360;
        private const int THUMBNAIL_WIDTH = 160;
        private const int THUMBNAIL_HEIGHT = 120;
        private const int JPG_QUALITY = 80;

        private static string FolderPath
        {
            get { return Path.Combine(PCLStorage.FileSystem.Current.LocalStorage.Path, THUMBNAIL_FOLDER); }
        }

        /// <summary>
        /// The file of one picture of a clip, e.g. ".../thumbnails/3f2a..._12_preview.jpg"; the
        /// video path is hashed, as it may be a link or a path.
        /// </summary>
        private static string GetFilePath(string videoPath, int videoId, ImageType imageType)
        {
            return GetFilePath(videoPath, videoId + "_" + imageType.ToString().ToLowerInvariant());
        }

        private static string GetFilePath(string path, string suffix)
        {
            StringBuilder hash = new StringBuilder();
            using (MD5 md5 = MD5.Create())
            {
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(path ?? string.Empty)))
                {
                    hash.Append(b.ToString("x2"));
                }
            }
            return Path.Combine(FolderPath, hash + "_" + suffix + ".jpg");
        }

        /// <summary>
        /// The file of the clip's picture, or NoVideoResource when there is none. It only looks
        /// at files and returns a finished task, as it is waited for on the main thread. The
        /// preview of the clip being edited shows its pictures not saved yet first.
        /// </summary>
        public Task<string> GetThumbNail(string videoPath, ImageType imageType, int videoId)
        {
            if (!string.IsNullOrEmpty(videoPath))
            {
                string unsavedFile = GetFilePath(videoPath, UNSAVED_ID, imageType);
                if (imageType == ImageType.Preview && File.Exists(unsavedFile))
                {
                    return Task.FromResult(unsavedFile);
                }
                string file = GetFilePath(videoPath, videoId, imageType);
                if (File.Exists(file))
                {
                    return Task.FromResult(file);
                }
            }
            return Task.FromResult(NoVideoResource);
        }

        /// <summary>
        /// Makes the pictures that the stored clips lack, e.g. after a list was imported, and
        /// shows each one in the list when it is made.
        /// </summary>
        public async void ConsolidateVideoThumbnails()
        {
            List<TblVideos> videos = await App.DanceMovesRepo.GetFilteredMovesAsync();
            foreach (TblVideos video in videos)
            {
                await CreateThumbNails(video.YoutubeVideoKey, video.Id, video.ThumbNailOffset, video.ThumbNailVideo, false, true);
            }
        }

        /// <summary>
        /// Copies the pictures of the clip with oldId to the clip with newId, e.g. when a clip is
        /// saved as a new one.
        /// </summary>
        public static void CreateNewSetOfThumbNails(string videoPath, int newId, int oldId)
        {
            CopyThumbNails(videoPath, oldId, newId);
        }

        /// <summary>
        /// The picture source to store with a clip, from its stored source and the picture's
        /// offset in ms: a link to a picture, or an empty source (the pictures are frames of the
        /// clip), stays as it is. A video file as source gives its frame at the offset, kept in the
        /// thumbnails folder, whose file is returned.
        /// </summary>
        public async Task<string> CreateThumbNailAsync(string thumbNailVideo, uint offset)
        {
            if (string.IsNullOrEmpty(thumbNailVideo) || VideoPath.IsInternetSource(thumbNailVideo) || !File.Exists(thumbNailVideo))
            {
                return thumbNailVideo ?? string.Empty;
            }

            byte[] frame = await DependencyService.Get<IImageProcessing>().GetVideoThumbNailFromVideo(thumbNailVideo, offset);
            if (frame == null)
            {
                return thumbNailVideo;
            }

            string fileName = GetFilePath(thumbNailVideo, offset + "_frame");
            Directory.CreateDirectory(FolderPath);
            File.WriteAllBytes(fileName, frame);
            return fileName;
        }

        public void DeleteThumbNailFolder()
        {
            if (Directory.Exists(FolderPath))
            {
                Directory.Delete(FolderPath, true);
            }
        }

        /// <summary>
        /// Makes the clip's pictures from thumbNailSource (a link to a picture, or a picture file)
        /// or, without one, from the frame of the video at picPosition (ms; a YouTube page has no
        /// frames). Without force, pictures already there are kept. With refreshList the clip's
        /// row in the list shows the new picture. A picture that can't be made is left out.
        /// </summary>
        public async Task CreateThumbNails(string videoPath, int videoId, long picPosition, string thumbNailSource, bool force, bool refreshList)
        {
            if (string.IsNullOrEmpty(videoPath))
            {
                return;
            }
            if (!force && File.Exists(GetFilePath(videoPath, videoId, ImageType.Preview)) && File.Exists(GetFilePath(videoPath, videoId, ImageType.Thumbnail)))
            {
                return;
            }

            try
            {
                byte[] image = null;
                if (!string.IsNullOrEmpty(thumbNailSource))
                {
                    if (VideoPath.IsInternetSource(thumbNailSource))
                    {
                        image = await InternetVideo.GetVideoThumbNail(thumbNailSource);
                    }
                    else if (File.Exists(thumbNailSource))
                    {
                        image = File.ReadAllBytes(thumbNailSource);
                    }
                }
                if (image == null && !VideoPath.IsYouTubeSource(videoPath))
                {
                    image = await DependencyService.Get<IImageProcessing>().GetVideoThumbNailFromVideo(videoPath, picPosition);
                }
                if (image == null)
                {
                    return;
                }

                await CreateThumbNailFilesFromImage(videoPath, videoId, image);
            }
            catch (Exception)
            {
                return;
            }

            if (refreshList)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (Pages.List != null && Pages.List.DanceMovesList != null)
                    {
                        Pages.List.RefreshList(videoId);
                    }
                });
            }
        }

        /// <summary>
        /// Saves the picture as the clip's preview and list pictures.
        /// </summary>
        public async Task CreateThumbNailFilesFromImage(string videoPath, int videoId, byte[] image)
        {
            IImageProcessing imageProcessing = DependencyService.Get<IImageProcessing>();
            string previewFile = GetFilePath(videoPath, videoId, ImageType.Preview);
            string thumbnailFile = GetFilePath(videoPath, videoId, ImageType.Thumbnail);

            await Task.Run(() =>
            {
                Directory.CreateDirectory(FolderPath);
                imageProcessing.ResizeAndSaveImage(image, previewFile, PREVIEW_WIDTH, PREVIEW_HEIGHT, JPG_QUALITY);
                imageProcessing.ResizeAndSaveImage(image, thumbnailFile, THUMBNAIL_WIDTH, THUMBNAIL_HEIGHT, JPG_QUALITY);
            });
        }

        public void DeleteThumbNails(string videoPath, int videoId)
        {
            foreach (ImageType imageType in new[] { ImageType.Preview, ImageType.Thumbnail })
            {
                string fileName = GetFilePath(videoPath, videoId, imageType);
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
            }
        }

        /// <summary>
        /// Makes the pictures not saved yet (id -1) the pictures of the clip with videoId.
        /// </summary>
        public void ConvertThumnailsIntoUnique(string videoPath, int videoId)
        {
            if (string.IsNullOrEmpty(videoPath) || videoId == UNSAVED_ID)
            {
                return;
            }
            CopyThumbNails(videoPath, UNSAVED_ID, videoId);
            DeleteThumbNails(videoPath, UNSAVED_ID);
        }

        private static void CopyThumbNails(string videoPath, int fromId, int toId)
        {
            IWhatFile whatFile = DependencyService.Get<IWhatFile>();
            foreach (ImageType imageType in new[] { ImageType.Preview, ImageType.Thumbnail })
            {
                string fromFile = GetFilePath(videoPath, fromId, imageType);
                if (File.Exists(fromFile))
                {
                    whatFile.CopyFile(fromFile, GetFilePath(videoPath, toId, imageType), true);
                }
            }
        }
    }
}
