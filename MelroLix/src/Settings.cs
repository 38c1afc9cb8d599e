using Plugin.Settings;

namespace MelroLix
{
    /// <summary>
    /// The user's choices that outlive a restart, kept through Plugin.Settings. A value never set
    /// reads as an empty string, which the callers treat as "not chosen yet".
    /// </summary>
    public static class Settings
    {
        private const string VideoResolutionKey = "video_resolution";
        private const string SortedByKey = "sorted_by";
        private const string SortingOrderKey = "sorting_order";
        private const string WhatsNewKey = "whats_new";

        /// <summary>
        /// The video quality, e.g. "360", or "10000" for the best one.
        /// </summary>
        public static string VideoResolutionProp
        {
            get { return CrossSettings.Current.GetValueOrDefault(VideoResolutionKey, string.Empty); }
            set { CrossSettings.Current.AddOrUpdateValue(VideoResolutionKey, value); }
        }

        /// <summary>
        /// The index of the field the list is sorted by.
        /// </summary>
        public static string SortedByProp
        {
            get { return CrossSettings.Current.GetValueOrDefault(SortedByKey, string.Empty); }
            set { CrossSettings.Current.AddOrUpdateValue(SortedByKey, value); }
        }

        /// <summary>
        /// "0" for ascending, "1" for descending.
        /// </summary>
        public static string SortingOrderProp
        {
            get { return CrossSettings.Current.GetValueOrDefault(SortingOrderKey, string.Empty); }
            set { CrossSettings.Current.AddOrUpdateValue(SortingOrderKey, value); }
        }

        /// <summary>
        /// The product version whose "What's new" page has been shown.
        /// </summary>
        public static string WhatsNewProp
        {
            get { return CrossSettings.Current.GetValueOrDefault(WhatsNewKey, string.Empty); }
            set { CrossSettings.Current.AddOrUpdateValue(WhatsNewKey, value); }
        }
    }
}
