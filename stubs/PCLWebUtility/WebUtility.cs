// Stand-in for PCLWebUtility: hands on to System.Net.WebUtility.
namespace PCLWebUtility
{
	public static class WebUtility
	{
		public static string HtmlDecode(string value) => System.Net.WebUtility.HtmlDecode(value);

		public static string UrlEncode(string value) => System.Net.WebUtility.UrlEncode(value);
	}
}
