// Stand-in for Xamarin.Forms.Platform.Android's FormsApplicationActivity: it loads the Forms
// application and tells it of the activity's life (start, sleep when stopped, resume when
// started again) and of the back button.
using Android.App;
using Android.Host;

namespace Xamarin.Forms.Platform.Android
{
	public class FormsApplicationActivity : Activity
	{
		bool _started;
		bool _stopped;

		internal Xamarin.Forms.Application FormsApplication { get; private set; }

		protected void LoadApplication(Xamarin.Forms.Application application)
		{
			Xamarin.Forms.Application.SetCurrentApplication(application);
			FormsApplication = application;
		}

		protected override void OnStart()
		{
			base.OnStart();
			if (!_started)
			{
				_started = true;
				FormsApplication?.SendStart();
			}
			else if (_stopped)
			{
				_stopped = false;
				FormsApplication?.SendResume();
			}
		}

		protected override void OnStop()
		{
			base.OnStop();
			_stopped = true;
			FormsApplication?.SendSleep();
		}

		/// <summary>
		/// An open flyout closes; else the top page (modal first) handles the button; an unhandled
		/// modal page is popped; else the activity finishes.
		/// </summary>
		public override void OnBackPressed()
		{
			var navigation = FormsApplication?.NavigationProxy;
			if (navigation != null)
			{
				var modals = navigation.ModalStack;
				Page top = modals.Count > 0 ? modals[modals.Count - 1] : FormsApplication.MainPage;
				if (top is MasterDetailPage flyout && flyout.IsPresented)
				{
					flyout.IsPresented = false;
					return;
				}
				if (top != null && top.SendBackButtonPressed())
				{
					return;
				}
				if (modals.Count > 0)
				{
					navigation.PopModalAsync();
					return;
				}
			}
			base.OnBackPressed();
		}
	}
}
