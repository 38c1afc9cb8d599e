/*
 * Modal page where the user ticks preload lists, then preloads them or dismisses. Taps toggle each
 * item's IsSelected flag. OnPreload copies the file names of ticked items into playListsSelected
 * and calls Close. When any names were gathered, Close preloads them through the repository and
 * rebuilds the filter tag list, then pops the modal. OnNotNow reaches Close without gathering
 * names first.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using HtmlAgilityPack;
using System.Reflection;
using Xamarin.Forms;
using System.Net.Http;
using Xamarin.Forms.Xaml;

namespace MelroLix
{
    public partial class PreloadPage : ContentPage
    {

        private IList<TblPreloads> playListsToSelectFrom;
        private IList<string> playListsSelected;

        private Assembly _productAssembly;

        /// <summary>
        /// Guards OnPreload so a repeated tap cannot add names again or start a second preload
        /// while the first is awaited; Close clears it after the pop.
        /// </summary>
        private bool isPreloading=false;
        public PreloadPage(IList<TblPreloads> preloadLists)
        {
            this.InitializeComponent();
            playListsSelected = new List<string>();
            playListsToSelectFrom = preloadLists;
            preloadList.ItemsSource = playListsToSelectFrom;
        }
        async void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Each tap flips the flag, so tapping twice leaves the item unselected.
            var item = (TblPreloads)e.Item;
            if (item.IsSelected)
            {
                item.IsSelected = false;
            }
            else
            {
                item.IsSelected = true;

            }
            ((ListView)sender).SelectedItem = null; 
        }

        async void OnNotNow(object sender, EventArgs e)
        {
            await Close();
        }

        async void OnPreload(object sender, EventArgs e)
        {

            if (!isPreloading)
            {
                isPreloading = true;
                BusyIndicator.IsVisible = true;
                foreach (var list in playListsToSelectFrom)
                    {
                        if (list.IsSelected)

                        {
                        playListsSelected.Add(list.FileName);
                        }
                    }
                await Close();
            }
            
        }
        

        async Task Close()
        {
            // With no lists ticked, no preload or tag rebuild runs and the page just closes.
            if (playListsSelected.Count > 0)
            {
                await App.DanceMovesRepo.PreloadDB(playListsSelected);
                // Runs only after PreloadDB has completed.
                await Pages.Filter.InitializeTagList();
            }
             await this.Navigation.PopModalAsync(false);
            isPreloading = false;
         }
    }
}
