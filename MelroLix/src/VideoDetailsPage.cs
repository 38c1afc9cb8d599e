/*
 * Defines video quality constants, YouTube key helpers and WSVideoView, a Xamarin.Forms view that
 * hands playback to Action and Func fields assigned from outside. Its public methods check that
 * the matching delegate is set, report the playing state to the owning VideoPlayerPage and swallow
 * exceptions. Slow motion is simulated by a 50 ms repeating timer that switches between the play
 * and pause delegates in a ratio set by SetSlowDownValue, with sound muted meanwhile. Snapshots
 * come through a delegate and are passed to the shared Pages.Details page.
 */
using System;
using Xamarin.Forms;
using System.Net.Http;
using PCLWebUtility;
using System.Threading.Tasks;
using static MelroLix.Pages;
using PCLStorage;
using Plugin.Connectivity;





namespace MelroLix
{
    public class VideoProperties
    {
        public const int LowestVideoQuality = 240;
        public const int RecommendedVideoQuality = 360;
        public const int HighestVideoQuality = 10000;
        public static int VideoQuality;
    }


    public class YouTube
    {
        public const int YouTubeKeySize = 11;
        public const string YOUTUBEKEY = "YOUR_YOUTUBE_API_KEY";
        public const string YOUTUBELINK = "RDfjXj5EGqI";

        /// <summary>
        /// An 11-character string is treated as a bare video key and becomes a short youtu.be URL
        /// with the key as its path. Null, empty strings and strings of any other length come back
        /// unchanged.
        /// </summary>
        public static string ConvertLegacyYouTubeLink(string youtubePath)
        {
            if (!string.IsNullOrEmpty(youtubePath))
            {
                if (youtubePath.Length == YouTubeKeySize)
                {
                    youtubePath = $"https://youtu.be/{youtubePath}";
                }
            }
            return youtubePath;
        }

        /// <summary>
        /// Unlike ConvertLegacyYouTubeLink, this method reads Length directly, so a null argument
        /// throws.
        /// </summary>
        public static bool IsLegacy(string youtubePath)
        {
            return (youtubePath.Length == YouTubeKeySize);
        }
    }

    public class WSVideoView : View
    {
        /// <summary>
        /// These are public fields set from outside the class. Each wrapper method below checks its
        /// delegate for null before calling it.
        /// </summary>
        public Action PlayAction;
        public Action PauseAction;
        public Action StepForwardAction;
        public Action StepBackwardsAction;
        public Action StopAction;
        public Action<bool> MuteVideoAction;

        public Action<int> SetVideoPositionAction;
        public Func<int> GetCurrentVideoPositonFunc;
        public Func<int> GetVideoLengthFunc;
        public Func<Task<byte[]>> GetSnapShotFromCurrentVideoPositionFunc;
        public Action HandleFinishedLoadingPlayerAction;

        private ITimers _slowDownTimer = null;
        private const int VideoSlowMotionResolution = 50;
        /// <summary>
        /// A value of 0 means normal speed. Positive and negative values select the two tick
        /// patterns in SlowDownTimer.
        /// </summary>
        private int _videoSlowDownValue = 0;
        /// <summary>
        /// This counter only ever increments, so the pattern's phase carries over from one
        /// slow-down setting to the next.
        /// </summary>
        private int _videoSlowDownTicker = 0;
        public TblVideos _currentVideo;
        VideoPlayerPage _videoPlayerPage;

        public WSVideoView(TblVideos currentVideo, VideoPlayerPage videoPlayerPage)
        {
            _currentVideo = currentVideo;
            // NewInstance gives each view its own timer rather than a shared one.
            _slowDownTimer = DependencyService.Get<ITimers>(DependencyFetchTarget.NewInstance);
            // The timer is only configured here. SetSlowDownValue or Play starts it.
            _slowDownTimer.InitTimer(VideoSlowMotionResolution, () => SlowDownTimer(), true);
            _videoPlayerPage = videoPlayerPage;
        }

        public void ErrorOccured(string error)
        {
            _videoPlayerPage.ErrorOccured(error);
        }

