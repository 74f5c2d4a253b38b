using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.IO.Pipelines;
using System.Net;
using System.Text;
using bambino.common.app;
using bambino.common.cell;
using bambino.common.gps;
using bambino.common.util;
using bambino.network;
using java.io;
using Xunit;

namespace BackEnd.Tests
{
	/// <summary>
	/// The caller's platform services. The server is played in memory: each connection handed
	/// out is the next reply the test has queued.
	/// </summary>
	public class Services : IAppServices
	{
		public sbyte m_state = Protocol.NETWORK_RADIO_OK;
		public ConcurrentQueue<Connection> m_replies = new ConcurrentQueue<Connection>();
		public BlockingCollection<Connection> m_opened = new BlockingCollection<Connection>();
		public BlockingCollection<string> m_calls = new BlockingCollection<string>();
		public bool m_wifiConnected, m_usingWifi;
		public CellData m_cellData;
		public GPSPacket m_gps;
		public IAuthDataListener m_authListener;
		public ILoginListener m_loginListener;

		/// <summary>
		/// Queues the server's next reply. A held reply sends its bytes and then waits for more
		/// until the test ends it or the connection is closed.
		/// </summary>
		public Connection reply(int code, byte[] response, bool hold = false)
		{
			Connection connection = new Connection(code);
			connection.send(response);
			if (!hold)
			{
				connection.end();
			}
			m_replies.Enqueue(connection);
			return connection;
		}

		/// <summary>
		/// The next call the library made to these services, as a line of text.
		/// </summary>
		public string call()
		{
			string line;
			Assert.True(m_calls.TryTake(out line, 10000), "no call came");
			return line;
		}

		public sbyte getNetworkState() { return m_state; }
		public void getNetworkAuthData(IAuthDataListener listener, string user, bool retry) { m_authListener = listener; m_calls.Add("auth " + (user ?? "null") + " " + retry); }
		public void reLogin(ILoginListener listener) { m_loginListener = listener; m_calls.Add("reLogin"); }
		public bool isWiFiConnected() { return m_wifiConnected; }
		public bool isUsingWiFi() { return m_usingWifi; }
		public void startUsingWiFi() { m_calls.Add("startUsingWiFi"); }
		public void stopUsingWiFi() { m_calls.Add("stopUsingWiFi"); }
		public CellData getCellData() { return m_cellData; }
		public GPSPacket getGPSPacket() { return m_gps; }

		public IHttpConnection getHttpConnection(string url, int mode, bool timeouts)
		{
			Connection connection;
			if (!m_replies.TryDequeue(out connection))
			{
				throw new InvalidOperationException("no reply queued for " + url);
			}
			connection.m_url = url;
			m_opened.Add(connection);
			return connection;
		}
	}

	public class Connection : IHttpConnection
	{
		public string m_url;
		public string m_method;
		public Dictionary<string, string> m_headers = new Dictionary<string, string>();
		public MemoryStream m_body = new MemoryStream();
		public int m_code;
		public bool m_closed;
		private Pipe m_pipe = new Pipe();

		public Connection(int code) { m_code = code; }

		public void send(byte[] bytes) { m_pipe.Writer.WriteAsync(bytes).AsTask().Wait(); }
		public void end() { m_pipe.Writer.Complete(); }
		public void finish() { send(new Reply(0, 0, false).end().bytes()); end(); }

		public void setRequestMethod(string method) { m_method = method; }
		public void setRequestHeader(string key, string value) { m_headers[key] = value; }
		public string getRequestProperty(string key) { string value; return m_headers.TryGetValue(key, out value) ? value : null; }
		public Stream openOutputStream() { return m_body; }
		public int getResponseCode() { return m_code; }
		public Stream openInputStream() { return m_pipe.Reader.AsStream(true); }
		/// <summary>
		/// Ends the reply, and with it a read that waits for more.
		/// </summary>
		public void close() { m_closed = true; end(); }

		/// <summary>
		/// The request as the server reads it.
		/// </summary>
		public Sent sent() { return new Sent(m_body.ToArray()); }
	}

	/// <summary>
	/// A request's bytes: the header NetworkRequest writes, then the body Req writes.
	/// </summary>
	public class Sent
	{
		public int m_version, m_session, m_type, m_offset, m_requestVersion, m_count;
		public bool m_received;
		public Dictionary<int, string> m_elements = new Dictionary<int, string>();
		public string m_text;

