/*
 * Builds the trial notice: a bold title with the product name, a text with App.FreeDemoDays and a
 * limit of 20 videos, and a button that closes the page.
 */
using System;
using Xamarin.Forms;

namespace MelroLix
{
    /// <summary>
    /// Shown modally at start while the app has not been bought: it tells the user that this is
    /// the trial and what it allows.
    /// </summary>
    public class SplashScreen : ContentPage
    {
        public SplashScreen()
        {
            string productName = App.ProductBaseContexInstance.GetProductName();
            Button closeButton = new Button { Text = " Got it ", BorderWidth = 2 };
            closeButton.Clicked += OnClose;

            Padding = new Thickness(30);
            // In the text, {0} is the product name, {1} the number of free days and {2} the 20
            // videos allowed afterwards.
            Content = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Children =
                {
                    new Label { Text = productName + " trial", FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center },
                    new Label
                    {
                        Text = String.Format("You are using the trial of {0}. For the first {1} days your list can hold as many videos as you like. " +
                            "After that you can still use the app for free, with up to {2} videos in your list.\n\n" +
                            "Buy the unlimited version in Settings -> Buy.", productName, App.FreeDemoDays, 20),
                        HorizontalTextAlignment = TextAlignment.Center
                    },
                    closeButton
                }
            };
        }

        /// <summary>
        /// Pops the top modal page with animation, so the page only closes itself while it is the
        /// topmost modal page.
        /// </summary>
        async void OnClose(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync(true);
        }
    }
}
