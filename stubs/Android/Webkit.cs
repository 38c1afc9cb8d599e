// Stand-in for Android.Webkit of Mono.Android. The WebView is plain: loading a URL fetches
// nothing; it tells its client, as Android does, of the request (ShouldInterceptRequest, on a
// worker thread) and of the finished page (OnPageFinished, on the main thread).
using System.Threading;
using System.Threading.Tasks;
using Android.Content;

namespace Android.Webkit
{
	public interface IWebResourceRequest
	{
		Android.Net.Uri Url { get; }
	}

	public class WebResourceResponse : Java.Lang.Object
	{
	}

	public class WebViewClient : Java.Lang.Object
	{
		[System.Obsolete("deprecated")]
		public virtual WebResourceResponse ShouldInterceptRequest(WebView view, string url)
		{
			return null;
		}

		/// <summary>
		/// As on Android, the default asks the older overload with the request's URL.
		/// </summary>
		public virtual WebResourceResponse ShouldInterceptRequest(WebView view, IWebResourceRequest request)
		{
#pragma warning disable 618
			return ShouldInterceptRequest(view, request.Url.ToString());
#pragma warning restore 618
		}

		public virtual void OnPageFinished(WebView view, string url)
		{
		}
	}

	public class WebView : Android.Views.View
	{
		readonly SynchronizationContext _looper = SynchronizationContext.Current;
		WebViewClient _client = new WebViewClient();

		public WebView(Context context) : base(context)
		{
		}

		public string Url { get; private set; }

		public void SetWebViewClient(WebViewClient client)
		{
			_client = client;
		}

		public void LoadUrl(string url)
		{
			Url = url;
			if (string.IsNullOrEmpty(url))
			{
				return;
			}
			var request = new ResourceRequest(Android.Net.Uri.Parse(url));
			Task.Run(() =>
			{
				_client.ShouldInterceptRequest(this, request);
				_looper.Post(_ =>
				{
					if (Url == url)
					{
						_client.OnPageFinished(this, url);
					}
				}, null);
			});
		}

		class ResourceRequest : IWebResourceRequest
		{
			public ResourceRequest(Android.Net.Uri url)
			{
				Url = url;
			}

			public Android.Net.Uri Url { get; }
		}
	}
}
