/*
 * Platform timer that InitTimer sets up, and that is then started, stopped, restarted or queried.
 */
using System;

namespace MelroLix
{
	public interface ITimers
	{
		void InitTimer(double interval, Action callBack, bool autoReset);
		void StartTimer();
		void StopTimer();
		void RestartTimer();
		bool IsTimerEnabled();


	}
}
