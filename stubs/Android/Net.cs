// Stand-in for Android.Net of Mono.Android: the URI that intents carry.
namespace Android.Net
{
	public class Uri : Java.Lang.Object
	{
		readonly string _text;

		Uri(string text)
		{
			_text = text;
		}

		public static Uri Parse(string uriString)
		{
			return new Uri(uriString);
		}

		public string Scheme
		{
			get
			{
				int colon = _text.IndexOf(':');
				return colon > 0 ? _text.Substring(0, colon).ToLowerInvariant() : null;
			}
		}

		/// <summary>
		/// The decoded path: for file:///sdcard/a%20b.mp4 it is /sdcard/a b.mp4.
		/// </summary>
		public string Path
		{
			get
			{
				System.Uri uri;
				if (System.Uri.TryCreate(_text, System.UriKind.Absolute, out uri))
				{
					return System.Uri.UnescapeDataString(uri.AbsolutePath);
				}
				return _text;
			}
		}

		public override string ToString()
		{
			return _text;
		}
	}
}
