using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;

using MelroLix;

namespace WhatNote
{
	/// <summary>
	/// The filter beside the clip list: tags switched on, a text the titles contain, a key and a
	/// mode. Every change filters the list again.
	/// </summary>
	public partial class VideoFilterPage : ContentPage, IVideoFilterBasePage
	{
		private IList<DanceTagsListEntry> _tagsList = new ObservableCollection<DanceTagsListEntry> ();
		private KeyOfVideo _keyOfVideo;
		private ModeOfVideo _modeOfVideo;

		public VideoFilterPage ()
		{
			InitializeComponent ();

			// Without a clip the pickers start at index 0, "any key" and "any mode".
			_keyOfVideo = new KeyOfVideo (KeyOfVideoPicker);
			_modeOfVideo = new ModeOfVideo (ModeOfVideoPicker);
			_keyOfVideo.RegisterKeyOfVideoChangedCallback (OnFilterChanged);
			_modeOfVideo.RegisterModeOfVideoChangedCallback (OnFilterChanged);
		}

		/// <summary>
		/// Reads the tags and their counts again, keeps the tags switched on that are still there,
		/// and filters the list again, as the clips may have changed.
		/// </summary>
		public async Task InitializeTagList ()
		{
			// The repository calls this again once its tables are there.
			if (DanceMovesRepository.DbIsInitializing)
			{
				return;
			}

			IList<int> switchedOnTagIds = GetSwitchedOnTagIds ();
			List<TblTags> rows = await App.DanceMovesRepo.GetAllTagsAsync ();

			ObservableCollection<DanceTagsListEntry> tagsList = new ObservableCollection<DanceTagsListEntry> ();
			foreach (TblTags row in rows)
			{
				DanceTagsListEntry entry = new DanceTagsListEntry ();
				entry.TagId = row.Id;
				entry.Name = row.Name;
				entry.UsedCount = await App.DanceMovesRepo.GetUsedTagsCountAsync (row.Id);
				entry.SwitchOn = switchedOnTagIds.Contains (row.Id);
				entry.IsDirty = false;
				tagsList.Add (entry);
			}
			_tagsList = tagsList;
			TagsListView.ItemsSource = _tagsList;

			if (MelroLix.Pages.List != null)
			{
				await MelroLix.Pages.List.UpdateFilteredMovesList ();
			}
		}

		public IList<int> GetSwitchedOnTagIds ()
		{
			List<int> tagIds = new List<int> ();
			foreach (DanceTagsListEntry entry in _tagsList)
			{
				if (entry.SwitchOn)
				{
					tagIds.Add (entry.TagId);
				}
			}
			return tagIds;
		}

		/// <summary>
		/// null when no text is given.
		/// </summary>
		public string GetSearchString ()
		{
			return string.IsNullOrWhiteSpace (SearchEntry.Text) ? null : SearchEntry.Text;
		}

		/// <summary>
		/// -1 for "any key", else the stored Key value.
		/// </summary>
		public int GetSelectedKeyOfVideo ()
		{
			int index = _keyOfVideo.GetSelectedKeyOfVideoIndex ();
			return index > 0 ? index : -1;
		}

		/// <summary>
		/// -1 for "any mode", else the stored Mode value.
		/// </summary>
		public int GetSelectedModeOfVideo ()
		{
			int index = _modeOfVideo.GetSelectedModeOfVideoIndex ();
			return index > 0 ? index : -1;
		}

		public void UpdateFoundCounter (int newCount)
		{
			FoundCounter.Text = string.Format ("{0} videos found", newCount);
		}

		async Task OnFilterChanged (int selectedIndex)
		{
			await MelroLix.Pages.List.UpdateFilteredMovesList ();
		}

		async void OnSearchChanged (object sender, TextChangedEventArgs e)
		{
			await MelroLix.Pages.List.UpdateFilteredMovesList ();
		}

		async void OnTagSwitchChanged (object sender, ToggledEventArgs e)
		{
			// The row's entry is set here, so the list is filtered with the new state whatever
			// order the binding and this event come in.
			DanceTagsListEntry entry = ((Switch)sender).BindingContext as DanceTagsListEntry;
			if (entry != null)
			{
				entry.SwitchOn = e.Value;
				await MelroLix.Pages.List.UpdateFilteredMovesList ();
			}
		}

		void OnSelectedItem (object sender, SelectedItemChangedEventArgs e)
		{
			((ListView)sender).SelectedItem = null; // de-select the row
		}
	}
}
