/*
 * Platform hooks that resize image bytes into a compressed file and grab a video frame at a
 * microsecond offset.
 */
using System.Threading.Tasks;

namespace MelroLix
{
    public interface IImageProcessing
    {
        void ResizeAndSaveImage(byte[] imageData, string destinationFilePath, int requestedWidth, int requestedHeight, int jpgCompressionRate);
        Task<byte[]> GetVideoThumbNailFromVideo(string filePath, long capturePositionUs);
    }
}
