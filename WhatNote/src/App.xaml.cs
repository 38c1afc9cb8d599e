/*
 * Sets up shared services and pages when the Xamarin.Forms app starts, and reacts to its lifecycle
 * events. The constructor keeps the platform's billing and media picker in static fields, builds
 * the product context, pages and dance-move repository, passes them to MelroLix.App.Initialize and
 * shows the master-detail page. On resume a received intent is handled on the main thread, and on
 * sleep playback on the details page is stopped.
 */
using System;
using PCLStorage;
using Plugin.Media.Abstractions;
using SQLite.Net.Interop;
using MelroLix;
using Xamarin.Forms;

namespace WhatNote
{
    public partial class App : global::Xamarin.Forms.Application
    {
        /// <summary>
        /// Static so other code can reach the repository; the private setter means only this class
        /// assigns it, here in the constructor.
        /// </summary>
        public static DanceMovesRepository DanceMovesRepo { get; private set; }

        public static IInAppBilling InAppBilling;
        public static IWSMediaPicker MediaPicker;

        public App(ISQLitePlatform sqlitePlatform, IInAppBilling inAppBilling, IWSMediaPicker mediaPicker)
        {
            InitializeComponent();

            InAppBilling = inAppBilling;
            MediaPicker = mediaPicker;

            // An exception during setup ends the start with its cause, rather than leaving the app
            // without a main page.
            try
            {
                MelroLix.App.ProductBaseContexInstance = new ProductContext();
                Pages.ProductPages = new ProductPages();

                DanceMovesRepo = new DanceMovesRepository(sqlitePlatform);
                Pages.MasterDetail = new MelroLix.AppMasterDetailPage();

                MelroLix.App.Initialize(InAppBilling, MediaPicker, DanceMovesRepo);

                // The queued action runs after the constructor returns, so an exception thrown
                // inside it is not caught and wrapped by the catch below.
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (AppIntents.HasIntentBeenReceived())
                        Pages.List.HandleIntent();
                    else
                        Pages.List.DisplaySplashScreens();
                    Pages.Filter.InitializeTagList();
                });
                // The cast throws if the page is not a MasterDetailPage, and the catch then wraps
                // that error.
                MainPage = (MasterDetailPage)Pages.MasterDetail;

            }
            catch (Exception e)
            {
                throw new Exception("Starting the app failed", e);
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
        }

        protected override void OnResume()
        {
            base.OnResume();

            if (AppIntents.HasIntentBeenReceived())
                Device.BeginInvokeOnMainThread(() =>
                {
                    Pages.List.HandleIntent();
                });
        }

        protected override void OnSleep()
        {
            base.OnSleep();

            if (Pages.Details != null)  //if content has been viewed by user
            {
                //stop any content being played
                Pages.Details.StopVideoPlay();
                Pages.Details.StopYoutubePlay();
            }
        }
    }
}
