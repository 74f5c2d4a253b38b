// IKVM.NET Java2Silverlight Conversion

using System;
using System.Collections;
using bambino.common.app;
using bambino.common.gps;
using bambino.common.util;
namespace bambino
{
	namespace network
	{
		/// <summary>
		/// Runs one shared queue of NetworkRequest jobs that a fixed pool of NetworkThread workers
		/// pulls from. m_queue is the monitor for the queue, for the wait for credentials, for the
		/// re-login state that dequeue reads and for m_running. Workers Wait on it, enqueue's Pulse
		/// wakes one worker, and the auth, login and close paths use PulseAll to wake every worker.
		/// </summary>
		public class NetworkManager:IAuthDataListener
		{
			public static bool m_support_direct_tcpip = true;
			public static string m_urlSuffix = "";
			internal static bool s_sendAuthHeader = false;
			internal static bool s_isAuthNeeded = false;
			public static int m_cumulativeDataSize = 0;
			public static int s_sessionID = -1;
			private static object s_loginLock = new object();
			/// <summary>
			/// Static, so it holds the thread count of the most recently built instance and stays
			/// -1 until the first one is built.
			/// </summary>
			public static int m_numOfThreads = - 1;
			internal const bool BAD_NETWORK_SIMULATOR = false;
			internal const int BAD_NETWORK_FAILURE_FACTOR = 5;
			public const int ERR_NONE = 0;
			public const int ERR_IN_PORCESS = - 1;
			public const int PR_BACKGROUND = 10;
			public const int PR_USER_BLOCKING = 50;
			public const int PR_IMMEDIATE = 100;
			internal const bool DEBUG_MODE = true;
			public const int USER_BLOCK_TIMEOUT = 45000;
			public const int ROUTE_BLOCK_TIMEOUT = 90000;
			internal static NetworkManager s_instance;
			internal static string s_authUser;
			internal static string s_authPass;
			public IResponseListener m_genericResponseListener;
			public string m_serverCode = "FF";
			public int m_maxBlockingRetries = 2;
			public int m_timeOut = 900000;
			internal IGPSReader m_pGPSReader; 
			internal ArrayList m_queue = new ArrayList();
			private NetworkThread[] m_threadPool;
			/// <summary>
			/// Incremented by dequeue and decremented by NetworkThread after a job ends, both under
			/// m_queue. getNumRunningThreads reads it without the lock.
			/// </summary>
			internal int m_running;
			internal IAppServices m_appServices;
			/// <summary>
			/// Non-null while a re-login is in progress. During that time dequeue skips every job
			/// whose request has m_isLoginRequired set.
			/// </summary>
			private LoginListener m_loginListener;
			/// <summary>
			/// While this is true, dequeue returns null for every job, so all workers stay idle
			/// until onAuthData or onCancel clears it.
			/// </summary>
			private bool m_waitingForAuthData;
			private bool m_stopped;
			internal bool m_shouldSerializeCallBacks;
			private long m_lastRequestTime;
			private class LoginListener:ILoginListener
			{
				internal Request m_request;
				internal IResponseListener m_responseListener;
				internal NetworkManager m_mgr;
				public LoginListener(NetworkManager mgr, Request request, IResponseListener responseListener)
				{
					m_responseListener = responseListener;
					m_request = request;
					m_mgr = mgr;
				}
				/// <summary>
				/// The listener is cleared and PulseAll is called under m_queue, so workers blocked
				/// in Wait re-run dequeue and can now pick the login-required jobs they skipped.
				/// </summary>
				public virtual void  loginOK()
				{
					lock (m_mgr.m_queue)
					{
						m_mgr.m_loginListener = null;
						System.Threading.Monitor.PulseAll(m_mgr.m_queue);
					}
				}
				/// <summary>
				/// The request whose session expired is cancelled and its error is reported to its
				/// listener. The listener is cleared as after a login, so the held requests go on
				/// and the next expired session starts a new re-login.
				/// </summary>
				public virtual void  loginFaild(Request request, sbyte code, string message)
				{
					// The request cancelled here is m_request, the one given to
					// handleSessionExpired, not the request parameter.
					m_mgr.cancelRequest(m_request, false);
					m_responseListener.errorReceived(m_request, code, message);
					loginOK();
				}
			}

			public bool m_invokeAPNSelectionOnError;

