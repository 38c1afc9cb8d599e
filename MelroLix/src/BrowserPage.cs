using Xamarin.Forms;

namespace MelroLix
{
    /// <summary>
    /// Shows a web page of the product's site.
    /// </summary>
    public class BrowserPage : ContentPage
    {
        public BrowserPage(string url)
        {
            Title = string.Empty;
            Content = new WebView
            {
                Source = url,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
        }
    }
}
