// Stand-in for Android.Views and Android.Widget of Mono.Android: the window and its flags, the
// window manager's display, native views (a view, a view group, RelativeLayout) and TextureView,
// whose surface the host makes available when it is put on screen.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Runtime;

namespace Android.Views
{
	[Flags]
	public enum WindowManagerFlags
	{
		KeepScreenOn = 0x80,
		Fullscreen = 0x400
	}

	public class Window : Java.Lang.Object
	{
		internal WindowManagerFlags Flags { get; private set; }

		public void AddFlags(WindowManagerFlags flags)
		{
			Flags |= flags;
		}

		public void ClearFlags(WindowManagerFlags flags)
		{
			Flags &= ~flags;
		}
	}

	[Flags]
	public enum GravityFlags
	{
		CenterHorizontal = 1,
		CenterVertical = 16
	}

	public enum SurfaceOrientation
	{
		Rotation0 = 0,
		Rotation90 = 1,
		Rotation180 = 2,
		Rotation270 = 3
	}

	public interface IWindowManager : IJavaObject
	{
		Display DefaultDisplay { get; }
	}

	/// <summary>
	/// The stand-in phone is held upright.
	/// </summary>
	public class Display : Java.Lang.Object
	{
		public SurfaceOrientation Rotation => SurfaceOrientation.Rotation0;
	}

	internal class WindowManager : Java.Lang.Object, IWindowManager
	{
		internal static readonly WindowManager Device = new WindowManager();

		public Display DefaultDisplay { get; } = new Display();
	}

	public class View : Java.Lang.Object
	{
		public View(Context context)
		{
			Context = context;
		}

		public Context Context { get; }

		public Resources Resources => Context.Resources;

		public ViewGroup.LayoutParams LayoutParameters { get; set; }

		protected virtual void OnConfigurationChanged(Configuration newConfig)
		{
		}
	}

	public class ViewGroup : View
	{
		public ViewGroup(Context context) : base(context)
		{
		}

		internal List<View> Children { get; } = new List<View>();

		/// <summary>
		/// A child without layout parameters gets wrap-content ones, as Android gives it.
		/// </summary>
		public void AddView(View child)
		{
			if (child.LayoutParameters == null)
			{
				child.LayoutParameters = new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
			}
			Children.Add(child);
		}

		public class LayoutParams : Java.Lang.Object
		{
			public const int WrapContent = -2;

			public LayoutParams(int width, int height)
			{
				Width = width;
				Height = height;
			}

			public int Width { get; set; }

			public int Height { get; set; }
		}
	}

	public class Surface : Java.Lang.Object
	{
		public Surface(SurfaceTexture surfaceTexture)
		{
			SurfaceTexture = surfaceTexture;
		}

		internal SurfaceTexture SurfaceTexture { get; }
	}

	public class TextureView : View
	{
		public TextureView(Context context) : base(context)
		{
		}

		public ISurfaceTextureListener SurfaceTextureListener { get; set; }

		/// <summary>
		/// Set by the host while the view is on screen.
		/// </summary>
		internal SurfaceTexture SurfaceTexture { get; set; }

		/// <summary>
		/// No frames are decoded: the picture is a blank image of the size of the video drawn into
		/// the surface, and null while nothing draws into it.
		/// </summary>
		public Bitmap Bitmap
		{
			get
			{
				var player = SurfaceTexture?.Producer;
				if (player == null || player.VideoWidth <= 0 || player.VideoHeight <= 0)
				{
					return null;
				}
				return Bitmap.CreateBlank(player.VideoWidth, player.VideoHeight);
			}
		}

		public interface ISurfaceTextureListener : IJavaObject
		{
			void OnSurfaceTextureAvailable(SurfaceTexture surface, int width, int height);
			bool OnSurfaceTextureDestroyed(SurfaceTexture surface);
			void OnSurfaceTextureSizeChanged(SurfaceTexture surface, int width, int height);
			void OnSurfaceTextureUpdated(SurfaceTexture surface);
		}
	}
}

namespace Android.Widget
{
	using Android.Views;

	public class RelativeLayout : ViewGroup
	{
		public RelativeLayout(Context context) : base(context)
		{
		}

		internal GravityFlags Gravity { get; private set; }

		public void SetHorizontalGravity(GravityFlags gravity)
		{
			Gravity |= gravity;
		}

		public void SetVerticalGravity(GravityFlags gravity)
		{
			Gravity |= gravity;
		}
	}
}
