using System.ComponentModel;

namespace MelroLix
{
    /// <summary>
    /// One bundled list the preload page offers; FileName is the list's file in the app's assets.
    /// IsSelected is shown as a tick box, so it notifies its changes.
    /// </summary>
    public class TblPreloads : INotifyPropertyChanged
    {
        private bool _isSelected;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
                }
            }
        }

        public string Title { get; set; }

        public string FileName { get; set; }
    }
}
