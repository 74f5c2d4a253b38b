// Stand-in for java.util.zip.GZIPInputStream from Java's class library: it inflates a gzip stream
// with .NET's GZipStream.
using System.IO;
using System.IO.Compression;

namespace java.util.zip
{
	public class GZIPInputStream : GZipStream
	{
		public GZIPInputStream(Stream input) : base(input, CompressionMode.Decompress)
		{
		}
	}
}
