using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Plugin.Settings;
using System.Threading.Tasks;

namespace MelroLix
{
	public partial class VideoDetailsTagsPage : ContentPage
	{
        /// <summary>
        /// Set by every edit (switch, rename, add, delete) so the caller can tell whether the
        /// database needs writing back.
        /// </summary>
        private bool _needsDBUpdate;
		/// <summary>
		/// Snapshot of the video's tags taken once when the page is built; the list's switches
		/// start from this copy.
		/// </summary>
		List<TblTags> _currentMoveTagsList = Pages.Details.GetAllTags();
		public IList<DanceTagsListEntry> TagsList { get; set; }
	
		public VideoDetailsTagsPage ()
		{
			this.Title = "Edit Tags";
            InitializeComponent ();
            InitializeTagList();
        }

        /// <summary>
        /// Clearing the selection keeps a tap from leaving the row highlighted; the same event
        /// fires again with null.
        /// </summary>
        void OnSelectedItem(object sender, EventArgs e){
            ((ListView)sender).SelectedItem = null; // de-select the row
        }

        async void OnDeleteTag(object sender, EventArgs e){
            var mi = ((MenuItem)sender);
            var _TagId = (int)mi.CommandParameter;
            // Confirmation is asked only when the tag is in use; an unused tag is deleted straight
            // away.
            var _used = await App.DanceMovesRepo.GetUsedTagsCountAsync(_TagId);
            if (_used > 0)
            {
                var answer = await DisplayAlert("Tag is still used by at least one video", "are you sure you want to delete?", "OK", "CANCEL");
                if (!answer)
                    return;
            }

            await App.DanceMovesRepo.DeleteTagAsync(_TagId);

            // Only the deleted tag's row changes, so the unsaved switches and names of the others
            // stay.
            var deleted = FindTag(_TagId);
            deleted.SwitchOn = false;
            deleted.UsedCount = 0;

            // Other pages cache tag lists, so they are rebuilt after the delete to avoid showing
            // the removed tag.
            await Pages.Details.InitializeContent();
            await Pages.Filter.InitializeTagList();
            _needsDBUpdate = true;
         }

        void OnNewTagChanged(object sender, TextChangedEventArgs e)
        {
            var text = ((Entry)sender).Text;
            // Keeps names at 25 characters by dropping the last character; a paste that overshoots
            // by more is trimmed one character per event.
            if (text.Length > App.TagNameLength)
            {
                // remove last char
                text = text.Remove(text.Length - 1);
                ((Entry)sender).Text = text;
            }
        }

        void OnTagTextChanged(object sender, TextChangedEventArgs e)
        {
            _needsDBUpdate = true;
        }


        void OnTagSwitchChanged(object sender, ToggledEventArgs e)
        {
            _needsDBUpdate = true;
        }


        async void OnAddNewTag(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(entryNewTag.Text))
                return;
            //check if the name already is in the tags list
            var _found = await App.DanceMovesRepo.CheckIfTagExists(entryNewTag.Text);
            // A negative result means no tag with this name exists yet.
            if (_found < 0)
            {
                var newTag = new DanceTagsListEntry();

                newTag.TagId = await App.DanceMovesRepo.AddNewTagAsync(entryNewTag.Text);
                newTag.Name = entryNewTag.Text;
                newTag.UsedCount = 0;
                newTag.SwitchOn = false;

                // Inserted at the top so the new tag is visible without scrolling; it starts
                // switched off.
                TagsList.Insert(0, newTag);

                await Pages.Filter.InitializeTagList();
                _needsDBUpdate = true;
            }
            else
                await DisplayAlert("Tag already exists", "Choose as different name", "OK");
         }


        /// <summary>
        /// Applies this page's edits: new tag names go to the repository, and the open clip gets
        /// the tags switched on here (a renamed one under its new name). Returns false, applying
        /// nothing, when a name is empty or given twice, so that the tags page is opened again.
        /// </summary>
        public async Task<bool> UpdateCurrentTags()
        {
            if (!_needsDBUpdate)
            {
                return true;
            }

            var names = new HashSet<string>();
            foreach (var entry in TagsList)
            {
                if (string.IsNullOrWhiteSpace(entry.Name) || !names.Add(entry.Name))
                {
                    return false;
                }
            }

            var renamed = false;
            foreach (var entry in TagsList)
            {
                if (entry.IsDirty)
                {
                    await App.DanceMovesRepo.UpdateTagAsync(new TblTags { Id = entry.TagId, Name = entry.Name });
                    entry.IsDirty = false;
                    renamed = true;
                }
            }

            var videoTags = Pages.Details.GetAllTags();
            for (int i = videoTags.Count - 1; i >= 0; i--)
            {
                var entry = FindTag(videoTags[i].Id);
                if (entry == null || !entry.SwitchOn || entry.Name != videoTags[i].Name)
                {
                    Pages.Details.RemoveTagAt(i);
                }
            }

            videoTags = Pages.Details.GetAllTags();
            foreach (var entry in TagsList)
            {
                if (entry.SwitchOn && !videoTags.Exists(tag => tag.Id == entry.TagId))
                {
                    Pages.Details.AddTag(entry.TagId, entry.Name);
                }
            }
            Pages.Details.UpdateContent();

            if (renamed)
            {
                await Pages.Filter.InitializeTagList();
            }
            _needsDBUpdate = false;
            return true;
        }

        DanceTagsListEntry FindTag(int tagId)
        {
            foreach (var entry in TagsList)
            {
                if (entry.TagId == tagId)
                {
                    return entry;
                }
            }
            return null;
        }

        public async Task InitializeTagList()
        {
            var _rows = await App.DanceMovesRepo.GetAllTagsAsync();

            TagsList = new ObservableCollection<DanceTagsListEntry>();
            for (int i = 0; i < _rows.Count; i++)
            {
                var newTag = new DanceTagsListEntry();

                newTag.TagId = _rows[i].Id;
                newTag.Name = _rows[i].Name;
                newTag.UsedCount = await App.DanceMovesRepo.GetUsedTagsCountAsync(_rows[i].Id);
                newTag.IsDirty = false;
                newTag.SwitchOn = false;
                foreach (var tag in _currentMoveTagsList)
                {
                    if (tag.Id == _rows[i].Id)
                    {
                        newTag.SwitchOn = true;
                    }
                }
                TagsList.Add(newTag);

            }

            tagsList.ItemsSource = TagsList;
            // Reset once the list is built and bound, because setting up bound switches and entries
            // can raise change events that set the flag.
            _needsDBUpdate = false;
        }
    }
}
