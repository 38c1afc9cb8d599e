// Stand-in for Android.Graphics of Mono.Android: bitmaps decoded, scaled and JPEG-encoded through
// SkiaSharp, and the surface texture a media player draws into.
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
	public class SurfaceTexture : Java.Lang.Object
	{
		/// <summary>
		/// The player drawing into this texture (MediaPlayer.SetSurface).
		/// </summary>
		internal Android.Media.MediaPlayer Producer { get; set; }
	}

	public class Bitmap : Java.Lang.Object
	{
		readonly SKBitmap _pixels;

		Bitmap(SKBitmap pixels)
		{
			_pixels = pixels;
		}

		public int Width => _pixels.Width;

		public int Height => _pixels.Height;

		internal static Bitmap Decode(byte[] data)
		{
			using (var skData = SKData.CreateCopy(data))
			using (var codec = SKCodec.Create(skData))
			{
				var pixels = codec == null ? null : SKBitmap.Decode(codec);
				return pixels == null ? null : new Bitmap(pixels);
			}
		}

		internal static Bitmap CreateBlank(int width, int height)
		{
			var pixels = new SKBitmap(width, height);
			pixels.Erase(SKColors.Black);
			return new Bitmap(pixels);
		}

		public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
		{
			var quality = filter ? new SKSamplingOptions(SKFilterMode.Linear) : new SKSamplingOptions(SKFilterMode.Nearest);
			return new Bitmap(src._pixels.Resize(new SKImageInfo(dstWidth, dstHeight), quality));
		}

		public bool Compress(CompressFormat format, int quality, Stream stream)
		{
			using (var image = SKImage.FromBitmap(_pixels))
			using (var data = image.Encode(format.Format, quality))
			{
				if (data == null)
				{
					return false;
				}
				data.SaveTo(stream);
				return true;
			}
		}

		public sealed class CompressFormat : Java.Lang.Object
		{
			/// <summary>
			/// Only JPEG exists in this stub, unlike Android, whose CompressFormat also offers PNG
			/// and WEBP.
			/// </summary>
			public static readonly CompressFormat Jpeg = new CompressFormat(SKEncodedImageFormat.Jpeg);

			CompressFormat(SKEncodedImageFormat format)
			{
				Format = format;
			}

			internal SKEncodedImageFormat Format { get; }
		}
	}

	public static class BitmapFactory
	{
		/// <summary>
		/// Null for data that is no image, as on Android.
		/// </summary>
		public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
		{
			var bytes = new byte[length];
			// A range outside the array throws ArgumentException from Array.Copy here, where
			// Android throws ArrayIndexOutOfBoundsException.
			System.Array.Copy(data, offset, bytes, 0, length);
			return Bitmap.Decode(bytes);
		}
	}
}