        /// <summary>
        /// A value of 0 stops the timer, unmutes and resumes normal playback. Any other value mutes
        /// the video and starts the timer without calling Play. Exceptions from these calls are
        /// ignored.
        /// </summary>
        public void SetSlowDownValue(int slowDownValue)
        {
            _videoSlowDownValue = slowDownValue;
            try
            {
                if (_videoSlowDownValue == 0)
                {
                    _slowDownTimer.StopTimer();
                    MuteVideo(false);
                    Play();
                }
                else
                {
                    MuteVideo(true);
                    _slowDownTimer.StartTimer();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Each tick is marshaled to the main thread and does nothing unless both delegates are
        /// set. For a value n above 0, the video pauses on ticks not divisible by n and plays on
        /// the rest; with n=4 it plays only on ticks 4, 8 and 12. For a value -n, the pattern is
        /// reversed; with -4 it pauses only on ticks 4, 8 and 12. A value of 1 or -1 gives a
        /// remainder of 0 on every tick, so it always plays or always pauses.
        /// </summary>
        void SlowDownTimer()
        {
            if ((PlayAction != null) && (PauseAction != null))
            {
                Device.BeginInvokeOnMainThread(() =>
               {
                   _videoSlowDownTicker++;
                   try
                   {
                       if (_videoSlowDownValue > 0)
                       {
                           if (_videoSlowDownTicker % _videoSlowDownValue > 0)
                           {
                               PauseAction?.Invoke();
                           }
                           else
                           {
                               PlayAction?.Invoke();
                           }
                       }
                       else if (_videoSlowDownValue < 0)
                       {
                           var absSlowDownValue = Math.Abs(_videoSlowDownValue);
                           if (_videoSlowDownTicker % absSlowDownValue > 0)
                           {
                               PlayAction?.Invoke();
                           }
                           else
                           {
                               PauseAction?.Invoke();
                           }
                       }
                   }
                   catch (Exception)
                   {
                   }
               });
            }
        }
        /// <summary>
        /// A later call replaces the earlier handler, and only the latest one is invoked.
        /// </summary>
        public void SetLoadingFinishedHandler(Action handler)
        {
            HandleFinishedLoadingPlayerAction = handler;
        }

        public void HandleFinishedLoadingPlayer()
        {
            HandleFinishedLoadingPlayerAction?.Invoke();
        }

        /// <summary>
        /// The timer is stopped first so it no longer switches between play and pause after this
        /// explicit pause.
        /// </summary>
        public void Pause()
        {
            if (PauseAction != null)
            {
                try
                {
                    _slowDownTimer.StopTimer();
                    _videoPlayerPage.PlayingStatusChanged(false);
                    PauseAction();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// If a slow-down value is still set, the timer is restarted so playback resumes in slow
        /// motion. When SetSlowDownValue(0) calls this method, the value is already 0, so the timer
        /// stays off.
        /// </summary>
        public void Play()
        {
            if (PlayAction != null)
            {
                try
                {
                    _videoPlayerPage.PlayingStatusChanged(true);
                    if (_videoSlowDownValue != 0)
                    {
                        _slowDownTimer.StartTimer();
                    }
                    PlayAction();
                }
                catch (Exception)
                {
                }
            }
        }

        public void Stop()
        {
            if (StopAction != null)
            {
                try
                {
                    _videoPlayerPage.PlayingStatusChanged(false);
                    // Unlike Pause, this method checks the timer for null before stopping it.
                    if (_slowDownTimer != null)
                    {
                        _slowDownTimer.StopTimer();
                    }
                    StopAction();
                }
                catch (Exception)
                {
                }
            }
        }

        public void StepForward()
        {
            if (StepForwardAction != null)
            {
                try
                {
                    // Stepping reports the video as not playing, and StepBackwards does the same.
                    _videoPlayerPage.PlayingStatusChanged(false);
                    StepForwardAction();
                }
                catch (Exception)
                {
                }
            }
        }

        public void StepBackwards()
        {
            if (StepBackwardsAction != null)
            {
                try
                {
                    _videoPlayerPage.PlayingStatusChanged(false);
                    StepBackwardsAction();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Returns 0 when no delegate is set, which looks the same as a real position of zero.
        /// </summary>
        public int GetCurrentVideoPosition()
        {
            if (GetCurrentVideoPositonFunc != null)
            {
                return GetCurrentVideoPositonFunc();
            }
            return 0;
        }

        public void SetVideoPosition(int position)
        {
            if (SetVideoPositionAction != null)
            {
                SetVideoPositionAction(position);
            }
        }

        public void MuteVideo(bool muted)
        {
            if (MuteVideoAction != null)
            {
                MuteVideoAction(muted);
            }
        }

        public int GetVideoLength()
        {
            if (GetVideoLengthFunc != null)
            {
                return GetVideoLengthFunc();
            }
            return 0;
        }
      
     
        /// <summary>
        /// While a capture is in progress, the preview image is flagged busy on Pages.Details,
        /// which is checked for null each time. When a snapshot comes back, the current position is
        /// stored as ThumbNailOffset and the bytes go to OnNewThumbNails with the video's key and
        /// id. Returns true only when a snapshot was received, and clears the busy flag after the
        /// attempt completes.
        /// </summary>
        public async Task<bool> TakeSnapShotFromCurrentPosition()
        {
            var didTakeSnapShot = false;
            if (GetSnapShotFromCurrentVideoPositionFunc != null)
            {
                if (Pages.Details != null)
                {
                    Pages.Details.PreviewImageStatus(true);
                }
                byte[] newSnapShot = await GetSnapShotFromCurrentVideoPositionFunc();

                if (newSnapShot != null)
                {
                    var position = GetCurrentVideoPosition();
                    // The position is 0 when no position delegate is set, so the offset becomes 0.
                    _currentVideo.ThumbNailOffset = (uint)position;
                    if (Pages.Details != null)
                    {
                        Pages.Details.PreviewImageStatus(true);
                        await Pages.Details.OnNewThumbNails(_currentVideo.YoutubeVideoKey, _currentVideo.Id,newSnapShot);
                    }
                    didTakeSnapShot = true;
                }
                if (Pages.Details != null)
                {
                    Pages.Details.PreviewImageStatus(false);
                }

            }
            return didTakeSnapShot;
        }


    }
}
