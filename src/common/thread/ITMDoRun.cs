namespace bambino.common.thread
{
	public interface ITMDoRun
	{
		/// <summary>
		/// The work that a TMRunnable with this id runs.
		/// </summary>
		void doRun(int id, object refData);
	}
}
