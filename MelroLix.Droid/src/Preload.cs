using System.IO;
using Xamarin.Forms;
using MelroLix.Droid;

[assembly: Xamarin.Forms.Dependency(typeof(Preload))]
namespace MelroLix.Droid
{
    /// <summary>
    /// Opens a file bundled in the app's assets, such as "Videoplaylists/Givens.wst".
    /// </summary>
    public class Preload : IPreload
    {
        public Preload()
        {
        }

        public Stream GetFile(string path)
        {
            return Forms.Context.Assets.Open(path);
        }
    }
}
