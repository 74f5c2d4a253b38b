namespace bambino.common.util
{
	public class Utilities
	{
		/// <summary>
		/// The UTF-8 bytes of s.
		/// </summary>
		public static sbyte[] GetBytes(string s)
		{
			byte[] bytes = System.Text.Encoding.UTF8.GetBytes(s);
			sbyte[] result = new sbyte[bytes.Length];
			System.Buffer.BlockCopy(bytes, 0, result, 0, bytes.Length);
			return result;
		}

		public static string Int2String(int value)
		{
			return value.ToString(System.Globalization.CultureInfo.InvariantCulture);
		}
	}
}
