/*
 * Supplies WhatNote's product-specific data through IProductBaseContex. It provides a fixed list
 * of five preload entries, the assembly that holds this type, a fixed product name, and the app
 * version read from a platform service.
 */
using System.Reflection;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using MelroLix;
using Xamarin.Forms;

namespace WhatNote
{
    public class ProductContext : IProductBaseContex
    {
        IList<TblPreloads> _whatNotePreloadVideoList;

        public ProductContext()
        {
            // Built once per instance. Every entry starts selected and names a .wst file.
            _whatNotePreloadVideoList = new ObservableCollection<TblPreloads> {
            new TblPreloads() { IsSelected = true, Title = "Piano" , FileName="Piano.wst" },
            new TblPreloads() { IsSelected = true, Title = "Guitar", FileName="Guitar.wst" },
            new TblPreloads() { IsSelected = true, Title = "Ukulele", FileName="Ukulele.wst" },
            new TblPreloads() { IsSelected = true, Title = "Sax", FileName="Sax.wst" },
            new TblPreloads() { IsSelected = true, Title = "Violin", FileName="Violin.wst" }
            };
        }

        public IList<TblPreloads> GetPreloadVideoList()
        {
            return _whatNotePreloadVideoList;
        }

        public Assembly GetAssembly()
        {
            return typeof(ProductContext).GetTypeInfo().Assembly;
        }

        public string GetProductName()
        {
            return "WhatNote";
        }

        public string GetProductVersion()
        {
            // Resolved through DependencyService on each call, so each platform must register an
            // IAppInfo implementation.
            return DependencyService.Get<IAppInfo>().AppVersionName;
        }
    }
}
