/*
 * Shows the filtered list of videos and lets the user sort, select, delete, share, back up and
 * import entries. UpdateFilteredMovesList fetches rows from App.DanceMovesRepo using the filter
 * page's tags, search string, key and mode. FillLocalDanceMovesList copies those rows into
 * DanceMovesList, and UpdateSorting binds an ordered view of that list to the list view on the
 * main thread. The sort field and direction are read from Settings in the constructor and written
 * back whenever the picker or the direction label changes them. HandleIntent acts on pending
 * AppIntents by importing an XML list, opening a new video or downloading a playlist, and then
 * clears the intents. When the page reappears, UpdateCurrentMove decides whether the video open in
 * Pages.Details is added, updated or discarded, and SaveCurrentVideoData uses its result to choose
 * between returning to the player and finishing the save.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Net.Http;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Collections.ObjectModel;

using Xamarin.Forms;


namespace MelroLix
{
	public partial class VideoListPage : ContentPage
	{
		public static string IntentEvent = "nothing yet";
		/// <summary>
		/// Static lock held by UpdateSorting only while it posts the sort to the main thread; the
		/// sort itself runs later, after the lock has been released.
		/// </summary>
		private static readonly object locker = new object();
		/// <summary>
		/// Picker indexes and stored settings are cast straight to this enum, so its member order
		/// must match the order of the keys in sortingChoice (Title is 0, DateCreated is 6).
		/// </summary>
		public enum SortingByFieldEnum {Title, LastViewed, New, DateAdded, Level, Rating, DateCreated};
		/// <summary>
		/// The picker is filled in the order this dictionary enumerates its keys, and that index is
		/// cast back to SortingByFieldEnum, so reordering these keys or the enum breaks the
		/// mapping.
		/// </summary>
		Dictionary<string, SortingByFieldEnum> sortingChoice = new Dictionary<string, SortingByFieldEnum> { {"Title", SortingByFieldEnum.Title} , { "Last Viewed", SortingByFieldEnum.LastViewed }, { "New Videos", SortingByFieldEnum.New }, { "Date Added", SortingByFieldEnum.DateAdded},  { "Level", SortingByFieldEnum.Level }, { "Rating", SortingByFieldEnum.Rating }, { "Date Created", SortingByFieldEnum.DateCreated} };
		/// <summary>
		/// Persisted in Settings as its integer value, 0 or 1.
		/// </summary>
		public enum SortingDirectionEnum { Ascending, Decending};
		/// <summary>
		/// The picker index last acted on; OnPickerUnfocused compares against it so the sort only
		/// reruns when the choice really changed.
		/// </summary>
		private int _lastPickerIndex;
		/// <summary>
		/// Re-entry guard: while one refresh is awaiting the repository, further
		/// UpdateFilteredMovesList calls return without doing anything.
		/// </summary>
		private bool _UpdateFilteredMoveListInUse;

		public VideoListPage ()
		{
			Title = string.Empty;

			try {
				// If the stored resolution can't be converted, the catch uses the recommended
				// quality instead.
				VideoProperties.VideoQuality = Convert.ToInt16 (Settings.VideoResolutionProp);
			} catch {
				VideoProperties.VideoQuality = VideoProperties.RecommendedVideoQuality;
			}

			try {
				// A number that converts but lies outside the enum still casts without an
				// exception; UpdateSorting's default branch then orders by LastViewed.
				SortingByField = (SortingByFieldEnum) Convert.ToInt16 (Settings.SortedByProp);
			} catch {
				SortingByField = SortingByFieldEnum.LastViewed;
			}

			try {
				SortingDirection = (SortingDirectionEnum) Convert.ToInt16 (Settings.SortingOrderProp);
			} catch {
				SortingDirection = SortingDirectionEnum.Decending;
			}

			// The labels and picker declared in XAML exist only after this call, so the settings
			// are read first and the controls are filled afterwards.
			InitializeComponent ();

			SortedByLabel.Text = SortingByField.ToString();
			SortedDirectionLabel.Text = SortingDirection.ToString();

			// Sortingby buttons
			SortedByLabel.GestureRecognizers.Add (new TapGestureRecognizer 
				{
					Command = new Command ((object parameter) =>
						{
							// Tapping the sort label opens the picker instead of cycling through
							// fields.
							OnSortingByClicked ();
						})
				});

			SortedDirectionLabel.GestureRecognizers.Add (new TapGestureRecognizer 
				{
					Command = new Command ((object parameter) =>
						{
							// Tapping the direction label flips between ascending and descending.
							OnSortingDirection ();
						})
				});

			foreach (string item in sortingChoice.Keys) {
				SortingPicker.Items.Add (item);
			}

			// The index equals the enum value because the entries were added in enum order, e.g.
			// LastViewed (1) selects "Last Viewed".
			SortingPicker.SelectedIndex = (int) SortingByField;
			// Seeded here so that the first unfocus without a change does not trigger a re-sort.
			_lastPickerIndex = SortingPicker.SelectedIndex;

			// On iOS the choice is applied when the picker loses focus and only if the index
			// moved; other platforms apply every index change at once.
			if (Device.OS == TargetPlatform.iOS) {
				SortingPicker.Unfocused += OnPickerUnfocused;
			} else {
				SortingPicker.SelectedIndexChanged += OnSortingChanged;
			}

		}

		/// <summary>
		/// Null until the first UpdateFilteredMovesList; the methods below that iterate it rely on
		/// that call having run.
		/// </summary>
		public IList<DanceMovesFilteredListEntry> DanceMovesList {get; set;}
		public SortingByFieldEnum SortingByField {get; set;}
		public SortingDirectionEnum SortingDirection {get; set;}


		/// <summary>
		/// Pushes up to three modal pages: the preload page when fewer than two videos are in use,
		/// the purchase splash when the app hasn't been bought, and the what's-new page when the
		/// stored version differs.
		/// </summary>
		public async Task DisplaySplashScreens ()
		{
			// First time ever populate list and go through the initial sequence of first Launch of the App 
			if (await App.DanceMovesRepo.GetUsedVideoCountAsync() < 2) {
				await Navigation.PushModalAsync (new PreloadPage(App.ProductBaseContexInstance.GetPreloadVideoList()), true);
			}

			if (!App.InAppBilling.HasAppBeenPurchased ()) {
				// Not awaited, so the version check below runs straight away.
				Navigation.PushModalAsync (new SplashScreen (), true);
			}

			if (Settings.WhatsNewProp != App.ProductBaseContexInstance.GetProductVersion()) {
				await Navigation.PushModalAsync (new WhatsNew (), true);
				// The version is stored only after the page has been shown, so the what's-new page
				// appears once per version.
				Settings.WhatsNewProp = App.ProductBaseContexInstance.GetProductVersion();
			}
		}


		void OnPickerUnfocused(object sender, FocusEventArgs e)
		{
			// Acts only on a real change of index; closing the picker on the same entry does
			// nothing.
			if (_lastPickerIndex != ((Picker)e.VisualElement).SelectedIndex)
			{
				_lastPickerIndex = ((Picker)e.VisualElement).SelectedIndex;
				OnSortingChanged (sender, e);
			}
		}


		void OnSortingByClicked ()
		{
			// Focusing the picker is what opens it; this is posted to the main thread because it
			// touches UI.
			Device.BeginInvokeOnMainThread( () => {
				SortingPicker.Focus();
			});
		}


		void OnSortingChanged (object sender, EventArgs e)
		{
			Device.BeginInvokeOnMainThread ( () => {
				// An index of -1 means nothing is chosen, which falls back to LastViewed.
				if (SortingPicker.SelectedIndex == -1) { 
					SortingByField = SortingByFieldEnum.LastViewed;
				} else {
					SortingByField = (SortingByFieldEnum) SortingPicker.SelectedIndex;
				}
				// The raw picker index is stored, and the constructor casts it back to the enum.
				Settings.SortedByProp = Convert.ToString(SortingPicker.SelectedIndex);
				SortedByLabel.Text =  SortingByField.ToString();
				UpdateSorting ();
			});
		}


		void OnSortingDirection ()
		{
			Device.BeginInvokeOnMainThread (() => {
				if (SortingDirection == SortingDirectionEnum.Ascending) { 
					SortingDirection = SortingDirectionEnum.Decending;
				} else {
					SortingDirection = SortingDirectionEnum.Ascending;
				}
				SortedDirectionLabel.Text =  SortingDirection.ToString();
				// Stored as 0 or 1, e.g. switching to Ascending stores "0".
				Settings.SortingOrderProp = Convert.ToString((int)SortingDirection);
				UpdateSorting ();
			} );
		}


		// This comes from the app-extension call. Try to make a call back online to retrieve i.e. a playlist of a video mentioned
		// just in case there was an intent sent by the mobile provider app
		// also checks if a Video needs to be opened 
		public async Task HandleIntent()
		{
			// Only the first non-empty intent is handled, checked in this order: file content,
			// YouTube key, local video file, playlist URL.
			int count = 0;
			string fileString = AppIntents.GetFileString ();
			string youtubeString = AppIntents.GetYoutubeString ();
			string videoFile = AppIntents.GetVideoFile ();
			string playlistURL = AppIntents.GetPlaylistURL ();
			// Used after an import to consolidate the thumbnails of the newly added entries.
			ThumbNails newSet = new ThumbNails ();

			if (!String.IsNullOrEmpty (fileString)) {
				// Every branch stops here when the free-tier limit is reached, which returns
				// before ResetIntents at the end.
				if (await LimitationReached ()) return;

				if (fileString.StartsWith("<?xml", StringComparison.OrdinalIgnoreCase)) {
					//imported data has been stored in the database
					await BusyOn ("... importing list ...");
					try {
						// FillDBContent returns the number of new entries, which is then shown to
						// the user.
						count = await App.DanceMovesRepo.FillDBContent (fileString);
						newSet.ConsolidateVideoThumbnails ();
						await DisplayImportedResult (count);
						await BusyOff ();
					} catch (Exception) {
						// A list that can't be read takes the busy page off and says so.
						await BusyOff ();
						await DisplayAlert ("Can't import file", "type not supported", "OK");
					}
					// The tag list is rebuilt whether the import succeeded or not, so the filter
					// counters match the database.
					await Pages.Filter.InitializeTagList ();
				} else {
					await DisplayAlert ("Can't import file", "type not supported", "OK");
				}
			} else if (!String.IsNullOrEmpty (youtubeString)) {
				if (await LimitationReached ()) return;
				if (youtubeString.Length > 0) {
					// new video is starting. Save old new game if Details are open and show videolist
					TblVideos defaultVideo = new TblVideos ();
					defaultVideo.YoutubeVideoKey = youtubeString;

					// An open details page is marked as not needing a save and its pop-ups are
					// closed before a new video replaces it.
					if (Pages.Details != null) {
						Pages.Details.NeedsUpdate (false);
						await Pages.Details.CloseAllPopUps();
					}
					await NewVideo (defaultVideo);
				}
			} else if (!String.IsNullOrEmpty (videoFile)) {
				if (await LimitationReached ()) return;
				TblVideos defaultVideo = new TblVideos ();
				// A negative Id marks an unsaved video; UpdateCurrentMove treats it as new and
				// adds it.
				defaultVideo.Id = -1;

				// The greedy pattern takes the text between the last slash and the last dot, e.g.
				// "/clips/turn.mp4" gives "turn"; a path with no slash or no dot gives an empty
				// title.
				defaultVideo.Title = Regex.Match (videoFile, @".*\/(?<MatchedString>.*)\..*" ).Groups["MatchedString"].Value;
				// The local path is stored in the key field and used as the video's source.
				defaultVideo.YoutubeVideoKey = videoFile;

				if (Pages.Details != null) {
					Pages.Details.NeedsUpdate (false);
					await Pages.Details.CloseAllPopUps();
				}
				await NewVideo (defaultVideo);
			} else if (!String.IsNullOrEmpty (playlistURL)) {
				if (await LimitationReached ()) return;
				// The client is disposed when this branch's block ends.
				using var httpClient = new HttpClient ();
				// After ten seconds the request throws, and because busyPage is still null the
				// catch shows the "Timeout" alert.
				httpClient.Timeout = TimeSpan.FromMilliseconds (10000);

				BusyPage busyPage = null;
				try {
					HttpResponseMessage response;
					string content;

					// A URL that isn't an internet source leaves content null, which leads to the
					// "Playlist not found" alert.
					if (VideoPath.IsInternetSource (playlistURL)) {
						response = await httpClient.GetAsync (new Uri(playlistURL));
						content = response.Content.ReadAsStringAsync().Result;
						response.Dispose ();
					} else {
						content = null;
					}

					if (String.IsNullOrEmpty (content)) {
						await DisplayAlert ("Playlist not found", "Looks like this playlist has been removed. Check with your playlist provider", "OK");
					} else  if (content.StartsWith("<?xml")) {
						// Set just before the import so the catch can tell a failed import from a
						// failed download.
						busyPage = await BusyOn ("... importing list ...");
						count = await App.DanceMovesRepo.FillDBContent (content);
						newSet.ConsolidateVideoThumbnails ();
						await DisplayImportedResult (count);
						await BusyOff ();
						await Pages.Filter.InitializeTagList ();
					} else {
						await DisplayAlert ("Can't import Playlist", "This playlist is not supported or has been removed. Check with your playlist provider", "OK");
					}
				} catch (Exception) {
					if (busyPage != null) {
						// The list came but its import failed.
						await BusyOff ();
						await DisplayAlert ("Can't import Playlist", "This playlist is not supported or has been removed. Check with your playlist provider", "OK");
					} else {
						// Any failure before the busy page was shown, including HTTP errors, is
						// reported as a connection problem.
						await DisplayAlert ("Timeout", "Probably internet issues. Check your connection and try again.", "OK");
					}
				}
			}

			// reset all intents. If we need them, they are recreated 
			AppIntents.ResetIntents ();
		}


		async void OnCloud (object sender, EventArgs e)
		{
			// check if network is available to connect to the shop
			if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected) {
				// The shop URL is built from the product name.
				await Navigation.PushAsync(new BrowserPage("http://www." + App.ProductBaseContexInstance.GetProductName() + ".com/video-material"), true);
			} else {
				await DisplayAlert("No Internet Connection", " ", "OK");
			}
		}


		/// <summary>
		/// Flags only the first entry with this id so its thumbnail is reloaded; nothing happens if
		/// no entry matches.
		/// </summary>
		public void RefreshList(int videoID)
		{
			foreach (DanceMovesFilteredListEntry item in DanceMovesList) {
				if (item.Id == videoID) {
					item.RefreshThumbnail = true;
					break;
				}
			}
		}


		public async Task UpdateFilteredMovesList()
		{
			// Calls made while the database is initializing or another refresh is running are
			// dropped, not queued.
			if (!_UpdateFilteredMoveListInUse && !DanceMovesRepository.DbIsInitializing) {
				_UpdateFilteredMoveListInUse = true;
				IList<TblVideos> tempItems = await App.DanceMovesRepo.GetFilteredMovesAsync (Pages.Filter.GetSwitchedOnTagIds (),
					                            Pages.Filter.GetSearchString (), Pages.Filter.GetSelectedKeyOfVideo(), Pages.Filter.GetSelectedModeOfVideo());

				// A new collection replaces the old one, so selection flags from before are lost.
				FillLocalDanceMovesList (tempItems);
				UpdateSorting ();
				Pages.Filter.UpdateFoundCounter (DanceMovesList.Count);
				// A refresh also leaves selection mode by hiding the selector bar.
				Selector.IsVisible = false;
				StatusBar.IsVisible = true;
				_UpdateFilteredMoveListInUse = false;
			}
		}


		void FillLocalDanceMovesList (IList<TblVideos> videos)
		{
			// Rows are copied in repository order; UpdateSorting imposes the display order
			// afterwards.
			DanceMovesList = new ObservableCollection<DanceMovesFilteredListEntry> ();

			for (int i = 0; i < videos.Count; i++) {
				DanceMovesFilteredListEntry entry = new DanceMovesFilteredListEntry ();
				entry.Id = videos [i].Id;
				entry.Title = videos [i].Title;
				entry.YoutubeVideoKey = videos [i].YoutubeVideoKey;
				entry.DateAdded = videos [i].DateAdded;
				// Rating and Level are copied as descriptions, so sorting by them compares text.
				entry.Rating = videos [i].RatingDescription;
				entry.Level = videos [i].LevelDescription;
				entry.DateCreated = videos [i].DateCreated;
				entry.LastViewed = videos [i].LastViewed;

				// if it has no last viewed date or if it's still the system default date, then that's a new video, just entered into the list
				// not yet shoed to the user
				if (videos [i].LastViewed.CompareTo (DateTime.Parse ("1980-01-01")) > 0) {
					// Only a LastViewed later than the cutoff parsed above counts as seen; an
					// unset default date therefore marks the entry as new.
					entry.IsNew = false;
				} else {
					entry.IsNew = true;
				}

				DanceMovesList.Add (entry);
			}
		}


		void OnHelp (object sender, System.EventArgs e)
		{
			Device.OpenUri (new Uri ("http://www." + App.ProductBaseContexInstance.GetProductName() + ".com/help"));
		}


		void OnFeedback (object sender, System.EventArgs e)
		{
			// The subject carries the platform's app info string so the feedback names the app
			// build.
			IAppInfo appInfo = DependencyService.Get<IAppInfo>();
			string mySubject = "Feedback from a caring user for " + appInfo.AppInfoString;
			string myBody = "Hello Alex,\nI would like to give you some constructive feedback to your app to help you make it even better.\n\nI'm using:\nMobile Devicexxx\n\nHere my feedback:\n\nIn case of design, usability or misspellings:\n...\n\nIn case of new ideas:\n...\n\nIn case of a bug:\nHere what happend and how I can reproduce it:\n...\n\nThanks for your product. Can't wait to see my suggestions implemented,\nMyName\n\nP.S. I love sharing my lists with others through email";
			// Both parts are URL-encoded so that spaces and line breaks survive inside the mailto
			// URI.
			mySubject = PCLWebUtility.WebUtility.UrlEncode(mySubject);
			myBody = PCLWebUtility.WebUtility.UrlEncode(myBody);
			string myMail = "mailto:" + "alex@danceclips.example" + "?subject=" + mySubject + "&body=" + myBody;
			Device.OpenUri (new Uri(myMail));
		}


		void OnDeleteList(object sender, System.EventArgs e)
		{
			// we need to perform the deletion first to see, if there were any videos to be able to delete in the first place
			if ((SendButton.IsVisible == true) && (Selector.IsVisible == true)) {
			} else {
				// Unless the bar is already open in share mode, every entry is preselected and the
				// selector is opened; in share mode the current ticks are kept and only the
				// buttons swap.
				foreach (DanceMovesFilteredListEntry item in DanceMovesList) {
					item.IsSelected = true;
				}
				TickAllSelections (true);
				// If the bar is already open in delete mode, ViewSelector(true) closes it, so a
				// second press turns the bar off.
				ViewSelector (true);
			}

			SendButton.IsVisible = false;
			DeleteButton.IsVisible = true;
		}


		void OnShareVideoList(object sender, System.EventArgs e)
		{
			// Mirrors OnDeleteList: an open delete bar keeps its ticks and swaps to the send
			// button.
			if ((DeleteButton.IsVisible == true) && (Selector.IsVisible == true)) {
			} else {
				foreach (DanceMovesFilteredListEntry item in DanceMovesList) {
					item.IsSelected = true;
				}
				TickAllSelections (true);
				ViewSelector (true);
			}

			SendButton.IsVisible = true;
			DeleteButton.IsVisible = false;
		}


		async void OnExecuteDeleteList(object sender, System.EventArgs e)
		{
			if (DanceMovesList.Count == 0) {
				await DisplayAlert ("Nothing to delete", "looks like your list is empty", "OK");
			} else {
				foreach (var item in DanceMovesList) {
					if (item.IsSelected) {
						// The confirmation is asked for each selected entry, and answering CANCEL
						// stops the loop at that entry.
						if ((await DisplayAlert ("Delete selected Videos?", "", "OK", "CANCEL")) == false) break;
						VideoRecordings VideoRecording = new VideoRecordings (this, null);
						// Files left behind are removed using the entry's key and id before its
						// database row is deleted.
						await VideoRecording.RemoveVideoLeftOvers (item.YoutubeVideoKey, item.Id, false);
						await App.DanceMovesRepo.DeleteMoveAsync (item.Id); 
					}
				}

				// reset the tags to refresh the counter
				await Pages.Filter.InitializeTagList ();
			}
			// The selector closes on every path, including an empty list.
			ViewSelector (false);
		}


		void OnTapSelectorAll(object sender, System.EventArgs e)
		{
			// _allSelector holds the state the next tap applies, so taps alternate between ticking
			// and clearing.
			TickAllSelections (_allSelector);
		}


		void TickAllSelections (bool state)
		{
			// The image shows the new state and _allSelector is set to the opposite value for the
			// next tap.
			if (state == true) {
				SelectorAllImage.Source = ImageSource.FromFile ("tickboxwhitetick70.png");
				_allSelector = false;
			} else {
				SelectorAllImage.Source = ImageSource.FromFile ("tickboxemptytick70.png");
				_allSelector = true;
			}
			
			foreach (DanceMovesFilteredListEntry item in DanceMovesList) {
				item.IsSelected = state;
			}
		}

		void OnCancelSelector(object sender, System.EventArgs e)
		{
			ViewSelector (false);
		}


		void ViewSelector (Boolean status)
		{
			// The bar opens only when asked and currently hidden; every other call closes it and
			// makes all entries unselectable.
			if ((status == true) && (Selector.IsVisible == false)) {
				Selector.IsVisible = true;
				StatusBar.IsVisible = false;
			} else {
				status = false;
				Selector.IsVisible = false;
				StatusBar.IsVisible = true;
			}

			foreach (DanceMovesFilteredListEntry item in DanceMovesList) {
				item.IsSelectable = status;
			}
		}


		/// <summary>
		/// Starts true, so the first tap on the all-box ticks every entry.
		/// </summary>
		private Boolean _allSelector = true;

		async void OnExecuteSendList(object sender, System.EventArgs e)
		{
			BusyIndicator.IsVisible = true;
			List<int> idList = new List<int> ();
			foreach (var item in DanceMovesList) {
				// Only selected entries with an internet source are exported; local videos are
				// left out.
				if (item.IsSelected && VideoPath.IsInternetSource (item.YoutubeVideoKey)) {
					idList.Add (item.Id);
				}
			}

			if (idList.Count > 0) {
				ImportExportList listToBeSaved = new ImportExportList ();
				string productName = App.ProductBaseContexInstance.GetProductName();
				// An empty file name signals that the playlist couldn't be written, as checked
				// below.
				string fileName = await listToBeSaved.SavePlayList (productName + "CurrentPlaylist.wst", idList);

				if (fileName.Length != 0) {
					// The count shown is that of online videos only, not of all ticked entries.
					if (await DisplayAlert ("Sharing your videos", String.Format("You are just about to share {0} videos, online videos only", idList.Count), "OK", "CANCEL")) {
						ISharePlayList playlist = DependencyService.Get<ISharePlayList>();
						string message = "<h3>Want to know what videos your friend wants to share with you?</h3>" +
							"Here is how to find out:" + 
							"<ul>" +
							"<li>You must have " + productName + " App installed on your mobile device. <a href=\"http://www."+ productName + ".com/download-"+ productName + "\">Download here</a></li>" + 
							"<li>Open this email on your mobile device</li>" +
							"<li>Long press the attachment on iOS or Click on the attachment on Android</li>" +
							"<li>Your device will give you a choice of apps to open it. Choose " + productName + "</li>" + 
							"<li>" + productName + " should open and import your friends playlist</li>" +
							"<li>The new videos will be flagged with a little star on the right in the list</li>" +
							"<li>Happy watching</li>" +
							"</ul>" +
							"<br/>Also check us out on our website" +
							"<h4><a href=\"http://www."+ productName + ".com\">www."+ productName + ".com</a></h4>" +
							"<br/>Thank you for using " + productName + ", the mobile app that carries your dance move clips in your pocket";

						playlist.SendPlaylistTo( fileName, new string[] { "" }, productName + ": A friend just sent you video play list", message);
					}
				} else {
					await DisplayAlert ("Playlist Error", "Something went wrong to create the playlist to send. Please try again.", "OK");
				}
			} else {
				await DisplayAlert ("Nothing to share", "please select at least one video", "OK");
			}
			// The busy indicator is cleared and the selector closed on every path.
			BusyIndicator.IsVisible = false;
			ViewSelector (false);
		}


		/// <summary>
		/// Pushes the busy page without awaiting it and returns it; HandleIntent uses a non-null
		/// result as the sign that an import has started.
		/// </summary>
		public async Task<BusyPage> BusyOn (string title)
		{
			BusyPage busyPage = new BusyPage (title);
			Navigation.PushModalAsync (busyPage, true);
			return busyPage;
		}


		public async Task BusyOff ()
		{
			// Pops whatever modal page is on top, so each call must follow a matching BusyOn.
			Navigation.PopModalAsync (true);
		}
			

		public void UpdateSorting()
		{
			lock (VideoListPage.locker) {
				// The ordering is built on the main thread and evaluated lazily when the list view
				// enumerates it.
				Device.BeginInvokeOnMainThread ( () => {
					IOrderedEnumerable<DanceMovesFilteredListEntry> sortedDanceMovesList;  

					if (SortingDirection == SortingDirectionEnum.Ascending) {
						switch (SortingByField) {
						case SortingByFieldEnum.DateAdded:
							sortedDanceMovesList = DanceMovesList.OrderBy (element => element.DateAdded);
							break;
						case SortingByFieldEnum.DateCreated:
							sortedDanceMovesList = DanceMovesList.OrderBy (element => element.DateCreated);
							break;
						case SortingByFieldEnum.LastViewed:
							sortedDanceMovesList = DanceMovesList.OrderBy (element => element.LastViewed);
							break;
						case SortingByFieldEnum.Level:
							sortedDanceMovesList = DanceMovesList.OrderBy (element => element.Level);
							break;
						case SortingByFieldEnum.Rating:
							sortedDanceMovesList = DanceMovesList.OrderBy (element => element.Rating);
							break;
						case SortingByFieldEnum.Title:
							sortedDanceMovesList = DanceMovesList.OrderBy (element => element.Title);
							break;
						case SortingByFieldEnum.New:
							// IsNew sorts false before true, so ascending order lists already-seen
							// videos first.
							sortedDanceMovesList = DanceMovesList.OrderBy (element => element.IsNew);
							break;
						// Reached by an out-of-range stored setting; such a value falls back to
						// LastViewed order.
						default:
							sortedDanceMovesList = DanceMovesList.OrderBy (element => element.LastViewed);
							break;
						}
					} else {
						switch (SortingByField) {
						case SortingByFieldEnum.DateAdded:
							sortedDanceMovesList = DanceMovesList.OrderByDescending (element => element.DateAdded);
							break;
						case SortingByFieldEnum.DateCreated:
							sortedDanceMovesList = DanceMovesList.OrderByDescending (element => element.DateCreated);
							break;
						case SortingByFieldEnum.LastViewed:
							sortedDanceMovesList = DanceMovesList.OrderByDescending (element => element.LastViewed);
							break;
						case SortingByFieldEnum.Level:
							sortedDanceMovesList = DanceMovesList.OrderByDescending (element => element.Level);
							break;
						case SortingByFieldEnum.Rating:
							sortedDanceMovesList = DanceMovesList.OrderByDescending (element => element.Rating);
							break;
						case SortingByFieldEnum.Title:
							sortedDanceMovesList = DanceMovesList.OrderByDescending (element => element.Title);
							break;
						case SortingByFieldEnum.New:
							// Descending order puts new videos at the top.
							sortedDanceMovesList = DanceMovesList.OrderByDescending (element => element.IsNew);
							break;
						default:
							sortedDanceMovesList = DanceMovesList.OrderByDescending (element => element.LastViewed);
							break;
						}
					}
					// The list view is bound to the ordered sequence, not to DanceMovesList
					// itself.
					danceMovesList.ItemsSource = sortedDanceMovesList;
				});
			}
		}


		public async void OnNewVideo (object sender, EventArgs e)
		{
			TblVideos defaultVideo = new TblVideos();
			defaultVideo.YoutubeVideoKey = string.Empty;
			// An empty key with Id -1 opens a blank entry that UpdateCurrentMove later adds as
			// new.
			defaultVideo.Id = -1;

			await NewVideo (defaultVideo);
		}


		async Task NewVideo (TblVideos newVideo)
		{
			if (await LimitationReached ()) return;
			// Replaces the shared details page with one for this video before pushing it.
			Pages.NewDetails (newVideo);
			await Navigation.PushAsync((Page)Pages.Details);
		}


		public async Task<bool> LimitationReached()
		{
			bool playCount = false;
			bool buyCount = false;

			// True only when the app isn't bought, the demo period is over and the list has at
			// least 20 entries, e.g. 19 entries gives false and 20 gives true.
			if (!App.InAppBilling.HasAppBeenPurchased() && 
				!App.InAppBilling.IsDemoPeriod() && DanceMovesList.Count >= 20) {
				buyCount = true;
				playCount = await DisplayAlert ("Your first month is over", 
						String.Format("You can still use this app for free. You will have one restriction though. You can't add new videos, if your list has more than {0} entries.\nYou have to delete some before you can add new ones\n\n" +
							"Want unlimited amount of videos in your list?", 20), 
							"Yes", "Not right now");
				if (playCount) {
					// Starting a purchase doesn't change the result; the caller still stops this
					// time.
					App.InAppBilling.BuyProduct (App.InAppBilling.UnlimitedAmountOfVideoClips ());
				}
			}
			return buyCount;
		}


		async void OnItemTapped (object sender, ItemTappedEventArgs e)
		{
			// Unsubscribed while the awaits run so that extra taps are ignored; it is
			// re-subscribed at the end.
			danceMovesList.ItemTapped -= OnItemTapped;
			DanceMovesFilteredListEntry entry = (DanceMovesFilteredListEntry)e.Item;

			// tap once on the cell in normal mode = opening the Video
			if (entry.IsSelectable == false)
			{
				// In normal mode the entry is reloaded from the database by id and opened in the
				// details page.
				TblVideos video = await App.DanceMovesRepo.GetMoveAsync (entry.Id);
				Pages.NewDetails (video);
				await Navigation.PushAsync ((Page)Pages.Details);
			}
			else
			{
				// In selection mode a tap only toggles the tick.
				if (entry.IsSelected) {
					entry.IsSelected = false;
				} else {
					entry.IsSelected = true;
				}
			}

			((ListView)sender).SelectedItem = null;
			danceMovesList.ItemTapped += OnItemTapped;
		}


		async void OnSettings(object sender, System.EventArgs e)
		{
			List<string> myArray = new List<string> (new string[] { });

			myArray.Add("WhatsNew");
			// "Buy" is offered only when the app hasn't been purchased.
			if (!App.InAppBilling.HasAppBeenPurchased()) {
				myArray.Add("Buy");
			}
			myArray.Add("Pre-load videos");
			myArray.Add("Video Quality");
			myArray.Add("Backup");
			myArray.Add("About");
			myArray.Add("Factory Reset");

			// The choice is matched by its text below, so the labels here and the comparisons must
			// stay identical; Cancel or dismissal matches no branch.
			string langSelected = await DisplayActionSheet ("Settings", "Cancel", null, myArray.ToArray());
			if (langSelected == "Factory Reset" ) 
			{
				if (await DisplayAlert ("Deleting entire database", "It will only delete the list and not the actual videos." + 
					"Videos on your device and in the cloud will not be touched." + "\n\n" +
					"Are you sure you want to reset your " + App.ProductBaseContexInstance.GetProductName() + " app?", "YES", "NO")) {
					// yes	
					await App.DanceMovesRepo.FactoryReset ();	
					// After the reset the preload page is shown so the emptied list can be filled
					// again.
					await Navigation.PushModalAsync (new PreloadPage(App.ProductBaseContexInstance.GetPreloadVideoList()), true);
				} else {
					// no
				}
			} else if (langSelected == "Pre-load videos" ) {
				await Navigation.PushModalAsync (new PreloadPage(App.ProductBaseContexInstance.GetPreloadVideoList()), false);
			} else if (langSelected == "About" ) {
				Device.OpenUri (new Uri ("http://www.danceclips.example"));
			} else if (langSelected == "Buy") {
				App.InAppBilling.BuyProduct (App.InAppBilling.UnlimitedAmountOfVideoClips ());
			} else if (langSelected == "Populate") {
				// testing long lists 
				for (int x=0; x<100; x++) {
					List<string> tempList = null;
					TblVideos defaultVideo = new TblVideos ();
					defaultVideo.Title = string.Format ("Title {0}", x);
					defaultVideo.DateCreated = DateTime.Now;
					defaultVideo.Level = 1;
					defaultVideo.Rating = 1;
					defaultVideo.YoutubeVideoKey = "aEr6K1bwIVs";
					defaultVideo.VideoStart = 0;
					defaultVideo.ThumbNailVideo = string.Empty;
					defaultVideo.Comments = "some notes";
					defaultVideo.DateAdded = DateTime.Now;
					defaultVideo.LastViewed = DateTime.Now;
					await App.DanceMovesRepo.AddNewMoveAsync (defaultVideo, tempList, false);
				}
				await Pages.Filter.InitializeTagList ();
			} else if (langSelected == "WhatsNew") {
				await Navigation.PushModalAsync (new WhatsNew ());
			} else if (langSelected == "Video Quality") {
				await SelectVideoQuality();
			} else if (langSelected == "Backup") {
				await BackupAllVideos();
			}
		}


		async Task BackupAllVideos()
		{
			BusyIndicator.IsVisible = true;
			List<int> idList = new List<int> ();
			// The ids come from the repository's parameterless query, not from the on-screen list,
			// and local videos are kept, unlike when sharing.
			foreach (var item in await App.DanceMovesRepo.GetFilteredMovesAsync ()) {
					idList.Add (item.Id);
			}

			if (idList.Count > 0) {
				ImportExportList listToBeSaved = new ImportExportList ();
				string productName = App.ProductBaseContexInstance.GetProductName();
				// The backup uses a fixed file name built from the product name.
				string fileName = await listToBeSaved.SavePlayList (productName + "_backup.wst", idList);

				if (fileName.Length != 0) {
					if (await DisplayAlert ("Backing up your videos", "Good choice. You are about to backup your whole database and send it via email to your selected account. This doesn't backup the physical videos, just the list with its notes, names, ratings ...\n\nDo you want to start backing up now?", "Yes", "Cancel")) {
						ISharePlayList playlist = DependencyService.Get<ISharePlayList>();
						string message = "<h1>Your personal backup of " + productName + "</h1>" +
							"<h3>Here is how to recover your data back to your mobile device:</h3>" +
							"<ul>" +
							"<li>Execute Settings->FactoryReset on your mobile device, if you want to have a fresh start (optional)</li>" +
							"<li>make sure you open this mail or attachment on your mobile device</li>" +
							"<li>Click on the attachment to execute it. On iOS you may have to long-press the attachment</li>" + 
							"<li>Done</li>" +
							"<li>Happy watching</li>" +
							"</ul>" +
							"<br/>Also check us out on our website" +
							"<h4><a href=\"http://www."+ productName + ".com\">www."+ productName + ".com</a></h4>" +
							"<br/>Thank you for using " + productName + ", the smart way of learning.";

						playlist.SendPlaylistTo( fileName, new string[] { "" }, productName + ": This is your full backup of your app on "+ DateTime.Now.ToString("f"), message);
					}
				} else {
					await DisplayAlert ("Playlist Error", "Something went wrong to create the backup to send. Please try again.", "OK");
				}
			} else {
				await DisplayAlert ("Nothing to share", "looks like your list is empty", "OK");
			}
			// The busy indicator is cleared on every path.
			BusyIndicator.IsVisible = false;
		}
			

		async Task SelectVideoQuality()
		{
			string selected;

			// The highest quality is shown as "Best"; any other value is shown as its number.
			if (VideoProperties.VideoQuality == VideoProperties.HighestVideoQuality) {
				selected = "Best";
			} else {
				selected = Convert.ToString(VideoProperties.VideoQuality);
			}

			string selectedQuality = await DisplayActionSheet ("Current Video Quality = " + selected, "Cancel", null, new string[]{"Best", "1080", "720", "480", "360", "240"});
			if (selectedQuality != "Cancel" && selectedQuality != null) {
				if (selectedQuality == "Best") {
					// "Best" is turned into the highest numeric quality, so the setting always
					// holds a number, e.g. "720" stores 720.
					selectedQuality = Convert.ToString (VideoProperties.HighestVideoQuality);
				}
				VideoProperties.VideoQuality = Convert.ToInt16 (selectedQuality);
				Settings.VideoResolutionProp = selectedQuality;
			}
		}


		async void OnDeleteItem(object sender, System.EventArgs e)
		{
			// read the id of the video passed into the mneuitem via CommandParameter in the XAML
			int itemId = (int)((MenuItem)sender).CommandParameter;
			if (await DisplayAlert ("Remove video", "from your library", "OK", "CANCEL")) {
				
				// The row is loaded first to get its key for removing leftover files before it is
				// deleted.
				TblVideos tempVideo = await App.DanceMovesRepo.GetMoveAsync (itemId);
				VideoRecordings VideoRecording = new VideoRecordings (this, null);
				await VideoRecording.RemoveVideoLeftOvers (tempVideo.YoutubeVideoKey, itemId, false);

				await App.DanceMovesRepo.DeleteMoveAsync (itemId);

				// reset the tags to refresh the counter
				await Pages.Filter.InitializeTagList ();
			}

		}

		// Retrieve a YouTube Video Key from a video by its Id 
		public string GetYoutubeKey (int videoId)
		{
			// A linear search over the loaded list; an id that isn't present gives an empty
			// string.
			foreach (DanceMovesFilteredListEntry item in DanceMovesList) {
				if (item.Id == videoId) {
					return item.YoutubeVideoKey;
				}
			}
			return string.Empty;
		}


		public async Task<List<TblTags>> GetAllRefinedTagsAsync()
		{
			List<TblTags> tagsFound = new List<TblTags>();

			// One tag query is made per listed entry; tags are de-duplicated by Id and keep their
			// first-seen order, e.g. tag 5 on two videos appears once.
			foreach (DanceMovesFilteredListEntry item in DanceMovesList)
			{
				List<TblTags> tagsOfMove = await App.DanceMovesRepo.GetTagsAsync(item.Id);

				foreach (TblTags videoTag in tagsOfMove) {
					if (!tagsFound.Any (x => x.Id == videoTag.Id)) {
						tagsFound.Add (videoTag);
					}	
				}
			}
			return tagsFound;
		}
			

		private async void SaveCurrentVideoData ()
		{
			if (Pages.Details != null) {
				// If UpdateCurrentMove says the details can't close, the player page is pushed
				// back; otherwise the details page finishes saving.
				bool moveOutIssued = await UpdateCurrentMove(true);

				// check if the move currently playing is the oneinstancie
				if (!moveOutIssued) {
					// player is still alive and didn't open a new list view. Return to playing. The page is still open all the time
					await Navigation.PushAsync((Page)Pages.Details, true);
				} else {
					await Pages.Details.DoneSaving ();
				}
			}
		}
			

		public async Task DisplayImportedResult(int countNewEntries)
		{
			await DisplayAlert ("Importing Video List Done", String.Format ("{0} new videos", countNewEntries), "OK");
		}


		protected override void OnAppearing ()
		{
			base.OnAppearing ();
			// The master-detail swipe is enabled only on Android phones while this list is
			// showing.
			if ((Device.OS == TargetPlatform.Android) && (Device.Idiom == TargetIdiom.Phone)) {
				Pages.MasterDetail.SetGesturesEnabled (true);
			}

			// The pending save check is skipped while the database is initializing.
			if (!DanceMovesRepository.DbIsInitializing) {
				SaveCurrentVideoData ();
			}
		}


		protected override void OnDisappearing ()
		{
			base.OnDisappearing ();
			if ((Device.OS == TargetPlatform.Android) && (Device.Idiom == TargetIdiom.Phone)) {
				// Leaving the list disables the swipe and the menu again on Android phones.
				Pages.MasterDetail.SetGesturesEnabled (false);
				Pages.MasterDetail.SetEnabled (false);
			}
		}

		public async Task DisplayRestoringDone(string purchaseDescription)
		{
			await DisplayAlert ("Successfully Restored", purchaseDescription, "OK");
		}
			
		// Copy Details information into local list to be able to check if active video details have been changed from that which is in the DB
		public async Task<bool> UpdateCurrentMove(bool savingConfirmation = true)
		{
			// Starts true, so an unchanged video closes at once; each branch below sets it false
			// whenever the user must go back to the video.
			bool closeCurrentDetails = true;
			bool saveCurrentDetails = false;
			TblVideos source = Pages.Details.GetCurrentVideo ();

			try {
				if (source.NeedsUpdate) {
					// A new or edited entry needs a title that isn't the default title, or saving
					// is refused.
					if (source.Title.Length > 0 && source.Title != TblVideos.DefaultVideoTitle) {
						if (source.Id < 0) {
							// A result of zero or more is the id of a matching stored video; for a
							// new video any match is treated as a duplicate.
							if (await App.DanceMovesRepo.CheckIfVideoExists (source) >= 0) {
								if (savingConfirmation) {
									closeCurrentDetails = await DisplayAlert ("Can't save video. Already exists in your collection", string.Empty, "discard video", "go back to video");
								} else {
									closeCurrentDetails = true;
								}
								if (closeCurrentDetails) {
									// Clearing the key drops the duplicate so nothing from it is
									// saved.
									Pages.Details.GetCurrentVideo ().YoutubeVideoKey = string.Empty;
								}
							} else {
								// Stays empty when no confirmation is asked, so a silent add saves
								// no tags.
								List<int> fullTagList = new List<int> ();
								if (savingConfirmation) {
									saveCurrentDetails = await DisplayAlert ("You are about to add a new video", "Please confirm", "ADD", "DISCARD");
									if (saveCurrentDetails) {
										fullTagList = Pages.Details.GetAllTagIds ();
									} else {
										await Pages.Details.RestoreCurrentVideo ();
									}
								} else {
									saveCurrentDetails = true;
								}
								if (saveCurrentDetails) {
									// The returned Id is written back so later checks treat the
									// video as stored.
									source.Id = await App.DanceMovesRepo.AddNewMoveAsync (source, fullTagList);
									await Pages.Filter.InitializeTagList ();
								}			
							}
						} else {
							// A match on the video's own id is not a duplicate; without
							// confirmation an edited stored video is neither saved nor restored
							// and simply closes.
							int existingId = await App.DanceMovesRepo.CheckIfVideoExists (source);
							if (existingId >= 0 && existingId != source.Id) {
								if (savingConfirmation) {
									closeCurrentDetails = await DisplayAlert ("Can't save video. Already exists in your collection", string.Empty, "discard video", "go back to video");
								} else {
									closeCurrentDetails = true;
								}
								if (closeCurrentDetails) {
									// The stored clip goes back to its own video, which keeps its
									// thumbnails.
									await Pages.Details.RestoreCurrentVideo ();
								}
							} else if (savingConfirmation) {
								string answerToSave;
								// "save as new video" is offered only when the title has changed.
								if (Pages.Details.HasTitleChanged ()) {
									answerToSave = await DisplayActionSheet ("Saving Video", "Go back to video", null, "save as new video", "save to current video", "discard changes and close");	
								} else {
									answerToSave = await DisplayActionSheet ("Saving Video", "Go back to video", null, "save to current video", "discard changes and close");
								}
								if (answerToSave == "save to current video") {
									await App.DanceMovesRepo.UpdateMoveAndTagsAsync(source);
								} else if (answerToSave == "save as new video") {
									List<int> tagIds = Pages.Details.GetAllTagIds();
									// The old id is kept so the thumbnail call receives both the
									// earlier id and the current video's id.
									int currentIdOfVideo = source.Id;
									await App.DanceMovesRepo.AddNewMoveAsync (source, tagIds);

									ThumbNails.CreateNewSetOfThumbNails (Pages.Details.GetCurrentVideo ().YoutubeVideoKey, Pages.Details.GetCurrentVideo ().Id, currentIdOfVideo);
								} else if (answerToSave == "discard changes and close") {
									// restore the video
									await Pages.Details.RestoreCurrentVideo ();
									await Pages.Details.CloseAllPopUps ();
								} else {
									// Cancel or dismissing the sheet keeps the details open.
									closeCurrentDetails = false;
								}
								await Pages.Filter.InitializeTagList ();
							}
						}
					} else {
						await DisplayAlert ("Can't save entry. Must at least have a title", string.Empty, "Go back to video");
						closeCurrentDetails = false;
					}
				} else {
					closeCurrentDetails = true;
				}
			} catch (Exception ) {
				// Any exception keeps the details open.
				closeCurrentDetails = false;
			} 

			// NeedsUpdate stays set while the details remain open, so the next check asks again;
			// it is cleared once they may close.
			source.NeedsUpdate = !closeCurrentDetails;
			return closeCurrentDetails;
		}

	}
}
