namespace bambino.common.thread
{
	/// <summary>
	/// Calls an alarm's waiter after its period, on a pool thread, and again after the period
	/// each time the waiter asks for it, until it doesn't or the alarm is cancelled.
	/// </summary>
	public class IncaTimer
	{
		private static int s_nextID;

		public static IncaAlarm setAlarm(object owner, IAlarmWaiter waiter, int millis)
		{
			IncaAlarm alarm = new IncaAlarm(System.Threading.Interlocked.Increment(ref s_nextID), waiter, millis);
			alarm.m_timer = new System.Threading.Timer(goOff, alarm, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
			schedule(alarm);
			return alarm;
		}

		public static void cancelAlarm(IncaAlarm alarm)
		{
			lock (alarm)
			{
				alarm.m_canceled = true;
				alarm.m_timer.Dispose();
			}
		}

		private static void schedule(IncaAlarm alarm)
		{
			lock (alarm)
			{
				if (!alarm.m_canceled)
				{
					alarm.m_timer.Change(alarm.m_millis, System.Threading.Timeout.Infinite);
				}
			}
		}

		private static void goOff(object state)
		{
			IncaAlarm alarm = (IncaAlarm)state;
			if (!alarm.m_canceled && alarm.m_waiter.doAlarm(alarm.m_id))
			{
				schedule(alarm);
			}
		}
	}
}
