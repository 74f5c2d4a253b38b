// Stand-in for java.io.ByteArrayInputStream from Java's class library, over a .NET MemoryStream.
using System.Runtime.InteropServices;

namespace java.io
{
	public class ByteArrayInputStream : System.IO.MemoryStream
	{
		public ByteArrayInputStream(sbyte[] buf) : base(MemoryMarshal.Cast<sbyte, byte>(buf).ToArray(), false)
		{
		}
	}
}
