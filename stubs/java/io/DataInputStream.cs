// Stand-in for java.io.DataInputStream from Java's class library, with the members this library
// calls: it reads Java's big-endian binary forms from a .NET stream. Reading past the end throws
// System.IO.EndOfStreamException.
using System.IO;
using System.Runtime.InteropServices;

namespace java.io
{
	public class DataInputStream
	{
		private Stream m_in;

		public DataInputStream(Stream input)
		{
			m_in = input;
		}

		/// <summary>
		/// Reads up to len bytes into b at off; the count read, or -1 at the end of the stream.
		/// </summary>
		public virtual int read(sbyte[] b, int off, int len)
		{
			if (len == 0)
			{
				return 0;
			}
			int n = m_in.Read(MemoryMarshal.Cast<sbyte, byte>(new System.Span<sbyte>(b, off, len)));
			return n == 0 ? -1 : n;
		}

		public virtual sbyte readByte()
		{
			int b = m_in.ReadByte();
			if (b < 0)
			{
				throw new EndOfStreamException();
			}
			return (sbyte)b;
		}

		public virtual int readInt()
		{
			byte[] b = readFully(4);
			return b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3];
		}

		/// <summary>
		/// Two bytes of length, then that many bytes of UTF-8 text.
		/// </summary>
		public virtual string readUTF()
		{
			byte[] length = readFully(2);
			return System.Text.Encoding.UTF8.GetString(readFully(length[0] << 8 | length[1]));
		}

		public virtual void close()
		{
			m_in.Dispose();
		}

		private byte[] readFully(int count)
		{
			byte[] result = new byte[count];
			m_in.ReadExactly(result, 0, count);
			return result;
		}
	}
}