		public Sent(byte[] bytes)
		{
			BinaryReader r = new BinaryReader(new MemoryStream(bytes));
			m_version = r.ReadSByte();
			m_session = IPAddress.NetworkToHostOrder(r.ReadInt32());
			m_type = r.ReadSByte();
			m_offset = IPAddress.NetworkToHostOrder(r.ReadInt32());
			m_received = r.ReadBoolean();
			m_requestVersion = r.ReadSByte();
			Assert.True(r.ReadBoolean());
			m_count = r.ReadSByte();
			for (int i = 0; i < m_count; i++)
			{
				m_elements[IPAddress.NetworkToHostOrder(r.ReadInt32())] = utf(r);
			}
			m_text = utf(r);
		}

		private static string utf(BinaryReader r)
		{
			return Encoding.UTF8.GetString(r.ReadBytes((ushort)IPAddress.NetworkToHostOrder(r.ReadInt16())));
		}
	}

	/// <summary>
	/// Builds a response as the server sends it: version, session id, then packets.
	/// </summary>
	public class Reply
	{
		private MemoryStream m_bytes = new MemoryStream();
		private BinaryWriter m_out;

		public Reply(int session = 5, int version = 0, bool header = true)
		{
			m_out = new BinaryWriter(m_bytes);
			if (header)
			{
				m_out.Write((byte)version);
				m_out.Write(IPAddress.HostToNetworkOrder(session));
			}
		}

		public Reply packet(int type, byte[] data)
		{
			m_out.Write((byte)0);
			m_out.Write((byte)type);
			m_out.Write(IPAddress.HostToNetworkOrder(data.Length));
			m_out.Write(data);
			return this;
		}

		public Reply packet(int type, string text) { return packet(type, Encoding.UTF8.GetBytes(text)); }

		/// <summary>
		/// An error packet: its code, then its message as Java's writeUTF writes it.
		/// </summary>
		public Reply error(sbyte code, string message)
		{
			byte[] text = Encoding.UTF8.GetBytes(message);
			byte[] data = new byte[3 + text.Length];
			data[0] = (byte)code;
			data[2] = (byte)text.Length;
			text.CopyTo(data, 3);
			return packet(Protocol.ID_CHUNK_TYPE_ERROR, data);
		}

		/// <summary>
		/// A compressed packet: flag 1, the lengths of the packet and of its gzip block, then the
		/// block.
		/// </summary>
		public Reply gzip(int type, string text)
		{
			// The packet inside is type, length and data, without the flag byte.
			byte[] inner = new Reply(0, 0, false).packet(type, text).bytes()[1..];
			MemoryStream block = new MemoryStream();
			using (GZipStream zip = new GZipStream(block, CompressionMode.Compress))
			{
				zip.Write(inner);
			}
			byte[] compressed = block.ToArray();
			m_out.Write((byte)1);
			m_out.Write(IPAddress.HostToNetworkOrder(inner.Length));
			m_out.Write(IPAddress.HostToNetworkOrder(compressed.Length));
			m_out.Write(compressed);
			return this;
		}

		public Reply end() { return packet(Protocol.ID_CHUNK_TYPE_EOT, new byte[0]); }
		public byte[] bytes() { return m_bytes.ToArray(); }
	}

	public class Req : Request
	{
		public sbyte m_type;
		public string m_text;
		public int m_fakePackets;

		public Req(string text, sbyte type = Protocol.REQUEST_LOCATION_SEARCH)
		{
			m_text = text;
			m_type = type;
		}

		public override sbyte getType() { return m_type; }
		public override sbyte getVersion() { return 3; }
		public override bool writeBytes(DataOutputStream dos) { dos.writeUTF(m_text); return true; }

		/// <summary>
		/// Packets of type 7 that count down to 1.
		/// </summary>
		public override bool writeFakeResponse(DataOutputStream dos)
		{
			dos.writeByte(7);
			dos.write(Utilities.GetBytes("fake " + m_fakePackets));
			return --m_fakePackets > 0;
		}
	}

