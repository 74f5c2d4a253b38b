// Stand-in for java.io.ByteArrayOutputStream from Java's class library, with the members this
// library calls, over a .NET MemoryStream.
using System.Runtime.InteropServices;

namespace java.io
{
	public class ByteArrayOutputStream : System.IO.MemoryStream
	{
		public ByteArrayOutputStream()
		{
		}

		public ByteArrayOutputStream(int size) : base(size)
		{
		}

		public virtual sbyte[] toByteArray()
		{
			return MemoryMarshal.Cast<byte, sbyte>(new System.ReadOnlySpan<byte>(GetBuffer(), 0, (int)Length)).ToArray();
		}

		public virtual void reset()
		{
			SetLength(0);
		}
	}
}
