/*
 * Shares a playlist file by copying it into a folder named after the product under external
 * storage. It then opens an app chooser for a send intent that carries the copy as an attachment.
 * The subject, recipients and HTML body are passed as intent extras. Any exception from the copy
 * or the launch is shown to the user as an alert instead of propagating.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System;
using Java.Lang;
using Uri = Android.Net.Uri;

[assembly: Xamarin.Forms.Dependency(typeof(MelroLix.Droid.SharePlayList))]
namespace MelroLix.Droid
{
    public class SharePlayList : ISharePlayList
    {
        public SharePlayList() { }

        public void SendPlaylistTo(string filePath, string[] emailAddresses, string subject, string bodyHtmlText)
        {
            string toFilePath = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
            try
            {
                toFilePath = System.IO.Path.Combine(toFilePath, App.ProductBaseContexInstance.GetProductName());
                System.IO.Directory.CreateDirectory(toFilePath);
                // The copy keeps the source file name and overwrites an earlier copy with the same
                // name.
                toFilePath = System.IO.Path.Combine(toFilePath, System.IO.Path.GetFileName(filePath));

                System.IO.File.Copy(filePath, toFilePath, true);

                // Create the message
                Intent emailIntent = new Intent(Intent.ActionSend);
                emailIntent.SetType("application/plain");
                emailIntent.PutExtra(Android.Content.Intent.ExtraSubject, subject);
                // The HTML body is converted to styled text before it goes into the text extra.
                emailIntent.PutExtra(Android.Content.Intent.ExtraText, Android.Text.Html.FromHtml(bodyHtmlText));
                emailIntent.PutExtra(Intent.ExtraEmail, emailAddresses);

                // The attachment URI points to the copy in external storage, not to the original
                // path.
                Uri uri = Uri.Parse("file://" + toFilePath);
                emailIntent.PutExtra(Intent.ExtraStream, uri);

                // Show all intents (chooser)
                Xamarin.Forms.Forms.Context.StartActivity(Intent.CreateChooser(emailIntent, "Choose an App"));
            }
            catch (System.Exception e)
            {
                Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Sharing failed", e.Message, "OK");
            }
        }
    }
}
