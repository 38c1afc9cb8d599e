/*
 * Holds app-wide constants and static service references, and builds a placeholder start page with
 * one centered welcome label. Initialize must run before other code reads InAppBilling,
 * MediaPicker or DanceMovesRepo, because they stay null until it does.
 */
using Xamarin.Forms;

namespace MelroLix
{
    public class App : Application
    {

        public const int PurchaseListLimit = 20;

        public static IInAppBilling InAppBilling;

        public static IWSMediaPicker MediaPicker;

        /// <summary>
        /// The private setter makes Initialize the only place inside this class that assigns the
        /// repository.
        /// </summary>
        public static DanceMovesRepository DanceMovesRepo {get; private set; }

        /// <summary>
        /// Initialize does not set this field, so it stays null unless code elsewhere assigns it.
        /// </summary>
        public static IProductBaseContex ProductBaseContexInstance;

        public const int FreeDemoDays = 30;

        public const int TagNameLength = 25;

        public App()
        {
            MainPage = new ContentPage
            {
                Content = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Center,
                    Children = {
				        new Label {
					        XAlign = TextAlignment.Center,
					        Text = "Welcome to Xamarin Forms!"
				        }
                    }
                }
            };
        }

        /// <summary>
        /// Each call replaces all three references, and the arguments are stored without any null
        /// checks.
        /// </summary>
        public static void Initialize(IInAppBilling inAppBilling,IWSMediaPicker mediaPicker,DanceMovesRepository danceMovesRepo)
        {
            InAppBilling = inAppBilling;
            MediaPicker = mediaPicker;
            DanceMovesRepo = danceMovesRepo;
        }


        protected override void OnStart()
        {
            // Handle when your app starts
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }
    }
}
