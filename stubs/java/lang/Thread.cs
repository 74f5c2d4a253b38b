// Stand-in for java.lang.Thread from Java's class library, with the members this library calls,
// handing on to a .NET thread. As in Java, a started thread keeps the process alive until its
// run() returns.
namespace java.lang
{
	public class Thread
	{
		private Runnable m_target;
		private System.Threading.Thread m_thread;

		public Thread(string name) : this(null, name)
		{
		}

		public Thread(Runnable target, string name)
		{
			m_target = target;
			m_thread = new System.Threading.Thread(run);
			m_thread.Name = name;
		}

		/// <summary>
		/// Runs the target; a subclass puts its own work here.
		/// </summary>
		public virtual void run()
		{
			if (m_target != null)
			{
				m_target.run();
			}
		}

		public virtual void start()
		{
			m_thread.Start();
		}

		/// <summary>
		/// Java's priorities 1 (lowest) to 10 (highest), 5 being normal, spread over .NET's five.
		/// </summary>
		public virtual void setPriority(int priority)
		{
			m_thread.Priority = (System.Threading.ThreadPriority)(int)System.Math.Round((priority - 1) * 4 / 9.0);
		}
	}
}
