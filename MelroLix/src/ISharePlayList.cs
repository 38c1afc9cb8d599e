/*
 * Platform hook that emails a playlist file to recipients with an HTML body.
 */
namespace MelroLix
{
  public interface ISharePlayList
  {
    void SendPlaylistTo(string filePath, string[] emailAddresses, string subject, string bodyHtmlText);
  }

}
