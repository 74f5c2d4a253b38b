// Stand-in for java.io.DataOutputStream from Java's class library, with the members this library
// calls: it writes Java's big-endian binary forms to a .NET stream.
using System.IO;
using System.Runtime.InteropServices;

namespace java.io
{
	public class DataOutputStream
	{
		private Stream m_out;

		public DataOutputStream(Stream output)
		{
			m_out = output;
		}

		public virtual void writeByte(int v)
		{
			m_out.WriteByte((byte)v);
		}

		public virtual void writeBoolean(bool v)
		{
			writeByte(v ? 1 : 0);
		}

		public virtual void writeInt(int v)
		{
			writeByte(v >> 24);
			writeByte(v >> 16);
			writeByte(v >> 8);
			writeByte(v);
		}

		/// <summary>
		/// Two bytes of length, then the text's UTF-8 bytes.
		/// </summary>
		public virtual void writeUTF(string s)
		{
			byte[] bytes = System.Text.Encoding.UTF8.GetBytes(s);
			writeByte(bytes.Length >> 8);
			writeByte(bytes.Length);
			m_out.Write(bytes, 0, bytes.Length);
		}

		public virtual void write(sbyte[] b)
		{
			m_out.Write(MemoryMarshal.Cast<sbyte, byte>(b));
		}

		public virtual void flush()
		{
			m_out.Flush();
		}

		public virtual void close()
		{
			m_out.Dispose();
		}
	}
}
