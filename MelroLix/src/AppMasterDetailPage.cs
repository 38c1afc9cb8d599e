/*
 * Builds the main two-pane page, with the filter page as master and the video list as detail
 * inside a navigation stack, and maps IMasterDetail calls onto its enable and swipe-gesture flags.
 */
using Xamarin.Forms;

namespace MelroLix
{
    public class AppMasterDetailPage : MasterDetailPage, IMasterDetail
    {
        public AppMasterDetailPage()
        {
            // Pages.ProductPages must already be set, because this reads it directly.
            Pages.Filter = Pages.ProductPages.NewFilter();
            Pages.List = new VideoListPage();
            // Throws InvalidCastException unless the product's filter page is a ContentPage.
            Master = (ContentPage)Pages.Filter;
            Master.Title = "Filter";

            Detail = new NavigationPage(Pages.List);
        }

        public void SetEnabled(bool enabled)
        {
            IsEnabled = enabled;
        }

        public void SetGesturesEnabled(bool enabled)
        {
            IsGestureEnabled = enabled;
        }

        public bool IsGesturesEnabled()
        {
            return IsGestureEnabled;
        }

    }
}
