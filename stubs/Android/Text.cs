// Stand-in for Android.Text of Mono.Android: Html.FromHtml, the text of an HTML fragment without
// its tags.
using System.Net;
using System.Text.RegularExpressions;

namespace Android.Text
{
	public interface ISpanned
	{
	}

	public static class Html
	{
		public static ISpanned FromHtml(string source)
		{
			return new SpannedText(HtmlText.ToPlainText(source));
		}

		class SpannedText : Java.Lang.Object, ISpanned
		{
			readonly string _text;

			public SpannedText(string text)
			{
				_text = text;
			}

			public override string ToString()
			{
				return _text;
			}
		}
	}

	/// <summary>
	/// Block tags become line breaks, list items bullets, other tags vanish, entities are decoded.
	/// </summary>
	internal static class HtmlText
	{
		public static string ToPlainText(string html)
		{
			if (string.IsNullOrEmpty(html))
			{
				return string.Empty;
			}
			string text = Regex.Replace(html, @"<(script|style|head)\b.*?</\1\s*>", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Singleline);
			text = Regex.Replace(text, @"\s+", " ");
			text = Regex.Replace(text, @"<li\b[^>]*>", "\n• ", RegexOptions.IgnoreCase);
			text = Regex.Replace(text, @"<(br|/?p|/?div|/?h[1-6]|/?ul|/?ol|/?tr|/?table)\b[^>]*>", "\n", RegexOptions.IgnoreCase);
			text = Regex.Replace(text, @"<[^>]*>", string.Empty);
			text = WebUtility.HtmlDecode(text);
			text = Regex.Replace(text, @"[ \t]*\n[ \t]*", "\n");
			text = Regex.Replace(text, @"\n{3,}", "\n\n");
			return text.Trim();
		}
	}
}
