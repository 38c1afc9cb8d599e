// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init over a headless Forms platform (no
// drawing; the host prints the screen). It sets what Forms needs before an Application exists:
// platform services (Android), device info (a phone), the system resources, the store of
// Application.Properties, renderers and [assembly: Dependency] types of every assembly of the
// program.
using Android.Content;
using Android.Host;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
	public static class Forms
	{
		static bool s_registered;

		/// <summary>
		/// The activity that initialised Forms.
		/// </summary>
		public static Context Context { get; private set; }

		public static bool IsInitialized { get; private set; }

		public static void Init(Context activity, Bundle bundle)
		{
			Context = activity;
			Device.PlatformServices = new AndroidPlatformServices(AndroidHost.Current.Looper);
			Device.Info = new AndroidDeviceInfo();
			Device.SetIdiom(TargetIdiom.Phone);
			Ticker.SetDefault(null);
			AndroidHost.ForgetDependencies();
			DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
			DependencyService.Register<IDeserializer, Deserializer>();
			if (!s_registered)
			{
				Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
				s_registered = true;
			}
			AndroidHost.Current.OnFormsInit();
			IsInitialized = true;
		}
	}

	[System.AttributeUsage(System.AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class ExportRendererAttribute : HandlerAttribute
	{
		public ExportRendererAttribute(System.Type handler, System.Type target) : base(handler, target)
		{
		}
	}
}
