/*
 * Plays one TblVideos entry full-screen through a WSVideoView and lays auto-hiding controls over
 * it: two side columns of icons with tap boxes, a bottom position slider, and a range slider that
 * narrows playback to a stored start and end. The player view calls back into the page through
 * HandleFinishedLoadingPlayer, PlayingStatusChanged and ErrorOccured. The first successful load
 * creates two timers: one polls the play position every second, and one hides the controls unless
 * an interaction restarts it. Every position passes through a fixed scale of SliderMax units,
 * which SliderRatio turns into milliseconds and SliderRangeRatio stretches across only the
 * selected range. Range edits are written back to the video's VideoStart and VideoEnd, and
 * StopVideo or OnDisappearing stop playback and the position timer.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Plugin.Settings;
using PCLStorage;
using Plugin.Settings.Abstractions;

namespace MelroLix
{
	/// <summary>
	/// The public methods are meant for the platform player and for the tabbed page, while the
	/// private handlers are wired to tap recognizers, buttons and sliders in the constructor.
	/// </summary>
	public class VideoPlayerPage : ContentPage
	{


		/// <summary>
		/// Interval given to the controller timer, whose callback hides the overlay; each user
		/// action calls RestartTimer so the countdown begins again.
		/// </summary>
		static readonly int VideoControllerTimeout = 6000; //milliseconds 
		/// <summary>
		/// Interval given to the position timer, whose callback moves the position slider and
		/// enforces the end of the selected range.
		/// </summary>
		static readonly int CheckVideoPlayPostionInterval = 1000; //milliseconds 

		/// <summary>
		/// Edge length of every icon; icons are centred in a column by subtracting half of this
		/// from the column's middle.
		/// </summary>
		static readonly int ControllerButtonSize = 30;
		/// <summary>
		/// Height of the tap box centred on each icon; neighbouring icons in a column are mostly
		/// placed this far apart, so their boxes stack edge to edge.
		/// </summary>
		static readonly int GestureBoxHight = 50;
		/// <summary>
		/// Width of both side columns and of every tap box in them.
		/// </summary>
		static readonly int ControllerBoxWidth = 60;
		/// <summary>
		/// Height given to both the range slider and the position slider.
		/// </summary>
		static readonly int SliderHightSize = 30;

		//'just a steady value to do calculation on. Getting smaller value will lead to less frames but faster speed 
		static readonly int SliderMax = 131072;

		/// <summary>
		/// Multiplying any slider value by this gives milliseconds, and dividing a millisecond
		/// value by it gives slider units.
		/// </summary>
		float SliderRatio; 	//	right = 20 sec, duration 20 sec  ratio = duration/SliderMax
		                   	// SliderMax = slider.Maximum = 131072;
		                   	// duration = video lenght in milliseconds
		float SliderRangeRatio; //right - left bar

		/// <summary>
		/// Toggled by OnRepeat and read when playback reaches the range end: on means seek back to
		/// the range start and play, off means pause.
		/// </summary>
		bool _isRepeatOn;
		/// <summary>
		/// Set only by PlayingStatusChanged, so it follows the player's own reports; OnPlayVideo
		/// uses it to choose between pause and play.
		/// </summary>
		bool _isVideoPlaying;

		//container of video player. Applicable for only WSVideoView class.
		WSVideoView _wsVideoView;

		/// <summary>
		/// Each control is an Image plus a faint BoxView laid over it. The box carries the tap
		/// recognizer and is shown and hidden together with its image, so the tap area is a full
		/// column-wide strip rather than just the icon.
		/// </summary>
		Image _snapshotImage;
		BoxView _snapshotBox;

		Image _timezoomImage;
		BoxView _timezoomBox;

		Image _stepForwardImage;
		BoxView _stepForwardBox;

		Image _stepBackwardsImage;
		BoxView _stepBackwardsBox;

		Image _stopVideoImage;
		BoxView _stopVideoBox;

		Image _rewindImage;
		BoxView _rewindBox;

		Image _playVideoImage;
		BoxView _playVideoBox;

		Image _videoSpeedImage;
		BoxView _videoSpeedBox;

		Image _repeatVideoImage;
		BoxView _repeatVideoBox;
		/// <summary>
		/// Set the range start or end to the current play position; the time labels under them do
		/// the same when tapped.
		/// </summary>
		Button _TZStart; // time zoom start
		Button _TZEnd; // end

		/// <summary>
		/// Shows "On" under the time zoom icon while the range is narrower than the whole video, as
		/// decided by UpdateTimeZoomStatus.
		/// </summary>
		Label _TZLabel;
		/// <summary>
		/// Shows "On" under the repeat icon while repeat is on.
		/// </summary>
		Label _repeatLabel;
		/// <summary>
		/// Current play time under the play icon, refreshed by the position timer and by seeks.
		/// </summary>
		Label _videoPositionLabel;

		/// <summary>
		/// Range end time; the padded ContentView around it is what gets shown, hidden and tapped.
		/// </summary>
		Label _videoLengthLabel;
		ContentView _videoLengthContent;

		/// <summary>
		/// Range start time; the padded ContentView around it is what gets shown, hidden and
		/// tapped.
		/// </summary>
		Label _videoStartLabel;
		ContentView _videoStartContent;

		Label _videoSpeedLabel;
		/// <summary>
		/// Dark backgrounds of the right and left columns; a tap on them reshows the controls and
		/// does not reach the video view beneath.
		/// </summary>
		BoxView _controlBox;
		BoxView _controlBoxTZ;

		/// <summary>
		/// Selects the start and end of playback in slider units on the same 0..SliderMax scale as
		/// the position slider.
		/// </summary>
		readonly RangeSlider _rangeSlider;
		/// <summary>
		/// Its full width always covers only the range slider's selection, scaled by
		/// SliderRangeRatio.
		/// </summary>
		readonly Slider _positionSlider;

		/// <summary>
		/// The indicator and label stay visible until the player reports it has loaded.
		/// </summary>
		ActivityIndicator _busyIndicator;
		Label _loadingLabel;
		/// <summary>
		/// Created on the first successful load; its callback CheckForVideoPosition runs on each
		/// tick.
		/// </summary>
		ITimers _playPositionTimer;
		/// <summary>
		/// Created on the first successful load and null both before that and after StopVideo,
		/// which is why HideControls and several handlers check it.
		/// </summary>
		ITimers _controllerTimer;
		TblVideos _currentVideo;

		/// <summary>
		/// Stays false until the player reports a non-zero length; ShowControls does nothing until
		/// then.
		/// </summary>
		bool _hasFinishedLoadingPlayer;
		/// <summary>
		/// Last position slider value acted on. Repeat events that round to the same integer are
		/// ignored, and the value is used to restore the position when the player reloads.
		/// </summary>
		int _oldPositionValue;
		/// <summary>
		/// Last range slider edges acted on, compared after rounding so that a PropertyChanged for
		/// any other property does not seek or persist anything.
		/// </summary>
		int _oldLeftValue;
		int _oldRightValue;

		/// <summary>
		/// Set the first time the controls are shown; until then range slider events are not
		/// persisted and the end label is filled when seeking to the range start.
		/// </summary>
		bool _initialized;

		public VideoPlayerPage(TblVideos currentVideo)
		{

			// Every control starts hidden except the stop icon and its box and the loading
			// indicator, so the page can be closed while the player is still loading.
			_snapshotImage = new Image () { Source = "snapshot", IsVisible = false };
			_snapshotBox = new BoxView () {Opacity = 0.1, IsVisible = false };

			_timezoomImage = new Image () { Source = "timezoom", IsVisible = false };
			_timezoomBox = new BoxView (){Opacity = 0.1, IsVisible = false};

			_stepForwardImage = new Image () { Source = "stepforward", IsVisible = false };
			_stepForwardBox = new BoxView (){Opacity = 0.1, IsVisible = false};

			_stepBackwardsImage = new Image () { Source = "stepbackwards", IsVisible = false };
			_stepBackwardsBox = new BoxView (){Opacity = 0.1, IsVisible = false};

			_stopVideoImage = new Image () {Source = "close", IsVisible = true };
			_stopVideoBox = new BoxView (){Opacity = 0.1, IsVisible = true };

			_rewindImage = new Image () {Source = "rewind", IsVisible = false };
			_rewindBox = new BoxView (){Opacity = 0.1, IsVisible = false};

			_playVideoImage = new Image () {Source = "play", IsVisible = false };
			_playVideoBox = new BoxView (){Opacity = 0.1, IsVisible = false};

			_videoSpeedImage = new Image () { Source = "turtle", IsVisible = false };
			_videoSpeedBox = new BoxView (){Opacity = 0.1, IsVisible = false};

			_repeatVideoImage = new Image () {Source = "repeat", IsVisible = false };
			_repeatVideoBox = new BoxView (){Opacity = 0.1, IsVisible = false};

			_TZStart = new Button () { IsVisible = false, Text = " Begin ", 
				TextColor = Color.White, BackgroundColor = Color.FromRgba (0, 0, 0, 0.5),VerticalOptions = LayoutOptions.Center};
			_TZEnd = new Button () { IsVisible = false, Text = " End ", 
				TextColor = Color.White, BackgroundColor = Color.FromRgba (0, 0, 0, 0.5),VerticalOptions = LayoutOptions.Center};

			_TZLabel = new Label () { Text = "On", IsVisible = false, TextColor = Color.White, 
				BackgroundColor = Color.FromRgba (0, 0, 0, 0), FontSize = Device.GetNamedSize (NamedSize.Small, typeof(Label)) };
			_repeatLabel = new Label () { Text = "On", IsVisible = false, TextColor = Color.White, 
				BackgroundColor = Color.FromRgba (0, 0, 0, 0), FontSize = Device.GetNamedSize (NamedSize.Small, typeof(Label)) };


			_videoPositionLabel = new Label () { IsVisible = false, TextColor = Color.White, BackgroundColor = Color.FromRgba (0, 0, 0, 0), 
				FontSize = Device.GetNamedSize (NamedSize.Small, typeof(Label)) };

			_videoLengthLabel = new Label () {
				TextColor = Color.White, 
				FontSize = Device.GetNamedSize (NamedSize.Small, typeof(Label)), 
				HorizontalTextAlignment = TextAlignment.Center,
			};

			_videoLengthContent = new ContentView () {
				IsVisible = false,
				BackgroundColor = Color.FromRgba (0, 0, 0, 0.5),
				Padding = new Thickness (3),
			};

			_videoStartLabel = new Label () {
				TextColor = Color.White, 
				FontSize = Device.GetNamedSize (NamedSize.Small, typeof(Label)), 
				HorizontalTextAlignment = TextAlignment.Center,
			};

			_videoStartContent = new ContentView () {
				IsVisible = false,
				BackgroundColor = Color.FromRgba (0, 0, 0, 0.5),
				Padding = new Thickness (3),
			};

			_videoSpeedLabel = new Label () { Text = "100%", IsVisible = false, TextColor = Color.White, 
				BackgroundColor = Color.FromRgba (0, 0, 0, 0), FontSize = Device.GetNamedSize (NamedSize.Small, typeof(Label)) };



			_controlBox = new BoxView () { BackgroundColor = Color.Black, Opacity = 0.25, IsVisible = false };
			_controlBoxTZ = new BoxView () { BackgroundColor = Color.Black, Opacity = 0.25, IsVisible = false };
			_rangeSlider = new RangeSlider () {  IsVisible = false };
			_positionSlider = new Slider () { IsVisible = false };



			_busyIndicator = new ActivityIndicator () { IsVisible = true, IsRunning = true, Color = Color.Gray };
			_loadingLabel = new Label () {
				Text = "loading ...",
				TextColor = Color.Gray,
				FontSize = Device.GetNamedSize (NamedSize.Large, typeof(Label))
			};

			// Starts at the unzoomed right edge, matching the default range, so that an unchanged
			// right value is not treated as a change.
			_oldRightValue = SliderMax;
			_videoStartContent.Content = _videoStartLabel;
			_videoLengthContent.Content = _videoLengthLabel;


			BackgroundColor = Color.Black;

			_wsVideoView = new WSVideoView (currentVideo, this);
			_currentVideo = currentVideo;

			// Both sliders share the 0..SliderMax scale, so their values can be compared and
			// converted with the same ratios.
			_positionSlider.Maximum = SliderMax;
			_positionSlider.Minimum = 0;

			_rangeSlider.MinValue = 0;
			_rangeSlider.MaxValue = SliderMax;

			//set retained time zoom bar
			if (_currentVideo.Duration > 0) {
				// For example, a 20000 ms video gives 20000 / 131072 = 0.152587890625 ms per unit,
				// so a stored VideoStart of 5000 ms puts the left edge at 32768.
				SliderRatio = ( float ) _currentVideo.Duration / SliderMax;
				_rangeSlider.LeftValue = currentVideo.VideoStart / SliderRatio;
				// A stored VideoEnd of 0 means no end was chosen, so the right edge goes to the
				// far end of the slider.
				_rangeSlider.RightValue = _currentVideo.VideoEnd == 0 ? _rangeSlider.MaxValue : _currentVideo.VideoEnd / SliderRatio;
			}
			else {
				_rangeSlider.LeftValue = 0;
				_rangeSlider.RightValue = _rangeSlider.MaxValue;
			}

			// Slider units of the position slider per unit of the selected range. With edges at
			// 32768 and 98304 it is 131072 / 65536 = 2, and with the full range it is 1.
			SliderRangeRatio = SliderMax / (_rangeSlider.RightValue - _rangeSlider.LeftValue);


			//settup events

			//tap gesture for video player

			//adding gestures to display controls
			var toggleControlVisibleTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
			// Tapping anywhere on the video toggles the overlay through OnToggleControlVisible.
			toggleControlVisibleTap.Tapped += OnToggleControlVisible;
			_wsVideoView.GestureRecognizers.Add (toggleControlVisibleTap);

			//adding tap gestures to prevent underlying controls to get trigger when user taps on photo box
			var controlBoxTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
			controlBoxTap.Tapped += OnControlBox;
			_controlBox.GestureRecognizers.Add (controlBoxTap);
			var controlBoxTZTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
			controlBoxTZTap.Tapped += OnControlBox;
			_controlBoxTZ.GestureRecognizers.Add (controlBoxTZTap);

			var stepForwardTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
			stepForwardTap.Tapped += OnStepForwardVideo; 
			_stepForwardBox.GestureRecognizers.Add (stepForwardTap);

			var stepBackwardsTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
			stepBackwardsTap.Tapped += OnStepBackwardsVideo; 
			_stepBackwardsBox.GestureRecognizers.Add (stepBackwardsTap);

			var stopVideoTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
			stopVideoTap.Tapped += OnStopVideo; 
			_stopVideoBox.GestureRecognizers.Add (stopVideoTap);

			var playVideoTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
			playVideoTap.Tapped += OnPlayVideo; 
			_playVideoBox.GestureRecognizers.Add (playVideoTap);

			var rewindTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
			rewindTap.Tapped += OnRewindVideo; 
			_rewindBox.GestureRecognizers.Add (rewindTap);

			var snapShotTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
			snapShotTap.Tapped += OnSnapShot; 
			_snapshotBox.GestureRecognizers.Add (snapShotTap);

			var timezoomTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
			timezoomTap.Tapped += OnTimeZoom; 
			_timezoomBox.GestureRecognizers.Add (timezoomTap);

			var videoSpeeaTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
			videoSpeeaTap.Tapped += OnVideoSpeed; 
			_videoSpeedBox.GestureRecognizers.Add (videoSpeeaTap);

			var repeatTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
			repeatTap.Tapped += OnRepeat; 
			_repeatVideoBox.GestureRecognizers.Add (repeatTap);

			var tzStartTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
			tzStartTap.Tapped += OnTZStart;
			// Tapping the start or end time label does the same as the matching Begin or End
			// button.
			_videoStartContent.GestureRecognizers.Add (tzStartTap);

			var tzEndTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
			tzEndTap.Tapped += OnTZEnd;
			_videoLengthContent.GestureRecognizers.Add (tzEndTap);


			//tap buttons for time zoom
			_TZStart.Clicked += OnTZStart;
			_TZEnd.Clicked += OnTZEnd;

			// These measure the indicator and label at layout time so they can be centred
			// regardless of platform size.
			Func<RelativeLayout, double> _busyIndicatorWidth = (parent) => {
				return _busyIndicator.GetSizeRequest( parent.Width, parent.Height).Request.Width;
			};
			Func<RelativeLayout, double> _busyIndicatorHeight = (parent) => {
				return _busyIndicator.GetSizeRequest( parent.Width, parent.Height).Request.Height;
			};
			Func<RelativeLayout, double> _loadingLabelWidth= (parent) => {
				return _loadingLabel.GetSizeRequest( parent.Width, parent.Height).Request.Width;					
			};

			var pageLayout = new RelativeLayout { };

			// The video view fills the page and is added first, so every later child is drawn over
			// it.
			pageLayout.Children.Add (_wsVideoView, Constraint.Constant (0), Constraint.Constant (0), Constraint.RelativeToParent (parent => {
				return parent.Width; 
			}), Constraint.RelativeToParent (parent => {
				return parent.Height;
			}));

			pageLayout.Children.Add (_busyIndicator, Constraint.RelativeToParent (parent => {
				return parent.Width / 2 - _busyIndicatorWidth.Invoke (parent) / 2;					
			}), Constraint.RelativeToParent (parent => {
				return parent.Height / 2 - _busyIndicatorHeight.Invoke (parent) / 2;
			}), null, null);

			pageLayout.Children.Add (_loadingLabel, Constraint.RelativeToParent (parent => {
				return parent.Width / 2 - _loadingLabelWidth.Invoke (parent) / 2;
			}), Constraint.RelativeToView (_busyIndicator, (parent, view) => {
				return view.Y + view.Height + 20;
			}), null, null);

			//####### left page columns
			pageLayout.Children.Add (_controlBoxTZ, Constraint.Constant (0), Constraint.Constant (0), 
				Constraint.Constant (ControllerBoxWidth), Constraint.RelativeToParent (parent => {
					// The left column stops 10 units above the position slider's current height,
					// leaving the bottom strip free for the sliders.
					return parent.Height - _positionSlider.Height - 10; //slider to be add at the bottom
				}));

			// The stop icon sits 20 units from the top of the left column.
			pageLayout.Children.Add (_stopVideoImage, Constraint.RelativeToView (_controlBoxTZ, (parent, view) => {
				return view.X + view.Width / 2 - ControllerButtonSize / 2;
			}), Constraint.RelativeToView (_controlBoxTZ, (parent, view) => {
				return view.Y + 20;					
			}), Constraint.Constant (ControllerButtonSize), Constraint.Constant (ControllerButtonSize));

			// The box is centred vertically on the icon: with a 30-unit icon and a 50-unit box it
			// starts 10 units above the icon.
			pageLayout.Children.Add (_stopVideoBox, Constraint.RelativeToView (_controlBoxTZ, (parent, view) => {
				return view.X;
			}), Constraint.RelativeToView (_stopVideoImage, (parent, view) => {
				return view.Y - (GestureBoxHight - view.Height) / 2;
			}), Constraint.RelativeToView (_controlBoxTZ, (parent, view) => {
				return view.Width;
			}), Constraint.Constant (GestureBoxHight));

			//timezoom
			pageLayout.Children.Add (_timezoomImage, Constraint.RelativeToView (_controlBoxTZ, (parent, view) => {
				return view.X + view.Width / 2 - ControllerButtonSize / 2;
			}), Constraint.RelativeToView (_controlBoxTZ, (parent, view) => {
				// The time zoom icon sits at the bottom of the left column, leaving room for the
				// "On" label beneath it.
				return view.Y + view.Height - _TZLabel.Height - _timezoomImage.Height - 5;
			}), Constraint.Constant (ControllerButtonSize), Constraint.Constant (ControllerButtonSize));

			pageLayout.Children.Add (_TZLabel, Constraint.RelativeToView (_controlBoxTZ, (parent, view) => {
				return view.X + view.Width / 2 - _TZLabel.Width / 2;
			}), Constraint.RelativeToView (_timezoomImage, (parent, view) => {
				return view.Y + view.Height;
			}), null, null);

			pageLayout.Children.Add (_timezoomBox, Constraint.RelativeToView (_controlBoxTZ, (parent, view) => {
				return view.X;
			}), Constraint.RelativeToView (_timezoomImage, (parent, view) => {
				return view.Y + view.Height / 2 - GestureBoxHight / 2;
			}), Constraint.RelativeToView (_controlBoxTZ, (parent, view) => {
				return view.Width;
			}), Constraint.Constant (GestureBoxHight));

			//video speed
			pageLayout.Children.Add (_videoSpeedImage, Constraint.RelativeToView (_controlBoxTZ, (parent, view) => {
				return view.X + view.Width / 2 - ControllerButtonSize / 2;
			}), Constraint.RelativeToView (_timezoomImage, (parent, view) => {
				// The speed icon goes 50 + 15 = 65 units above the time zoom icon, leaving space
				// for the label under the speed icon.
				return view.Y - GestureBoxHight - ControllerButtonSize / 2;
			}), Constraint.Constant (ControllerButtonSize), Constraint.Constant (ControllerButtonSize));
			pageLayout.Children.Add (_videoSpeedBox, Constraint.RelativeToView (_controlBoxTZ, (parent, view) => {
				return view.X;
			}), Constraint.RelativeToView (_videoSpeedImage, (parent, view) => {
				return view.Y + view.Height / 2 - GestureBoxHight / 2;
			}), Constraint.RelativeToView (_controlBoxTZ, (parent, view) => {
				return view.Width;
			}), Constraint.Constant (GestureBoxHight));
			pageLayout.Children.Add (_videoSpeedLabel, Constraint.RelativeToView (_videoSpeedImage, (parent, view) => {
				return view.X + view.Width / 2 - _videoSpeedLabel.Width / 2;
			}), Constraint.RelativeToView (_videoSpeedImage, (parent, view) => {
				return view.Y + view.Height;
			}), null, null);				

			//repeat
			pageLayout.Children.Add (_repeatVideoImage, Constraint.RelativeToView (_controlBoxTZ, (parent, view) => {
				return view.X + view.Width / 2 - ControllerButtonSize / 2;
			}), Constraint.RelativeToView (_videoSpeedImage, (parent, view) => {
				// Repeat and then snapshot each go one box height above the icon below them, so
				// the left column grows upward from the time zoom icon.
				return view.Y - GestureBoxHight;
			}), Constraint.Constant (ControllerButtonSize), Constraint.Constant (ControllerButtonSize));
			pageLayout.Children.Add (_repeatVideoBox, Constraint.RelativeToView (_controlBoxTZ, (parent, view) => {
				return view.X;
			}), Constraint.RelativeToView (_repeatVideoImage, (parent, view) => {
				return view.Y + view.Height / 2 - GestureBoxHight / 2;
			}), Constraint.RelativeToView (_controlBoxTZ, (parent, view) => {
				return view.Width;
			}), Constraint.Constant (GestureBoxHight));
			pageLayout.Children.Add (_repeatLabel, Constraint.RelativeToView (_repeatVideoImage, (parent, view) => {
				return view.X + view.Width / 2 - _repeatLabel.Width / 2;
			}), Constraint.RelativeToView (_repeatVideoImage, (parent, view) => {
				return view.Y + view.Height;
			}), null, null);	

			//snapshot
			pageLayout.Children.Add (_snapshotImage, Constraint.RelativeToView (_controlBoxTZ, (parent, view) => {
				return view.X + view.Width / 2 - ControllerButtonSize / 2;
			}), Constraint.RelativeToView (_repeatVideoImage, (parent, view) => {
				return view.Y - GestureBoxHight;
			}), Constraint.Constant (ControllerButtonSize), Constraint.Constant (ControllerButtonSize));

			pageLayout.Children.Add (_snapshotBox, Constraint.RelativeToView (_controlBoxTZ, (parent, view) => {
				return view.X;
			}), Constraint.RelativeToView (_snapshotImage, (parent, view) => {
				return view.Y + view.Height / 2 - GestureBoxHight / 2;
			}), Constraint.RelativeToView (_controlBoxTZ, (parent, view) => {
				return view.Width;
			}), Constraint.Constant (GestureBoxHight));


			//########## right page columns

			pageLayout.Children.Add (_controlBox, Constraint.RelativeToParent (parent => {
				// The right column mirrors the left one against the right edge of the page.
				return parent.Width - ControllerBoxWidth;
			}), Constraint.Constant (0), Constraint.Constant (ControllerBoxWidth), Constraint.RelativeToParent (parent => {
				return parent.Height - _positionSlider.Height - 10;
			}));
			pageLayout.Children.Add (_playVideoImage, Constraint.RelativeToView (_controlBox, (parent, view) => {
				return view.X + view.Width / 2 - ControllerButtonSize / 2;
			}), Constraint.RelativeToView (_controlBox, (parent, view) => {
				// The play icon sits at the bottom of the right column, above the play time label;
				// rewind and both step icons stack upward from it one box height apart.
				return view.Y + view.Height - _videoPositionLabel.Height - ControllerButtonSize - 5;
			}), Constraint.Constant (ControllerButtonSize), Constraint.Constant (ControllerButtonSize));
			pageLayout.Children.Add (_playVideoBox, Constraint.RelativeToView (_controlBox, (parent, view) => {
				return view.X;
			}), Constraint.RelativeToView (_playVideoImage, (parent, view) => {
				return view.Y + view.Height / 2 - GestureBoxHight / 2;
			}), Constraint.RelativeToView (_controlBox, (parent, view) => {
				return view.Width;
			}), Constraint.Constant (GestureBoxHight));
			pageLayout.Children.Add (_videoPositionLabel, Constraint.RelativeToView (_playVideoImage, (parent, view) => {
				return view.X + view.Width / 2 - _videoPositionLabel.Width / 2;
			}), Constraint.RelativeToView (_playVideoImage, (parent, view) => {
				return view.Y + view.Height;
			}), null, null);

			pageLayout.Children.Add (_rewindImage, Constraint.RelativeToView (_controlBox, (parent, view) => {
				return view.X + view.Width / 2 - ControllerButtonSize / 2;
			}), Constraint.RelativeToView (_playVideoImage, (parent, view) => {
				return view.Y - GestureBoxHight;
			}), Constraint.Constant (ControllerButtonSize), Constraint.Constant (ControllerButtonSize));
			pageLayout.Children.Add (_rewindBox, Constraint.RelativeToView (_controlBox, (parent, view) => {
				return view.X;
			}), Constraint.RelativeToView (_rewindImage, (parent, view) => {
				return view.Y + view.Height / 2 - GestureBoxHight / 2;
			}), Constraint.RelativeToView (_controlBox, (parent, view) => {
				return view.Width;
			}), Constraint.Constant (GestureBoxHight));

			pageLayout.Children.Add (_stepBackwardsImage, Constraint.RelativeToView (_controlBox, (parent, view) => {
				return view.X + view.Width / 2 - ControllerButtonSize / 2;
			}), Constraint.RelativeToView (_rewindImage, (parent, view) => {
				return view.Y - GestureBoxHight;
			}), Constraint.Constant (ControllerButtonSize), Constraint.Constant (ControllerButtonSize));
			pageLayout.Children.Add (_stepBackwardsBox, Constraint.RelativeToView (_controlBox, (parent, view) => {
				return view.X;
			}), Constraint.RelativeToView (_stepBackwardsImage, (parent, view) => {
				return view.Y + view.Height / 2 - GestureBoxHight / 2;
			}), Constraint.RelativeToView (_controlBox, (parent, view) => {
				return view.Width;
			}), Constraint.Constant (GestureBoxHight));

			pageLayout.Children.Add (_stepForwardImage, Constraint.RelativeToView (_controlBox, (parent, view) => {
				return view.X + view.Width / 2 - ControllerButtonSize / 2;
			}), Constraint.RelativeToView (_stepBackwardsImage, (parent, view) => {
				return view.Y - GestureBoxHight;
			}), Constraint.Constant (ControllerButtonSize), Constraint.Constant (ControllerButtonSize));
			pageLayout.Children.Add (_stepForwardBox, Constraint.RelativeToView (_controlBox, (parent, view) => {
				return view.X;
			}), Constraint.RelativeToView (_stepForwardImage, (parent, view) => {
				return view.Y + view.Height / 2 - GestureBoxHight / 2;
			}), Constraint.RelativeToView (_controlBox, (parent, view) => {
				return view.Width;
			}), Constraint.Constant (GestureBoxHight));


			//slider for time zoom
			pageLayout.Children.Add (_rangeSlider, Constraint.RelativeToView (_controlBoxTZ, (parent, view) => {
				// The range slider fills the gap between the two columns with a 7-unit margin on
				// each side, which accounts for the 14 subtracted from the width.
				return view.X + view.Width + 7;
			}), Constraint.RelativeToView (_positionSlider, (parent, view) => {
				// The range slider is placed one slider height plus 10 units above the position
				// slider.
				return view.Y - view.Height - 10;
			}), Constraint.RelativeToParent (parent => {
				return parent.Width - _controlBoxTZ.Width - _controlBox.Width - 14;
			}), Constraint.Constant (SliderHightSize));
			// The position slider spans the page width with 5-unit margins and sits 5 units above
			// the bottom.
			pageLayout.Children.Add (_positionSlider, Constraint.Constant (5), Constraint.RelativeToParent (parent => {
				return parent.Height - SliderHightSize - 5;
			}), Constraint.RelativeToParent (parent => {
				return parent.Width - 10;
			}), Constraint.Constant (SliderHightSize));


			//time zoom start
			pageLayout.Children.Add (_TZStart, Constraint.RelativeToView (_controlBoxTZ, (parent, view) => {
				return view.X + view.Width + 30;
			}), Constraint.RelativeToView (_rangeSlider, (parent, view) => {
				// The Begin button sits two button heights above the range slider, 30 units right
				// of the left column.
				return view.Y - (2 * _TZStart.Height);
			}), null, null);
			//time zoom end
			pageLayout.Children.Add (_TZEnd, Constraint.RelativeToView (_controlBox, (parent, view) => {
				// The End button mirrors Begin against the right column and takes Begin's size so
				// the two match.
				return view.X - 30 - _TZEnd.Width;
			}), Constraint.RelativeToView (_rangeSlider, (parent, view) => {
				return view.Y - (2 * _TZEnd.Height);
			}), Constraint.RelativeToView (_TZStart, (parent, view) => {
				return view.Width;
			}), Constraint.RelativeToView (_TZStart, (parent, view) => {
				return view.Height;
			}));

			// Each time label is centred under its button.
			pageLayout.Children.Add (_videoLengthContent, Constraint.RelativeToView (_TZEnd, (parent, view) => {
				return view.X + view.Width / 2 - _videoLengthContent.Width / 2;
			}), Constraint.RelativeToView (_TZEnd, (parent, view) => {
				return view.Y + view.Height;
			}), null, null);
			pageLayout.Children.Add (_videoStartContent, Constraint.RelativeToView (_TZStart, (parent, view) => {
				return view.X + view.Width / 2 - _videoStartContent.Width / 2;
			}), Constraint.RelativeToView (_TZStart, (parent, view) => {
				return view.Y + view.Height;
			}), null, null);

			// Everything that needs the real video length is done in this callback rather than in
			// the constructor.
			_wsVideoView.SetLoadingFinishedHandler (HandleFinishedLoadingPlayer);

			Content = pageLayout;
		}

		void OnTZStart (object sender, EventArgs e)
		{
			// Converts the current play time in milliseconds into slider units; with
			// 0.152587890625 ms per unit, 10000 ms gives 65536. The range slider's change handler
			// then persists the new edge.
			_rangeSlider.LeftValue = _wsVideoView.GetCurrentVideoPosition () / SliderRatio;
		}

		void OnTZEnd (object sender, EventArgs e)
		{
			_rangeSlider.RightValue = _wsVideoView.GetCurrentVideoPosition () / SliderRatio;
		}

		//called by platform specific video player when the video playing status has changed
		public void PlayingStatusChanged (bool playing)
		{
			// The icon shows the state the video is in: pause while it is playing, play while it
			// is not.
			_isVideoPlaying = playing;

			if (playing) {
				_playVideoImage.Source = "pause";
			} else
				_playVideoImage.Source = "play";
		}

		//called by platform specific video player when it gets error
		public async Task ErrorOccured (string error)
		{
			
			// The alert and the stop run later on the main thread, and the returned task does not
			// wait for them.
			Device.BeginInvokeOnMainThread (async () => {
				await DisplayAlert ("Can't play video", error, "OK");

				await StopVideo ();
			});
		}

		//called by platform specific video player when the player is created
		void HandleFinishedLoadingPlayer ()
		{
			// The work is marshalled to the main thread because it touches views.
			Device.BeginInvokeOnMainThread (() => {
				var totalVideoLength = _wsVideoView.GetVideoLength ();

				// A length of 0 is treated as a failed load: the alert is shown and the page is
				// popped without awaiting either.
				if (totalVideoLength == 0) {
					//failed to initate video
					DisplayAlert ("Video can't be played", "difficulties with the internet", "OK");
					Navigation.PopModalAsync ();
				} else {

					if (_currentVideo.Duration != totalVideoLength) {
						//persist duration here so that we don't need to rely on platform specific duration value
						_currentVideo.Duration = ( uint ) totalVideoLength;
					}

					// Only the first load creates the timers and subscribes the slider handlers; a
					// later load only restores the previous position.
					if (null == _controllerTimer) {
						_controllerTimer = DependencyService.Get<ITimers> (DependencyFetchTarget.NewInstance);
						_controllerTimer.InitTimer (VideoControllerTimeout, VideoControllerTimesUp, false);

						_playPositionTimer = DependencyService.Get<ITimers> (DependencyFetchTarget.NewInstance);
						_playPositionTimer.InitTimer (CheckVideoPlayPostionInterval, CheckForVideoPosition, true);
						_playPositionTimer.StartTimer ();

						// The ratio is recomputed from the length the player reports, which may
						// differ from the stored duration used in the constructor.
						SliderRatio = ( float ) totalVideoLength / SliderMax;

						// Seeks to the range start. Because _initialized is still false, this also
						// fills the end label.
						SetCurrentVideoPosition (0);

						_busyIndicator.IsVisible = false;
						_busyIndicator.IsRunning = false;
						_loadingLabel.IsVisible = false;


						// The slider handlers are attached only now, so the values set in the
						// constructor never trigger seeks or persistence.
						_rangeSlider.PropertyChanged += OnVideoRangeSliderChanged;
						_positionSlider.ValueChanged += OnVideoPositionSliderChanged;


					} else {
						// A value of 0 here takes the range-start branch of
						// SetCurrentVideoPosition; any other value is an offset within the range.
						SetCurrentVideoPosition (_oldPositionValue);
					}



					//start playing video
					_wsVideoView.Play ();
					HideControls ();


					// From here on ShowControls and OnToggleControlVisible act; before this, taps
					// on the video do nothing visible.
					_hasFinishedLoadingPlayer = true;
				}
			});
		}

		void OnToggleControlVisible (object sender, EventArgs e)
		{

			// An enabled controller timer means the overlay is showing, so the tap hides it;
			// otherwise the tap shows it. The flag is checked first so the timer is never read
			// while it is still null.
			if (_hasFinishedLoadingPlayer && _controllerTimer.IsTimerEnabled ())
				HideControls ();
			else
				ShowControls ();
		
		}

		void OnVideoPositionSliderChanged (object sender, ValueChangedEventArgs e)
		{
			// Slider values are converted to whole units, so tiny drags that round to the same
			// integer cause no seek.
			int newPositionValue = Convert.ToInt32 (e.NewValue);

			if (newPositionValue != _oldPositionValue) {
				_oldPositionValue = newPositionValue;

				// Dragging counts as interaction and postpones the automatic hiding.
				_controllerTimer.RestartTimer ();

				SetCurrentVideoPosition (newPositionValue);
			}
		}

		void OnVideoRangeSliderChanged (object sender,
		                                EventArgs e)
		{
			// The handler detaches itself while it runs, so any PropertyChanged raised during its
			// work does not re-enter it.
			_rangeSlider.PropertyChanged -= OnVideoRangeSliderChanged;
			// Changes are ignored until the timers exist and the controls have been shown once.
			if (_controllerTimer != null && _initialized) {
				_controllerTimer.RestartTimer ();

				// PropertyChanged fires for every property, including visibility, so only a change
				// in the rounded edge counts as a move.
				if (_oldRightValue != Convert.ToInt32 (_rangeSlider.RightValue)) {
					_oldRightValue = Convert.ToInt32 (_rangeSlider.RightValue);

					// Moving an edge changes the range width, so the position slider's scale is
					// recomputed before seeking. Widening the right edge from 98304 to 131072 with
					// the left at 32768 gives 131072 / 98304 ≈ 1.33.
					SliderRangeRatio = SliderMax / (_rangeSlider.RightValue - _rangeSlider.LeftValue);
					// Seeks to the new right edge so the chosen end frame can be seen.
					SetCurrentVideoPosition (SliderMax);

					// Stores the end in milliseconds: 131072 × 0.152587890625 = 20000 ms.
					// NeedsUpdate marks the record as changed.
					_currentVideo.VideoEnd = Convert.ToUInt32 (_rangeSlider.RightValue * SliderRatio);
					_currentVideo.NeedsUpdate = true;
				}

				// A moved left edge recomputes the scale, seeks to the new start and stores
				// VideoStart in milliseconds the same way.
				if (_oldLeftValue != Convert.ToInt32 (_rangeSlider.LeftValue)) {
					_oldLeftValue = Convert.ToInt32 (_rangeSlider.LeftValue);
					SliderRangeRatio = SliderMax / (_rangeSlider.RightValue - _rangeSlider.LeftValue);

					SetCurrentVideoPosition (0);

					_currentVideo.VideoStart = Convert.ToUInt32 (_rangeSlider.LeftValue * SliderRatio);
					_currentVideo.NeedsUpdate = true;
				}
			}

			// The "On" label is refreshed only while the left column is showing.
			if (_timezoomImage.IsVisible) {
				_TZLabel.IsVisible = UpdateTimeZoomStatus ();
			}
			_rangeSlider.PropertyChanged += OnVideoRangeSliderChanged;
		}

		void SetCurrentVideoPosition (int position)
		{
			// Translates a position slider value into milliseconds and seeks there. 0 and
			// SliderMax act as the range start and end and also update the start or end label.
			int currentVideoPosition = 0;

			// The range-start branch refreshes both the play time and the start time labels.
			if (position == 0) {
				currentVideoPosition = Convert.ToInt32 (_rangeSlider.LeftValue * SliderRatio);
				_videoPositionLabel.Text = SmartTimeFormat.OptimizedFormat (currentVideoPosition);
				_videoStartLabel.Text = SmartTimeFormat.OptimizedFormat (currentVideoPosition);
				//check if it is the initial time to open the page
				if (!_initialized) {
					//set start and end positon for start and end labels 
					_videoLengthLabel.Text = SmartTimeFormat.OptimizedFormat (Convert.ToInt32 (_rangeSlider.RightValue * SliderRatio));
				}
			} else if (position == SliderMax) {
				// The range-end branch updates only the end label, so the play time label keeps
				// its value until the next timer tick.
				currentVideoPosition = Convert.ToInt32 (_rangeSlider.RightValue * SliderRatio);
				_videoLengthLabel.Text = SmartTimeFormat.OptimizedFormat (Convert.ToInt32 (_rangeSlider.RightValue * SliderRatio));
			} else {
				// Any other value is an offset within the range. With the left edge at 32768,
				// SliderRangeRatio 2 and a value of 65536: 5000 ms + 32768 × 0.152587890625 ms =
				// 10000 ms. A value of 1 gives about 0 ms of offset, which is how rewind and
				// repeat reach the range start without touching the start label.
				currentVideoPosition = Convert.ToInt32 (_rangeSlider.LeftValue * SliderRatio) + Convert.ToInt32 (position / SliderRangeRatio * SliderRatio);

				_videoPositionLabel.Text = SmartTimeFormat.OptimizedFormat (currentVideoPosition);
			}

			_wsVideoView.SetVideoPosition (currentVideoPosition);
		}

		void CheckForVideoPosition ()
		{
			// Target of the position timer; the timer passes no arguments, so this overload
			// supplies forceRewind = false.
			CheckForVideoPosition (false);
		}

		void CheckForVideoPosition (bool forceRewind)
		{
			// The position is read on the caller's thread before the UI work is marshalled.
			int currentPosition = _wsVideoView.GetCurrentVideoPosition ();



			// A position of 0 is skipped unless forced; rewind forces it so the slider and label
			// refresh even when the player reports 0.
			if (currentPosition > 0 || forceRewind) {
										
				Device.BeginInvokeOnMainThread (() => {
					//update slider even from dragging unregistered
					_positionSlider.ValueChanged -= OnVideoPositionSliderChanged;
					// Inverse of SetCurrentVideoPosition: 10000 ms / 0.152587890625 = 65536 units,
					// minus the left edge 32768, times 2 gives 65536.
					_positionSlider.Value = ( ( double ) currentPosition / SliderRatio - _rangeSlider.LeftValue) * SliderRangeRatio;
					//player suddenly stops right after it plays like 0.00012 seconds
					if (Convert.ToInt32 (currentPosition / SliderRatio) >= Convert.ToInt32 (_rangeSlider.RightValue) || currentPosition >= _currentVideo.Duration) {
						if (_isRepeatOn) {
							_controllerTimer.RestartTimer ();
							// Value 1 seeks to the start of the range through the offset branch.
							SetCurrentVideoPosition (1);
							_wsVideoView.Play ();
						} else
							_wsVideoView.Pause ();
					}
					// The handler is detached while Value is set, so this programmatic update is
					// not taken as a user drag and does not seek.
					_positionSlider.ValueChanged += OnVideoPositionSliderChanged;
					_videoPositionLabel.Text = SmartTimeFormat.OptimizedFormat (currentPosition);
				});
			}
		}

		void VideoControllerTimesUp ()
		{
			// The timer callback may arrive off the main thread, so hiding is marshalled onto it.
			Device.BeginInvokeOnMainThread (() => {
				HideControls ();});
		}

		void ShowControls ()
		{
			// Nothing is shown before loading finishes because the timer does not exist yet.
			if (_hasFinishedLoadingPlayer) {
				// Restarting and then starting makes sure the hide countdown runs from now,
				// whether or not it was already running.
				_controllerTimer.RestartTimer ();
				_controllerTimer.StartTimer ();

				_controlBox.IsVisible = true;
				_controlBoxTZ.IsVisible = true;

				_snapshotImage.IsVisible = true;
				_stepForwardImage.IsVisible = true;
				_stepBackwardsImage.IsVisible = true;
				_stopVideoImage.IsVisible = true;
				_rewindImage.IsVisible = true;
				_playVideoImage.IsVisible = true;
				_timezoomImage.IsVisible = true;
				_repeatVideoImage.IsVisible = true;
				_videoSpeedImage.IsVisible = true;

				_snapshotBox.IsVisible = true;
				_stepForwardBox.IsVisible = true;
				_stepBackwardsBox.IsVisible = true;
				_stopVideoBox.IsVisible = true;
				_rewindBox.IsVisible = true;
				_playVideoBox.IsVisible = true;
				_timezoomBox.IsVisible = true;
				_repeatVideoBox.IsVisible = true;
				_videoSpeedBox.IsVisible = true;

				// The range slider, Begin and End buttons and time labels are not shown here; only
				// OnTimeZoom reveals them.
				_positionSlider.IsVisible = true;

				_videoPositionLabel.IsVisible = true;

				_videoSpeedLabel.IsVisible = true;

				if (_isRepeatOn)
					_repeatLabel.IsVisible = true;

				// The "On" label reflects whether the range is narrower than the whole video.
				_TZLabel.IsVisible = UpdateTimeZoomStatus ();
				// From now on range slider moves are persisted.
				_initialized = true;
			}
		}

		private bool UpdateTimeZoomStatus ()
		{
				
			// Reports a narrowed range when the start is more than 500 ms past 0 or the end is
			// more than 500 ms before the duration. With 20000 ms and edges at 5000 ms and 15000
			// ms this is true; with the full range, 0 and 20000 ms, it is false.
			if (_rangeSlider.LeftValue * SliderRatio > 500 || _rangeSlider.RightValue * SliderRatio < _currentVideo.Duration - 500u) {
				return true;
			} else
				return false;
		}

		void HideControls ()
		{	

			// The null check skips hiding before the first load and after StopVideo; this is also
			// why a load that runs HideControls first does not touch the timer.
			if (null != _controllerTimer) {

				// Stopping the timer here is what makes OnToggleControlVisible show the controls
				// on the next tap.
				_controllerTimer.StopTimer ();

				_controlBox.IsVisible = false;
				_controlBoxTZ.IsVisible = false;


				_stepForwardImage.IsVisible = false;
				_snapshotImage.IsVisible = false;
				_timezoomImage.IsVisible = false;
				_stepBackwardsImage.IsVisible = false;
				_stopVideoImage.IsVisible = false;
				_rewindImage.IsVisible = false;
				_playVideoImage.IsVisible = false;
				_repeatVideoImage.IsVisible = false;
				_videoSpeedImage.IsVisible = false;

				_snapshotBox.IsVisible = false;
				_stepForwardBox.IsVisible = false;
				_stepBackwardsBox.IsVisible = false;
				_stopVideoBox.IsVisible = false;
				_rewindBox.IsVisible = false;
				_playVideoBox.IsVisible = false;
				_timezoomBox.IsVisible = false;
				_repeatVideoBox.IsVisible = false;
				_videoSpeedBox.IsVisible = false;
				// Unlike ShowControls, this also hides the time zoom controls, so they have to be
				// reopened through OnTimeZoom.
				_rangeSlider.IsVisible = false;
				_TZStart.IsVisible = false;
				_TZEnd.IsVisible = false;
				_positionSlider.IsVisible = false;

				_videoLengthContent.IsVisible = false;
				_videoPositionLabel.IsVisible = false;
				_videoStartContent.IsVisible = false;

				_videoSpeedLabel.IsVisible = false;
				_repeatLabel.IsVisible = false;

				_TZLabel.IsVisible = false;
			}

		}

		//remove all pop up pages, forms and return to the video tab
		async Task CleanUpPopUps ()
		{
			// Pops modal pages one at a time, awaiting each, until the modal stack is empty.
			while (Navigation.ModalStack.Count > 0)
				await Navigation.PopModalAsync ();
		}

		void OnRepeat (object sender, EventArgs e)
		{
			// Each handler below restarts the hide countdown first, so the controls stay up while
			// the user is using them.
			_controllerTimer.RestartTimer ();
			if (_isRepeatOn) {
				_repeatLabel.IsVisible = false;
				_isRepeatOn = false;
			} else {
				_repeatLabel.IsVisible = true;
				_isRepeatOn = true;
			}
		}

		void OnStepBackwardsVideo (object sender, EventArgs e)
		{
			_controllerTimer.RestartTimer ();

			// Pausing first means the step moves from a still frame.
			_wsVideoView.Pause ();
			_wsVideoView.StepBackwards ();
		}

		void OnStepForwardVideo (object sender, EventArgs e)
		{
			_controllerTimer.RestartTimer ();
			_wsVideoView.Pause ();
			_wsVideoView.StepForward ();

		}


		void OnControlBox (object sender, EventArgs e)
		{
			// Taps on the dark column backgrounds only keep the overlay visible and restart its
			// countdown.
			ShowControls ();
		}

		//call by TheTabbedPage for put the current video player to sleep
		public void SleepVideoPlayer ()
		{
			// Pauses without stopping the timers, so the page can resume from the same position.
			_wsVideoView.Pause ();
		}

		//stop current playing video and exit the page
		async Task StopVideo ()
		{
			// The timers are stopped and then nulled, so HideControls and the null checks treat
			// the page as no longer loaded.
			_wsVideoView.Stop ();

			if (null != _controllerTimer) {
				_controllerTimer.StopTimer ();
			}
			if (null != _playPositionTimer) {
				_playPositionTimer.StopTimer ();
			}
			_controllerTimer = null;
			_playPositionTimer = null;

			//for some reason, display action sheet in take snapshot + stop case. This is to dismiss all pop up pages
			await CleanUpPopUps ();
		}

		async void OnStopVideo (object sender, EventArgs e)
		{
			// The async void wrapper lets the tap recognizer call the awaitable StopVideo.
			await StopVideo ();
		}

		void OnPlayVideo (object sender, EventArgs e)
		{
			_controllerTimer.RestartTimer ();

			// The choice depends on the last status reported by the player, not on the icon.
			if (_isVideoPlaying)
				_wsVideoView.Pause ();
			else
				_wsVideoView.Play ();
		}

		void OnRewindVideo (object sender, EventArgs e)
		{
			_controllerTimer.RestartTimer ();

			// Seeks to the start of the range and then forces an immediate slider and label
			// refresh instead of waiting for the next timer tick.
			SetCurrentVideoPosition (1);
			CheckForVideoPosition (true);
		}

		async void OnVideoSpeed (object sender, EventArgs e)
		{
			// Waits for the user's choice; each listed percentage is matched below to a fixed
			// value passed to the player.
			string whichBtn = await DisplayActionSheet ("video speed", "Cancel", null, new string[] { "100%", "80%", "60%", "50%", "40%", "20%", "10%" });

			if (whichBtn == "100%") {
				_wsVideoView.SetSlowDownValue (0);
			} else if (whichBtn == "80%") {
				_wsVideoView.SetSlowDownValue (-5);
			} else if (whichBtn == "60%") {
				_wsVideoView.SetSlowDownValue (-3);
			} else if (whichBtn == "50%") {
				_wsVideoView.SetSlowDownValue (2);
			} else if (whichBtn == "40%") {
				_wsVideoView.SetSlowDownValue (3);
			} else if (whichBtn == "20%") {
				_wsVideoView.SetSlowDownValue (5);
			} else if (whichBtn == "10%") {
				_wsVideoView.SetSlowDownValue (10);
			}

			// The label shows the chosen text; Cancel leaves both the speed and the label
			// unchanged.
			if (whichBtn != "Cancel")
				_videoSpeedLabel.Text = whichBtn;

			// Reshowing the controls restarts the hide countdown after the action sheet closes.
			ShowControls ();
		}

		/// <summary>
		/// Guards OnSnapShot so that a second tap while a snapshot is in progress is ignored.
		/// </summary>
		bool busyTakingSnapshot;

		async void OnSnapShot (object sender, EventArgs e)
		{
			if (!busyTakingSnapshot) {
				busyTakingSnapshot = true;
				// A quick shrink-and-restore of the video view, 70 ms each way, gives visual
				// feedback before the snapshot is taken.
				await _wsVideoView.ScaleTo (0.9, 70);
				await _wsVideoView.ScaleTo (1, 70);

				bool result = await _wsVideoView.TakeSnapShotFromCurrentPosition ();

				if (result) { //delete old thumbnail so that it regenerate
					_currentVideo.ThumbNailVideo = string.Empty;

				} else {
					await DisplayAlert ("Failed to take snapshot", "probably internet issue. Try again later.", "OK");
				}

				// Cleared only after the alert, if any, is dismissed, so another snapshot cannot
				// start while the failure message is showing.
				busyTakingSnapshot = false;
			}
		}

		void OnTimeZoom (object sender, EventArgs e)
		{
			_controllerTimer.RestartTimer ();
			// Pauses so the current frame can be set as Begin or End; the range controls then stay
			// visible until HideControls runs.
			_wsVideoView.Pause ();

			_rangeSlider.IsVisible = true;
			_TZStart.IsVisible = true;
			_TZEnd.IsVisible = true;
			_videoLengthContent.IsVisible = true;
			_videoStartContent.IsVisible = true;
		}

		protected override void OnDisappearing ()
		{
			//this is called when exiting the video player, also by the back action

			base.OnDisappearing ();

			// Stopping the player and the position timer here ends playback and position polling
			// however the page is left.
			_wsVideoView.Stop ();
			if (null != _playPositionTimer) {
				_playPositionTimer.StopTimer ();
			}
		}

	}

}
