namespace bambino.common.thread
{
	/// <summary>
	/// An alarm set with IncaTimer.setAlarm.
	/// </summary>
	public class IncaAlarm
	{
		/// <summary>
		/// The period: the time until the alarm goes off again. The waiter may change it.
		/// </summary>
		public int m_millis;
		internal int m_id;
		internal IAlarmWaiter m_waiter;
		internal System.Threading.Timer m_timer;
		internal bool m_canceled;

		internal IncaAlarm(int id, IAlarmWaiter waiter, int millis)
		{
			m_id = id;
			m_waiter = waiter;
			m_millis = millis;
		}
	}
}
