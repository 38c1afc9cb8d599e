// Stand-in for Plugin.Media (Xam.Plugin.Media): the camera is a device. TakeVideoAsync starts it
// and waits for the recorded file that the user names on the screen (`result PATH`), or for none
// (`result cancel`, answered with null as the plugin does).
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Host;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
	public enum VideoQuality
	{
		Low,
		Medium,
		High
	}

	public class StoreVideoOptions
	{
		public bool SaveToAlbum { get; set; }

		public VideoQuality Quality { get; set; }
	}

	public class MediaFile : System.IDisposable
	{
		public MediaFile(string path, string albumPath)
		{
			Path = path;
			AlbumPath = albumPath;
		}

		public string Path { get; }

		/// <summary>
		/// The file in the phone's album; null unless the options asked to save it there.
		/// </summary>
		public string AlbumPath { get; }

		public void Dispose()
		{
		}
	}
}

namespace Plugin.Media
{
	public static class CrossMedia
	{
		public static MediaImplementation Current { get; } = new MediaImplementation();
	}

	public class MediaImplementation
	{
		public const string ActionVideoCapture = "android.media.action.VIDEO_CAPTURE";

		public Task<MediaFile> TakeVideoAsync(StoreVideoOptions options)
		{
			var recorded = new TaskCompletionSource<MediaFile>();
			AndroidHost.Current.StartActivityForResult(new Intent(ActionVideoCapture), (resultCode, data) =>
			{
				string path = resultCode == Result.Ok ? data?.Data?.Path : null;
				recorded.SetResult(path == null ? null : new MediaFile(path, options.SaveToAlbum ? path : null));
			});
			return recorded.Task;
		}
	}
}