			/// <summary>
			/// The workers start here, before initNetworkManager stores the instance. If
			/// numOfThreads is 0, no job is ever dequeued. A negative count makes the array
			/// allocation throw OverflowException. A threadPriority of 0 or less keeps each
			/// thread's default priority.
			/// </summary>
			private NetworkManager(IAppServices appServices, int numOfThreads, int threadPriority, bool serializeCallBacks)
			{
				m_shouldSerializeCallBacks = serializeCallBacks;
				m_numOfThreads = numOfThreads;
				m_appServices = appServices;
				m_threadPool = new NetworkThread[numOfThreads];
				for (int i = 0; i < numOfThreads; i++)
				{
					NetworkThread thread = new NetworkThread(this, i);
					if (threadPriority > 0)
					{
						thread.setPriority(threadPriority);
					}
					m_threadPool[i] = thread;
					thread.start();
				}
			}
			
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			public static NetworkManager initNetworkManager(IResponseListener genericResponseListener, IAppServices appServices, string serverURL, int numOfTheads, int threadPriority, bool serializeCallBacks, bool collectCellData, bool invokeAPNSelectionOnError)
			{
				// Only the first call, or the first after stopNetManager, creates the pool. Later
				// calls update only the listener, the URL and the flags; the thread count and
				// priority stay as first set.
				if (s_instance == null || s_instance.m_stopped)
				{
					s_instance = new NetworkManager(appServices, numOfTheads, threadPriority, serializeCallBacks);
				}
				s_instance.m_genericResponseListener = genericResponseListener;
				s_instance.m_invokeAPNSelectionOnError = invokeAPNSelectionOnError;
				if (serverURL != null)
				{
					// Test the url is valid
					serverURL = serverURL.Trim();
					// After trimming, a URL of three characters or fewer leaves the previous
					// NetworkRequest.m_serverURL in place. For example, " ab " trims to "ab"
					// (length 2) and is skipped.
					if (serverURL.Length > 3)
					{
						NetworkRequest.m_serverURL = serverURL;
					}
				}
				NetworkRequest.m_collectCellData = collectCellData;
				return s_instance;
			}
			
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			public static NetworkManager getInstance()
			{
				// Logs and returns null instead of throwing, so callers must check. After
				// stopNetManager this still returns the stopped instance.
				if (s_instance == null)
				{
					Logger.fatal("NetworkManager:getNetManager: NetworkManager has not been initiated!");
					return null;
				}
				return s_instance;
			}
			
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			public static void  stopNetManager()
			{
				// Don't close session!!!
				if (s_instance != null)
				{
					s_instance.close();
				}
			}

			/// <summary>
			/// Each worker is flagged to stop and its current job is cancelled. The pending jobs
			/// are then dropped without any listener callback. PulseAll wakes the idle workers so
			/// they re-check m_stop and leave run.
			/// </summary>
			private void  close()
			{
				m_stopped = true;
				for (int i = 0; i < m_threadPool.Length; ++i)
				{
					m_threadPool[i].stopThread();
				}
				lock (m_queue)
				{
					clearQueue();
					System.Threading.Monitor.PulseAll(m_queue);
				}
			}
			public virtual void  sendRequest(Request request, IResponseListener responseListener, int priority)
			{
                // The timestamp is set before the null check, so even a call that throws resets
                // getTimeFromLastRequest.
                m_lastRequestTime = System.DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
				if ((request == null) || (responseListener == null))
				{
					throw new System.ArgumentException("Request and ResponseListener must not be null");
				}
				NetworkRequest job = new NetworkRequest(m_appServices, request, responseListener, PR_USER_BLOCKING);

				lock (m_queue)
				{
					enqueue(job);
				}
			}
			
			public virtual void  setPriority(Request request, int priority)
			{
				if (request == null)
				{
					return ;
				}
				lock (m_queue)
				{
					bool found = false;
					// Running jobs are searched first, then queued ones, and only the first match
					// is changed. Because dequeue rescans priorities on every pick, a new priority
					// on a queued job takes effect at its next pick.
					for (int i = 0; i < m_threadPool.Length; ++i)
					{
						NetworkRequest job = m_threadPool[i].m_job;
						if (job != null && job.m_request == request)
						{
							job.setPriority(priority);
							found = true;
							break;
						}
					}
					if (!found && m_queue.Count > 0)
					{
						System.Collections.IEnumerator it = m_queue.GetEnumerator();
						while (it.MoveNext())
						{
							NetworkRequest job = (NetworkRequest)it.Current;
							if (job.m_request == request)
							{
								job.setPriority(priority);
								break;
							}
						}
					}
				}
			}
			
			/// <summary>
			/// Returns -1 only when onlyPending is set and the request is being run, in which case
			/// the running job is left alone. Otherwise it returns 0. Matching queued jobs are
			/// cancelled but stay in m_queue until a worker dequeues them.
			/// </summary>
			public virtual int cancelRequest(Request request, bool onlyPending)
			{
				int count = 0;
				if (request == null)
				{
					return count;
				}
				lock (m_queue)
				{
					for (int i = 0; i < m_threadPool.Length; ++i)
					{
						NetworkRequest job = m_threadPool[i].m_job;
						if (job != null && job.m_request == request)
						{
							if (!onlyPending)
							{
								job.cancel(false, true);
							}
							else
							{
								count = - 1;
							}
						}
					}

					if (m_queue.Count > 0)
					{
						System.Collections.IEnumerator it = m_queue.GetEnumerator();
						while(it.MoveNext())
						{

							NetworkRequest job = (NetworkRequest)it.Current;
							if (job.m_request == request)
							{
								job.cancel(false, true);
							}
						}
					}
				}
				return count;
			}
			
