namespace bambino.common.util
{
	public class Utilities
	{
		/// <summary>
		/// The UTF-8 bytes of s.
		/// </summary>
		public static sbyte[] GetBytes(string s)
		{
			// Bytes of 128 and up come out negative, since sbyte holds only -128 to 127.
			return System.Runtime.InteropServices.MemoryMarshal.Cast<byte, sbyte>(System.Text.Encoding.UTF8.GetBytes(s)).ToArray();
		}

		public static string Int2String(int value)
		{
			return value.ToString(System.Globalization.CultureInfo.InvariantCulture);
		}
	}
}
