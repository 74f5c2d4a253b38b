/*
 * Tests the network manager's request queue through the NetTest helpers. A request held running
 * with busy() and released with finish() makes later sends wait in the queue. The listener's
 * next() events and the services' m_opened connections then show what ran and in which order. The
 * cases cover priority ordering, dropping pending requests, cancelling, the status counters, a
 * repeated init and stopping the manager.
 */
using bambino.network;
using Xunit;

namespace BackEnd.Tests
{
	public class QueueTests : NetTest
	{
		[Fact]
		public void queuedRequestsRunHighestPriorityFirstAndEqualOnesInOrder()
		{
			Connection running = busy();
			Req[] queued = { send("r1"), send("r2"), send("r3"), send("r4") };
			foreach (Req request in queued)
			{
				// One reply is prepared per queued request so that each of the four can complete.
				m_services.reply(200, new Reply().end().bytes());
			}
			// r3 is raised and r4 lowered, so the expected order r3 r1 r2 r4 also shows that r1
			// and r2, left at their send priority, keep the order they were sent in.
			m_manager.setPriority(queued[2], NetworkManager.PR_IMMEDIATE);
			m_manager.setPriority(queued[3], NetworkManager.PR_BACKGROUND);

			running.finish();

			string order = "";
			// Five ends are expected: the busy request plus the four queued ones.
			for (int i = 0; i < 5; i++)
			{
				Assert.Equal("end", m_listener.next());
			}
			for (int i = 0; i < 4; i++)
			{
				order += m_services.m_opened.Take().sent().m_text + " ";
			}
			Assert.Equal("r3 r1 r2 r4 ", order);

			running = busy();
			send("dropped");
			// The request is removed before the running one finishes, so only that running request
			// ends and no further connection is opened.
			m_manager.removeAllPendingRequests();
			running.finish();
			Assert.Equal("end", m_listener.next());
			idle();
			Assert.Empty(m_listener.m_events);
			Assert.Empty(m_services.m_opened);
		}

		[Fact]
		public void cancelEndsARunningRequestAndSkipsAPendingOne()
		{
			Connection running = busy();
			Req pending = send("pending");

			// Cancelling the running request is expected to return -1, and cancelling the pending
			// one to return 0. The running request still ends normally, and the pending one then
			// reports cancelled without ever opening a connection.
			Assert.Equal(-1, m_manager.cancelRequest(m_busy, true));
			Assert.Equal(0, m_manager.cancelRequest(pending, false));
			running.finish();
			Assert.Equal("end", m_listener.next());
			Assert.Equal("cancelled False", m_listener.next());
			idle();
			Assert.Empty(m_services.m_opened);

			// Once the first packet has arrived, cancelling the request must report it and close
			// its connection.
			running = m_services.reply(200, new Reply().packet(2, "first").bytes(), true);
			Req request = send("running");
			Assert.Equal("packet 2 first", m_listener.next());
			Assert.Equal(0, m_manager.cancelRequest(request, false));
			Assert.Equal("cancelled False", m_listener.next());
			Assert.True(running.m_closed);
		}

		[Fact]
		public void theStatusTellsTheRunningJobsAndTheTimeSinceTheLastRequest()
		{
			Connection running = busy();
			Assert.Equal(1, m_manager.getNumRunningThreads());
			Assert.InRange(m_manager.getTimeFromLastRequest(), 0, 1000);

			running.finish();
			Assert.Equal("end", m_listener.next());
			idle();
		}

		[Fact]
		public void aLaterStartKeepsThePoolAndTakesALongEnoughURL()
		{
			// A later init returns the same manager and takes the trimmed URL. The next init with
			// "abc" does not replace that URL, as the URL checked below shows. The thread count
			// and serialized callbacks stay as first set.
			Assert.Same(m_manager, NetworkManager.initNetworkManager(null, new Services(), " http://other.test ", 4, 0, false, false, false));
			NetworkManager.initNetworkManager(null, new Services(), "abc", 4, 0, false, false, false);
			Connection connection = m_services.reply(200, new Reply().end().bytes());

			send("hello");

			Assert.Equal("end", m_listener.next());
			Assert.Equal("http://other.test/?sid=FF", connection.m_url);
			Assert.Equal(1, NetworkManager.m_numOfThreads);
			Assert.True(m_manager.m_shouldSerializeCallBacks);
		}

		[Fact]
		public void stopCancelsTheRunningRequestAndDropsTheQueuedOnes()
		{
			busy();
			send("queued");

			// Stopping reports the running request as cancelled and empties the queue, and the
			// queued request gets no event of its own.
			NetworkManager.stopNetManager();

			Assert.Equal("cancelled False", m_listener.next());
			Assert.Empty(m_manager.m_queue);
			idle();

			// A new manager for the tests that follow.
			NetFixture.s_manager = NetFixture.start();
			Assert.Empty(m_listener.m_events);
		}
	}
}
