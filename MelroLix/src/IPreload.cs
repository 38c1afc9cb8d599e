using System.IO;

namespace MelroLix
{
    /// <summary>
    /// Opens a file bundled with the app, such as "Videoplaylists/Givens.wst".
    /// </summary>
    public interface IPreload
    {
        Stream GetFile(string path);
    }
}
