// Stand-in for LWUIT's com.sun.lwuit.Display, the UI toolkit's display, with the members this
// library calls: an event-dispatch thread (EDT) that runs what it is given, one at a time, in
// turn. It draws nothing.
using System.Collections.Concurrent;
using System.Threading;

namespace com.sun.lwuit
{
	public class Display
	{
		private static Display s_instance;
		private BlockingCollection<System.Action> m_queue = new BlockingCollection<System.Action>();
		private Thread m_edt;

		private Display()
		{
			m_edt = new Thread(loop);
			m_edt.Name = "EDT";
			m_edt.IsBackground = true;
			m_edt.Start();
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		public static Display getInstance()
		{
			if (s_instance == null)
			{
				s_instance = new Display();
			}
			return s_instance;
		}

		/// <summary>
		/// True on the EDT only.
		/// </summary>
		public virtual bool isEdt()
		{
			return Thread.CurrentThread == m_edt;
		}

		/// <summary>
		/// Runs r on the EDT after what it was given before, and returns when r has run.
		/// </summary>
		public virtual void callSeriallyAndWait(java.lang.Runnable r)
		{
			using (ManualResetEventSlim done = new ManualResetEventSlim())
			{
				m_queue.Add(() => { try { r.run(); } finally { done.Set(); } });
				done.Wait();
			}
		}

		private void loop()
		{
			foreach (System.Action action in m_queue.GetConsumingEnumerable())
			{
				action();
			}
		}
	}
}
