/*
 * Tests what a sent request puts on the wire and how its reply is delivered. m_services.reply
 * prepares a Connection with a scripted Reply, and send() issues a request. The test then reads
 * the listener's events and decodes what the connection received with sent(). The cases cover the
 * request header and HTTP headers, session carry-over after a login, gzip and oversized packets,
 * fake requests, cell and GPS fields, WiFi switching, a consuming generic listener and the thread
 * callbacks run on.
 */
using bambino.common.app;
using bambino.common.cell;
using bambino.common.gps;
using bambino.network;
using Xunit;

namespace BackEnd.Tests
{
	public class SendTests : NetTest
	{
		[Fact]
		public void aSentRequestGetsItsPacketsThenItsEnd()
		{
			// Reply(77) carries the session id that the following request is expected to send.
			Connection connection = m_services.reply(200, new Reply(77).packet(2, "first").packet(3, "second").end().bytes());

			send("hello", Protocol.REQUEST_LOGIN);

			Assert.Equal("packet 2 first", m_listener.next());
			Assert.Equal("packet 3 second", m_listener.next());
			Assert.Equal("end", m_listener.next());
			Sent sent = connection.sent();
			// The session is -1 here because no login reply has arrived yet. It becomes 77 only
			// after this reply, as checked at the end.
			Assert.Equal(new object[] { 4, -1, 8, 0, false, 3, 0, "hello" },
				new object[] { sent.m_version, sent.m_session, sent.m_type, sent.m_offset, sent.m_received, sent.m_requestVersion, sent.m_count, sent.m_text });
			Assert.Equal("http://server.test/?sid=FF", connection.m_url);
			Assert.Equal("POST", connection.m_method);
			// Content-Length must equal the body's byte count, and no Authorization header is
			// sent.
			Assert.Equal(connection.m_body.ToArray().Length.ToString(), connection.m_headers["Content-Length"]);
			Assert.Equal("application/octet-stream", connection.m_headers["Accept"]);
			Assert.False(connection.m_headers.ContainsKey("Authorization"));

			// The login request's session id is carried by the next request.
			Connection next = m_services.reply(200, new Reply(78).end().bytes());
			send("next");
			Assert.Equal("end", m_listener.next());
			Assert.Equal(77, next.sent().m_session);
		}

		[Fact]
		public void aCompressedPacketIsDeliveredAsThePacketInside()
		{
			m_services.reply(200, new Reply().gzip(2, "zipped text").packet(3, "plain").end().bytes());

			send("hello");

			Assert.Equal("packet 2 zipped text", m_listener.next());
			Assert.Equal("packet 3 plain", m_listener.next());
			Assert.Equal("end", m_listener.next());
		}

		[Fact]
		public void aPacketLongerThanTheBufferIsReadWhole()
		{
			// The packet must reach the listener as a single event, not split at the read buffer's
			// size.
			string text = new string('x', 1300);
			m_services.reply(200, new Reply().packet(2, text).end().bytes());

			send("hello");

			Assert.Equal("packet 2 " + text, m_listener.next());
			Assert.Equal("end", m_listener.next());
		}

		[Fact]
		public void aFakeRequestIsAnsweredByItselfWithNoConnection()
		{
			// A fake request yields its own packets, counting down from m_fakePackets, and then
			// ends without opening a connection.
			Req request = new Req("fake") { m_fake = true, m_fakePackets = 2 };

			m_manager.sendRequest(request, m_listener, NetworkManager.PR_USER_BLOCKING);

			Assert.Equal("packet 7 fake 2", m_listener.next());
			Assert.Equal("packet 7 fake 1", m_listener.next());
			Assert.Equal("end", m_listener.next());
			Assert.Empty(m_services.m_opened);
		}

		[Fact]
		public void theHeaderCarriesValidCellFieldsAndGPSValues()
		{
			// The interval of 0 lets cell data be collected for this request.
			NetworkManager.initNetworkManager(null, m_services, "http://server.test", 1, 0, true, true, false);
			NetworkManager.setCellIdCollectionInterval(0);
			// m_mcc is empty and is left out, so five elements are sent: LAC, cell id and the
			// three GPS values.
			m_services.m_cellData = new CellData { m_isValid = true, m_lac = "12", m_cellId = "34", m_mcc = "" };
			m_services.m_gps = new GPSPacket { m_lat = 3212, m_lon = 3480, m_velocity = 50 };
			Connection connection = m_services.reply(200, new Reply().end().bytes());

			send("hello");

			Assert.Equal("end", m_listener.next());
			Sent sent = connection.sent();
			Assert.Equal(5, sent.m_count);
			Assert.Equal("12 34 3212 3480 50", string.Join(" ", sent.m_elements[NetworkRequest.LAC], sent.m_elements[NetworkRequest.CELL_ID],
				sent.m_elements[NetworkRequest.GPS_LATITUDE], sent.m_elements[NetworkRequest.GPS_LONGITUDE], sent.m_elements[NetworkRequest.GPS_VELOCITY]));
			Assert.Equal("hello", sent.m_text);

			// A GPS packet from another source sends no elements.
			NetworkRequest.m_prevCellDataSentTime = -1;
			m_services.m_cellData = new CellData { m_isValid = true, m_lac = "12" };
			m_services.m_gps.m_source = 1;
			connection = m_services.reply(200, new Reply().end().bytes());
			send("hello");
			Assert.Equal("end", m_listener.next());
			Assert.Equal(0, connection.sent().m_count);
		}

		[Fact]
		public void wiFiIsTakenWhenPreferredAndLeftWhenItDrops()
		{
			// With WiFi preferred and connected, sending calls startUsingWiFi. Once WiFi drops
			// while still in use, the next send calls stopUsingWiFi.
			Params.USE_WIFI_WHEN_AVAILABLE = true;
			m_services.m_wifiConnected = true;
			m_services.reply(200, new Reply().end().bytes());
			send("hello");
			Assert.Equal("end", m_listener.next());
			Assert.Equal("startUsingWiFi", m_services.call());

			m_services.m_wifiConnected = false;
			m_services.m_usingWifi = true;
			m_services.reply(200, new Reply().end().bytes());
			send("hello");
			Assert.Equal("end", m_listener.next());
			Assert.Equal("stopUsingWiFi", m_services.call());
		}

		[Fact]
		public void aPacketTheGenericListenerTakesSkipsTheRequestsListener()
		{
			// m_consume makes the generic listener take the packet, so the request's own listener
			// sees only the end.
			Listener generic = new Listener { m_consume = true };
			m_manager.m_genericResponseListener = generic;
			m_services.reply(200, new Reply().packet(2, "taken").end().bytes());

			send("hello");

			Assert.Equal("packet 2 taken", generic.next());
			Assert.Equal("end", m_listener.next());
		}

		[Fact]
		public void withSerializedCallbacksOnlyAMarkedRequestIsAnsweredOnTheDisplaysThread()
		{
			m_services.reply(200, new Reply().end().bytes());
			// With serialized callbacks, only a request marked m_runNetworkRequestFromEDT is
			// answered on the EDT. An unmarked one is answered on network thread #0.
			m_manager.sendRequest(new Req("hello") { m_runNetworkRequestFromEDT = true }, m_listener, NetworkManager.PR_USER_BLOCKING);
			Assert.Equal("end", m_listener.next());
			Assert.Equal("EDT", m_listener.m_thread);

			m_services.reply(200, new Reply().end().bytes());
			send("hello");
			Assert.Equal("end", m_listener.next());
			Assert.Equal("Network thread #0", m_listener.m_thread);
		}
	}
}
