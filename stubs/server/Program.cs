// Stand-in for the navigation server, which can't be had here. It reads each request as the
// library writes it and answers with the request's own body sent back as one packet, then the
// end packet. Usage: dotnet run --project stubs/server -- <port>
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace bambino.server
{
	public class Program
	{
		private static int s_nextSessionID = 1;

		public static void Main(string[] args)
		{
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
			listener.Start();
			Console.WriteLine("Stand-in server listening on http://127.0.0.1:" + args[0]);
			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				if (context.Request.HttpMethod != "POST")
				{
					context.Response.StatusCode = 405;
					context.Response.Close();
					continue;
				}
				MemoryStream body = new MemoryStream();
				context.Request.InputStream.CopyTo(body);
				answer(new BinaryReader(new MemoryStream(body.ToArray())), context.Response);
			}
		}

		/// <summary>
		/// Reads the request header, then the request body, and answers.
		/// </summary>
		private static void answer(BinaryReader request, HttpListenerResponse response)
		{
			sbyte version = request.ReadSByte();
			int sessionID = readInt(request);
			sbyte type = request.ReadSByte();
			int offset = readInt(request);
			bool receivedByServer = request.ReadBoolean();
			sbyte requestVersion = request.ReadSByte();
			bool flag = request.ReadBoolean();
			sbyte count = request.ReadSByte();
			List<string> elements = new List<string>();
			for (int i = 0; i < count; i++)
			{
				int key = readInt(request);
				elements.Add(key + "=" + Encoding.UTF8.GetString(request.ReadBytes((ushort)IPAddress.NetworkToHostOrder(request.ReadInt16()))));
			}
			byte[] requestBody = request.ReadBytes((int)(request.BaseStream.Length - request.BaseStream.Position));

			int answeredSessionID = sessionID == -1 ? s_nextSessionID++ : sessionID;
			MemoryStream bytes = new MemoryStream();
			BinaryWriter reply = new BinaryWriter(bytes);
			reply.Write((byte)0);
			reply.Write(IPAddress.HostToNetworkOrder(answeredSessionID));
			// The offset counts the packets the client has had already: the body packet is the first.
			bool sendBody = offset < 1;
			if (sendBody)
			{
				writePacket(reply, type, requestBody);
			}
			writePacket(reply, 1, new byte[0]);

			Console.WriteLine("request: version " + version + ", session " + sessionID + ", type " + type + ", offset " + offset
				+ ", received " + receivedByServer + ", request version " + requestVersion + ", flag " + flag
				+ ", elements [" + string.Join(", ", elements) + "], body " + requestBody.Length + " bytes"
				+ "; answered: session " + answeredSessionID + (sendBody ? ", packet " + type + " of " + requestBody.Length + " bytes" : "") + ", end");
			response.StatusCode = 200;
			response.ContentType = "application/octet-stream";
			response.OutputStream.Write(bytes.ToArray());
			response.Close();
		}

		private static int readInt(BinaryReader reader)
		{
			return IPAddress.NetworkToHostOrder(reader.ReadInt32());
		}

		private static void writePacket(BinaryWriter writer, sbyte type, byte[] data)
		{
			writer.Write((byte)0);
			writer.Write(type);
			writer.Write(IPAddress.HostToNetworkOrder(data.Length));
			writer.Write(data);
		}
	}
}
