using System.ComponentModel;

namespace MelroLix
{
    /// <summary>
    /// One row of a tag list: the tag, how many clips use it and whether it is switched on.
    /// Renaming it marks it dirty, so the new name can be written back.
    /// </summary>
    public class DanceTagsListEntry : INotifyPropertyChanged
    {
        private string _name;
        private int _usedCount;
        private bool _switchOn;

        public event PropertyChangedEventHandler PropertyChanged;

        public int TagId { get; set; }

        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    IsDirty = true;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        public int UsedCount
        {
            get { return _usedCount; }
            set
            {
                _usedCount = value;
                OnPropertyChanged(nameof(UsedCount));
                OnPropertyChanged(nameof(DisplayCounter));
            }
        }

        public bool SwitchOn
        {
            get { return _switchOn; }
            set
            {
                if (_switchOn != value)
                {
                    _switchOn = value;
                    OnPropertyChanged(nameof(SwitchOn));
                }
            }
        }

        public bool IsDirty { get; set; }

        /// <summary>
        /// The number of clips using the tag, as shown beside it, e.g. "(3)".
        /// </summary>
        public string DisplayCounter
        {
            get { return "(" + UsedCount + ")"; }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
