// IKVM.NET Java2Silverlight Conversion

using System;
using bambino.common.app;
using bambino.common.util;
using java.lang;
namespace bambino
{
	namespace network
	{
		/// <summary>
		/// Worker thread in the manager's pool. It takes the highest priority job from the shared
		/// queue and processes one job at a time.
		/// </summary>
		public class NetworkThread:Thread
		{
			public NetworkThread(NetworkManager owner, int id):base("Network thread #" + id)
			{
				m_owner = owner;
				m_id = id;
			}
			/// <summary>
			/// Each loop runs one job. The loop exits only after stopThread sets m_stop and the
			/// thread comes back to the top of the loop.
			/// </summary>
			public override void  run()
			{
				while (!m_stop)
				{
					try
					{
						lock (m_owner.m_queue)
						{
							// Dequeue and Wait run under the same lock as enqueue's Pulse, so a
							// job added between the check and the wait still wakes this thread.
							// m_stop is checked again under the lock, as close's PulseAll may
							// have come before this thread took it.
							m_job = m_owner.dequeue();
							if (m_job == null && !m_stop)
							{
								try
								{
									// After waking, the loop goes round again so that it checks
									// m_stop and dequeues under the lock.
									System.Threading.Monitor.Wait(m_owner.m_queue);
								}
								catch (System.Threading.ThreadAbortException)
								{
								}
							}
						}
						if (m_job != null)
						{
							bool processJob = true;
							// The radio state is checked for every job. When there is no signal,
							// the job fails at once and nothing is sent.
							sbyte signalCode = m_owner.m_appServices.getNetworkState();
							if (signalCode != Protocol.NETWORK_RADIO_OK)
							{
								m_job.onError(signalCode, "Network error");
								processJob = false;
							}
							if (processJob)
							{
								try
								{
									// GPS reading is suspended while the request runs. The finally
									// block resumes it even if process throws.
									if (m_owner.m_pGPSReader != null)
									{
										m_owner.m_pGPSReader.suspend(true);
									}
									m_job.process();
								}
								catch (System.Exception )
								{
								}
								finally
								{
									if (m_owner.m_pGPSReader != null)
									{
										m_owner.m_pGPSReader.suspend(false);
									}
								}
							}
							// dequeue incremented m_running, so it is decremented under the same
							// lock on every path, including errors.
							m_job = null;
							lock (m_owner.m_queue)
							{
								m_owner.m_running--;
							}
						}
					}
					catch (System.Exception )
					{
					}
				}
			}
			private bool m_stop;
			private NetworkManager m_owner;
			internal NetworkRequest m_job;
			internal int m_id;
			/// <summary>
			/// Stops the thread and cancels any job it is running now. A thread waiting on an empty
			/// queue notices the stop only when the queue is pulsed, which close does.
			/// </summary>
			internal virtual void  stopThread()
			{
				m_stop = true;
				// m_job is copied to a local first, because the worker thread can set it to null
				// at any moment.
				NetworkRequest job = m_job;
				if (job != null)
				{
					job.cancel(false, false);
				}
			}
		}
	}
}
