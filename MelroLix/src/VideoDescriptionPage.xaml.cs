using Xamarin.Forms;

namespace MelroLix
{
    //Allows the user to edit yt video description and comments
    public partial class VideoDescriptionPage : ContentPage
    {
        /// <summary>
        /// The editor binds TwoWay to Comments, so typing writes straight into the passed video
        /// object; nothing here saves it.
        /// </summary>
        public VideoDescriptionPage (TblVideos currentDanceMove)
		{
		    BindingContext = currentDanceMove;
            InitializeComponent();
        }
    }
}
