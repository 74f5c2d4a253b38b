// The caller's part: platform services, a request and a listener, and the manager started and
// stopped. Usage: dotnet run --project example -- <server URL> <text> [<text> ...]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using bambino.common.app;
using bambino.common.cell;
using bambino.common.gps;
using bambino.network;
using java.io;

namespace bambino.example
{
	public class Program
	{
		public static void Main(string[] args)
		{
			NetworkManager manager = NetworkManager.initNetworkManager(null, new AppServices(), args[0], 1, 0, false, false, false);
			List<PrintingListener> listeners = new List<PrintingListener>();
			for (int i = 1; i < args.Length; i++)
			{
				PrintingListener listener = new PrintingListener();
				listeners.Add(listener);
				manager.sendRequest(new TextRequest(args[i]), listener, NetworkManager.PR_USER_BLOCKING);
			}
			foreach (PrintingListener listener in listeners)
			{
				listener.m_done.Wait();
			}
			NetworkManager.stopNetManager();
		}
	}

	/// <summary>
	/// The plainest platform: the radio is on, no Wi-Fi, no cell data or GPS, and no credentials
	/// or login of its own.
	/// </summary>
	public class AppServices : IAppServices
	{
		public sbyte getNetworkState() { return Protocol.NETWORK_RADIO_OK; }
		public void getNetworkAuthData(IAuthDataListener listener, string user, bool retry) { listener.onCancel(); }
		public void reLogin(ILoginListener listener) { listener.loginFaild(null, Protocol.ERR_LOGIN_GENERAL, "No login"); }
		public bool isWiFiConnected() { return false; }
		public bool isUsingWiFi() { return false; }
		public void startUsingWiFi() { }
		public void stopUsingWiFi() { }
		public IHttpConnection getHttpConnection(string url, int mode, bool timeouts) { return new HttpConnection(url); }
		public CellData getCellData() { return null; }
		public GPSPacket getGPSPacket() { return null; }
	}

	/// <summary>
	/// An HTTP connection over System.Net.Http. getResponseCode sends the request; the response
	/// is read as it streams in, and close() ends a read that waits for it.
	/// </summary>
	public class HttpConnection : IHttpConnection
	{
		private static HttpClient s_client = new HttpClient();
		private string m_url;
		private string m_method = "GET";
		private Dictionary<string, string> m_headers = new Dictionary<string, string>();
		private MemoryStream m_body = new MemoryStream();
		private HttpResponseMessage m_response;

		public HttpConnection(string url) { m_url = url; }

		public void setRequestMethod(string method) { m_method = method; }
		public void setRequestHeader(string key, string value) { m_headers[key] = value; }
		public string getRequestProperty(string key) { string value; return m_headers.TryGetValue(key, out value) ? value : null; }
		public Stream openOutputStream() { return m_body; }

		public int getResponseCode()
		{
			HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(m_method), m_url);
			message.Content = new ByteArrayContent(m_body.ToArray());
			foreach (KeyValuePair<string, string> header in m_headers)
			{
				if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value))
				{
					message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
				}
			}
			try
			{
				m_response = s_client.Send(message, HttpCompletionOption.ResponseHeadersRead);
			}
			catch (HttpRequestException e)
			{
				// A failed connection is an I/O error, which the library retries.
				throw new IOException(e.Message, e);
			}
			return (int)m_response.StatusCode;
		}

		public Stream openInputStream() { return m_response.Content.ReadAsStream(); }

		public void close()
		{
			if (m_response != null)
			{
				m_response.Dispose();
			}
		}
	}

	/// <summary>
	/// Sends a text.
	/// </summary>
	public class TextRequest : Request
	{
		private string m_text;

		public TextRequest(string text) { m_text = text; }

		public override sbyte getType() { return Protocol.REQUEST_KEY_VALUE; }
		public override sbyte getVersion() { return 1; }
		public override bool writeBytes(DataOutputStream dos) { dos.writeUTF(m_text); return true; }
		public override bool writeFakeResponse(DataOutputStream dos) { return false; }
	}

	/// <summary>
	/// Prints each callback; a packet's data is read as a text.
	/// </summary>
	public class PrintingListener : IResponseListener
	{
		public ManualResetEventSlim m_done = new ManualResetEventSlim();

		public bool responseReceived(Request request, sbyte type, sbyte[] data)
		{
			Console.WriteLine("packet " + type + ": " + new DataInputStream(new ByteArrayInputStream(data)).readUTF());
			return false;
		}

		public void errorReceived(Request request, sbyte code, string message)
		{
			Console.WriteLine("error " + code + ": " + message);
			m_done.Set();
		}

		public void requestCancelled(Request request, bool resend)
		{
			Console.WriteLine("cancelled, resend " + resend);
			if (!resend)
			{
				m_done.Set();
			}
		}

		public void endOfResponse(Request request)
		{
			Console.WriteLine("end of response");
			m_done.Set();
		}
	}
}
