/*
 * Shows a video record's extra details, flagging the record for update when its date is picked and
 * keeping the path editor fixed at the first text it receives.
 */
using Xamarin.Forms;

namespace MelroLix
{
    //Contains Additional Information for videos
    public partial class VideoExtraDetails : ContentPage
    {
        private TblVideos _currentDanceMove;
        /// <summary>
        /// Null until the editor first gets text; afterwards it holds that path or the hidden-path
        /// notice.
        /// </summary>
        private string _initialVideoPath;

        public VideoExtraDetails (TblVideos currentDanceMove)
        {
            _currentDanceMove = currentDanceMove;
            // The flag is saved here and restored after InitializeComponent, so filling bound
            // controls during setup leaves it unchanged.
            var videoNeedsUpdate = currentDanceMove.NeedsUpdate;
            Title = "Details";
            BindingContext = _currentDanceMove;
            InitializeComponent ();
            _currentDanceMove.NeedsUpdate = videoNeedsUpdate;
        }

        private void OnDateSelected(object sender, DateChangedEventArgs e)
        {
            _currentDanceMove.NeedsUpdate = true;
        }

        private void OnVideoPathChanged(object sender, TextChangedEventArgs e)
        {
            //Ensures path is not overwritten after downloading to prevent Security breaches
            if (e.OldTextValue == null && e.NewTextValue != null)
            {
                //if the youtube videopath is protected, we don't show it
                if (VideoPath.IsProtected(e.NewTextValue))
                {
                    _initialVideoPath = "Can't show path because it looks like it wants to be hidden by the provider";
                }
                else
                {
                    _initialVideoPath = e.NewTextValue;
                }
            }

            // Once captured, any later edit is replaced with the captured text, so the path cannot
            // be changed.
            if (_initialVideoPath != null)
            {
                ((Editor)sender).Text = _initialVideoPath;
            }
        }
    }
}
