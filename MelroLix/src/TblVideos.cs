using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SQLite.Net.Attributes;

namespace MelroLix
{
    /// <summary>
    /// One clip of the library. The details pages bind to it two-way, so its values notify their
    /// changes. NeedsUpdate, Tags and TagsList live only while the clip is open and are not stored.
    /// </summary>
    [SQLite.Net.Attributes.Table("TblVideos")]
    public class TblVideos : INotifyPropertyChanged
    {
        public const string DefaultVideoTitle = "New Video";
        public const string DefaultVideoNotes = "Add your notes here";

        private int _id;
        private string _title;
        private string _youtubeVideoKey;
        private string _thumbNailVideo;
        private string _comments;
        private uint _key;
        private uint _mode;
        private uint _videoStart;
        private uint _videoEnd;
        private uint _thumbNailOffset;
        private uint _duration;
        private ushort _level;
        private ushort _rating;
        private DateTime _dateCreated;
        private DateTime _lastViewed;
        private DateTime _dateAdded;
        private string _tagsList;

        public event PropertyChangedEventHandler PropertyChanged;

        [SQLite.Net.Attributes.PrimaryKey, SQLite.Net.Attributes.AutoIncrement]
        public int Id
        {
            get { return _id; }
            set { SetValue(ref _id, value); }
        }

        public string Title
        {
            get { return _title; }
            set { SetValue(ref _title, value); }
        }

        /// <summary>
        /// The path of the clip: a YouTube or other internet link, or a file on the device.
        /// </summary>
        public string YoutubeVideoKey
        {
            get { return _youtubeVideoKey; }
            set { SetValue(ref _youtubeVideoKey, value); }
        }

        /// <summary>
        /// Where the clip's picture comes from: a link to a picture, or empty when the picture is
        /// a frame of the clip itself (at ThumbNailOffset).
        /// </summary>
        public string ThumbNailVideo
        {
            get { return _thumbNailVideo; }
            // Set after the clip's picture files are made: the details image, bound to
            // YoutubeVideoKey, looks its picture up again.
            set { SetValue(ref _thumbNailVideo, value); OnPropertyChanged(nameof(YoutubeVideoKey)); }
        }

        public string Comments
        {
            get { return _comments; }
            set { SetValue(ref _comments, value); }
        }

        public uint Key
        {
            get { return _key; }
            set { SetValue(ref _key, value); }
        }

        public uint Mode
        {
            get { return _mode; }
            set { SetValue(ref _mode, value); }
        }

        public uint VideoStart
        {
            get { return _videoStart; }
            set { SetValue(ref _videoStart, value); }
        }

        public uint VideoEnd
        {
            get { return _videoEnd; }
            set { SetValue(ref _videoEnd, value); }
        }

        public uint ThumbNailOffset
        {
            get { return _thumbNailOffset; }
            set { SetValue(ref _thumbNailOffset, value); }
        }

        public uint Duration
        {
            get { return _duration; }
            set { SetValue(ref _duration, value); }
        }

        public ushort Level
        {
            get { return _level; }
            set
            {
                if (SetValue(ref _level, value))
                {
                    OnPropertyChanged(nameof(LevelDescription));
                }
            }
        }

        public ushort Rating
        {
            get { return _rating; }
            set
            {
                if (SetValue(ref _rating, value))
                {
                    OnPropertyChanged(nameof(RatingDescription));
                }
            }
        }

        public DateTime DateCreated
        {
            get { return _dateCreated; }
            set { SetValue(ref _dateCreated, value); }
        }

        public DateTime LastViewed
        {
            get { return _lastViewed; }
            set { SetValue(ref _lastViewed, value); }
        }

        public DateTime DateAdded
        {
            get { return _dateAdded; }
            set { SetValue(ref _dateAdded, value); }
        }

        /// <summary>
        /// True when the open clip has changes that are not saved yet.
        /// </summary>
        [Ignore]
        public bool NeedsUpdate { get; set; }

        /// <summary>
        /// The tags of the open clip, as its details page holds them.
        /// </summary>
        [Ignore]
        public List<TblTags> Tags { get; set; }

        /// <summary>
        /// The tag names of the open clip, as one line for the details page.
        /// </summary>
        [Ignore]
        public string TagsList
        {
            get { return _tagsList; }
            set { SetValue(ref _tagsList, value); }
        }

        /// <summary>
        /// "Rating 0" to "Rating 5"; the text sorts in the order of the values.
        /// </summary>
        [Ignore]
        public string RatingDescription
        {
            get { return "Rating " + Rating; }
        }

        /// <summary>
        /// "Level 0" to "Level 4"; the text sorts in the order of the values.
        /// </summary>
        [Ignore]
        public string LevelDescription
        {
            get { return "Level " + Level; }
        }

        /// <summary>
        /// Takes over every stored value of the given clip, so that the pages bound to this one
        /// show it.
        /// </summary>
        public void FillContent(TblVideos video)
        {
            Id = video.Id;
            Title = video.Title;
            YoutubeVideoKey = video.YoutubeVideoKey;
            ThumbNailVideo = video.ThumbNailVideo;
            Comments = video.Comments;
            Key = video.Key;
            Mode = video.Mode;
            VideoStart = video.VideoStart;
            VideoEnd = video.VideoEnd;
            ThumbNailOffset = video.ThumbNailOffset;
            Duration = video.Duration;
            Level = video.Level;
            Rating = video.Rating;
            DateCreated = video.DateCreated;
            LastViewed = video.LastViewed;
            DateAdded = video.DateAdded;
        }

        private bool SetValue<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
