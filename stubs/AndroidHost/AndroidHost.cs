// The Android host stand-in: does what Android does for an installed app, and no more. It starts
// an activity (optionally with an intent) on one main thread, runs its life cycle, shows its pages
// (appearing/disappearing, renderers, surfaces), prints the screen when the app is idle and takes
// the user's commands (see README: tap N, type N TEXT, back, answer BUTTON, ...). Programs and
// tests use it in process: AndroidHost.Start(...), host.Do("tap New"), host.Screen, host.Stop().
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Android.Host
{
	public sealed partial class AndroidHost
	{
		public const string DefaultActivity = "WhatNote.Droid.MainActivity";

		enum LifeState { Created, Started, Resumed, Paused, Stopped, Destroyed }

		static readonly object s_subscriber = new object();

		readonly Type _activityType;
		readonly List<string> _notes = new List<string>();
		readonly List<Exception> _errors = new List<Exception>();
		readonly List<Dialog> _dialogs = new List<Dialog>();
		readonly List<Page> _shown = new List<Page>();
		readonly Dictionary<VisualElement, IVisualElementRenderer> _renderers = new Dictionary<VisualElement, IVisualElementRenderer>();
		readonly HashSet<Picker> _pickers = new HashSet<Picker>();
		Activity _activity;
		LifeState _state;
		bool _stopped;

		AndroidHost(Type activityType)
		{
			_activityType = activityType;
			Looper = new MainLooper(OnError, Refresh);
		}

		/// <summary>
		/// The running app's host (one at a time, as one phone shows one app).
		/// </summary>
		internal static AndroidHost Current { get; private set; }

		internal MainLooper Looper { get; }

		/// <summary>
		/// The screen as printed when the app was last idle.
		/// </summary>
		public string Screen { get; private set; } = string.Empty;

		/// <summary>
		/// Exceptions that escaped from the app's code (on Android they would end the app).
		/// </summary>
		public IReadOnlyList<Exception> Errors
		{
			get
			{
				lock (_errors)
				{
					return _errors.ToList();
				}
			}
		}

		/// <summary>
		/// The activity has finished (back on its first page) or the host was stopped.
		/// </summary>
		public bool IsFinished => _state == LifeState.Destroyed;

		/// <summary>
		/// How long a command may keep the app busy before the screen is printed anyway.
		/// </summary>
		public TimeSpan IdleTimeout { get; set; } = TimeSpan.FromSeconds(30);

		/// <summary>
		/// Starts the activity named (its full type name, found among the program's assemblies) with
		/// the given intent (default: the launcher's), and returns when the app is idle.
		/// </summary>
		public static AndroidHost Start(string activityName = DefaultActivity, Intent intent = null)
		{
			if (Current != null)
			{
				throw new InvalidOperationException("An app is running: stop it first.");
			}
			var activityType = AppAssemblies.FindActivity(activityName);
			if (activityType == null)
			{
				throw new ArgumentException("No activity named " + activityName, nameof(activityName));
			}
			AppAssemblies.RestoreFirstValues();
			Android.App.Application.Context = new Context();
			var host = new AndroidHost(activityType);
			host._otherBusyWorkers = BusyWorkers();
			Current = host;
			MessagingCenter.Subscribe<Page, AlertArguments>(s_subscriber, Page.AlertSignalName, (page, arguments) => Current?.OnAlert(arguments));
			MessagingCenter.Subscribe<Page, ActionSheetArguments>(s_subscriber, Page.ActionSheetSignalName, (page, arguments) => Current?.OnActionSheet(arguments));
			try
			{
				host.Looper.Send(_ => host.Launch(intent ?? new Intent(Intent.ActionMain)), null);
			}
			catch (Exception)
			{
				host.Stop();
				throw;
			}
			host.Settle();
			return host;
		}

		/// <summary>
		/// An intent to view a URI; a file path becomes a file:// URI with the video type its
		/// extension tells.
		/// </summary>
		public static Intent ViewIntent(string uri)
		{
			string type = null;
			if (!uri.Contains("://") && !uri.StartsWith("content:", StringComparison.OrdinalIgnoreCase))
			{
				string path = System.IO.Path.GetFullPath(uri);
				uri = new Uri(path).AbsoluteUri;
				type = VideoType(path);
			}
			var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(uri));
			if (type != null)
			{
				intent.SetType(type);
			}
			return intent;
		}

		/// <summary>
		/// An intent sharing a text, as another app's share button sends it.
		/// </summary>
		public static Intent SendIntent(string text)
		{
			return new Intent(Intent.ActionSend).SetType("text/plain").PutExtra(Intent.ExtraText, text);
		}

		static string VideoType(string path)
		{
			switch (System.IO.Path.GetExtension(path).ToLowerInvariant())
			{
				case ".mp4":
				case ".m4v":
					return "video/mp4";
				case ".3gp":
					return "video/3gpp";
				case ".webm":
					return "video/webm";
				case ".mkv":
					return "video/x-matroska";
				case ".mov":
					return "video/quicktime";
				default:
					return null;
			}
		}

		/// <summary>
		/// Runs one command line (an empty one only prints the screen again) and returns the screen
		/// once the app is idle.
		/// </summary>
		public string Do(string command)
		{
			command = (command ?? string.Empty).Trim();
			_otherBusyWorkers = BusyWorkers();
			if (command.Length > 0)
			{
				try
				{
					Execute(command);
				}
				catch (CommandException e)
				{
					Note("? " + e.Message);
				}
			}
			Settle();
			return Screen;
		}

		/// <summary>
		/// Ends the app as Android ends it: pause, stop, destroy; the main thread ends. A later
		/// Start begins a new app in the same device folder.
		/// </summary>
		public void Stop()
		{
			if (_stopped)
			{
				return;
			}
			_stopped = true;
			try
			{
				Looper.Send(_ =>
				{
					EndActivity();
					foreach (var view in _renderers.Keys.ToList())
					{
						DestroyRenderer(view);
					}
				}, null);
			}
			catch (Exception e)
			{
				OnError(e);
			}
			Looper.Quit();
			Xamarin.Forms.Application.ClearCurrent();
			typeof(MessagingCenter).GetMethod("ClearSubscribers", BindingFlags.Static | BindingFlags.NonPublic)?.Invoke(null, null);
			if (Current == this)
			{
				Current = null;
			}
		}

		/// <summary>
		/// A new app starts from the platform's view: what DependencyService kept of an app that
		/// ran before in this process is forgotten.
		/// </summary>
		internal static void ForgetDependencies()
		{
			var implementations = typeof(DependencyService).GetField("DependencyImplementations", BindingFlags.Static | BindingFlags.NonPublic)?.GetValue(null) as System.Collections.IDictionary;
			if (implementations != null)
			{
				lock (implementations)
				{
					implementations.Clear();
				}
			}
		}

		internal void OnFormsInit()
		{
			AppAssemblies.RecordFirstValues(AppAssemblies.OfApp(_activityType));
		}

		Xamarin.Forms.Application FormsApp => (_activity as FormsApplicationActivity)?.FormsApplication;

		void Launch(Intent intent)
		{
			_activity = (Activity)Activator.CreateInstance(_activityType);
			_activity.Intent = intent;
			_activity.PerformCreate(null);
			_state = LifeState.Created;
			_activity.PerformStart();
			_state = LifeState.Started;
			_activity.PerformResume();
			_state = LifeState.Resumed;
		}

		void Background()
		{
			if (_state == LifeState.Resumed)
			{
				_activity.PerformPause();
				_state = LifeState.Paused;
			}
			if (_state == LifeState.Paused || _state == LifeState.Started)
			{
				_activity.PerformStop();
				_state = LifeState.Stopped;
			}
		}

		void Foreground()
		{
			if (_state == LifeState.Stopped)
			{
				_activity.PerformRestart();
				_activity.PerformStart();
				_state = LifeState.Started;
			}
			if (_state == LifeState.Started || _state == LifeState.Paused)
			{
				_activity.PerformResume();
				_state = LifeState.Resumed;
			}
		}

		void EndActivity()
		{
			if (_activity == null || _state == LifeState.Destroyed)
			{
				return;
			}
			Background();
			_activity.PerformDestroy();
			_state = LifeState.Destroyed;
			Refresh();
		}

		/// <summary>
		/// A new intent for the running activity: the user was in another app (ours was stopped),
		/// shared something with it and comes back to it.
		/// </summary>
		void DeliverIntent(Intent intent)
		{
			Background();
			_activity.PerformNewIntent(intent);
			Foreground();
		}

		void CheckFinished()
		{
			if (_activity != null && _activity.IsFinishing && _state != LifeState.Destroyed)
			{
				EndActivity();
				Note("the app has closed");
			}
		}

		internal void StartActivity(Intent intent)
		{
			var text = new StringBuilder();
			var target = intent;
			if (intent.Action == Intent.ActionChooser)
			{
				target = intent.Extras.TryGetValue(Intent.ExtraIntent, out object inner) ? inner as Intent : null;
				text.Append("started: ").Append(intent.Extras.TryGetValue(Intent.ExtraTitle, out object title) ? title : "chooser");
			}
			else
			{
				text.Append("started: ").Append(intent.Action);
			}
			if (target != null)
			{
				text.Append("\n  action: ").Append(target.Action).Append(target.Type != null ? " (" + target.Type + ")" : string.Empty);
				if (target.Data != null)
				{
					text.Append("\n  data: ").Append(target.DataString);
				}
				foreach (var extra in target.Extras)
				{
					text.Append("\n  ").Append(ExtraName(extra.Key)).Append(": ").Append(ExtraText(extra.Value).Replace("\n", "\n    "));
				}
			}
			Note(text.ToString());
		}

		static string ExtraName(string key)
		{
			switch (key)
			{
				case Intent.ExtraSubject:
					return "subject";
				case Intent.ExtraText:
					return "text";
				case Intent.ExtraEmail:
					return "to";
				case Intent.ExtraStream:
					return "attached";
				default:
					return key;
			}
		}

		static string ExtraText(object value)
		{
			if (value is string[] list)
			{
				return string.Join(", ", list);
			}
			if (value is Android.Net.Uri uri && uri.Scheme == "file")
			{
				return uri.Path;
			}
			return value?.ToString() ?? string.Empty;
		}

		internal void StartActivityForResult(Intent intent, Action<Result, Intent> deliver)
		{
			var dialog = new Dialog("waiting for a result: " + intent.Action + (intent.Data != null ? " " + intent.DataString : string.Empty), null, new string[0], null, () => deliver(Result.Canceled, null));
			dialog.Deliver = deliver;
			AddDialog(dialog);
		}

		internal void OpenUri(Uri uri)
		{
			Note("opened: " + uri.OriginalString);
		}

		void OnAlert(AlertArguments arguments)
		{
			var buttons = new[] { arguments.Accept, arguments.Cancel }.Where(b => b != null).ToArray();
			AddDialog(new Dialog("alert: " + arguments.Title, arguments.Message, buttons, answer => arguments.SetResult(answer == arguments.Accept), () => arguments.SetResult(false)));
		}

		void OnActionSheet(ActionSheetArguments arguments)
		{
			var buttons = (arguments.Buttons ?? new string[0]).Concat(new[] { arguments.Destruction, arguments.Cancel }).Where(b => b != null).ToArray();
			AddDialog(new Dialog("action sheet: " + arguments.Title, null, buttons, answer => arguments.SetResult(answer), () => arguments.SetResult(null)));
		}

		/// <summary>
		/// A picker focused by the code opens as Android's picker dialog.
		/// </summary>
		void OnPickerFocus(object sender, VisualElement.FocusRequestArgs arguments)
		{
			if (!arguments.Focus)
			{
				return;
			}
			arguments.Result = true;
			OpenPicker((Picker)sender);
		}

		void OpenPicker(Picker picker)
		{
			AddDialog(new Dialog(string.IsNullOrEmpty(picker.Title) ? "picker" : "picker: " + picker.Title, null, picker.Items.ToArray(), answer => picker.SelectedIndex = picker.Items.IndexOf(answer), () => { }));
		}

		void AddDialog(Dialog dialog)
		{
			lock (_dialogs)
			{
				_dialogs.Add(dialog);
			}
		}

		void CloseDialog(Dialog dialog)
		{
			lock (_dialogs)
			{
				_dialogs.Remove(dialog);
			}
		}

		bool IsWaitingForUser
		{
			get
			{
				lock (_dialogs)
				{
					return _dialogs.Count > 0;
				}
			}
		}

		void OnError(Exception error)
		{
			lock (_errors)
			{
				_errors.Add(error);
			}
			Console.Error.WriteLine("*** Unhandled exception in the app: " + error);
			Note("error: " + error.GetType().Name + ": " + error.Message);
		}

		void Note(string text)
		{
			lock (_notes)
			{
				_notes.Add(text);
			}
		}

		/// <summary>
		/// Shows the app's pages as Android does, after each batch of main-thread work: pages get
		/// the platform, appear and disappear as navigation changes; views of shown pages get their
		/// registered renderers (and their texture views a surface); renderers of pages that went
		/// are destroyed.
		/// </summary>
		void Refresh()
		{
			CheckFinished();
			var app = FormsApp;
			var live = new List<Page>();
			var shown = new List<Page>();
			if (app?.MainPage != null)
			{
				var modals = app.NavigationProxy.ModalStack;
				AddPages(app.MainPage, live);
				foreach (var modal in modals)
				{
					AddPages(modal, live);
				}
				foreach (var page in live.Where(p => !p.IsPlatformEnabled))
				{
					page.IsPlatformEnabled = true;
				}
				if (_state == LifeState.Resumed)
				{
					AddShown(modals.Count > 0 ? modals[modals.Count - 1] : app.MainPage, shown);
				}
			}
			var before = _shown.ToList();
			_shown.Clear();
			_shown.AddRange(shown);
			for (int i = before.Count - 1; i >= 0; i--)
			{
				if (!shown.Contains(before[i]))
				{
					before[i].SendDisappearing();
				}
			}
			foreach (var page in shown.Where(p => !before.Contains(p)))
			{
				page.SendAppearing();
			}
			foreach (var page in shown)
			{
				foreach (var view in Views(page).OfType<VisualElement>().Where(v => !_renderers.ContainsKey(v)).ToList())
				{
					CreateRenderer(view);
				}
			}
			foreach (var view in _renderers.Keys.Where(v => !IsOnLivePage(v, live)).ToList())
			{
				DestroyRenderer(view);
			}
			foreach (var picker in live.SelectMany(Views).OfType<Picker>().Where(p => _pickers.Add(p)))
			{
				picker.FocusChangeRequested += OnPickerFocus;
			}
		}

		static void AddPages(Page page, List<Page> pages)
		{
			pages.Add(page);
			foreach (var child in ((IElementController)page).LogicalChildren.OfType<Page>())
			{
				AddPages(child, pages);
			}
		}

		static void AddShown(Page page, List<Page> pages)
		{
			pages.Add(page);
			switch (page)
			{
				case MasterDetailPage flyout:
					if (flyout.IsPresented && flyout.Master != null)
					{
						AddShown(flyout.Master, pages);
					}
					if (flyout.Detail != null)
					{
						AddShown(flyout.Detail, pages);
					}
					break;
				case NavigationPage navigation:
					if (navigation.CurrentPage != null)
					{
						AddShown(navigation.CurrentPage, pages);
					}
					break;
				case MultiPage<Page> tabs:
					if (tabs.CurrentPage != null)
					{
						AddShown(tabs.CurrentPage, pages);
					}
					break;
			}
		}

		/// <summary>
		/// The views of a page, visible or not, without the pages it holds.
		/// </summary>
		static IEnumerable<Element> Views(Element element)
		{
			foreach (var child in ((IElementController)element).LogicalChildren)
			{
				if (child is Page)
				{
					continue;
				}
				yield return child;
				foreach (var descendant in Views(child))
				{
					yield return descendant;
				}
			}
		}

		static bool IsOnLivePage(Element element, List<Page> live)
		{
			for (var e = element; e != null; e = e.Parent)
			{
				if (e is Page page)
				{
					return live.Contains(page);
				}
			}
			return false;
		}

		void CreateRenderer(VisualElement view)
		{
			var rendererType = Registrar.Registered.GetHandlerType(view.GetType());
			if (rendererType == null || !typeof(IVisualElementRenderer).IsAssignableFrom(rendererType))
			{
				_renderers[view] = null;
				return;
			}
			var renderer = (IVisualElementRenderer)Activator.CreateInstance(rendererType);
			_renderers[view] = renderer;
			renderer.SetElement(view);
			var metrics = _activity.Resources.DisplayMetrics;
			foreach (var texture in NativeViews(renderer.View).OfType<TextureView>().Where(t => t.SurfaceTexture == null))
			{
				var surface = new SurfaceTexture();
				texture.SurfaceTexture = surface;
				Looper.Post(_ => texture.SurfaceTextureListener?.OnSurfaceTextureAvailable(surface, metrics.WidthPixels, metrics.HeightPixels), null);
			}
		}

		void DestroyRenderer(VisualElement view)
		{
			var renderer = _renderers[view];
			_renderers.Remove(view);
			if (renderer == null)
			{
				return;
			}
			foreach (var texture in NativeViews(renderer.View).OfType<TextureView>().Where(t => t.SurfaceTexture != null))
			{
				var surface = texture.SurfaceTexture;
				texture.SurfaceTexture = null;
				texture.SurfaceTextureListener?.OnSurfaceTextureDestroyed(surface);
			}
		}

		static IEnumerable<Android.Views.View> NativeViews(Android.Views.View view)
		{
			yield return view;
			if (view is ViewGroup group)
			{
				foreach (var child in group.Children.ToList())
				{
					foreach (var descendant in NativeViews(child))
					{
						yield return descendant;
					}
				}
			}
		}

		/// <summary>
		/// Waits until the app is idle (nothing runs or is queued on the main thread, no worker is
		/// busy, no async handler runs unless it waits for the user), then prints the screen.
		/// </summary>
		void Settle()
		{
			if (!_stopped)
			{
				WaitForIdle();
				try
				{
					Looper.Send(_ => Screen = Render(), null);
					return;
				}
				catch (InvalidOperationException)
				{
					// The main thread has ended.
				}
			}
			lock (_notes)
			{
				Screen = string.Concat(_notes.Select(n => "> " + n + "\n")) + "(the app has closed)\n";
				_notes.Clear();
			}
		}

		void WaitForIdle()
		{
			var deadline = DateTime.UtcNow + IdleTimeout;
			int quietChecks = 0;
			while (quietChecks < 5)
			{
				if (DateTime.UtcNow > deadline)
				{
					Note("the app is still busy");
					return;
				}
				Thread.Sleep(20);
				quietChecks = IsQuiet() ? quietChecks + 1 : 0;
			}
		}

		/// <summary>
		/// Workers of the thread pool busy outside the app (the caller's, a test runner's), counted
		/// before each command, when the app is idle.
		/// </summary>
		int _otherBusyWorkers;

		static int BusyWorkers()
		{
			ThreadPool.GetAvailableThreads(out int available, out _);
			ThreadPool.GetMaxThreads(out int max, out _);
			return max - available;
		}

		bool IsQuiet()
		{
			return Looper.IsQuiet
				&& BusyWorkers() <= _otherBusyWorkers
				&& PendingWorkItems() == 0
				&& (Looper.AsyncOperations <= 0 || IsWaitingForUser);
		}

		static readonly PropertyInfo s_pendingWorkItemCount = typeof(ThreadPool).GetProperty("PendingWorkItemCount");

		/// <summary>
		/// Work queued to the thread pool and not yet started (known on .NET Core and later).
		/// </summary>
		static long PendingWorkItems()
		{
			return s_pendingWorkItemCount == null ? 0 : Convert.ToInt64(s_pendingWorkItemCount.GetValue(null));
		}

		sealed class Dialog
		{
			public Dialog(string title, string message, string[] choices, Action<string> choose, Action dismiss)
			{
				Title = title;
				Message = message;
				Choices = choices;
				Choose = choose;
				Dismiss = dismiss;
			}

			public string Title { get; }
			public string Message { get; }
			public string[] Choices { get; }
			public Action<string> Choose { get; }
			public Action Dismiss { get; }

			/// <summary>
			/// Set for an activity started for a result: answered with `result`.
			/// </summary>
			public Action<Result, Intent> Deliver { get; set; }
		}

		sealed class CommandException : Exception
		{
			public CommandException(string message) : base(message)
			{
			}
		}
	}
}
