/*
 * Static registry of the app's current pages. ProductPages must be assigned before NewDetails or
 * NewFilter is called. Each of those builds a page through ProductPages and stores it, so later
 * code reads the latest page from Details or Filter.
 */
namespace MelroLix
{
    public static class Pages
    {
        public static IProductPages ProductPages { get; set; }
        public static IMasterDetail MasterDetail { get; set; }
        public static IVideoDetailsBasePage Details { get; private set; }
        public static IVideoFilterBasePage Filter { get; set; }
        public static VideoListPage List { get; set; }

        public static IVideoDetailsBasePage NewDetails(TblVideos video)
        {
            Details = ProductPages.NewDetails(video);
            return Details;
        }
        public static IVideoFilterBasePage NewFilter()
        {
            Filter = ProductPages.NewFilter();
            return Filter;
        }
    }
}
