/*
 * A WebView whose static navigation handler keeps the latest URL VideoPath accepts as YouTube.
 */
using Xamarin.Forms;

namespace MelroLix
{
	public class WebViewYoutubeRenderer : WebView
	{
		public static string CurrentVideoLink;
		public WebViewYoutubeRenderer ()
		{
		}

		public static void OnNavigated (object sender, WebNavigatedEventArgs e)
		{
			if (VideoPath.IsYouTubeSource (e.Url)) {
				// Other navigations leave the stored link unchanged.
				CurrentVideoLink = e.Url;
			}
		}
	}
}
