// Stand-in for Android.Media of Mono.Android. MediaPlayer is a plain device: Prepare reads the
// duration and the picture size from the MP4 file's header (mvhd/tkhd; an http source is fetched
// and read the same way), then calls the prepared listener; while started, the position follows
// a clock; the completion listener is called at the end. Nothing is decoded or heard.
// MediaMetadataRetriever gives no frame.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;

namespace Android.Media
{
	public enum Option
	{
		Closest = 3
	}

	public class MediaMetadataRetriever : Java.Lang.Object
	{
		public void SetDataSource(string path)
		{
			if (!File.Exists(path))
			{
				throw new ArgumentException("No such file: " + path);
			}
		}

		/// <summary>
		/// In this stub the URI and headers are ignored and nothing is opened, unlike Android,
		/// which opens the source and throws when it cannot.
		/// </summary>
		public void SetDataSource(string uri, IDictionary<string, string> headers)
		{
		}

		/// <summary>
		/// No frames are decoded here.
		/// </summary>
		public Bitmap GetFrameAtTime(long timeUs, Option option)
		{
			return null;
		}

		public void Release()
		{
		}
	}

	public class MediaPlayer : Java.Lang.Object
	{
		enum State { Idle, Initialized, Prepared, Started, Paused, Stopped, Completed, End }

		readonly object _lock = new object();
		readonly SynchronizationContext _looper = SynchronizationContext.Current;
		readonly Stopwatch _clock = new Stopwatch();
		State _state = State.Idle;
		string _source;
		int _position;
		int _duration;
		int _generation;
		Timer _endTimer;
		IOnPreparedListener _preparedListener;
		IOnCompletionListener _completionListener;

		public int VideoWidth { get; private set; }

		public int VideoHeight { get; private set; }

		internal float Volume { get; private set; } = 1;

		internal bool IsPlaying
		{
			get
			{
				lock (_lock)
				{
					return _state == State.Started;
				}
			}
		}

		internal string Source => _source;

		public void SetOnPreparedListener(IOnPreparedListener listener)
		{
			_preparedListener = listener;
		}

		public void SetOnCompletionListener(IOnCompletionListener listener)
		{
			_completionListener = listener;
		}

		public void SetSurface(Surface surface)
		{
			surface.SurfaceTexture.Producer = this;
		}

		public void SetDataSource(Context context, Android.Net.Uri uri)
		{
			lock (_lock)
			{
				CheckUsable();
				_source = uri.Scheme == "file" || uri.Scheme == null ? uri.Path : uri.ToString();
				_state = State.Initialized;
			}
		}

		public void Prepare()
		{
			Mp4Header header;
			lock (_lock)
			{
				if (_state != State.Initialized && _state != State.Stopped)
				{
					throw new InvalidOperationException("Prepare called in state " + _state);
				}
			}
			header = Mp4Header.Read(_source);
			lock (_lock)
			{
				_duration = header.DurationMs;
				VideoWidth = header.Width;
				VideoHeight = header.Height;
				_position = 0;
				_state = State.Prepared;
			}
			_preparedListener?.OnPrepared(this);
		}

		public void Start()
		{
			lock (_lock)
			{
				CheckUsable();
				if (_state == State.Completed)
				{
					_position = 0;
				}
				// In any other state, such as Idle or Initialized, Start does nothing in this
				// stub, unlike Android, whose player goes to its error state.
				if (_state == State.Prepared || _state == State.Paused || _state == State.Completed)
				{
					_state = State.Started;
					_clock.Restart();
					ScheduleEnd();
				}
			}
		}

		public void Pause()
		{
			lock (_lock)
			{
				CheckUsable();
				if (_state == State.Started)
				{
					_position = Position();
					_state = State.Paused;
					_clock.Reset();
					_generation++;
				}
			}
		}

		public void Stop()
		{
			lock (_lock)
			{
				CheckUsable();
				if (_state == State.Started)
				{
					_position = Position();
				}
				if (_state != State.Idle && _state != State.Initialized)
				{
					_state = State.Stopped;
				}
				_clock.Reset();
				_generation++;
			}
		}

		public void Release()
		{
			lock (_lock)
			{
				_state = State.End;
				_generation++;
				_endTimer?.Dispose();
			}
		}

		public void SeekTo(int msec)
		{
			lock (_lock)
			{
				CheckUsable();
				_position = Math.Max(0, Math.Min(msec, _duration));
				if (_state == State.Started)
				{
					_clock.Restart();
					ScheduleEnd();
				}
			}
		}

		public void SetVolume(float leftVolume, float rightVolume)
		{
			// In this stub the two channels are averaged into one value, unlike Android, which
			// keeps a separate volume for each channel.
			Volume = (leftVolume + rightVolume) / 2;
		}

