// Stand-in for the platform services of Xamarin.Forms.Platform.Android, headless: the main
// thread is the host's looper; timers, the animation ticker and BeginInvokeOnMainThread run on
// it; Device.OpenUri is shown by the host; named sizes are Android's. Application.Properties are
// kept, as on Android, in the app's files (PropertyStore.forms).
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Host;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
	internal class AndroidPlatformServices : IPlatformServices
	{
		readonly MainLooper _looper;

		public AndroidPlatformServices(MainLooper looper)
		{
			_looper = looper;
		}

		public bool IsInvokeRequired => !_looper.IsMainThread;

		public string RuntimePlatform => Device.Android;

		public OSAppTheme RequestedTheme => OSAppTheme.Light;

		public void BeginInvokeOnMainThread(Action action)
		{
			_looper.Post(_ => action(), null);
		}

		public Ticker CreateTicker()
		{
			return new LooperTicker(_looper);
		}

		/// <summary>
		/// Every assembly of the program: each dll of its folder is loaded first.
		/// </summary>
		public Assembly[] GetAssemblies()
		{
			return AppAssemblies.All();
		}

		public string GetHash(string input)
		{
			return GetMD5Hash(input);
		}

		public string GetMD5Hash(string input)
		{
			using (var md5 = MD5.Create())
			{
				var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
				var text = new StringBuilder();
				foreach (var b in hash)
				{
					text.Append(b.ToString("x2"));
				}
				return text.ToString();
			}
		}

		public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
		{
			switch (size)
			{
				case NamedSize.Micro:
					return 10;
				case NamedSize.Small:
					return 14;
				case NamedSize.Medium:
					return 17;
				case NamedSize.Large:
					return 22;
				case NamedSize.Body:
					return 16;
				case NamedSize.Caption:
					return 12;
				case NamedSize.Header:
					return 96;
				case NamedSize.Subtitle:
					return 16;
				case NamedSize.Title:
					return 24;
				default:
					return 14;
			}
		}

		public Color GetNamedColor(string name)
		{
			return Color.Default;
		}

		public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
		{
			return new HttpClient().GetStreamAsync(uri);
		}

		public IIsolatedStorageFile GetUserStoreForApplication()
		{
			throw new NotSupportedException("No isolated storage on the stand-in");
		}

		public void OpenUriAction(Uri uri)
		{
			AndroidHost.Current.OpenUri(uri);
		}

		public void StartTimer(TimeSpan interval, Func<bool> callback)
		{
			_looper.StartTimer(interval, callback);
		}

		public void QuitApplication()
		{
			throw new NotSupportedException("Quit is not available on Android");
		}

		/// <summary>
		/// Nothing is measured natively: the stand-in draws nothing.
		/// </summary>
		public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
		{
			return new SizeRequest();
		}
	}

	/// <summary>
	/// The animation ticker: a signal every 16 ms on the main thread while animations run.
	/// </summary>
	internal class LooperTicker : Ticker
	{
		readonly MainLooper _looper;
		Timer _timer;

		public LooperTicker(MainLooper looper)
		{
			_looper = looper;
		}

		protected override void EnableTimer()
		{
			_timer = new Timer(_ => _looper.Post(__ => SendSignals(), null), null, 16, 16);
		}

		protected override void DisableTimer()
		{
			_timer?.Dispose();
			_timer = null;
		}
	}

	/// <summary>
	/// A phone of 1080 x 1920 pixels at density 3, held upright (as Android.Util.DisplayMetrics).
	/// </summary>
	internal class AndroidDeviceInfo : DeviceInfo
	{
		public AndroidDeviceInfo()
		{
			CurrentOrientation = DeviceOrientation.Portrait;
		}

		public override Size PixelScreenSize => new Size(1080, 1920);

		public override Size ScaledScreenSize => new Size(360, 640);

		public override double ScalingFactor => 3;
	}

	internal class Deserializer : IDeserializer
	{
		static string StoreFile => Path.Combine(global::Android.DeviceFolder.Files, "PropertyStore.forms");

		public Task<IDictionary<string, object>> DeserializePropertiesAsync()
		{
			IDictionary<string, object> properties = null;
			if (File.Exists(StoreFile))
			{
				using (var stream = File.OpenRead(StoreFile))
				{
					properties = (IDictionary<string, object>)new DataContractSerializer(typeof(Dictionary<string, object>)).ReadObject(stream);
				}
			}
			return Task.FromResult(properties);
		}

		public Task SerializePropertiesAsync(IDictionary<string, object> properties)
		{
			using (var stream = File.Create(StoreFile))
			{
				new DataContractSerializer(typeof(Dictionary<string, object>)).WriteObject(stream, new Dictionary<string, object>(properties));
			}
			return Task.CompletedTask;
		}
	}

	internal class SystemResourcesProvider : ISystemResourcesProvider
	{
		public IResourceDictionary GetSystemResources()
		{
			return new ResourceDictionary();
		}
	}
}
