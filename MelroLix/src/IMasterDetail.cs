/*
 * Lets shared code toggle input and swipe gestures on the main two-pane page.
 */
using Xamarin.Forms;

namespace MelroLix
{
    public interface IMasterDetail
    {
        bool IsGesturesEnabled();
        void SetGesturesEnabled(bool enabledGestures);
        void SetEnabled(bool enabled);
    }
}
