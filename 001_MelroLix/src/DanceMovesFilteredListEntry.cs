using System;
using System.Linq;
using Xamarin.Forms;
using SQLite.Net.Async;
using Xamarin.Forms.Xaml;
using static MelroLix.ThumbNails;

namespace MelroLix
{
    public class ImageConverterHelper
    {        
        public ImageConverterHelper()
        {

        }

        /// <summary>
        /// Blocks on the thumbnail lookup with .Result, so it runs synchronously on the calling
        /// thread.
        /// </summary>
        public static ImageSource GetImageSource(String youtubeKey, ImageType imageType, int videoID)
        {
            string result;
            var thumbNail = new ThumbNails();
            
            result = thumbNail.GetThumbNail(youtubeKey, imageType, videoID).Result;

            // A result containing "novideo" names an embedded resource, not a file on disk.
            if (result.Contains("novideo"))
            {
                return ImageSource.FromResource(result);
            }
            else
            {
                var imageSource = ImageSource.FromFile(result);
                return imageSource;
            }
        }
    }

    public class ImageResourceConverter : IValueConverter
    {
        public ImageResourceConverter()
        {
        }

        public object Convert(object value,
            Type targetType,
            object parameter,
            System.Globalization.CultureInfo culture)
        {
            // The binding must pass the TblVideos as ConverterParameter; a null parameter throws
            // here.
            var currVideo = (TblVideos)parameter;
            var newID = currVideo.Id;

            // A non-string value becomes null before the lookup.
            var imageSource = ImageConverterHelper.GetImageSource(value as string, ImageType.Preview, newID);

            return imageSource;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class ImageResourceConverterList : IValueConverter
    {
        public ImageResourceConverterList()
        {
        }

        public object Convert(object value,
            Type targetType,
            object parameter,
            System.Globalization.CultureInfo culture)
        {

            // A null value yields no image instead of failing the cast below.
            if (value == null)
            { 
                return null;
            }

            // The bound value must be a VideoID, which carries both the path and the ID the
            // thumbnail needs.
            var videoID = (DanceMovesFilteredListEntry.VideoID)value;

            var imageSource = ImageConverterHelper.GetImageSource(videoID.VideoPath, ImageType.Thumbnail, videoID.Id);

            return imageSource;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class ImageResourceConverterSelector : IValueConverter
    {
        public ImageResourceConverterSelector()
        {
        }

        public object Convert(object value,
            Type targetType,
            object parameter,
            System.Globalization.CultureInfo culture)
        {
            // The bound value must be a non-null bool, or the cast throws.
            bool boolvalue = (bool)value;

            if (boolvalue)
            {
                return ImageSource.FromFile("tickboxwhitetick70.png");
            }
            else
                return ImageSource.FromFile("tickboxemptytick70.png");
        }

        public object ConvertBack(object value, Type targetType,
            object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
