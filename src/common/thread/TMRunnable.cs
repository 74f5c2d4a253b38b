/*
 * Holds one ITMDoRun call, with its id and data fixed when built, so it can be handed anywhere a
 * java.lang.Runnable is taken, such as a Thread.
 */
namespace bambino.common.thread
{
	/// <summary>
	/// A Runnable that runs target.doRun(id, refData).
	/// </summary>
	public class TMRunnable : java.lang.Runnable
	{
		private int m_id;
		private ITMDoRun m_target;
		private object m_refData;

		public TMRunnable(int id, ITMDoRun target, object refData)
		{
			m_id = id;
			m_target = target;
			m_refData = refData;
		}

		public virtual void run()
		{
			// Each run repeats the same call, with the id and refData given to the constructor.
			m_target.doRun(m_id, m_refData);
		}
	}
}
