// Stand-in for PCLStorage: files and folders over System.IO. LocalStorage is the app's files folder
// of the device stand-in (Android.DeviceFolder.Files). A missing file or folder throws as PCLStorage
// does; GetFileFromPathAsync answers null for a missing file.
using System.IO;
using System.Threading.Tasks;

namespace PCLStorage
{
	public static class FileSystem
	{
		public static IFileSystem Current { get; } = new DeviceFileSystem();
	}

	public interface IFileSystem
	{
		IFolder LocalStorage { get; }
		Task<IFile> GetFileFromPathAsync(string path);
	}

	/// <summary>
	/// PCLStorage's folder can also create, list and check for files and folders; this stub can
	/// only get and delete them, and its methods take no cancellation token.
	/// </summary>
	public interface IFolder
	{
		string Path { get; }
		Task<IFile> GetFileAsync(string name);
		Task<IFolder> GetFolderAsync(string name);
		Task DeleteAsync();
	}

	/// <summary>
	/// PCLStorage's file can also be opened, renamed and moved; this stub's file can only be
	/// deleted.
	/// </summary>
	public interface IFile
	{
		string Name { get; }
		string Path { get; }
		Task DeleteAsync();
	}

	internal class DeviceFileSystem : IFileSystem
	{
		public IFolder LocalStorage => new FileSystemFolder(Android.DeviceFolder.Files);

		public async Task<IFile> GetFileFromPathAsync(string path) => File.Exists(path) ? new FileSystemFile(path) : null;
	}

	internal class FileSystemFolder : IFolder
	{
		public FileSystemFolder(string path) { Path = path; }

		public string Path { get; }

		public async Task<IFile> GetFileAsync(string name)
		{
			var path = System.IO.Path.Combine(Path, name);
			if (!File.Exists(path))
			{
				throw new FileNotFoundException("File does not exist: " + path, path);
			}
			return new FileSystemFile(path);
		}

		public async Task<IFolder> GetFolderAsync(string name)
		{
			var path = System.IO.Path.Combine(Path, name);
			if (!Directory.Exists(path))
			{
				throw new DirectoryNotFoundException("Directory does not exist: " + path);
			}
			return new FileSystemFolder(path);
		}

		public async Task DeleteAsync()
		{
			if (!Directory.Exists(Path))
			{
				throw new DirectoryNotFoundException("Directory does not exist: " + Path);
			}
			Directory.Delete(Path, true);
		}
	}

	internal class FileSystemFile : IFile
	{
		public FileSystemFile(string path) { Path = path; }

		public string Name => System.IO.Path.GetFileName(Path);

		public string Path { get; }

		public async Task DeleteAsync()
		{
			if (!File.Exists(Path))
			{
				throw new FileNotFoundException("File does not exist: " + Path, Path);
			}
			File.Delete(Path);
		}
	}
}
