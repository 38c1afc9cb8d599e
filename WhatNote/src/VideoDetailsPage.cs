/*
 * An edit page for one video record: it loads the record's tags, imports a video from YouTube, the
 * camera, the device picker or a clipboard link, plays it, and saves or removes the record. Every
 * handler reads and writes the video through CurrentVideo, which is backed by a static field, so
 * all instances and the shared MelroLix pages see the same record. Edits set the record's
 * NeedsUpdate flag, and saving, restoring from the database or removing clears it. New recordings
 * and thumbnails go through VideoRecordings, which Initialize creates and OnSave creates again.
 * Sub-pages (tags, description, player, YouTube) are pushed on the navigation stack, and
 * OnAppearing collects their results when the page shows again.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

using MelroLix;
using System.Text.RegularExpressions;
using PCLStorage;

namespace WhatNote
{
	public partial class VideoDetailsPage : ContentPage, IVideoDetailsBasePage
	{	
		/// <summary>
		/// Set when the player is pushed and cleared in OnAppearing, so StopVideoPlay acts only
		/// while a player page is open above this one.
		/// </summary>
		public VideoPlayerPage VideoPlayerPage =  null;	

		public VideoRecordings VideoRecordings { get; set; }
		public VideoTags VideoTagsList = new VideoTags ();

		/// <summary>
		/// Static backing store of CurrentVideo: a new page replaces the record that any earlier
		/// instance was showing.
		/// </summary>
		public static TblVideos	CurrentDanceMove;
		/// <summary>
		/// The title as it was at the last Initialize; HasTitleChanged compares against it.
		/// </summary>
		private string _originalTitle;
		/// <summary>
		/// Non-null only between OnVideoTags pushing the tags page and SaveCurrentTagData accepting
		/// its tags.
		/// </summary>
		private VideoDetailsTagsPage _moveDetailsTagsPage = null;
		private YouTubePage _youtubePage = null;

		private KeyOfVideo _keyOfVideo;
		private ModeOfVideo _modeOfVideo;

		/// <summary>
		/// CurrentVideo must be set before it becomes the BindingContext and before
		/// InitializeContent reads its Id and title.
		/// </summary>
		public VideoDetailsPage (TblVideos currentVideo)
		{	
			CurrentVideo = currentVideo;

			BindingContext = this.CurrentVideo;

			Title = string.Empty;
			InitializeComponent ();

			// Cleared before InitializeContent, which sets it again for a new video so that the
			// import still counts as an unsaved edit.
			currentVideo.NeedsUpdate = false;

			InitializeContent ();
            Initialize ();

			// The pickers are wired to the record only after the content and recordings are set
			// up.
			_keyOfVideo = new KeyOfVideo (KeyOfVideoPicker,CurrentVideo);
			_modeOfVideo = new ModeOfVideo (ModeOfVideoPicker,CurrentVideo);
		}

		public async Task DoneSaving() 
		{
			await VideoRecordings.Done ();
		}

		void Initialize()
		{
			VideoRecordings = new VideoRecordings (this,CurrentVideo);
			_originalTitle = CurrentVideo.Title;
		}

		public async Task CloseAllPopUps()
		{
			// Pops the pages above this one, then this one: a page off the stack sees an empty
			// NavigationStack, so the loop ends there and the root page stays.
			while (Navigation.NavigationStack.Count > 0) 
			{
				await Navigation.PopAsync ();
			}
		}

		public bool HasTitleChanged()
		{
			if (_originalTitle != CurrentVideo.Title) 
			{
				return true;
			}

			return false;
		}

		public List<int> GetAllTagIds()
		{
			return VideoTagsList.GetAllTagIds ();
		}

		/// <summary>
		/// Public hook for other pages to set or clear the record's dirty flag.
		/// </summary>
		public void NeedsUpdate(bool update) {
			CurrentVideo.NeedsUpdate = update;
		}

		public void StopVideoPlay() {
			if (VideoPlayerPage != null)
			{
				VideoPlayerPage.SleepVideoPlayer ();
			}
		}

		public async Task RestoreCurrentVideo() {
			await VideoRecordings.RestoreCurrentVideo ();
		}

		public TblVideos GetCurrentVideo(){

	
			return CurrentVideo;
		}

		public List<TblTags> GetAllTags() {
			return VideoTagsList.GetAllTags ();
		}

		public void StopYoutubePlay() {
			if (_youtubePage != null) {
				_youtubePage.StopYoutubeLinkPlay ();
			}
		}

		/// <summary>
		/// Tags are loaded and copied into the record before the check for an unsaved video, so
		/// even a new video (Id -1) gets an empty tag list.
		/// </summary>
		public async Task InitializeContent()
		{	
			var tagList = await App.DanceMovesRepo.GetTagsAsync (CurrentVideo.Id);
			VideoTagsList.Initialize (tagList);
			UpdateContent ();

			// An empty title or Id -1 (a shared video file, titled by its name) marks a video not
			// yet saved; it gets Id -1 and default dates and title before anything is stored.
			if (String.IsNullOrEmpty(CurrentVideo.Title) || CurrentVideo.Id < 0)
			{
				var internetVideo = new InternetVideo ();
				CurrentVideo.Id = -1;
				CurrentVideo.DateAdded = DateTime.Now;
				CurrentVideo.LastViewed = DateTime.Now;
				CurrentVideo.Title = TblVideos.DefaultVideoTitle;


				// A YouTube key is resolved online behind a busy page; a plain file path is
				// imported at once.
				if (VideoPath.IsYouTubeSource(CurrentVideo.YoutubeVideoKey)) 
				{
					try {

						await Navigation.PushModalAsync (new BusyPage ("... retrieving data ..."), false);
						var ret = await internetVideo.RetrieveDataFromYoutubeLink (CurrentVideo.YoutubeVideoKey, CurrentVideo,true); 	
						if (ret == true)
						{   
							await OnNewVideo (CurrentVideo.YoutubeVideoKey,  CurrentVideo.ThumbNailVideo);
						}
						// Set even when retrieval returns false, so the defaults given above still
						// count as unsaved.
						CurrentVideo.NeedsUpdate = true;
						await Navigation.PopModalAsync (false);
					}
					catch (Exception e) 
					{	
						// The busy page goes and the user is told before the error is passed on.
						await Navigation.PopModalAsync (false);
						await DisplayAlert ("Import video failed", "probably internet issues. Try again later.", "OK");
						throw new Exception ("Retrieving video link failed", e);
					}
				}
				else 
				{
					CurrentVideo.DateCreated = DateTime.Now;
					CurrentVideo.Comments = TblVideos.DefaultVideoNotes;
					// A video file is imported as from the picker, which titles it by its name.
					if (!String.IsNullOrEmpty(CurrentVideo.YoutubeVideoKey)) 
					{
						await OnNewVideo (CurrentVideo.YoutubeVideoKey,  string.Empty);
						CurrentVideo.NeedsUpdate = true;
					}

				} 
			}
		}


		/// <summary>
		/// Only Id and Name are filled; the new tag is kept in VideoTagsList, and UpdateContent
		/// copies the list into the record.
		/// </summary>
		public void AddTag(int tagId, string tagName) {
			TblTags tag = new TblTags ();
            tag.Id = tagId;
            tag.Name = tagName;
			VideoTagsList.AddTag (tag);
			CurrentVideo.NeedsUpdate = true;
		}

		public void RemoveTagAt(int tagIndex) {
			VideoTagsList.RemoveAt (tagIndex);
			CurrentVideo.NeedsUpdate = true;
		}

		/// <summary>
		/// TagsList holds the tags as one string and Tags holds the list; both are taken from
		/// VideoTagsList.
		/// </summary>
		public void UpdateContent()
		{
			CurrentVideo.TagsList = VideoTagsList.GetAllTagsToString ();
			CurrentVideo.Tags = VideoTagsList.GetAllTags ();
		}

    	async void OnDescriptionFocus(object sender, FocusEventArgs e)
		{
			await Navigation.PushAsync (new VideoDescriptionPage (CurrentVideo));
		}

		void OnTextChanged(object sender, TextChangedEventArgs e)
		{
			// A change from null, such as the first text the binding sets, is not counted as an
			// edit.
			if (e.OldTextValue == null) return;

			CurrentVideo.NeedsUpdate = true;
        }

		async void OnVideoTags (object sender, EventArgs e)
		{
			_moveDetailsTagsPage = new VideoDetailsTagsPage ();
			await Navigation.PushAsync (_moveDetailsTagsPage, true);
		}
			
		async void OnDetails (object sender, EventArgs e)
		{
			await Navigation.PushAsync (new VideoExtraDetails (CurrentVideo));
		}

		/// <summary>
		/// Any slider move, of any size, marks the record as edited.
		/// </summary>
		void OnSliderValueChanged(object sender, ValueChangedEventArgs e)
		{
			CurrentVideo.NeedsUpdate = true;
		}

		/// <summary>
		/// With a YouTube key the page opens that video; otherwise it opens the YouTube home page
		/// for browsing.
		/// </summary>
		async Task OnYoutube ()
		{
			if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected == true) {

				if (VideoPath.IsYouTubeSource(CurrentVideo.YoutubeVideoKey)) 
				{	
					_youtubePage = new YouTubePage (CurrentVideo.YoutubeVideoKey);
					await Navigation.PushAsync(_youtubePage, true);
				} 
				else 
				{
					_youtubePage = new YouTubePage ("https://www.youtube.com");
					await Navigation.PushAsync(_youtubePage, true);
				}
			} 
			else
			{
				await DisplayAlert ("No Internet Connection", " ", "OK");
			}
		}

		async Task OnCamera()
		{	
			string path = null;

			var options = new Plugin.Media.Abstractions.StoreVideoOptions { 
				SaveToAlbum = true, 
				Quality = Plugin.Media.Abstractions.VideoQuality.High
			};

			var file = await Plugin.Media.CrossMedia.Current.TakeVideoAsync(options);     
			if (file != null)
			{ 
				// The album path is preferred when the video was also saved to the album; the file
				// is disposed only after its path is read.
				if (file.AlbumPath != null) 
				{
					path =  file.AlbumPath;
				}
				else
				{
					path = file.Path;
				}
				file.Dispose ();

				// The title is taken from the path before the recording is added under the
				// record's current Id.
				await UpdateVideoTitleIfNecessary(path);
				await VideoRecordings.AddVideoRecording(path,CurrentVideo.Id,0,string.Empty,true);
			}				
		}
	

	 	async void OnSave(object sender, EventArgs e)
		{	
			// What was saved keeps its thumbnails before the next edit starts from it.
			if (await MelroLix.Pages.List.UpdateCurrentMove (true)) {
				await VideoRecordings.Done ();
			}
			// Makes a new VideoRecordings and takes the current title as the new baseline for
			// HasTitleChanged.
			Initialize ();
		}

		async void OnImportVideo(object sender, EventArgs e)
		{
			const string Youtube = "YouTube";
			const string LocalCamera = "Local Camera";
			const string DefaultCamera = "Video on Device";
			const string GoogleDrive = "Google Drive";
			const string DropBox = "Drop Box";
			const string Clipboard = "Clipboard";

			// Returns the label that was picked, or "Cancel" or null when none was, and those end
			// in the default case.
			var action = await DisplayActionSheet ("Importing Video From", "Cancel",null, Youtube, LocalCamera, DefaultCamera, GoogleDrive, DropBox, Clipboard);

			switch (action) 
			{
				case Youtube:
					await OnYoutube ();
					break;
		
				case LocalCamera:
					await OnCamera ();
					break;

				case DefaultCamera:
					OnMediaPicker ();
					break;

				case GoogleDrive:
					await DisplayAlert ("Google Drive", "Coming soon to your app ...", "OK");
        			break;

				case DropBox:
					await DisplayAlert ("Drop Box", "Coming soon to your app ...", "OK");
        			break;


				case Clipboard:
						await OnURLFromClipboard ();
					break;

				default:
					break;

			}
		}

		async void OnExportVideo(object sender, EventArgs e)
		{
			await DisplayAlert ("Exporting Video To", "Coming soon to your app ...", "OK");
		}

		void OnMediaPicker()
		{
			App.MediaPicker.StartMediaPicker ();
		}

		/// <summary>
		/// Entry point the media picker calls back with both paths once the user has picked a file.
		/// </summary>
		public async void ReceivedMediaPickerEvent(string originalVideoPath, string copyVideoPath)
		{
			await ImportPickedVideo (originalVideoPath, copyVideoPath);
		}

		async Task ImportPickedVideo(string originalVideoPath, string copyVideoPath)
		{	
			// The copy is deleted, and the recording is stored from the original path.
			if (copyVideoPath != null) {
				var file = await FileSystem.Current.GetFileFromPathAsync (copyVideoPath);
				await file.DeleteAsync ();
			}
			if (originalVideoPath != null) {
				await UpdateVideoTitleIfNecessary (originalVideoPath);
				await VideoRecordings.AddVideoRecording (originalVideoPath, CurrentVideo.Id, 0,string.Empty,true);
			}
		}

		/// <summary>
		/// Paths that contain "assets-library" (checked in lower case) are skipped, so such imports
		/// keep the current title.
		/// </summary>
		async Task UpdateVideoTitleIfNecessary(string videoPath)
		{			
			if (videoPath.ToLower ().Contains ("assets-library") == false) {
				// Greedy matching takes the name between the last slash and the last dot, e.g.
				// "/videos/salsa.step.mov" gives "salsa.step"; a path with no slash or dot gives
				// an empty string.
				var matchedString = Regex.Match (videoPath, @".*\/(?<MatchedString>.*)\..*").Groups["MatchedString"].Value;
				// An empty or default title is replaced at once; a different title is replaced
				// only after the user confirms.
				if (string.IsNullOrEmpty (CurrentVideo.Title) || CurrentVideo.Title == TblVideos.DefaultVideoTitle) {
					CurrentVideo.Title = matchedString;
				} 
				else if (CurrentVideo.Title != matchedString) 
				{
					var result = await DisplayAlert ("Overwriting Existing Title", string.Format("The new title\n\n{0}\n\nis different than your old one\n\n{1}\n\nDo you want to replace it?",matchedString,CurrentVideo.Title),"YES","NO");
					if (result == true) {
						CurrentVideo.Title = matchedString;
					}
				}
			}
		}

		public async Task OnNewThumbNails(string videoSourcePath, int videoID, byte[] imageData)
		{
			VideoRecordings.AddNewThumbNails (videoSourcePath, videoID, imageData);
		}

		public async Task OnNewVideo(string videoPath,string youtubeThumbnail = "")
		{	
			// YouTube keys carry no file name, so only local paths can change the title.
			if (VideoPath.IsYouTubeSource(videoPath) == false) {
				await UpdateVideoTitleIfNecessary (videoPath);
			}
			await VideoRecordings.AddVideoRecording (videoPath,CurrentVideo.Id,0,youtubeThumbnail,true);
		}

		/// <summary>
		/// Keeps a second tap from pushing another player while an alert or push is still being
		/// awaited.
		/// </summary>
		bool isVideoPageStarted = false;
		async void OnTapGestureRecognizerTapped(object sender, EventArgs e)
		{
			if (!isVideoPageStarted) 
			{
				isVideoPageStarted = true;
				if (VideoPath.GetSourceID (CurrentVideo.YoutubeVideoKey) == VideoPath.SourceID.Unknown) {
					await DisplayAlert ("No video available", "record one yourself or download via internet source (Youtube, GoogleDrive, DropBox ...)", "OK");
				}
				else if (VideoPath.IsInternetSource (CurrentVideo.YoutubeVideoKey) &&
				         Plugin.Connectivity.CrossConnectivity.Current.IsConnected == false) {
					await DisplayAlert ("No Internet Connection", " ", "OK");
				}
				else 
				{
					VideoPlayerPage = new VideoPlayerPage (CurrentVideo);
					await Navigation.PushModalAsync (VideoPlayerPage);
				}				
				// Reset after every branch, so the next tap is handled again.
				isVideoPageStarted = false;
			}
		}

        public void ResetNeedsUpdate() {
            CurrentDanceMove.NeedsUpdate = false;
        }	

		async void OnRemove(object sender, EventArgs e)
		{	
			var remove = false;
			// Only records stored with a positive Id ask to be deleted; an unsaved one is just
			// left.
			if (CurrentDanceMove.Id > 0)
			{
				remove = await DisplayAlert ("remove video", "from your library", "yes", "no");

				if (remove == true) 
				{
					// The record is deleted first, then the filter tag list is rebuilt and the
					// files and thumbnails of the video are removed.
					await App.DanceMovesRepo.DeleteMoveAsync (CurrentDanceMove.Id);
					await MelroLix.Pages.Filter.InitializeTagList();
					await VideoRecordings.RemoveVideoLeftOvers (CurrentDanceMove.YoutubeVideoKey,CurrentDanceMove.Id,false);
					await VideoRecordings.Done ();
				}
			}
			// Cleared unless a stored video is kept, so leaving through PopAsync below asks to save
			// only the edits of a video the user kept.
			if (remove == true || CurrentDanceMove.Id <= 0)
			{
				CurrentDanceMove.NeedsUpdate = false;
			}
			await Navigation.PopAsync();
		}

		async Task OnURLFromClipboard()
		{
			try {

				await Navigation.PushModalAsync (new BusyPage ("... retrieving Data ..."), false);

				var internetVideo = new InternetVideo ();
				string link = internetVideo.FetchVideoKeyFromClipBoard ();

				// YouTube links fetch their data; links of other known sources are stored as the
				// key unchanged; unknown links import nothing.
				var sourceId = VideoPath.GetSourceID (link);
				bool result = false;

				if (sourceId == VideoPath.SourceID.YouTube) {
					result = await internetVideo.RetrieveDataFromYoutubeLink (link, MelroLix.Pages.Details.GetCurrentVideo (), true); 	
				} else if (sourceId == VideoPath.SourceID.Unknown) {
					result = false;
				} else {
					CurrentVideo.YoutubeVideoKey = link;
					result = true;
				}

				if (result == true) {
					await OnNewVideo (MelroLix.Pages.Details.GetCurrentVideo ().YoutubeVideoKey, MelroLix.Pages.Details.GetCurrentVideo ().ThumbNailVideo);
				}
				// Marked as edited even when nothing was imported.
				CurrentVideo.NeedsUpdate = true;
			} 
			catch (Exception ) 
			{
				await DisplayAlert ("Import video failed", "probably internet issues. Try again later.", "OK");
			}

			// Reached after success and after a handled failure, so the busy page is always
			// closed.
			await Navigation.PopModalAsync (false);
		}
                                
		async void OnRestoreFromDB(object sender, EventArgs e) 
		{	
			// An unsaved video (Id -1) has no stored copy to go back to.
			if (CurrentVideo.Id != -1) {
				var currentMoveFromDB = await App.DanceMovesRepo.GetMoveAsync (CurrentVideo.Id); 	
				CurrentVideo.FillContent (currentMoveFromDB);
				await InitializeContent ();
				// Cleared after InitializeContent, because reloading the tags would otherwise
				// leave the restored record looking edited.
				CurrentVideo.NeedsUpdate = false;
			}
		}

		public void PreviewImageStatus(bool busy)
		{
			// Runs on the main thread, so it can be called from background work; exactly one of
			// the image and the spinner is visible.
			Device.BeginInvokeOnMainThread(() => {
				if (busy) {
					PreviewImage.IsVisible = false;
					PreviewIndicator.IsVisible = true;
				} else {
					PreviewImage.IsVisible = true;
					PreviewIndicator.IsVisible = false;
				}
			});
		}

		// IVideoDetailsBasePage
		public TblVideos CurrentVideo { 
			get {
				return CurrentDanceMove;
			}
			set {
				CurrentDanceMove = value;
			}
		}

		/// <summary>
		/// Saves the view time with the duration and thumbnail offset, then refreshes the list
		/// page; any exception is dropped, so leaving the page never fails because of this.
		/// </summary>
		async Task UpdateLastViewedDateTime()
		{	
			try{
				CurrentVideo.LastViewed = DateTime.Now;

				await App.DanceMovesRepo.UpdateLastViewedAsync (CurrentVideo.Id,CurrentVideo.LastViewed,
					CurrentVideo.Duration,CurrentVideo.ThumbNailOffset);   
				await MelroLix.Pages.List.UpdateFilteredMovesList();
			}
			catch(Exception) 
			{

			}
		}

        public String GetYoutubeKey() 
		{
			return CurrentVideo.YoutubeVideoKey;
		}

		#region events
		protected override void OnDisappearing ()
		{
			base.OnDisappearing ();
			// Not awaited, so the page goes without waiting for the database write.
			UpdateLastViewedDateTime ();

		}		
			

		protected override void OnAppearing()
		{	
			base.OnAppearing();	
			// Sub-pages are gone once this page shows again, so the stop calls have nothing to act
			// on.
			VideoPlayerPage = null;
			_youtubePage = null;

			// Runs when the page returns from the tags page; if UpdateCurrentTags refuses the
			// edits, a new tags page is pushed again.
			SaveCurrentTagData ();
		}

		async void SaveCurrentTagData ()
		{	
			if (_moveDetailsTagsPage != null) {
				var tagsAccepted = await _moveDetailsTagsPage.UpdateCurrentTags ();

				if (tagsAccepted) {
					_moveDetailsTagsPage = null;
				} else {
					_moveDetailsTagsPage = new VideoDetailsTagsPage ();
					await Navigation.PushAsync (_moveDetailsTagsPage, true);
				}
			}
		}
		#endregion events
	}
}
