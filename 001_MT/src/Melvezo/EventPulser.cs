/*
 * Signals a wait handle periodically. A repeating System.Timers.Timer calls Set on TargetEvent
 * every period milliseconds between Start and Stop. Cleanup stops the timer and closes it,
 * releasing it for good.
 */
using System.Threading;

namespace Melvezo
{
	public class EventPulser
	{
		public	EventWaitHandle TargetEvent {get; private set;}
		private System.Timers.Timer timer;

		public EventPulser(EventWaitHandle targetEvent, float period)
		{
			TargetEvent			= targetEvent;
			timer				= new System.Timers.Timer();
			timer.Interval		= period;
			timer.AutoReset		= true;
			timer.Elapsed		+= Timer_Elapsed;
		}

		public void Start()
		{
			timer.Start();
		}

		public void Stop()
		{
			timer.Stop();
		}

		public void Cleanup()
		{
			timer.Stop();
			timer.Close();
		}

		private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs elapsedEventArgs)
		{
			TargetEvent.Set();
		}
	}
}
