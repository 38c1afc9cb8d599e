// Stand-in for Android.App of Mono.Android: the activity with its life cycle, the application
// context and the [Activity] attribute. The host (Android.Host.AndroidHost) plays the system:
// it creates the activity, calls its life-cycle methods, and shows what it starts.
using System;
using Android.Content;
using Android.Content.PM;
using Android.Host;
using Android.OS;
using Android.Views;

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public string Icon { get; set; }
		public bool MainLauncher { get; set; }
		public ConfigChanges ConfigurationChanges { get; set; }
		public LaunchMode LaunchMode { get; set; }
	}

	public enum Result
	{
		Canceled = 0,
		Ok = -1
	}

	public static class Application
	{
		/// <summary>
		/// The application context of the running app; set by the host before the activity is created.
		/// </summary>
		public static Context Context { get; internal set; }
	}

	public class Activity : Context
	{
		public Window Window { get; } = new Window();

		public Intent Intent { get; set; }

		public override Context ApplicationContext => Application.Context;

		internal bool IsFinishing { get; private set; }

		protected virtual void OnCreate(Bundle savedInstanceState)
		{
		}

		protected virtual void OnStart()
		{
		}

		protected virtual void OnRestart()
		{
		}

		protected virtual void OnResume()
		{
		}

		protected virtual void OnPause()
		{
		}

		protected virtual void OnStop()
		{
		}

		protected virtual void OnDestroy()
		{
		}

		protected virtual void OnNewIntent(Intent intent)
		{
		}

		protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
		}

		public virtual void OnBackPressed()
		{
			Finish();
		}

		public void Finish()
		{
			IsFinishing = true;
		}

		/// <summary>
		/// The started activity (a picker, the camera) is the user's: the host asks for its result
		/// (`result PATH` or `result cancel`) and hands it to OnActivityResult.
		/// </summary>
		public void StartActivityForResult(Intent intent, int requestCode)
		{
			AndroidHost.Current.StartActivityForResult(intent, (resultCode, data) => OnActivityResult(requestCode, resultCode, data));
		}

		internal void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);
		internal void PerformStart() => OnStart();
		internal void PerformRestart() => OnRestart();
		internal void PerformResume() => OnResume();
		internal void PerformPause() => OnPause();
		internal void PerformStop() => OnStop();
		internal void PerformDestroy() => OnDestroy();
		internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);
	}
}
