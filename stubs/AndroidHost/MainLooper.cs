// Part of the Android host stand-in: the app's main (UI) thread. One thread runs the posted work
// in order under its SynchronizationContext, so BeginInvokeOnMainThread, timers and await
// continuations all run there, as on Android's UI thread. It counts running async void methods
// and tells when it is quiet.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Android.Host
{
	internal sealed class MainLooper : SynchronizationContext
	{
		readonly BlockingCollection<KeyValuePair<SendOrPostCallback, object>> _queue = new BlockingCollection<KeyValuePair<SendOrPostCallback, object>>();
		readonly List<Timer> _timers = new List<Timer>();
		readonly Thread _thread;
		readonly Action<Exception> _onError;
		readonly Action _onBatchDone;
		int _asyncOperations;
		volatile bool _running;

		/// <param name="onError">An exception escaped from the app's code.</param>
		/// <param name="onBatchDone">Runs on the main thread each time the queue runs empty.</param>
		public MainLooper(Action<Exception> onError, Action onBatchDone)
		{
			_onError = onError;
			_onBatchDone = onBatchDone;
			_thread = new Thread(Run) { IsBackground = true, Name = "main" };
			_thread.Start();
		}

		public bool IsMainThread => Thread.CurrentThread == _thread;

		/// <summary>
		/// Nothing is queued or running on the main thread.
		/// </summary>
		public bool IsQuiet => _queue.Count == 0 && !_running;

		public int AsyncOperations => Volatile.Read(ref _asyncOperations);

		void Run()
		{
			SetSynchronizationContext(this);
			foreach (var work in _queue.GetConsumingEnumerable())
			{
				_running = true;
				Execute(() => work.Key(work.Value));
				if (_queue.Count == 0)
				{
					Execute(_onBatchDone);
				}
				_running = false;
			}
		}

		void Execute(Action action)
		{
			try
			{
				action();
			}
			catch (Exception e)
			{
				_onError(e);
			}
		}

		public override void Post(SendOrPostCallback d, object state)
		{
			try
			{
				_queue.Add(new KeyValuePair<SendOrPostCallback, object>(d, state));
			}
			catch (InvalidOperationException)
			{
				// The app has ended: work posted afterwards is dropped.
			}
		}

		public override void Send(SendOrPostCallback d, object state)
		{
			if (IsMainThread)
			{
				d(state);
				return;
			}
			Exception error = null;
			using (var done = new ManualResetEventSlim())
			{
				Post(s =>
				{
					try
					{
						d(s);
					}
					catch (Exception e)
					{
						error = e;
					}
					finally
					{
						done.Set();
					}
				}, state);
				while (!done.Wait(100))
				{
					if (_queue.IsAddingCompleted && !_thread.IsAlive)
					{
						throw new InvalidOperationException("The main thread has ended");
					}
				}
			}
			if (error != null)
			{
				ExceptionDispatchInfo.Capture(error).Throw();
			}
		}

		public override void OperationStarted()
		{
			Interlocked.Increment(ref _asyncOperations);
		}

		public override void OperationCompleted()
		{
			Interlocked.Decrement(ref _asyncOperations);
		}

		public override SynchronizationContext CreateCopy()
		{
			return this;
		}

		/// <summary>
		/// Calls back on the main thread after each interval until the callback answers false.
		/// </summary>
		public void StartTimer(TimeSpan interval, Func<bool> callback)
		{
			Timer timer = null;
			timer = new Timer(_ => Post(__ =>
			{
				bool again = false;
				try
				{
					again = callback();
				}
				finally
				{
					if (again)
					{
						timer.Change(interval, Timeout.InfiniteTimeSpan);
					}
					else
					{
						Forget(timer);
					}
				}
			}, null), null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
			lock (_timers)
			{
				_timers.Add(timer);
			}
			timer.Change(interval, Timeout.InfiniteTimeSpan);
		}

		void Forget(Timer timer)
		{
			lock (_timers)
			{
				_timers.Remove(timer);
			}
			timer.Dispose();
		}

		/// <summary>
		/// Ends the thread after the work already queued; timers stop.
		/// </summary>
		public void Quit()
		{
			lock (_timers)
			{
				foreach (var timer in _timers)
				{
					timer.Dispose();
				}
				_timers.Clear();
			}
			_queue.CompleteAdding();
			if (!IsMainThread)
			{
				_thread.Join(TimeSpan.FromSeconds(10));
			}
		}
	}
}
