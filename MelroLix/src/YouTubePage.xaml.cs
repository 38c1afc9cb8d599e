using System;
using System.Linq;

using System.Net.Http;

using Xamarin.Forms;

namespace MelroLix
{
    public partial class YouTubePage : ContentPage
    {
        public YouTubePage (string youtubeKey)
		{
			Title = string.Empty;
			InitializeComponent ();
			if (string.IsNullOrEmpty(youtubeKey))
			{			
				// An empty key opens the site's home page instead of a blank view.
				youtubeKey = "http://youtube.com/";
            }
			youTubeWebView.Source = youtubeKey;
        }

        async void OnImportVideo(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(WebViewYoutubeRenderer.CurrentVideoLink))
            {
                busyIndicator.IsVisible = true;
                // Unhooking the handler blocks a second import while this one awaits; every path
                // that continues must hook it back.
                importVideoButton.Clicked -= OnImportVideo;

                InternetVideo iv = new InternetVideo();
                try
                {
                    bool haveData = await iv.RetrieveDataFromYoutubeLink(WebViewYoutubeRenderer.CurrentVideoLink
                      , Pages.Details.GetCurrentVideo(), true);
                    if (haveData)

                        await Pages.Details.OnNewVideo(Pages.Details.GetCurrentVideo().YoutubeVideoKey, Pages.Details.GetCurrentVideo().ThumbNailVideo);
                }
                catch (Exception ex)
                {
                    // On failure the handler is re-attached and the method returns early, so the
                    // page is not popped and the user can retry.
                    await DisplayAlert("Import video failed", "probably internet issues. Try again later.", "OK");
                    busyIndicator.IsVisible = false;
                    importVideoButton.Clicked += OnImportVideo;
                    return;
                }

                Method.IsDetailsUpdate = true;
                // Clearing the link stops the same selection being imported again later.
                WebViewYoutubeRenderer.CurrentVideoLink = null;
            }
            else
            {
                await DisplayAlert("Couldn't detect link", "probably no video selected. Try again.", "OK");
            }

            // Pops this page: a page off the stack sees an empty NavigationStack, so the loop ends.
            while (Navigation.NavigationStack.Count > 0)
            {
                await Navigation.PopAsync(true);       // when user opens another App from our APP's link.
            }
        }

        public void StopYoutubeLinkPlay()
        {
            youTubeWebView.Source = WebViewYoutubeRenderer.CurrentVideoLink;
        }
        protected override void OnDisappearing()
        {
            // For some reason (Android only) otherwise you will be able to hear current video even when you go to another page.
            // well almost...
            base.OnDisappearing();
			// Blanking the source stops playback that would otherwise continue after leaving the
			// page.
			if (youTubeWebView != null) youTubeWebView.Source = string.Empty;
			WebViewYoutubeRenderer.CurrentVideoLink = null;
        }
    }
}
