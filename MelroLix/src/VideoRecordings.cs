/*
 * Tracks changes to the video key and thumbnail of one TblVideos record so they can be kept or
 * rolled back. The constructor snapshots the record's original key and thumbnail source.
 * AddVideoRecording and AddNewThumbNails create thumbnails through ThumbNails, write the new
 * values into the record and set NeedsUpdate. Thumbnails of an abandoned choice are deleted along
 * the way. RestoreCurrentVideo puts the originals back, and Done deletes the original's thumbnails
 * if the key changed and calls ConvertThumnailsIntoUnique on the current key. Both clear
 * _originalVideo, so after either one, later calls to either do nothing.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using PCLStorage;
using Xamarin.Forms.Xaml;
using HtmlAgilityPack;
using static MelroLix.ThumbNails;

namespace MelroLix
{
    public class VideoRecordings
    {
        /// <summary>
        /// The _original fields are the snapshot taken at construction; the _lastHeld fields hold
        /// the latest choice passed to AddVideoRecording and stay null until its first call.
        /// </summary>
        private string _originalVideo = null;
        private string _originalThumbNailPath = null;
        private string _lastHeldVideo = null;
        private string _lastHeldThumbNailPath = null;
        ThumbNails thumbnails;

        readonly TblVideos _currentVideo;

        public VideoRecordings(ContentPage callerPage, TblVideos currentVideo)
        {
            if (currentVideo != null)
            {
                _currentVideo = currentVideo;
                _originalVideo = _currentVideo.YoutubeVideoKey;
                _lastHeldVideo = null;
                _lastHeldThumbNailPath = null;
                _originalThumbNailPath = _currentVideo.ThumbNailVideo;
            }

            thumbnails = new ThumbNails();
        }

        public async Task AddVideoRecording(string filePath, int videoID, long picPosition = 0, string thumbNailSource = "", bool force=true)
        {
            if (!string.IsNullOrEmpty(filePath))
            {
                // On the first call the new choice is compared with the original snapshot; later
                // calls compare it with the last held choice.
                if (_lastHeldVideo==null)
                { 
                    // Example: with original key "a" and thumbnail "t1", calling with "a","t2"
                    // deletes a's old thumbnails before making new ones. Calling with "a","t1"
                    // creates nothing but still records the choice below.
                    if (_originalVideo != filePath || (_originalVideo == filePath && _originalThumbNailPath != thumbNailSource))
                    {
                        // lets remove the original thumbnail if we have picked another one
                        if (_originalVideo == filePath && _originalThumbNailPath != thumbNailSource)
                        {
                            // lets remove those thumbnails
                            await RemoveVideoLeftOvers(_originalVideo, _currentVideo.Id, true);
                        }
                        // A different video or a new thumbnail on the same video marks the record
                        // as changed.
                        _currentVideo.NeedsUpdate = true;

                        // Download a new thumbnails
                        await thumbnails.CreateThumbNails(filePath, videoID, picPosition, thumbNailSource, force, false);
                    }
                }
                else
                { 
                    // New thumbnails are made when the thumbnail source changed, or when the file
                    // differs from both the held one and the original. Switching back to the
                    // original file with the same source creates nothing.
                    if (thumbNailSource != _lastHeldThumbNailPath || (_lastHeldVideo != filePath && filePath != _originalVideo))
                    { 
                        await thumbnails.CreateThumbNails(filePath, videoID, picPosition, thumbNailSource, force, false);

                        _currentVideo.NeedsUpdate = true;

                        // The previous choice's thumbnails are deleted only when it is not the
                        // original, so the original's files survive for RestoreCurrentVideo.
                        if (_lastHeldVideo != filePath && _lastHeldVideo != _originalVideo)
                        {
                            await RemoveVideoLeftOvers(_lastHeldVideo, _currentVideo.Id, true);
                        }
                    }
                }

                // The held values and the record are updated on every call with a non-empty path,
                // even when no thumbnail work was needed.
                _lastHeldVideo = filePath;
                _lastHeldThumbNailPath = thumbNailSource;

                _currentVideo.YoutubeVideoKey = filePath;
                _currentVideo.ThumbNailVideo = thumbNailSource;
            }
        }

        /// <summary>
        /// Being async void, it returns to the caller at the first await and cannot be awaited. The
        /// record fields change only after the image files are written, under id -1.
        /// </summary>
        public async void AddNewThumbNails(string videoSourcePath, int videoID, byte[] imageData)
        {
            await thumbnails.CreateThumbNailFilesFromImage(videoSourcePath, -1, imageData);

            // An empty source equals AddVideoRecording's default thumbNailSource, so a later call
            // using that default does not count as a thumbnail change.
            _lastHeldThumbNailPath = string.Empty;
            _currentVideo.ThumbNailVideo = string.Empty;
            _currentVideo.NeedsUpdate = true;
        }

        public async Task RestoreCurrentVideo()
        {
            if (_originalVideo != null)
            {
                if (_currentVideo.YoutubeVideoKey != _originalVideo)
                {
                    // If the key changed, thumbnails under the record's id for the replaced key
                    // are removed. The -1 thumbnails that AddNewThumbNails creates for the current
                    // key are removed in every case.
                    await RemoveVideoLeftOvers(_currentVideo.YoutubeVideoKey, _currentVideo.Id);
                }

                thumbnails.DeleteThumbNails(_currentVideo.YoutubeVideoKey, -1);

                _currentVideo.YoutubeVideoKey = _originalVideo;
                _currentVideo.ThumbNailVideo = _originalThumbNailPath;
                _currentVideo.NeedsUpdate = false;

                // Clearing the snapshot makes later RestoreCurrentVideo and Done calls do nothing.
                _originalVideo = null;
            }
        }

        /// <summary>
        /// Only thumbnails are deleted, and a null or empty path does nothing. There is no await,
        /// so the task completes synchronously.
        /// </summary>
        public async Task RemoveVideoLeftOvers(string videoPath, int videoID, bool forcedRemove = false)
        {
            if (!string.IsNullOrEmpty(videoPath))
            {
                // Lets only delete the thumbs.
                thumbnails.DeleteThumbNails(videoPath, videoID);
            }
        }

        public async Task Done()
        {
            if (_originalVideo != null)
            {
                if (_currentVideo.YoutubeVideoKey != _originalVideo)
                {
                    await RemoveVideoLeftOvers(_originalVideo, _currentVideo.Id);
                }
                // This runs whether or not the key changed, turning the current key's thumbnails
                // into the record's own.
                thumbnails.ConvertThumnailsIntoUnique(_currentVideo.YoutubeVideoKey, _currentVideo.Id);

                _originalVideo = null;
            }
        }
    }
}
