/*
 * Hosts the Xamarin.Forms app in a full-screen Android activity and passes the SQLite platform,
 * the in-app billing object and the media picker into App. Each incoming intent, both at creation
 * and when the single-task activity is reused through OnNewIntent, is sorted by SetAppIntents into
 * a YouTube link, a web playlist link, a video file path or a file's text, and handed to
 * AppIntents. Activity results are routed by request code: the media picker's code goes to
 * Details.OnNewVideo, and any other code goes to InAppBilling. GetRealPathFromURI turns content
 * URIs into file paths for both of these steps.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Database;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using SQLite.Net.Platform.XamarinAndroid;

using MelroLix;
using MelroLix.Droid;
using static MelroLix.Pages;

namespace WhatNote.Droid
{
  [Activity(Label = "WhatNote", Icon = "@drawable/icon", MainLauncher = false,
            ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, LaunchMode = Android.Content.PM.LaunchMode.SingleTask)]
  public class MainActivity : FormsApplicationActivity
  {
    /// <summary>
    /// Created in OnCreate and passed to App; OnActivityResult forwards every non-picker result
    /// here.
    /// </summary>
    private InAppBilling _InAppBilling;
    /// <summary>
    /// Created with this activity; its picks come back through OnActivityResult under its own
    /// request code.
    /// </summary>
    private WSMediaPicker _MediaPicker;

    protected override void OnCreate(Bundle bundle)
    {
      base.OnCreate(bundle);

      /** Show WhatNote in full screen **/ 
      MelroLix.Droid.AppContext.MainActivityWindow = Window;
      // The window is stored in AppContext before the flag is added, so other code holds the same
      // full-screen window.
      Window.AddFlags(WindowManagerFlags.Fullscreen);

      Console.WriteLine("--- MainActivity:OnCreate");
      /** In-App Billing **/
      string[] PublicKeyParts = { "YOUR_BILLING_KEY_PART_1", "YOUR_BILLING_KEY_PART_2", "YOUR_BILLING_KEY_PART_3", "YOUR_BILLING_KEY_PART_4" };
      int[] AppCodes = { 0, 1, 2, 3 };
      string inAppbillingProductId = "unlimited_amount_of_video_clips";
      bool debug = false;

      // The key parts, codes, product id and debug flag are handed to InAppBilling unchanged.
      _InAppBilling = new InAppBilling(this, PublicKeyParts, AppCodes, inAppbillingProductId, debug);

      // Media Picker
      _MediaPicker = new WSMediaPicker(this);

      // Forms is initialised first, and AppIntents is filled from the launch intent before App is
      // constructed.
      global::Xamarin.Forms.Forms.Init(this, bundle);
      SetAppIntents(Intent);
      LoadApplication(new App(new SQLitePlatformAndroid(), _InAppBilling, _MediaPicker));
    }

    /// <summary>
    /// SingleTask: a link or file shared while the app runs arrives here, before OnResume.
    /// </summary>
    protected override void OnNewIntent(Intent intent)
    {
      base.OnNewIntent(intent);
      SetAppIntents(intent);
    }

    /// <summary>
    /// Hands a shared YouTube link, other http link (a playlist), video file or playlist file (its
    /// XML text) to AppIntents; the launcher's intent carries none of them.
    /// </summary>
    private void SetAppIntents(Intent intent)
    {
      // ActionSend carries the link in ExtraText, while a view intent carries it as its data URI.
      string link = intent.Action == Intent.ActionSend ? intent.GetStringExtra(Intent.ExtraText) : intent.DataString;
      if (String.IsNullOrEmpty(link))
        return;
      // The YouTube test runs first, so a link that passes both tests goes to SetYoutubeString.
      if (VideoPath.IsYouTubeSource(link))
        AppIntents.SetYoutubeString(link);
      else if (VideoPath.IsInternetSource(link))
        AppIntents.SetPlaylistURL(link);
      else if (intent.Type != null && intent.Type.StartsWith("video/"))
        AppIntents.SetVideoFile(GetRealPathFromURI(intent.Data));
      else
      {
        // Any other file is read whole as text, and a null path skips it.
        string path = GetRealPathFromURI(intent.Data);
        if (path != null)
          AppIntents.SetFileString(System.IO.File.ReadAllText(path));
      }
    }

    protected override void OnResume()
    {
      base.OnResume();
      Console.WriteLine("--- MainActivity:OnResume Intent: {0}", Intent.Action);
    }

    protected override void OnStop()
    {
      base.OnStop();
      Console.WriteLine("--- MainActivity:OnStop");
    }

    protected override void OnPause()
    {
      base.OnPause();
      Console.WriteLine("--- MainActivity:OnPause");
    }

    protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
    {
      // A pick that returns no data still calls OnNewVideo, with a null path.
      if (requestCode == WSMediaPicker.MediaPickerActivityRequestCode)
      {
        string filePath = null;
        if (data != null)
        {
          filePath = GetRealPathFromURI(data.Data);
        }
        Details.OnNewVideo(filePath, String.Empty);
      }
      else
      {
        _InAppBilling.ActivityResult(requestCode, resultCode, data);
      }
    }

    /// <summary>
    /// Reads the "_data" column of the first row; a URI whose provider has no such column or no
    /// rows gives no path (null).
    /// </summary>
    private string GetRealPathFromURI(Android.Net.Uri uri)
    {
      string doc_path;

      ICursor cursor = ContentResolver.Query(uri, null, null, null, null);
      // MoveToFirst is false on an empty result, and GetColumnIndex gives -1 for a missing column;
      // either case yields null.
      bool hasRow = cursor.MoveToFirst();
      int idx = cursor.GetColumnIndex("_data");
      doc_path = hasRow && idx >= 0 ? cursor.GetString(idx) : null;
      cursor.Close();

      return doc_path;
    }    

    protected override void OnDestroy()
    {
      base.OnDestroy();
      Console.WriteLine("--- MainActivity:OnDestroy");
    }
  }
}
