/*
 * Factory that creates this product's details page for a given video and a new filter page.
 */
using MelroLix;

namespace WhatNote
{
    public class ProductPages : IProductPages
    {
        public ProductPages()
        {
        }

        public IVideoDetailsBasePage NewDetails(TblVideos video)
        {
            return new VideoDetailsPage(video);
        }

        public IVideoFilterBasePage NewFilter()
        {
            return new VideoFilterPage();
        }


    }
}