			public virtual void  removeAllPendingRequests()
			{
				lock (m_queue)
				{
					// Pending jobs are dropped without cancel or any listener callback. Running
					// jobs are untouched.
					m_queue.Clear();
				}
			}

			internal virtual void enqueue(NetworkRequest job)
			{
				lock (m_queue)
				{
					m_queue.Add(job);
					System.Threading.Monitor.Pulse(m_queue);
				}
			}

			/// <summary>
			/// Picks the highest m_priority. Because the test is a strict '&gt;', ties go to the
			/// earliest queued job. For example, priorities [10, 50, 50, 100] pick the 100, and
			/// [50, 50] picks index 0. The result is null when credentials are awaited or when
			/// every job is login-required during a re-login.
			/// </summary>
			internal virtual NetworkRequest dequeue()
			{
				NetworkRequest pick = null;
				NetworkRequest req = null;
				lock (m_queue)
				{
					if (!m_waitingForAuthData)
					{
						int maxPriority = int.MinValue;
						for (int i = 0, count = m_queue.Count; i < count; ++i)
						{
							req = (NetworkRequest)m_queue[i];
							if (m_loginListener != null && req.m_request.m_isLoginRequired)
							{
								continue;
							}
							if (req.m_priority > maxPriority)
							{
								pick = req;
								maxPriority = pick.m_priority;
							}
						}
						if (pick != null)
						{
							m_queue.Remove(pick);
							m_running++;
						}
					}
				}
				return pick;
			}

			private void clearQueue()
			{
				lock (m_queue)
				{
						m_queue.Clear();
				}
			}

			internal virtual void handleAuthentication(NetworkRequest request)
			{
				lock (m_queue)
				{
					// With no Authorization header sent and a password already known, the next
					// attempt only turns the header on. With no header and no password, the app is
					// asked for credentials. A header that was already sent means it was rejected,
					// so the app is asked again with the last user.
					if (!m_waitingForAuthData)
					{
						string prevAuth = request.m_connection.getRequestProperty("Authorization");
						if (prevAuth == null)
						{
							if (s_authPass != null)
							{
								s_sendAuthHeader = true;
							}
							else
							{
								// This can be in case of proxy authentication
								m_waitingForAuthData = true;
								m_appServices.getNetworkAuthData(this,null,false);
							}
						}
						else
						{
							m_waitingForAuthData = true;
							m_appServices.getNetworkAuthData(this, s_authUser, true);
						}
					}
					// The job is always re-queued as a fresh NetworkRequest at its base priority.
					// While credentials are awaited, it sits there because dequeue returns
					// nothing.
					enqueue(new NetworkRequest(m_appServices, request.m_request, request.m_responseListener, request.m_basePriority));
				}
			}
			
			/// <summary>
			/// Only the first expired session starts a re-login. Later calls are ignored until
			/// loginOK or loginFaild clears the listener. Their requests get no callback from here.
			/// </summary>
			internal virtual void  handleSessionExpired(Request request, int priority, IResponseListener listener)
			{
				lock (s_loginLock)
				{
					if (m_loginListener == null)
					{
						m_loginListener = new LoginListener(this, request, listener);
						m_appServices.reLogin(m_loginListener);
					}
				}
			}
			/// <summary>
			/// The credentials are static, so every later job on any instance can use them.
			/// PulseAll releases the workers that dequeue was holding back.
			/// </summary>
			public virtual void  onAuthData(string user, string password)
			{
				lock (m_queue)
				{
					s_authUser = user;
					s_authPass = password;
					s_sendAuthHeader = true;
					m_waitingForAuthData = false;
					System.Threading.Monitor.PulseAll(m_queue);
				}
			}
			public virtual void  onCancel()
			{
				lock (m_queue)
				{
					// Releases the workers without new credentials. s_authUser, s_authPass and
					// s_sendAuthHeader keep their previous values.
					m_waitingForAuthData = false;
					System.Threading.Monitor.PulseAll(m_queue);
				}
			}
			
			public virtual int getNumRunningThreads()
			{
				return m_running;
			}
			
			public static void  setCellIdCollectionInterval(int interval)
			{
				NetworkRequest.m_cellDataCollectionInterval = interval;
			}

			public virtual long getTimeFromLastRequest()
			{
                // Milliseconds since the last sendRequest. Before the first call,
                // m_lastRequestTime is 0, so this returns the whole DateTime.Now tick count in
                // milliseconds.
                return (System.DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond) - m_lastRequestTime;
			}

			internal System.Random m_rnd;

    }
	}
}
