/*
 * Opens the system picker for videos stored in external media storage, launched from the activity
 * given to the constructor. The choice comes back to that activity's OnActivityResult under
 * MediaPickerActivityRequestCode, and nothing here reads the result.
 */
using System.Diagnostics;
using Xamarin.Forms;
using MelroLix.Droid;
using Android.Provider;
using Android.Content;
using Android.Hardware.Camera2;
using Android.Net;
using Android.App;

[assembly: Xamarin.Forms.Dependency(typeof(WSMediaPicker))]
namespace MelroLix.Droid
{
    public class WSMediaPicker : IWSMediaPicker
    {
        /// <summary>
        /// Identifies this picker's result in OnActivityResult, so it must differ from other
        /// request codes the activity uses.
        /// </summary>
        public const int MediaPickerActivityRequestCode = 300;
        private readonly Activity _currentActivity;

        // Constructor to accept current activity
        public WSMediaPicker(Activity appActivity)
        {
            _currentActivity = appActivity;
        }

        // Open media picker and process its result
        public void StartMediaPicker()
        {
            Intent mediaPickerIntent;

            mediaPickerIntent = new Intent(Intent.ActionPick, MediaStore.Video.Media.ExternalContentUri);

            // START media picker
            _currentActivity.StartActivityForResult(mediaPickerIntent, MediaPickerActivityRequestCode);

        }
    }
}
