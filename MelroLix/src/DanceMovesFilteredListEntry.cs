/*
 * Defines the model for one clip-list row and the Xamarin.Forms value converters that turn row
 * data into images. The row raises PropertyChanged for its selection flags. Setting
 * RefreshThumbnail to true raises it for UniqueVideoID, so whatever is bound to UniqueVideoID
 * reads a fresh VideoID again, such as ImageResourceConverterList. The two picture converters pass
 * through ImageConverterHelper, which gets a path from ThumbNails and loads it either as an
 * embedded resource or as a file. The selector converter maps a bool to one of two tick-box
 * images.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using SQLite.Net.Async;
using Xamarin.Forms.Xaml;
using static MelroLix.ThumbNails;

namespace MelroLix
{
    /// <summary>
    /// One row of the clip list. Selection and the picture change while the row is on screen, so
    /// the row notifies those changes.
    /// </summary>
    public class DanceMovesFilteredListEntry : INotifyPropertyChanged
    {
        /// <summary>
        /// What the row's picture is looked up by: the clip's path and its id.
        /// </summary>
        public class VideoID
        {
            public string VideoPath;
            public int Id;
        }

        private bool _isSelected;
        private bool _isSelectable;
        private bool _refreshThumbnail;

        public event PropertyChangedEventHandler PropertyChanged;

        public int Id { get; set; }
        public string Title { get; set; }
        public string YoutubeVideoKey { get; set; }
        public DateTime DateAdded { get; set; }
        public string Rating { get; set; }
        public string Level { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime LastViewed { get; set; }
        public bool IsNew { get; set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // The event is raised on every set, even when the new value equals the old one.
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        public bool IsSelectable
        {
            get { return _isSelectable; }
            set
            {
                _isSelectable = value;
                OnPropertyChanged(nameof(IsSelectable));
            }
        }

        /// <summary>
        /// Setting it to true makes the row look up its picture again, e.g. after the picture
        /// files were made.
        /// </summary>
        public bool RefreshThumbnail
        {
            get { return _refreshThumbnail; }
            set
            {
                _refreshThumbnail = value;
                // Only true raises a notification, and it is raised for UniqueVideoID, not for
                // RefreshThumbnail itself; setting false just stores the flag.
                if (value)
                {
                    OnPropertyChanged(nameof(UniqueVideoID));
                }
            }
        }

        public VideoID UniqueVideoID
        {
            // A new VideoID is built on every read from YoutubeVideoKey and Id, so each
            // notification hands the converter a fresh object holding the current values.
            get { return new VideoID { VideoPath = YoutubeVideoKey, Id = Id }; }
        }

        /// <summary>
        /// The line under the title, e.g. "Level 2 | Rating 3 | created 05 Mar 2016".
        /// </summary>
        public string Description
        {
            // The month name from the "MMM" format comes from the current culture.
            get { return Level + " | " + Rating + " | created " + DateCreated.ToString("dd MMM yyyy"); }
        }

        private void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the null-conditional call does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class ImageConverterHelper
    {        
        public ImageConverterHelper()
        {

        }

        public static ImageSource GetImageSource(String youtubeKey, ImageType imageType, int videoID)
        {
            string result;
            var thumbNail = new ThumbNails();
            
            // Convert must return synchronously, so .Result waits for the lookup to finish; a
            // failure in it arrives as an AggregateException.
            result = thumbNail.GetThumbNail(youtubeKey, imageType, videoID).Result;

            // A path containing "novideo" is treated as the name of an embedded resource; any
            // other path is loaded from the file system.
            if (result.Contains("novideo"))
            {
                return ImageSource.FromResource(result);
            }
            else
            {
                return ImageSource.FromFile(result);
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
            // The binding has to pass the TblVideos record as the converter parameter; any other
            // object fails the cast with InvalidCastException.
            var currVideo = (TblVideos)parameter;

            // This converter asks for the Preview image; the list converter below asks for the
            // Thumbnail size.
            return ImageConverterHelper.GetImageSource(value as string, ImageType.Preview, currVideo.Id);
        }

        public object ConvertBack(object value, Type targetType,
            object parameter,
            System.Globalization.CultureInfo culture)
        {
            // The conversion is one way; binding a value back throws.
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

            // A null value gives the image no source instead of failing the cast below.
            if (value == null)
            { 
                return null;
            }

            // The bound value must be a DanceMovesFilteredListEntry.VideoID, normally the row's
            // UniqueVideoID; any other type throws InvalidCastException.
            var videoID = (DanceMovesFilteredListEntry.VideoID)value;

            return ImageConverterHelper.GetImageSource(videoID.VideoPath, ImageType.Thumbnail, videoID.Id);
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
            // The value is unboxed directly, so it must be a boolean such as IsSelected; null
            // would throw.
            if ((bool)value)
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
