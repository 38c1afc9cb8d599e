using Xamarin.Forms;

namespace MelroLix
{
    /// <summary>
    /// Shown modally while a longer job runs; the title says what is being done.
    /// </summary>
    public class BusyPage : ContentPage
    {
        public BusyPage(string title)
        {
            Title = title;
            Content = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Children =
                {
                    new ActivityIndicator { IsRunning = true, HorizontalOptions = LayoutOptions.CenterAndExpand },
                    new Label { Text = title, HorizontalTextAlignment = TextAlignment.Center }
                }
            };
        }
    }
}
