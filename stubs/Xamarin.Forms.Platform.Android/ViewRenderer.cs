// Stand-in for Xamarin.Forms.Platform.Android's view renderers: a renderer is a native view
// holding its Forms element and its native control. The host creates the registered renderer of
// each view of a page that shows and hands it the element (OnElementChanged).
using System;
using System.ComponentModel;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
	public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
	{
		public ElementChangedEventArgs(TElement oldElement, TElement newElement)
		{
			OldElement = oldElement;
			NewElement = newElement;
		}

		public TElement OldElement { get; }

		public TElement NewElement { get; }
	}

	internal interface IVisualElementRenderer : IRegisterable
	{
		VisualElement Element { get; }
		global::Android.Views.View View { get; }
		void SetElement(VisualElement element);
	}

	public abstract class ViewRenderer<TView, TNativeView> : global::Android.Views.ViewGroup, IVisualElementRenderer
		where TView : View
		where TNativeView : global::Android.Views.View
	{
		protected ViewRenderer() : base(Forms.Context)
		{
		}

		public TView Element { get; private set; }

		public TNativeView Control { get; private set; }

		VisualElement IVisualElementRenderer.Element => Element;

		global::Android.Views.View IVisualElementRenderer.View => this;

		void IVisualElementRenderer.SetElement(VisualElement element)
		{
			var oldElement = Element;
			Element = (TView)element;
			OnElementChanged(new ElementChangedEventArgs<TView>(oldElement, Element));
		}

		protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e)
		{
		}

		protected void SetNativeControl(TNativeView control)
		{
			Control = control;
			Children.Clear();
			AddView(control);
		}
	}

	public abstract class ViewRenderer : ViewRenderer<View, global::Android.Views.View>
	{
	}

	/// <summary>
	/// Shows the element's URL source in a native web view, loading it again when it changes.
	/// </summary>
	public class WebViewRenderer : ViewRenderer<WebView, global::Android.Webkit.WebView>
	{
		protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
		{
			base.OnElementChanged(e);
			if (e.OldElement != null)
			{
				e.OldElement.PropertyChanged -= OnElementPropertyChanged;
			}
			if (e.NewElement != null)
			{
				if (Control == null)
				{
					SetNativeControl(new global::Android.Webkit.WebView(Context));
				}
				e.NewElement.PropertyChanged += OnElementPropertyChanged;
				Load();
			}
		}

		void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == WebView.SourceProperty.PropertyName)
			{
				Load();
			}
		}

		void Load()
		{
			if (Element.Source is UrlWebViewSource source)
			{
				Control.LoadUrl(source.Url);
			}
		}
	}
}