	/// <summary>
	/// Records each callback as a line of text, for the test to take in turn.
	/// </summary>
	public class Listener : IResponseListener
	{
		public BlockingCollection<string> m_events = new BlockingCollection<string>();
		/// <summary>
		/// The generic listener's answer: true keeps packets from the request's own listener.
		/// </summary>
		public bool m_consume;
		/// <summary>
		/// The thread of the last callback.
		/// </summary>
		public string m_thread;

		public string next(int seconds = 10)
		{
			string line;
			Assert.True(m_events.TryTake(out line, seconds * 1000), "no callback came");
			return line;
		}

		public bool responseReceived(Request request, sbyte type, sbyte[] data)
		{
			add("packet " + type + " " + Encoding.UTF8.GetString((byte[])(Array)data));
			return m_consume;
		}

		public void errorReceived(Request request, sbyte code, string message) { add("error " + code + " " + message); }
		public void requestCancelled(Request request, bool resend) { add("cancelled " + resend); }
		public void endOfResponse(Request request) { add("end"); }

		private void add(string line)
		{
			m_thread = System.Threading.Thread.CurrentThread.Name;
			m_events.Add(line);
		}
	}

	/// <summary>
	/// NetworkManager is a singleton: every test shares the one started here, runs alone in the
	/// "net" collection, and stops it when all are done.
	/// </summary>
	public class NetFixture : IDisposable
	{
		public static Services s_services = new Services();
		public static NetworkManager s_manager = start();

		public static NetworkManager start()
		{
			return NetworkManager.initNetworkManager(null, s_services, "http://server.test", 1, 0, true, false, false);
		}

		public void Dispose()
		{
			NetworkManager.stopNetManager();
		}
	}

	[CollectionDefinition("net")]
	public class NetCollection : ICollectionFixture<NetFixture>
	{
	}

	/// <summary>
	/// Each test starts with the worker idle, no reply queued, and the shared state as a new
	/// manager has it.
	/// </summary>
	[Collection("net")]
	public abstract class NetTest
	{
		protected Services m_services = NetFixture.s_services;
		protected NetworkManager m_manager = NetFixture.s_manager;
		protected Listener m_listener = new Listener();

		protected NetTest()
		{
			idle();
			m_services.m_replies.Clear();
			m_services.m_opened = new BlockingCollection<Connection>();
			m_services.m_calls = new BlockingCollection<string>();
			m_services.m_state = Protocol.NETWORK_RADIO_OK;
			m_services.m_wifiConnected = m_services.m_usingWifi = false;
			m_services.m_cellData = null;
			m_services.m_gps = null;
			m_manager.m_genericResponseListener = null;
			m_manager.m_maxBlockingRetries = 2;
			NetworkManager.s_sessionID = -1;
			NetworkManager.s_sendAuthHeader = NetworkManager.s_isAuthNeeded = false;
			NetworkManager.s_authUser = NetworkManager.s_authPass = null;
			NetworkManager.m_support_direct_tcpip = true;
			NetworkManager.m_urlSuffix = "";
			NetworkRequest.m_serverURL = "http://server.test";
			NetworkRequest.m_collectCellData = false;
			NetworkRequest.m_cellDataCollectionInterval = -1;
			NetworkRequest.m_prevCellDataSentTime = -1;
			Params.USE_WIFI_WHEN_AVAILABLE = false;
		}

		/// <summary>
		/// Sends a request to the listener of this test.
		/// </summary>
		protected Req send(string text, sbyte type = Protocol.REQUEST_LOCATION_SEARCH)
		{
			Req request = new Req(text, type);
			m_manager.sendRequest(request, m_listener, NetworkManager.PR_USER_BLOCKING);
			return request;
		}

		/// <summary>
		/// Keeps the one worker busy with a request whose reply waits for more.
		/// </summary>
		protected Req m_busy;

		protected Connection busy()
		{
			Connection connection = m_services.reply(200, new Reply().bytes(), true);
			m_busy = send("busy");
			Assert.Same(connection, m_services.m_opened.Take());
			return connection;
		}

		/// <summary>
		/// Waits until no job runs.
		/// </summary>
		protected void idle()
		{
			Assert.True(System.Threading.SpinWait.SpinUntil(() => m_manager.getNumRunningThreads() == 0, 10000), "a job is still running");
		}
	}
}
