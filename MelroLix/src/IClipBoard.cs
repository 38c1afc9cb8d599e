/*
 * Platform hook that returns the text the device clipboard currently holds.
 */
namespace MelroLix
{
    public interface IClipBoard 
    {
        string GetTextFromClipBoard();
    }
}