		public int CurrentPosition
		{
			get
			{
				lock (_lock)
				{
					CheckUsable();
					return Position();
				}
			}
		}

		public int Duration
		{
			get
			{
				lock (_lock)
				{
					CheckUsable();
					return _duration;
				}
			}
		}

		/// <summary>
		/// A released player throws, as Android's does.
		/// </summary>
		void CheckUsable()
		{
			if (_state == State.End)
			{
				throw new InvalidOperationException("MediaPlayer was released");
			}
		}

		int Position()
		{
			if (_state != State.Started)
			{
				return _position;
			}
			return (int)Math.Min(_duration, _position + _clock.ElapsedMilliseconds);
		}

		void ScheduleEnd()
		{
			int generation = ++_generation;
			_endTimer?.Dispose();
			_endTimer = new Timer(_ => OnEnd(generation), null, Math.Max(0, _duration - _position), Timeout.Infinite);
		}

		void OnEnd(int generation)
		{
			lock (_lock)
			{
				if (generation != _generation || _state != State.Started)
				{
					return;
				}
				_position = _duration;
				_state = State.Completed;
				_clock.Reset();
			}
			if (_completionListener != null)
			{
				if (_looper != null)
				{
					_looper.Post(_ => _completionListener.OnCompletion(this), null);
				}
				else
				{
					_completionListener.OnCompletion(this);
				}
			}
		}

		public interface IOnPreparedListener : IJavaObject
		{
			void OnPrepared(MediaPlayer mp);
		}

		public interface IOnCompletionListener : IJavaObject
		{
			void OnCompletion(MediaPlayer mp);
		}
	}

	/// <summary>
	/// Duration (mvhd) and picture size (the first tkhd with one) of an MP4 file.
	/// </summary>
	internal class Mp4Header
	{
		public int DurationMs;
		public int Width;
		public int Height;

		public static Mp4Header Read(string source)
		{
			byte[] data;
			if (source.StartsWith("http", StringComparison.OrdinalIgnoreCase))
			{
				using (var client = new HttpClient())
				{
					data = client.GetByteArrayAsync(source).GetAwaiter().GetResult();
				}
			}
			else
			{
				data = File.ReadAllBytes(source);
			}
			var header = new Mp4Header();
			bool found = false;
			foreach (var moov in Boxes(data, 0, data.Length, "moov"))
			{
				foreach (var mvhd in Boxes(data, moov.Item1, moov.Item2, "mvhd"))
				{
					int p = mvhd.Item1;
					bool v1 = data[p] == 1;
					long timescale = ReadUInt(data, p + (v1 ? 20 : 12), 4);
					long duration = ReadUInt(data, p + (v1 ? 24 : 16), v1 ? 8 : 4);
					header.DurationMs = timescale == 0 ? 0 : (int)(duration * 1000 / timescale);
					found = true;
				}
				foreach (var trak in Boxes(data, moov.Item1, moov.Item2, "trak"))
				{
					foreach (var tkhd in Boxes(data, trak.Item1, trak.Item2, "tkhd"))
					{
						int p = tkhd.Item1 + (data[tkhd.Item1] == 1 ? 88 : 76);
						int width = (int)(ReadUInt(data, p, 4) >> 16);
						int height = (int)(ReadUInt(data, p + 4, 4) >> 16);
						if (header.Width == 0 && width > 0 && height > 0)
						{
							header.Width = width;
							header.Height = height;
						}
					}
				}
			}
			if (!found)
			{
				throw new IOException("Prepare failed.: status=0x1");
			}
			return header;
		}

		/// <summary>
		/// The content ranges (start, end) of the boxes of the given type between start and end.
		/// </summary>
		static IEnumerable<Tuple<int, int>> Boxes(byte[] data, int start, int end, string type)
		{
			int p = start;
			while (p + 8 <= end)
			{
				long size = ReadUInt(data, p, 4);
				string boxType = System.Text.Encoding.ASCII.GetString(data, p + 4, 4);
				int headerSize = 8;
				if (size == 1)
				{
					size = ReadUInt(data, p + 8, 8);
					headerSize = 16;
				}
				else if (size == 0)
				{
					size = end - p;
				}
				if (size < headerSize || p + size > end)
				{
					yield break;
				}
				if (boxType == type)
				{
					yield return Tuple.Create(p + headerSize, (int)(p + size));
				}
				p += (int)size;
			}
		}

		static long ReadUInt(byte[] data, int offset, int length)
		{
			long value = 0;
			for (int i = 0; i < length; i++)
			{
				value = (value << 8) | data[offset + i];
			}
			return value;
		}
	}
}
