/*
 * Platform hook that copies a file, with a flag for overwriting the destination.
 */
namespace MelroLix
{
    public interface IWhatFile
    {
        void CopyFile(string src, string dest, bool overwrite);
    }
}
