using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipelines;
using System.Net;
using System.Text;
using bambino.common.app;
using bambino.common.cell;
using bambino.common.gps;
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

		public sbyte getNetworkState() { return m_state; }
		public void getNetworkAuthData(IAuthDataListener listener, string user, bool retry) { }
		public void reLogin(ILoginListener listener) { }
		public bool isWiFiConnected() { return false; }
		public bool isUsingWiFi() { return false; }
		public void startUsingWiFi() { }
		public void stopUsingWiFi() { }
		public CellData getCellData() { return null; }
		public GPSPacket getGPSPacket() { return null; }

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

		public void setRequestMethod(string method) { m_method = method; }
		public void setRequestHeader(string key, string value) { m_headers[key] = value; }
		public string getRequestProperty(string key) { string value; return m_headers.TryGetValue(key, out value) ? value : null; }
		public Stream openOutputStream() { return m_body; }
		public int getResponseCode() { return m_code; }
		public Stream openInputStream() { return m_pipe.Reader.AsStream(); }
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

		public Reply(int session = 5, int version = 0)
		{
			m_out = new BinaryWriter(m_bytes);
			m_out.Write((byte)version);
			m_out.Write(IPAddress.HostToNetworkOrder(session));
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
		public Reply end() { return packet(Protocol.ID_CHUNK_TYPE_EOT, new byte[0]); }
		public byte[] bytes() { return m_bytes.ToArray(); }
	}

	public class Req : Request
	{
		public sbyte m_type;
		public string m_text;

		public Req(string text, sbyte type = Protocol.REQUEST_LOCATION_SEARCH)
		{
			m_text = text;
			m_type = type;
		}

		public override sbyte getType() { return m_type; }
		public override sbyte getVersion() { return 3; }
		public override bool writeBytes(DataOutputStream dos) { dos.writeUTF(m_text); return true; }
		public override bool writeFakeResponse(DataOutputStream dos) { return false; }
	}

	/// <summary>
	/// Records each callback as a line of text, for the test to take in turn.
	/// </summary>
	public class Listener : IResponseListener
	{
		public BlockingCollection<string> m_events = new BlockingCollection<string>();

		public string next(int seconds = 10)
		{
			string line;
			Assert.True(m_events.TryTake(out line, seconds * 1000), "no callback came");
			return line;
		}

		public bool responseReceived(Request request, sbyte type, sbyte[] data)
		{
			m_events.Add("packet " + type + " " + Encoding.UTF8.GetString((byte[])(Array)data));
			return false;
		}

		public void errorReceived(Request request, sbyte code, string message) { m_events.Add("error " + code + " " + message); }
		public void requestCancelled(Request request, bool resend) { m_events.Add("cancelled " + resend); }
		public void endOfResponse(Request request) { m_events.Add("end"); }
	}

	/// <summary>
	/// NetworkManager is a singleton: every test shares the one started here, runs alone in the
	/// "net" collection, and stops it when all are done.
	/// </summary>
	public class NetFixture : IDisposable
	{
		public static Services s_services = new Services();
		public static NetworkManager s_manager = NetworkManager.initNetworkManager(null, s_services, "http://server.test", 1, 0, true, false, false);

		public void Dispose()
		{
			NetworkManager.stopNetManager();
		}
	}

	[CollectionDefinition("net")]
	public class NetCollection : ICollectionFixture<NetFixture>
	{
	}
}
