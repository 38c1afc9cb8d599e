/*
 * Hosts a Xamarin.Forms app on Android and supplies its platform services: the assembly attributes
 * register the clipboard, timer, image processing and app info classes with DependencyService, and
 * plug in native renderers for a range slider, a video view and a web view. The video renderer
 * takes the element's path, assigns the element's control delegates, and builds a TextureView.
 * Once that view's surface exists it creates a MediaPlayer, resolves the path on a worker thread,
 * then sets the source and prepares on the main thread; OnPrepared sizes the view and tells the
 * element. The video renderer reads the window stored statically by AppContext to toggle
 * keep-screen-on, so an AppContext must be built first. The web view client raises Navigated for
 * pages it finishes and for intercepted requests carrying a "docid=" parameter.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Content;
using Android.Media;
using Android.Graphics;
using Android.Provider;
using Android.Animation;
using Android.Webkit;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using static Android.Graphics.SurfaceTexture;
using System;
using System.IO;
using System.Linq;

using Xamarin.InAppBilling;

using RangeSlider;

using System.Timers;
using System.Collections.Generic;
using System.Text;

using Android.Util;
using System.Threading.Tasks;
using System.Security.Cryptography;

[assembly: Xamarin.Forms.Dependency(typeof(MelroLix.Droid.ClipBoard))]
[assembly: Xamarin.Forms.Dependency(typeof(MelroLix.Droid.Timers))]
[assembly: Xamarin.Forms.Dependency(typeof(MelroLix.Droid.ImageProcessing))]
[assembly: Xamarin.Forms.Dependency(typeof(MelroLix.Droid.AppInfo))]
[assembly: Xamarin.Forms.ExportRenderer(typeof(MelroLix.RangeSlider), typeof(MelroLix.Droid.RangeSliderRenderer))]
[assembly: Xamarin.Forms.ExportRenderer(typeof(MelroLix.WSVideoView), typeof(MelroLix.Droid.WSVideoViewRenderer))]
[assembly: Xamarin.Forms.ExportRenderer(typeof(MelroLix.WebViewYoutubeRenderer), typeof(MelroLix.Droid.WebViewCustomRenderer))]
namespace MelroLix.Droid
{
    /// <summary>
    /// Declaring Orientation and ScreenSize as handled keeps Android from recreating the activity
    /// on rotation; the change is delivered to views instead, which is how the video renderer's
    /// OnConfigurationChanged gets to resize the video.
    /// </summary>
    [Activity(Label = "MelroLix.Droid", MainLauncher = false, ConfigurationChanges = (ConfigChanges.Orientation | ConfigChanges.ScreenSize))]
    public class MainActivity : FormsApplicationActivity
    {
        public MainActivity()
        {
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // Forms must be initialised with this activity before LoadApplication builds any pages
            // or renderers, and base.OnCreate must run before either.
            Xamarin.Forms.Forms.Init(this, bundle);
            LoadApplication(new MelroLix.App());
        }
    }

    /// <summary>
    /// Carries no instance state: the constructor only stores the window in a static field, so the
    /// most recently constructed instance decides which window every reader uses.
    /// </summary>
    public class AppContext
    {
        /// <summary>
        /// Read by the video renderer to add and clear the keep-screen-on flag; it stays null until
        /// an AppContext has been constructed.
        /// </summary>
        public static Android.Views.Window MainActivityWindow;
        public AppContext(Android.Views.Window window)
        {
            MainActivityWindow = window;
        }
    }

    public class ClipBoard : IClipBoard
    {
        public ClipBoard() { }

        public string GetTextFromClipBoard()
        {
            // Uses the Forms global context to reach the system clipboard service.
            ClipboardManager clipboard = (ClipboardManager)Forms.Context.GetSystemService(Context.ClipboardService);

            ClipData clip = clipboard.PrimaryClip;
            // PrimaryClip is null when the clipboard is empty: there is no text then. Only the
            // first item is read.
            if (clip == null)
            {
                return null;
            }
            ClipData.Item item = clip.GetItemAt(0);

            // Text is null when the first item holds a URI or intent instead of text, so callers
            // get null in that case as well as for an empty clipboard.
            return item.Text;
        }
    }

    /// <summary>
    /// Wraps one System.Timers.Timer behind ITimers: InitTimer configures it, StartTimer and
    /// StopTimer toggle it, and each tick runs the stored callback on a thread-pool thread rather
    /// than the UI thread.
    /// </summary>
    public class Timers : ITimers
    {
        private readonly System.Timers.Timer _timer;
        private double _interval;
        /// <summary>
        /// The callback may be null; ElapsedHandler then ignores ticks.
        /// </summary>
        private Action _callBack;

        public Timers()
        {
            _timer = new System.Timers.Timer();
        }

        public void InitTimer(double interval, Action callBack, bool autoReset)
        {
            _timer.Interval = interval;
            _interval = interval;
            // Call InitTimer once per instance: each call adds another subscription, so after a
            // second call every tick runs the callback twice.
            _timer.Elapsed += new ElapsedEventHandler(ElapsedHandler);
            // With autoReset false the timer raises Elapsed once and then reports itself disabled
            // until StartTimer is called again.
            _timer.AutoReset = autoReset;
            _callBack = callBack;
        }

        void ElapsedHandler(object sender, ElapsedEventArgs e)
        {
            if (_callBack != null)
            {
                _callBack();
            }
        }

        public bool IsTimerEnabled()
        {
            return _timer.Enabled;
        }

        public void StartTimer()
        {
            _timer.Start();
        }

        public void StopTimer()
        {
            _timer.Stop();
        }

        /// <summary>
        /// Assigning Interval on a running System.Timers.Timer restarts its countdown from zero, so
        /// this postpones the next tick by a full stored interval without stopping the timer.
        /// </summary>
        public void RestartTimer()
        {
            _timer.Interval = _interval;
        }

    }

    public class ImageProcessing : IImageProcessing
    {
        public ImageProcessing()
        {
        }

        /// <summary>
        /// Decodes the bytes, scales the image so its longer side matches the requested size, and
        /// writes it as JPEG. Example: 4000x3000 with 1024x1024 requested gives 1024x768. Smaller
        /// images are scaled up the same way.
        /// </summary>
        public void ResizeAndSaveImage(byte[] imageData, string destinationFilePath, int requestedWidth, int requestedHeight, int jpgCompressionRate)
        {
            int newWidth = 0;
            int newHeight = 0;

            // DecodeByteArray returns null for bytes it can't decode; the dimension calculation
            // then throws.
            Bitmap bitmap = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length);
            CalculateDimenstions(bitmap, requestedWidth, requestedHeight, ref newWidth, ref newHeight);

            // Passing false for filter picks nearest-pixel sampling rather than bilinear
            // filtering.
            bitmap = Bitmap.CreateScaledBitmap(bitmap, newWidth, newHeight, false);


            // FileMode.Create overwrites an existing file at the destination.
            FileStream fileStream = new FileStream(destinationFilePath, FileMode.Create);

            // The compression rate is the JPEG quality, 0 to 100, where higher keeps more detail.
            bitmap.Compress(Bitmap.CompressFormat.Jpeg, jpgCompressionRate, fileStream);

            fileStream.Flush();
            fileStream.Close();

        }

        /// <summary>
        /// Picks the longer side and fixes it to the requested value, scaling the other side by the
        /// same factor. Portrait example: 3000x4000 with 800 requested height gives factor 5, so
        /// 600x800. A square image takes the width branch.
        /// </summary>
        private void CalculateDimenstions(Bitmap bitmap, float requestedWidth, float requestedHeight, ref int newWidth, ref int newHeight)
        {
            // Calculates the dimensions for requestedHeight resp. requestedWidth
            // Does not always reach the requested dimensions.
            // Also the rquested dimensions are a faulty standard.
            // This can be solved by calculating dimensions through cropping the picture

            float returnHeight = 0;
            float returnWidth = 0;

            if (bitmap.Height > bitmap.Width)
            {
                returnHeight = requestedHeight;
                // Dividing an int by a float gives float division, so the factor keeps its
                // fraction; only the final cast truncates.
                float scalingFactor = bitmap.Height / requestedHeight;
                returnWidth = bitmap.Width / scalingFactor;
            }
            else
            {
                returnWidth = requestedWidth;
                float scalingFactor = bitmap.Width / requestedWidth;
                returnHeight = bitmap.Height / scalingFactor;
            }

            // The casts drop fractions, so a result of 767.9 becomes 767.
            newHeight = (int)returnHeight;
            newWidth = (int)returnWidth;

        }



        /// <summary>
        /// Returns a JPEG of one video frame, or null when the path is empty, contains
        /// "assets-library:", can't be opened, or gives no frame.
        /// </summary>
        public async Task<byte[]> GetVideoThumbNailFromVideo(string filePath, long capturePositionMs)
        {
            // Source: https://developer.android.com/reference/android/media/MediaMetadataRetriever

            if (string.IsNullOrEmpty(filePath) || filePath.Contains("assets-library:"))
            {
                return null;
            }

            var retriever = new MediaMetadataRetriever();

            try
            {
                // Any path containing "http" is opened through the overload taking request
                // headers, here an empty set.
                if (filePath.Contains("http"))
                {
                    retriever.SetDataSource(filePath, new Dictionary<string, string>());
                }
                else
                {
                    retriever.SetDataSource(filePath);
                }
            }

            catch (Exception e)
            {
                Console.WriteLine("GetVideoThumbNailFromVideo failed: {0}", e.Message);
                // The retriever holds native resources, so it is released on this early return as
                // well as after the frame is taken.
                retriever.Release();
                return null;
            }

            // Zero stands for the default of 3000 ms, which the next call passes on as 3,000,000
            // microseconds, since GetFrameAtTime counts in microseconds.
            if (capturePositionMs == 0)
            {
                capturePositionMs = 3000;        // 3sec
            }

            // Run Task of GetFrameAtTime() to avoid breaking GUI Thread
            // GetFrameAtTime() should be avoided on main thread with results higher than 1 sec
            // GetFrameAtTime() is a performance issue. Test with OnePlus 3T has shown 300-600 miliseconds.

            Bitmap retrivedBitmap = await Task.Run(() => retriever.GetFrameAtTime(capturePositionMs * 1000, Option.Closest)); // time in microseconds
            // The retriever is released as soon as the frame is obtained; the returned bitmap is
            // used after this.
            retriever.Release();

            // GetFrameAtTime returns null when no frame can be produced for that position.
            if (retrivedBitmap != null)
            {
                using (var stream = new MemoryStream())
                {
                    retrivedBitmap.Compress(Bitmap.CompressFormat.Jpeg, 100, stream);
                    Console.WriteLine("GetVideoThumbNailFromVideo: Exit with array");
                    return stream.ToArray();
                }
            }
            else
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Shows a native RangeSliderView for a Forms RangeSlider and keeps the two in step both ways:
    /// native events write into the Forms element, and the element's action delegates write back
    /// into the native view.
    /// </summary>
    public class RangeSliderRenderer : ViewRenderer
    {
        RangeSliderView _sliderView;
        RangeSlider _rangeSlider;
        public RangeSliderRenderer() { }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.View> e)
        {
            base.OnElementChanged(e);

            // A null NewElement means the renderer is being detached, so nothing is built.
            if (e.NewElement == null)
                return;


            // Elements of another type are skipped and no native control is set.
            _rangeSlider = e.NewElement as RangeSlider;

            if (_rangeSlider != null)
            {
                // Range and step go into the constructor; both thumbs are then placed at the
                // element's current values.
                _sliderView = new RangeSliderView(Context, _rangeSlider.MinValue, _rangeSlider.MaxValue, _rangeSlider.Step);
                _sliderView.LeftValue = _rangeSlider.LeftValue;
                _sliderView.RightValue = _rangeSlider.RightValue;

                _sliderView.LeftValueChanged += (value) =>
                {
                    // Writing only on a difference keeps a value that arrived from the Forms side
                    // through OnLeftValueChanged from being written back to it again.
                    if (_rangeSlider.LeftValue != _sliderView.LeftValue)
                    {
                        _rangeSlider.LeftValue = _sliderView.LeftValue;
                    }
                };

                _sliderView.RightValueChanged += (value) =>
                {
                    if (_rangeSlider.RightValue != _sliderView.RightValue)
                    {
                        _rangeSlider.RightValue = _sliderView.RightValue;
                    }
                };

                // These delegates let the Forms element move the native thumbs later on.
                _rangeSlider.ActionSetLeftValueSlider = OnLeftValueChanged;
                _rangeSlider.ActionSetRightValueSlider = OnRightValueChanged;

                SetNativeControl(_sliderView);
            }
        }

        public void OnLeftValueChanged(float leftValue)
        {
            _sliderView.LeftValue = leftValue;
        }

        public void OnRightValueChanged(float rightValue)
        {
            _sliderView.RightValue = rightValue;
        }
    }

    /// <summary>
    /// Plays a local or network video in a centered TextureView for a WSVideoView, and exposes
    /// play, pause, stop, step, seek, length and snapshot operations to the element as delegates
    /// bound to one MediaPlayer.
    /// </summary>
    public class WSVideoViewRenderer : ViewRenderer<WSVideoView, Android.Widget.RelativeLayout>, MediaPlayer.IOnPreparedListener, TextureView.ISurfaceTextureListener, MediaPlayer.IOnCompletionListener
    {
        TextureView _videoview;

        WSVideoView _ws;
        /// <summary>
        /// Starts as the element's key and is replaced by the resolved path in StartVideo for
        /// YouTube sources.
        /// </summary>
        string _videoPath;

        /// <summary>
        /// Null until OnSurfaceTextureAvailable runs, so the element's delegates depend on the
        /// surface having appeared.
        /// </summary>
        MediaPlayer _mediaPlayer;

        /// <summary>
        /// Screen size in pixels, captured when the surface appears and zero before then; the
        /// sizing code derives width and height with Max and Min, so the orientation at capture
        /// time doesn't matter.
        /// </summary>
        int _screenHight, _screenWidth;

        public WSVideoViewRenderer()
        {
        }



        protected override void OnElementChanged(ElementChangedEventArgs<WSVideoView> e)
        {
            base.OnElementChanged(e);



            if (e.NewElement == null)
                return;
            _ws = e.NewElement;
            _videoPath = _ws._currentVideo.YoutubeVideoKey;

            // A path that is neither an internet source nor an existing file is reported to the
            // element, and no native control or delegates are set up.
            if (VideoPath.IsInternetSource(_videoPath) == false && System.IO.File.Exists(_videoPath) == false)
            {
                _ws.ErrorOccured("Local video not found. May have been moved or removed. Try importing it again.");
            }
            else
            {
                // Keeps the screen on while the video is shown; pause, stop, step and surface
                // destruction clear the flag, and play adds it again.
                AppContext.MainActivityWindow.AddFlags(Android.Views.WindowManagerFlags.KeepScreenOn);

                _ws.PauseAction = () =>
                {
                    try
                    {
                        AppContext.MainActivityWindow.ClearFlags(WindowManagerFlags.KeepScreenOn);
                        _mediaPlayer.Pause();
                    }
                    catch (Exception exc)
                    {
                        Console.WriteLine("Pause VideoPlayer error: {0}", exc.Message);
                    }
                };

                _ws.MuteVideoAction = (muted) =>
                {
                    MuteVideo(muted);
                };

                // Re-applies the size for the current rotation before starting, in case the device
                // turned while paused.
                _ws.PlayAction = () =>
                {
                    AppContext.MainActivityWindow.AddFlags(Android.Views.WindowManagerFlags.KeepScreenOn);
                    RefreshDeviceOrientation();
                    _mediaPlayer.Start();
                };

                _ws.StopAction = () =>
                {
                    AppContext.MainActivityWindow.ClearFlags(WindowManagerFlags.KeepScreenOn);
                    try
                    {
                        _mediaPlayer.Stop();
                    }
                    catch (Exception exc)
                    {
                        Console.WriteLine("Stop VideoPlayer error: {0}", exc.Message);
                    }
                };

                // Network videos on API 21 and up seek 50 ms ahead and pause; other cases use
                // StartPauseVideo, which plays muted for about 50 ms, so the position moves by
                // roughly what got played.
                _ws.StepForwardAction = () =>
                {
                    AppContext.MainActivityWindow.ClearFlags(WindowManagerFlags.KeepScreenOn);

                    if (_videoPath.Contains("http"))
                    {
                        if ((int)Android.OS.Build.VERSION.SdkInt >= 21)
                        {   // Lollipop (21) or higher
                            _mediaPlayer.SeekTo(_mediaPlayer.CurrentPosition + 50);
                            PauseVideo();
                        }
                        else
                        {
                            StartPauseVideo();
                        }
                    }
                    else
                    {
                        StartPauseVideo();
                    }

                    Console.WriteLine("--- current Postion in StepForward: {0}", _mediaPlayer.CurrentPosition);
                };

                _ws.StepBackwardsAction = () =>
                {
                    AppContext.MainActivityWindow.ClearFlags(WindowManagerFlags.KeepScreenOn);

                    // Network videos on API 21 and up step back 50 ms; all others step back 1000
                    // ms. From 12,000 ms that gives 11,950 or 11,000, and the player is paused
                    // either way.
                    if (_videoPath.Contains("http"))
                    {
                        if ((int)Android.OS.Build.VERSION.SdkInt >= 21)
                        {   // Lollipop (21) or higher
                            _mediaPlayer.SeekTo(_mediaPlayer.CurrentPosition - 50);
                        }
                        else
                        { // Inconsistent use
                            _mediaPlayer.SeekTo(_mediaPlayer.CurrentPosition - 1000);
                        }
                    }
                    else
                    {
                        _mediaPlayer.SeekTo(_mediaPlayer.CurrentPosition - 1000);
                    }

                    PauseVideo();
                    Console.WriteLine("--- current Postion in StepBackwards: {0}", _mediaPlayer.CurrentPosition);
                };

                _ws.GetCurrentVideoPositonFunc = GetCurrentVideoPosition;

                _ws.SetVideoPositionAction = (int p) =>
                {
                    SetVideoPosition(p);
                };

                _ws.GetVideoLengthFunc = GetVideoLength;

                _ws.GetSnapShotFromCurrentVideoPositionFunc = GetSnapShotFromCurrentVideoPosition;

                // give textureview a bit of context 
                _videoview = new TextureView(this.Context);

                // add listener for when surfce texture is ready 
                _videoview.SurfaceTextureListener = this;

                // The RelativeLayout centers the TextureView; SetVideoSize then changes only the
                // TextureView's layout parameters, so black bands appear around it.
                Android.Widget.RelativeLayout relativeLayout = new Android.Widget.RelativeLayout(this.Context);
                relativeLayout.SetHorizontalGravity(GravityFlags.CenterHorizontal);
                relativeLayout.SetVerticalGravity(GravityFlags.CenterVertical);

                relativeLayout.AddView(_videoview);
                SetNativeControl(relativeLayout);
            }
        }

        private void RefreshDeviceOrientation()
        {
            // Reads the rotation of the default display rather than the configuration; 90 and 270
            // degrees count as landscape.
            var windowManager = Android.App.Application.Context.GetSystemService("window").JavaCast<IWindowManager>();
            var rotation = windowManager.DefaultDisplay.Rotation;

            var isLandscape = rotation == SurfaceOrientation.Rotation90 || rotation == SurfaceOrientation.Rotation270;

            try
            {
                if (isLandscape)
                {
                    // BeginInvokeOnMainThread only queues the work, so this try catches failures
                    // of queuing; errors inside SetVideoSize are caught by its own try. Example in
                    // landscape with stored 1080x1920: SetVideoSize(1920, 1080).
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        SetVideoSize(Math.Max(_screenWidth, _screenHight), Math.Min(_screenWidth, _screenHight));
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        SetVideoSize(Math.Min(_screenWidth, _screenHight), Math.Max(_screenWidth, _screenHight));
                    });
                }
            }
            catch (Exception exc)
            {
                Console.WriteLine("OnConfigurationChanged error: {0}", exc.Message);
            }
        }

        public void OnSurfaceTextureAvailable(SurfaceTexture surfaceTexture, int width, int height)
        {
            // Devicewidth and height

            _screenHight = Resources.DisplayMetrics.HeightPixels;
            // Screen size comes from display metrics, not from the width and height of the
            // surface.
            _screenWidth = Resources.DisplayMetrics.WidthPixels;


            // create a new media player 
            _mediaPlayer = new MediaPlayer();

            // setlisteners for when video is loaded (prepared) and when video finishes 
            _mediaPlayer.SetOnPreparedListener(this);
            // Registering both listeners before setting the source ensures OnPrepared and
            // OnCompletion are in place before preparing starts.
            _mediaPlayer.SetOnCompletionListener(this);

            // give the TextureView's surfacetexture to mediaplayer to display in 
            Surface surface = new Surface(surfaceTexture);
            // The player draws into the TextureView through this Surface wrapped around its
            // texture.
            _mediaPlayer.SetSurface(surface);

            // in background, prepare the video for playing 
            // when done
            System.Threading.Thread videoStartThread = new System.Threading.Thread(StartVideo);
            // StartVideo runs on its own thread so resolving a YouTube key stays off the UI
            // thread; it posts the actual loading back to the main thread.
            videoStartThread.Start();
        }

        /// <summary>
        /// Stops and releases the player when the view loses its surface. The field is not cleared,
        /// so delegates invoked afterwards act on a released player; only PauseAction and
        /// StopAction catch what that throws.
        /// </summary>
        public bool OnSurfaceTextureDestroyed(SurfaceTexture surface)
        {
            AppContext.MainActivityWindow.ClearFlags(WindowManagerFlags.KeepScreenOn);

            if (_mediaPlayer != null)
            {
                _mediaPlayer.Stop();
                _mediaPlayer.Release();
            }

            // Returning true has the TextureView release the SurfaceTexture the player drew into.
            return true;
        }

        /// <summary>
        /// Left empty: size changes reach the video through OnConfigurationChanged and the play
        /// action instead.
        /// </summary>
        public void OnSurfaceTextureSizeChanged(SurfaceTexture surface, int width, int height)
        {

        }

        public void OnSurfaceTextureUpdated(SurfaceTexture surface)
        {
        }


        /// <summary>
        /// Reached on rotation because the activity handles orientation and screen size changes
        /// itself. Example in portrait with stored 1920x1080: SetVideoSize(1080, 1920).
        /// </summary>
        protected override void OnConfigurationChanged(global::Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);

            try
            {
                if (newConfig.Orientation == global::Android.Content.Res.Orientation.Landscape)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        SetVideoSize(Math.Max(_screenWidth, _screenHight), Math.Min(_screenWidth, _screenHight));
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        SetVideoSize(Math.Min(_screenWidth, _screenHight), Math.Max(_screenWidth, _screenHight));
                    });
                }
            }
            catch (Exception exc)
            {
                Console.WriteLine("OnConfigurationChanged error: {0}", exc.Message);
            }
        }

        private void StartPauseVideo()
        {
            // Fix due to https://stackoverflow.com/questions/28510120/android-mediaplayer-state-is-made-to-null-accidentally-even-if-it-is-playing
            // Also tested https://developer.android.com/reference/android/media/MediaPlayer.State but results are always "Started" even if the player stopped

            MuteVideo(true);
            // Runs on the calling thread and blocks it for about 60 ms; the sleeps give the player
            // time to render before and after pausing.
            _mediaPlayer.Start();
            System.Threading.Thread.Sleep(50);
            System.Threading.Thread.Yield();
            _mediaPlayer.Pause();
            System.Threading.Thread.Yield();
            System.Threading.Thread.Sleep(10);
            MuteVideo(false);
        }

        private void MuteVideo(bool muted)
        {
            if (muted)
            {
                // Muting and unmuting set only the player's gain; the stream volume stays as it was.
                _mediaPlayer.SetVolume(0, 0);
            }
            else
            {
                // The player's gain scales the stream volume, which muting left alone, so full gain
                // gives back the sound as it was.
                _mediaPlayer.SetVolume(1, 1);
            }
        }
        private void PauseVideo()
        {
            System.Threading.Thread.Yield();
            _mediaPlayer.Pause();
            System.Threading.Thread.Yield();
        }

        /// <summary>
        /// Runs on the worker thread started in OnSurfaceTextureAvailable and ends in one of two
        /// posts to the main thread: loading the source, or reporting an error.
        /// </summary>
        private void StartVideo()
        {
            if (VideoPath.IsYouTubeSource(_videoPath))
            {
                System.Console.WriteLine("Ready to decrypt");

                // A null result marks a failed conversion and is handled by the else branch below.
                _videoPath = DependencyService.Get<IYouTubeDownloader>().ConvertYoutubeKeyToRealPath(_videoPath); // _videoPath is now the real video path here

                System.Console.WriteLine("Real video encrypted");
            }

            if (_videoPath != null)
            {
                // Executing SetDataSource just from main thread without Device.BeginInvokeOnMainThread would cause error on Android 24
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        _mediaPlayer.SetDataSource(Context, Android.Net.Uri.Parse(_videoPath));
                        // Prepare is synchronous; once it completes OnPrepared finishes the setup,
                        // and any failure here only reports an error to the element.
                        _mediaPlayer.Prepare();
                    }
                    catch (Exception exc)
                    {
                        System.Console.WriteLine("Starting Video failed: {0}", exc.Message);
                        _ws.ErrorOccured("Couldn't load video.");
                    }

                });
            }
            else
            {
                System.Console.WriteLine("Failed to convert youtube link. Probably video doesn't exist anymore");
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    _ws.ErrorOccured("Couldn't load video. Probably doesn't exist anymore.");
                });
            }
        }

        // called when media file is ready for playback 
        public void OnPrepared(MediaPlayer mediaPlayer)
        {
            // Seems to be needed with SetDataSource as otherwise video starts playing
            // even though it's not visible yet
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                // Sizes to the stored screen size as captured, without checking rotation, then
                // tells the element the player is ready; playback itself starts only through
                // PlayAction.
                SetVideoSize(_screenWidth, _screenHight);
                _ws.HandleFinishedLoadingPlayer();
            });
        }

        public void OnCompletion(MediaPlayer mediaPlayer)
        {
            // Seeking to the full duration leaves the reported position at the end of the video
            // after playback completes.
            mediaPlayer.SeekTo(mediaPlayer.Duration);
        }

        /// <summary>
        /// Position and length are in milliseconds, the unit SetVideoPosition expects as well.
        /// </summary>
        private int GetCurrentVideoPosition()
        {
            return _mediaPlayer.CurrentPosition;
        }

        private void SetVideoPosition(int position)
        {
            try
            {
                // A seek on a player in the wrong state throws; it is logged and the position
                // stays as it was.
                _mediaPlayer.SeekTo(position);
            }
            catch (Exception exc)
            {
                Console.WriteLine("Video player error: {0}", exc.Message);
            }
            System.Threading.Thread.Yield();
        }

        private int GetVideoLength()
        {
            return _mediaPlayer.Duration;
        }

        /// <summary>
        /// Contains no await, so it runs synchronously. The snapshot is the TextureView's current
        /// image at the view's size, not at the video's own resolution.
        /// </summary>
        private async Task<byte[]> GetSnapShotFromCurrentVideoPosition()
        {
            using (var stream = new MemoryStream())
            {
                _videoview.Bitmap.Compress(Bitmap.CompressFormat.Jpeg, 100, stream);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Fits the video inside the given box without distortion. Video 1920x1080 (ratio 1.78) in
        /// a 1080x1920 box: video is wider, so 1080x607. Video 640x480 (ratio 1.33) in 1920x1080
        /// (ratio 1.78): height 1080, width 1440.
        /// </summary>
        private void SetVideoSize(int currentViewWidth, int currentViewHeight)
        {
            // bascially center the video https://docs.microsoft.com/en-us/xamarin/android/platform/vlc-media-player

            try
            {
                // The float cast forces float division; a VideoHeight of zero then gives infinity
                // or NaN instead of an exception.
                float videoAspectRatio = (float)_mediaPlayer.VideoWidth / _mediaPlayer.VideoHeight;
                float currentViewAspectRatio = (float)currentViewWidth / currentViewHeight;

                var layoutParameters = _videoview.LayoutParameters;
                if (videoAspectRatio > currentViewAspectRatio)
                {
                    layoutParameters.Width = currentViewWidth;
                    layoutParameters.Height = (int)(currentViewWidth / videoAspectRatio);
                }
                else
                {
                    layoutParameters.Height = currentViewHeight;
                    layoutParameters.Width = (int)(videoAspectRatio * currentViewHeight);
                }

                // Assigning the parameters back makes the view lay itself out again at the new
                // size.
                _videoview.LayoutParameters = layoutParameters;
            }
            catch (Exception exc)
            {
                Console.WriteLine("SetVideoSize error: {0}", exc.Message);
            }

        }
    }

    /// <summary>
    /// Collects app and device facts for the shared code, each property reading fresh from the
    /// Forms context on every access.
    /// </summary>
    public class AppInfo : IAppInfo
    {
        #region App info
        public string AppInfoString
        {
            get
            {
                // Produces text of the form "<name>, Version <version> on Android <model> <idiom>,
                // API<level>", with the name and version taken from the shared product context.
                return App.ProductBaseContexInstance.GetProductName() + ", Version " + App.ProductBaseContexInstance.GetProductVersion() + " on Android " + Build.Model + " " + Xamarin.Forms.Device.Idiom + ", API" + (int)Build.VERSION.SdkInt;
            }
        }
        public string DeviceId
        {
            get
            {
                // Returns the platform's Secure ANDROID_ID setting.
                return Android.Provider.Settings.Secure.GetString(Forms.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
            }
        }
        public string PackageName
        {
            get
            {
                return Forms.Context.PackageName;
            }
        }
        public string AppVersionName
        {
            get
            {
                var context = Xamarin.Forms.Forms.Context;
                // Flags 0 request only the basic package info, which is enough for the version
                // name and code.
                return context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
            }
        }
        public int AppVersionCode
        {
            get
            {
                var context = Xamarin.Forms.Forms.Context;
                return context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionCode;
            }
        }
        public double DeviceScreenWidth
        {
            get
            {
                var context = Xamarin.Forms.Forms.Context;
                // Pixels divided by density give density-independent units: 1080 px at density
                // 2.625 is about 411.4.
                return context.Resources.DisplayMetrics.WidthPixels / context.Resources.DisplayMetrics.Density;
            }
        }
        public double DeviceScreenHeight
        {
            get
            {
                var context = Xamarin.Forms.Forms.Context;
                return context.Resources.DisplayMetrics.HeightPixels / context.Resources.DisplayMetrics.Density;
            }
        }
        #endregion
        public AppInfo()
        {

        }
    }

    /// <summary>
    /// Swaps in CustomWebViewClient once a native WebView exists, so navigations are reported
    /// through WebViewYoutubeRenderer.OnNavigated.
    /// </summary>
    public class WebViewCustomRenderer : WebViewRenderer
    {
        public WebViewCustomRenderer()
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                // Setting a client replaces whichever WebViewClient the base renderer installed.
                Control.SetWebViewClient(new CustomWebViewClient(e.NewElement));
            }
        }
    }

    public class CustomWebViewClient : WebViewClient
    {
        private Xamarin.Forms.WebView formsWebView;

        public event EventHandler<Xamarin.Forms.WebNavigatedEventArgs> Navigated;

        /// <summary>
        /// Set once a request carrying "docid=" is seen and never reset, so from then on
        /// OnPageFinished no longer raises Navigated for this client.
        /// </summary>
        private bool _javaMode = false;

        public CustomWebViewClient(Xamarin.Forms.WebView webView)
        {
            formsWebView = webView;
            // Every client subscribes the same static handler, so events arrive there without
            // naming the client that raised them.
            this.Navigated += WebViewYoutubeRenderer.OnNavigated;
        }

        [Obsolete("deprecated")]
        public override WebResourceResponse ShouldInterceptRequest(Android.Webkit.WebView view, string url)
        {
            // A result above zero means the parameter was found; position 0 is not treated as a
            // match.
            int youtubeKeyIndex = url.IndexOf("docid=", StringComparison.CurrentCultureIgnoreCase);

            if (youtubeKeyIndex > 0)
            {
                _javaMode = true;

                // Takes exactly YouTubeKeySize characters after "docid="; fewer remaining
                // characters make Substring throw ArgumentOutOfRangeException.
                string url_converted = "http://youtube.com/watch?v=" + url.Substring(youtubeKeyIndex + "docid=".Length, YouTube.YouTubeKeySize);

                var src = new Xamarin.Forms.UrlWebViewSource() { Url = url_converted };
                var nav = new Xamarin.Forms.WebNavigatedEventArgs(Xamarin.Forms.WebNavigationEvent.NewPage, src, url_converted, Xamarin.Forms.WebNavigationResult.Success);
                // ShouldInterceptRequest is called on a WebView background thread, so the handler
                // runs off the UI thread.
                this.Navigated(formsWebView, nav);
            }

            return base.ShouldInterceptRequest(view, url);
        }

        /// <summary>
        /// The request-object overload is used on newer Android versions; it repeats the same
        /// detection on the request's URL.
        /// </summary>
        public override WebResourceResponse ShouldInterceptRequest(Android.Webkit.WebView view, IWebResourceRequest request)
        {
            string url = request.Url.ToString();

            int youtubeKeyIndex = url.IndexOf("docid=", StringComparison.CurrentCultureIgnoreCase);

            if (youtubeKeyIndex > 0)
            {
                _javaMode = true;

                string url_converted = "http://youtube.com/watch?v=" + url.Substring(youtubeKeyIndex + "docid=".Length, YouTube.YouTubeKeySize);

                var src = new Xamarin.Forms.UrlWebViewSource() { Url = url_converted };
                var nav = new Xamarin.Forms.WebNavigatedEventArgs(Xamarin.Forms.WebNavigationEvent.NewPage, src, url_converted, Xamarin.Forms.WebNavigationResult.Success);
                this.Navigated(formsWebView, nav);
            }

            // Not base: it asks the string overload above, which would raise Navigated again.
            return null;
        }
        /// <summary>
        /// Reports ordinary page loads until a "docid=" request has been seen; the base call runs
        /// in either case.
        /// </summary>
        public override void OnPageFinished(Android.Webkit.WebView view, string url)
        {
            if (!_javaMode)
            {
                var src = new Xamarin.Forms.UrlWebViewSource() { Url = url };
                var nav = new Xamarin.Forms.WebNavigatedEventArgs(Xamarin.Forms.WebNavigationEvent.NewPage, src, url, Xamarin.Forms.WebNavigationResult.Success);
                this.Navigated(formsWebView, nav);

            }
            base.OnPageFinished(view, url);
        }
    }
}
