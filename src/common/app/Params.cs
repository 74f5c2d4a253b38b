namespace bambino.common.app
{
	/// <summary>
	/// Settings the caller may change.
	/// </summary>
	public class Params
	{
		/// <summary>
		/// Requests go over Wi-Fi when it is connected.
		/// </summary>
		public static bool USE_WIFI_WHEN_AVAILABLE = false;
	}
}
