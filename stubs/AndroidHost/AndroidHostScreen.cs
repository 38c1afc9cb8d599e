// Part of the Android host stand-in: the screen (the top page, modal first, else the flyout's
// detail or, after `menu`, the flyout; its title, toolbar and visible views, each usable one with
// a number; open dialogs with their buttons) and the commands that use it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.Media;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Android.Host
{
	public sealed partial class AndroidHost
	{
		/// <summary>
		/// Turns the running app into a text screen and carries out the user's text commands
		/// against it. Render runs on the main thread. It empties the queued notes, then describes
		/// the top page: the last modal page, else the main page, followed through flyout,
		/// navigation and tab pages by Leaf. It then lists the open dialogs, gives each usable
		/// element a numbered ScreenItem, and swaps that list into _items. Execute splits a command
		/// line into a verb and the rest, and most verbs run on the main thread through OnMain,
		/// which turns a CommandException into a note and then checks whether the activity has
		/// finished. Find resolves a target by number from the screen last rendered, else by an
		/// exact, then case-insensitive, then substring match on each item's texts.
		/// </summary>
		List<ScreenItem> _items = new List<ScreenItem>();

		sealed class ScreenItem
		{
			public int Number;
			public string Kind;
			public object Target;
			public string[] Texts;
			public ListView List;
			public int Row;
			public Cell Cell;
			public bool Right;
		}

		sealed class ScreenWriter
		{
			public readonly StringBuilder Text = new StringBuilder();
			public readonly List<ScreenItem> Items = new List<ScreenItem>();

			public void Line(string text)
			{
				Text.AppendLine(text);
			}

			public void Item(string kind, object target, string description, params string[] texts)
			{
				var item = new ScreenItem { Number = Items.Count + 1, Kind = kind, Target = target, Texts = texts.Where(t => !string.IsNullOrWhiteSpace(t)).Select(t => t.Trim()).ToArray() };
				Items.Add(item);
				Text.AppendLine("[" + item.Number + "] " + kind + ": " + description);
			}
		}

		string Render()
		{
			var screen = new ScreenWriter();
			lock (_notes)
			{
				foreach (var note in _notes)
				{
					screen.Line("> " + note.Replace("\n", "\n> "));
				}
				_notes.Clear();
			}
			var app = FormsApp;
			if (_state == LifeState.Destroyed)
			{
				screen.Line("(the app has closed)");
			}
			else if (_state != LifeState.Resumed)
			{
				screen.Line("(the app is in the background)");
			}
			else if (app?.MainPage == null)
			{
				screen.Line("(no page)");
			}
			else
			{
				var modals = app.NavigationProxy.ModalStack;
				RenderPage(Leaf(modals.Count > 0 ? modals[modals.Count - 1] : app.MainPage), screen);
			}
			lock (_dialogs)
			{
				foreach (var dialog in _dialogs)
				{
					screen.Line("== " + dialog.Title + " ==");
					if (!string.IsNullOrWhiteSpace(dialog.Message))
					{
						screen.Line(dialog.Message.Trim());
					}
					screen.Line(dialog.Deliver != null ? "answer with: result PATH | result cancel" : "answer: " + string.Join(" | ", dialog.Choices));
				}
			}
			_items = screen.Items;
			return screen.Text.ToString();
		}

		static Page Leaf(Page page)
		{
			switch (page)
			{
				case MasterDetailPage flyout:
					return Leaf(flyout.IsPresented ? flyout.Master : flyout.Detail);
				case NavigationPage navigation:
					return navigation.CurrentPage == null ? page : Leaf(navigation.CurrentPage);
				case MultiPage<Page> tabs:
					return tabs.CurrentPage == null ? page : Leaf(tabs.CurrentPage);
				default:
					return page;
			}
		}

		void RenderPage(Page page, ScreenWriter screen)
		{
			screen.Line("== " + page.GetType().Name + (string.IsNullOrEmpty(page.Title) ? string.Empty : ": " + page.Title) + " ==");
			// Toolbar items show in the action bar of a page inside a navigation page.
			var toolbar = new List<ToolbarItem>();
			for (Element e = page; e is Page holder; e = e.Parent)
			{
				if (e == page || holder is NavigationPage || holder is MasterDetailPage)
				{
					toolbar.AddRange(holder.ToolbarItems);
				}
			}
			if (page.Parent is NavigationPage)
			{
				foreach (var item in toolbar)
				{
					screen.Item(item.Order == ToolbarItemOrder.Secondary ? "menu item" : "toolbar", item, item.Text + (item.IsEnabled ? string.Empty : " (disabled)"), item.Text);
				}
			}
			if (page is ContentPage content && content.Content != null)
			{
				RenderView(content.Content, screen);
			}
		}

		static bool IsTappable(Element element)
		{
			return element is Xamarin.Forms.View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();
		}

		void RenderView(Element element, ScreenWriter screen)
		{
			if (element is VisualElement visual && !visual.IsVisible)
			{
				return;
			}
			if (element is VisualElement rendered && _renderers.TryGetValue(rendered, out var renderer) && renderer != null)
			{
				RenderNative(rendered, renderer.View, screen);
				return;
			}
			bool tappable = IsTappable(element);
			switch (element)
			{
				case Label label:
					string text = label.Text ?? label.FormattedText?.ToString() ?? string.Empty;
					if (tappable)
					{
						screen.Item("label", label, text, text);
					}
					else if (text.Length > 0)
					{
						screen.Line(text);
					}
					return;
				case Button button:
					screen.Item("button", button, (button.Text ?? string.Empty).Trim() + (button.IsEnabled ? string.Empty : " (disabled)"), button.Text);
					return;
				case Entry entry:
					screen.Item("entry", entry, Field(entry.Text, entry.Placeholder), entry.Placeholder);
					return;
				case Editor editor:
					screen.Item("editor", editor, Field(editor.Text, editor.Placeholder), editor.Placeholder);
					return;
				case Switch toggle:
					screen.Item("switch", toggle, toggle.IsToggled ? "on" : "off");
					return;
				case Picker picker:
					screen.Item("picker", picker, (string.IsNullOrEmpty(picker.Title) ? string.Empty : picker.Title + ": ") + (picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "(none)"), picker.Title);
					return;
				case Slider slider:
					screen.Item("slider", slider, Number(slider.Value) + " (" + Number(slider.Minimum) + ".." + Number(slider.Maximum) + ")");
					return;
				case DatePicker date:
					screen.Item("date", date, date.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
					return;
				case Image image:
					if (tappable)
					{
						screen.Item("image", image, ImageName(image.Source) ?? "(none)", ImageName(image.Source));
					}
					return;
				case BoxView box:
					if (tappable)
					{
						string under = ImageUnder(box);
						screen.Item("box", box, under ?? "(plain)", under);
					}
					return;
				case WebView web:
					screen.Item("web", web, WebText(web.Source));
					return;
				case ListView list:
					RenderRows(list, screen);
					return;
				case ActivityIndicator busy:
					if (busy.IsRunning)
					{
						screen.Line("(busy)");
					}
					return;
			}
			if (tappable)
			{
				var texts = new List<string>();
				CollectTexts(element, texts);
				texts.RemoveAll(string.IsNullOrEmpty);
				screen.Item("area", element, texts.Count > 0 ? string.Join(" | ", texts) : "(plain)", texts.ToArray());
				return;
			}
			foreach (var child in ((IElementController)element).LogicalChildren)
			{
				RenderView(child, screen);
			}
		}

		/// <summary>
		/// A view drawn by its renderer shows what its native views hold.
		/// </summary>
		void RenderNative(VisualElement element, Android.Views.View native, ScreenWriter screen)
		{
			foreach (var view in NativeViews(native))
			{
				switch (view)
				{
					case RangeSlider.RangeSliderView range:
						string bounds = " (" + Number(range.MinValue) + ".." + Number(range.MaxValue) + ")";
						screen.Item("range left", range, Number(range.LeftValue) + bounds);
						screen.Item("range right", range, Number(range.RightValue) + bounds);
						screen.Items[screen.Items.Count - 1].Right = true;
						break;
					case TextureView texture:
						string state = VideoState(texture.SurfaceTexture?.Producer);
						if (IsTappable(element))
						{
							screen.Item("video", element, state);
						}
						else
						{
							screen.Line("video: " + state);
						}
						break;
					case Android.Webkit.WebView web:
						screen.Item("web", web, string.IsNullOrEmpty(web.Url) ? "(blank)" : web.Url);
						break;
				}
			}
		}

		static string VideoState(MediaPlayer player)
		{
			if (player == null || player.Source == null)
			{
				return "(no video)";
			}
			try
			{
				return (player.IsPlaying ? "playing " : "paused ") + Seconds(player.CurrentPosition) + " / " + Seconds(player.Duration) + " " + player.Source;
			}
			catch (InvalidOperationException)
			{
				return "(released)";
			}
		}

		static string Seconds(int milliseconds)
		{
			return (milliseconds / 1000.0).ToString("0.0", CultureInfo.InvariantCulture) + "s";
		}

		void RenderRows(ListView list, ScreenWriter screen)
		{
			var rows = list.TemplatedItems;
			for (int i = 0; i < rows.Count; i++)
			{
				var cell = rows[i];
				var texts = CellTexts(cell);
				screen.Item("row", list, string.Join(" | ", texts), texts.Where(t => !t.StartsWith("(", StringComparison.Ordinal)).ToArray());
				var item = screen.Items[screen.Items.Count - 1];
				item.List = list;
				item.Row = i;
				item.Cell = cell;
			}
			if (rows.Count == 0)
			{
				screen.Line("(empty list)");
			}
		}

		static List<string> CellTexts(Cell cell)
		{
			var texts = new List<string>();
			switch (cell)
			{
				case TextCell textCell:
					texts.Add(textCell.Text);
					texts.Add(textCell.Detail);
					break;
				case ViewCell viewCell:
					CollectTexts(viewCell.View, texts);
					break;
			}
			return texts.Where(t => !string.IsNullOrEmpty(t)).ToList();
		}

		static void CollectTexts(Element element, List<string> texts)
		{
			if (element == null || element is VisualElement visual && !visual.IsVisible)
			{
				return;
			}
			switch (element)
			{
				case Label label:
					texts.Add(label.Text ?? label.FormattedText?.ToString());
					return;
				case Image image:
					string name = ImageName(image.Source);
					texts.Add(name == null ? null : "(" + name + ")");
					return;
				case Switch toggle:
					texts.Add(toggle.IsToggled ? "(on)" : "(off)");
					return;
				case Entry field:
					texts.Add(field.Text);
					return;
			}
			foreach (var child in ((IElementController)element).LogicalChildren)
			{
				CollectTexts(child, texts);
			}
		}

		/// <summary>
		/// A tappable box laid over an image (a control drawn by its picture) is named by it: the
		/// visible image placed just before the box among its siblings, with no other box between.
		/// </summary>
		static string ImageUnder(BoxView box)
		{
			if (box.Parent == null)
			{
				return null;
			}
			var siblings = ((IElementController)box.Parent).LogicalChildren;
			for (int i = siblings.IndexOf(box) - 1; i >= 0; i--)
			{
				if (siblings[i] is BoxView)
				{
					break;
				}
				if (siblings[i] is Image image && image.IsVisible)
				{
					return ImageName(image.Source);
				}
			}
			return null;
		}

		static string ImageName(ImageSource source)
		{
			switch (source)
			{
				case FileImageSource file:
					return string.IsNullOrEmpty(file.File) ? null : System.IO.Path.GetFileName(file.File);
				case UriImageSource uri:
					return uri.Uri?.ToString();
				case null:
					return null;
				default:
					return "image";
			}
		}

		static string WebText(WebViewSource source)
		{
			switch (source)
			{
				case UrlWebViewSource url:
					return string.IsNullOrEmpty(url.Url) ? "(blank)" : url.Url;
				case HtmlWebViewSource html:
					return "\n" + Android.Text.HtmlText.ToPlainText(html.Html);
				default:
					return "(blank)";
			}
		}

		static string Field(string text, string placeholder)
		{
			if (!string.IsNullOrEmpty(text))
			{
				return text;
			}
			return string.IsNullOrEmpty(placeholder) ? "(empty)" : "(" + placeholder + ")";
		}

		static string Number(double value)
		{
			return value.ToString("0.##", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// One command line: the verb, then N (a number from the last screen, or the element's text;
		/// quoted when it is followed by a value) and the value.
		/// </summary>
		void Execute(string command)
		{
			int space = command.IndexOf(' ');
			string verb = (space < 0 ? command : command.Substring(0, space)).ToLowerInvariant();
			string rest = space < 0 ? string.Empty : command.Substring(space + 1).Trim();
			switch (verb)
			{
				case "quit":
					Stop();
					return;
				case "clip":
					ClipboardManager.Device.PrimaryClip = ClipData.NewPlainText("text", rest);
					return;
			}
			if (_state == LifeState.Destroyed)
			{
				throw new CommandException("the app has closed");
			}
			switch (verb)
			{
				case "intent":
					int kindEnd = rest.IndexOf(' ');
					string kind = kindEnd < 0 ? rest : rest.Substring(0, kindEnd);
					string value = kindEnd < 0 ? string.Empty : rest.Substring(kindEnd + 1).Trim();
					Intent intent = kind == "view" ? ViewIntent(value) : kind == "send" ? SendIntent(value) : throw new CommandException("intent view URI | intent send TEXT");
					OnMain(() => DeliverIntent(intent));
					break;
				case "tap":
					OnMain(() => Tap(Find(rest)));
					break;
				case "hold":
					OnMain(() => Hold(Find(rest)));
					break;
				case "toggle":
					OnMain(() => Toggle(Find(rest)));
					break;
				case "type":
					OnWithValue(rest, (item, text) => Set<InputView>(item.Cell is ViewCell row ? new ScreenItem { Number = item.Number, Target = Views(row.View).OfType<InputView>().SingleOrDefault() } : item, "an entry", input => input.Text = text));
					break;
				case "pick":
					OnWithValue(rest, (item, text) => Set<Picker>(item, "a picker", picker => picker.SelectedIndex = IndexOf(picker.Items, text)));
					break;
				case "slide":
					OnWithValue(rest, Slide);
					break;
				case "date":
					OnWithValue(rest, (item, text) => Set<DatePicker>(item, "a date picker", picker => picker.Date = ParseDate(text)));
					break;
				case "back":
					OnMain(Back);
					break;
				case "menu":
					OnMain(Menu);
					break;
				case "answer":
					OnMain(() => Answer(rest));
					break;
				case "result":
					OnMain(() => GiveResult(rest));
					break;
				case "open":
					OnMain(() => Open(rest));
					break;
				case "pause":
					OnMain(Background);
					break;
				case "resume":
					OnMain(Foreground);
					break;
				default:
					throw new CommandException("unknown command: " + verb);
			}
		}

		void OnMain(Action action)
		{
			Looper.Send(_ =>
			{
				try
				{
					action();
				}
				catch (CommandException e)
				{
					Note("? " + e.Message);
				}
				CheckFinished();
			}, null);
		}

		void OnWithValue(string rest, Action<ScreenItem, string> action)
		{
			string target;
			string value;
			if (rest.StartsWith("\"", StringComparison.Ordinal) && rest.IndexOf('"', 1) > 0)
			{
				int end = rest.IndexOf('"', 1);
				target = rest.Substring(1, end - 1);
				value = rest.Substring(end + 1).Trim();
			}
			else
			{
				int space = rest.IndexOf(' ');
				target = space < 0 ? rest : rest.Substring(0, space);
				value = space < 0 ? string.Empty : rest.Substring(space + 1).Trim();
			}
			OnMain(() => action(Find(target), value));
		}

		ScreenItem Find(string target)
		{
			if (string.IsNullOrWhiteSpace(target))
			{
				throw new CommandException("which element?");
			}
			target = target.Trim();
			if (int.TryParse(target, out int number))
			{
				return _items.FirstOrDefault(i => i.Number == number) ?? throw new CommandException("no element " + number + " on the screen");
			}
			return _items.FirstOrDefault(i => i.Texts.Any(t => t == target))
				?? _items.FirstOrDefault(i => i.Texts.Any(t => string.Equals(t, target, StringComparison.OrdinalIgnoreCase)))
				?? _items.FirstOrDefault(i => i.Texts.Any(t => t.IndexOf(target, StringComparison.OrdinalIgnoreCase) >= 0))
				?? throw new CommandException("no element \"" + target + "\" on the screen");
		}

		static void Set<T>(ScreenItem item, string what, Action<T> set) where T : class
		{
			set(item.Target as T ?? throw new CommandException(item.Number + " is not " + what));
		}

		static int IndexOf(IList<string> items, string text)
		{
			for (int i = 0; i < items.Count; i++)
			{
				if (string.Equals(items[i], text, StringComparison.OrdinalIgnoreCase))
				{
					return i;
				}
			}
			throw new CommandException("no item \"" + text + "\"");
		}

		static DateTime ParseDate(string text)
		{
			if (!DateTime.TryParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date))
			{
				throw new CommandException("a date is YYYY-MM-DD");
			}
			return date;
		}

		void Tap(ScreenItem item)
		{
			switch (item.Target)
			{
				case ToolbarItem toolbarItem:
					var controller = (IMenuItemController)toolbarItem;
					if (controller.IsEnabled)
					{
						controller.Activate();
					}
					break;
				case Button button:
					if (button.IsEnabled)
					{
						button.SendClicked();
					}
					break;
				case ListView list:
					if (list.IsEnabled)
					{
						list.NotifyRowTapped(item.Row, item.Cell);
					}
					break;
				case Switch toggle:
					toggle.IsToggled = !toggle.IsToggled;
					break;
				case Picker picker:
					OpenPicker(picker);
					break;
				case Xamarin.Forms.View view when IsTappable(view):
					if (view.IsEnabled)
					{
						foreach (var recognizer in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
						{
							recognizer.SendTapped(view);
						}
					}
					break;
				case InputView _:
				case DatePicker _:
					break;
				default:
					throw new CommandException(item.Number + " cannot be tapped");
			}
		}

		/// <summary>
		/// A switch, or the switch in a list row.
		/// </summary>
		static void Toggle(ScreenItem item)
		{
			var toggle = item.Target as Switch;
			if (item.Cell is ViewCell cell && cell.View != null)
			{
				var switches = new Element[] { cell.View }.Concat(Views(cell.View)).OfType<Switch>().ToList();
				toggle = switches.Count == 1 ? switches[0] : null;
			}
			if (toggle == null)
			{
				throw new CommandException(item.Number + " is not a switch");
			}
			toggle.IsToggled = !toggle.IsToggled;
		}

		void Hold(ScreenItem item)
		{
			if (item.Cell == null || item.Cell.ContextActions.Count == 0)
			{
				throw new CommandException(item.Number + " has no actions");
			}
			var actions = item.Cell.ContextActions.ToList();
			AddDialog(new Dialog("actions: " + string.Join(" | ", item.Texts), null, actions.Select(a => a.Text).ToArray(), answer =>
			{
				var action = (IMenuItemController)actions.First(a => a.Text == answer);
				if (action.IsEnabled)
				{
					action.Activate();
				}
			}, () => { }));
		}

		void Slide(ScreenItem item, string text)
		{
			if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
			{
				throw new CommandException("slide N VALUE");
			}
			switch (item.Target)
			{
				case Slider slider:
					slider.Value = Math.Max(slider.Minimum, Math.Min(slider.Maximum, value));
					break;
				case RangeSlider.RangeSliderView range:
					if (item.Right)
					{
						range.RightValue = (float)value;
					}
					else
					{
						range.LeftValue = (float)value;
					}
					break;
				default:
					throw new CommandException(item.Number + " is not a slider");
			}
		}

		void Back()
		{
			Dialog top;
			lock (_dialogs)
			{
				top = _dialogs.LastOrDefault();
			}
			if (top != null)
			{
				CloseDialog(top);
				top.Dismiss();
				return;
			}
			_activity.OnBackPressed();
		}

		void Menu()
		{
			var app = FormsApp;
			// The flyout opens with the action bar's menu button (shown on the first page of the
			// detail) or by swiping (when gestures are enabled).
			if (app.NavigationProxy.ModalStack.Count == 0 && app.MainPage is MasterDetailPage flyout
				&& (flyout.IsGestureEnabled || !(flyout.Detail is NavigationPage detail) || detail.Navigation.NavigationStack.Count <= 1))
			{
				flyout.IsPresented = true;
				return;
			}
			throw new CommandException("no menu on this screen");
		}

		void Answer(string answer)
		{
			List<Dialog> open;
			lock (_dialogs)
			{
				open = _dialogs.ToList();
			}
			for (int i = open.Count - 1; i >= 0; i--)
			{
				var choice = open[i].Choices.FirstOrDefault(c => string.Equals(c.Trim(), answer, StringComparison.OrdinalIgnoreCase));
				if (choice != null)
				{
					CloseDialog(open[i]);
					open[i].Choose(choice);
					return;
				}
			}
			throw new CommandException("no open dialog has \"" + answer + "\"");
		}

		void GiveResult(string result)
		{
			Dialog waiting;
			lock (_dialogs)
			{
				waiting = _dialogs.LastOrDefault(d => d.Deliver != null);
			}
			if (waiting == null)
			{
				throw new CommandException("no activity waits for a result");
			}
			if (string.Equals(result, "cancel", StringComparison.OrdinalIgnoreCase))
			{
				CloseDialog(waiting);
				waiting.Deliver(Result.Canceled, null);
				return;
			}
			string path = System.IO.Path.GetFullPath(result);
			if (!File.Exists(path))
			{
				throw new CommandException("no file " + path);
			}
			CloseDialog(waiting);
			waiting.Deliver(Result.Ok, new Intent(null, Android.Net.Uri.Parse(new Uri(path).AbsoluteUri)));
		}

		/// <summary>
		/// The web view on the screen goes to the URL, as when a link in it is tapped.
		/// </summary>
		void Open(string url)
		{
			var item = _items.FirstOrDefault(i => i.Kind == "web") ?? throw new CommandException("no web view on the screen");
			switch (item.Target)
			{
				case Android.Webkit.WebView native:
					native.LoadUrl(url);
					break;
				case WebView web:
					var controller = (IWebViewController)web;
					var source = new UrlWebViewSource { Url = url };
					var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, source, url);
					controller.SendNavigating(navigating);
					if (!navigating.Cancel)
					{
						((IElementController)web).SetValueFromRenderer(WebView.SourceProperty, source);
						controller.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, url, WebNavigationResult.Success));
					}
					break;
			}
		}
	}
}
