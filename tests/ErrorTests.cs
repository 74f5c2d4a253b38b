/*
 * Check how failures reach a request's listener: error packets, unexpected packet types, HTTP
 * codes, unsupported response versions, settings that forbid sending, exhausted retries, reads
 * resumed after a broken stream, and a server that stops sending.
 */
using bambino.network;
using Xunit;

namespace BackEnd.Tests
{
	public class ErrorTests : NetTest
	{
		/// <summary>
		/// Each case gives one error callback; sent tells whether a connection was opened, false
		/// where the request fails before asking for one.
		/// </summary>
		[Theory]
		[InlineData("error packet", true, "error -42 bad ticket")]
		[InlineData("packet 100", true, "error -60 chunk 100")]
		[InlineData("HTTP 406", true, "error -9 HTTP error 406")]
		[InlineData("response version 1", true, "error -2 NetworkRequest.process() exception: : The response version 1 is not supported")]
		[InlineData("radio off", false, "error -5 Network error")]
		[InlineData("no direct TCP/IP", false, "error -1 IllegalNetworkConfiguration:Invalid Empty Network Configuration")]
		public void errorsAreReportedToTheListener(string error, bool sent, string expected)
		{
			switch (error)
			{
				case "error packet": m_services.reply(200, new Reply().error(Protocol.ERR_LOGIN_INVALID_TICKET, "bad ticket").bytes()); break;
				case "packet 100": m_services.reply(200, new Reply().packet(100, "").bytes()); break;
				case "HTTP 406": m_services.reply(406, new byte[0]); break;
				case "response version 1": m_services.reply(200, new Reply(5, 1).end().bytes()); break;
				case "radio off": m_services.m_state = Protocol.ERROR_RADIO_OFF; break;
				case "no direct TCP/IP": NetworkManager.m_support_direct_tcpip = false; break;
			}

			send("hello");

			Assert.Equal(expected, m_listener.next());
			// Waiting for the job to end makes the counts final and catches any later callback.
			idle();
			Assert.Equal(sent, m_services.m_opened.Count == 1);
			Assert.Empty(m_listener.m_events);
		}

		[Fact]
		public void aBlockingRequestIsRetriedAsManyTimesAsSetThenFails()
		{
			// One retry means two attempts: the 500, then a 200 whose empty body ends the read
			// early, reported as error -1.
			m_manager.m_maxBlockingRetries = 1;
			m_services.reply(500, new byte[0]);
			Connection retry = m_services.reply(200, new byte[0]);

			send("hello");

			Assert.StartsWith("error -1 EndOfStreamException:", m_listener.next());
			Assert.Equal(2, m_services.m_opened.Count);
			Assert.Equal("hello", retry.sent().m_text);
		}

		[Fact]
		public void aRetryAfterAnIOFailureCarriesOnFromTheLastPacket()
		{
			m_services.reply(200, new Reply().packet(2, "first").bytes());
			Connection retry = m_services.reply(200, new Reply().packet(3, "second").end().bytes());

			send("hello");

			Assert.Equal("packet 2 first", m_listener.next());
			Assert.Equal("packet 3 second", m_listener.next());
			Assert.Equal("end", m_listener.next());
			// The retry sends an offset of one packet already had and the received flag, and its
			// reply goes on from packet 3.
			Assert.Equal(1, retry.sent().m_offset);
			Assert.True(retry.sent().m_received);
		}

		[Fact]
		public void aServerThatSendsNothingTimesOut()
		{
			// The bytes of a packet that is still coming in keep the alarm going. The job is
			// taken from the queue while the worker is busy, and its alarm is run at once.
			Connection running = busy();
			byte[] reply = new Reply().packet(2, "slow data").end().bytes();
			// The first 12 bytes are the 5-byte reply header, a 6-byte packet header and one data
			// byte, leaving the packet unfinished.
			Connection slow = m_services.reply(200, reply[..12], true);
			send("slow");
			NetworkRequest job = (NetworkRequest)m_manager.m_queue[0];
			running.finish();
			Assert.Equal("end", m_listener.next());
			Assert.True(System.Threading.SpinWait.SpinUntil(() => job.m_bytesReadCurrent >= 10, 10000));
			// While bytes keep arriving, doAlarm returns true and the request stays alive.
			Assert.True(job.doAlarm(0));
			slow.send(reply[12..16]);
			System.Threading.Thread.Sleep(500);
			Assert.True(job.doAlarm(0));
			slow.send(reply[16..]);
			slow.end();
			Assert.Equal("packet 2 slow data", m_listener.next());
			Assert.Equal("end", m_listener.next());

			Connection connection = m_services.reply(200, new byte[0], true);

			send("hello");

			// A reply with no bytes ends in error -3 and a cancel without resend, and its
			// connection is closed; 60 seconds are allowed.
			Assert.Equal("error -3 Timeout", m_listener.next(60));
			Assert.Equal("cancelled False", m_listener.next());
			Assert.True(connection.m_closed);
		}
	}
}
