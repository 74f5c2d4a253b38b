namespace bambino.common.thread
{
	public interface IAlarmWaiter
	{
		/// <summary>
		/// Called when the alarm goes off. True keeps the alarm going: it goes off again after
		/// the alarm's m_millis.
		/// </summary>
		bool doAlarm(int alarmID);
	}
}
