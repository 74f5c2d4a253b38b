using bambino.common.cell;
using bambino.common.gps;

namespace bambino.common.app
{
	/// <summary>
	/// The caller's platform services, handed in through NetworkManager.initNetworkManager.
	/// </summary>
	public interface IAppServices
	{
		/// <summary>
		/// The radio state: Protocol.NETWORK_RADIO_OK when a request may be sent, else the error
		/// code that the request is failed with.
		/// </summary>
		sbyte getNetworkState();

		/// <summary>
		/// Asks for credentials for a server or proxy that wants them. retry is true when the
		/// credentials of user were refused. The answer is given to listener.
		/// </summary>
		void getNetworkAuthData(IAuthDataListener listener, string user, bool retry);

		/// <summary>
		/// Logs in again after the server reported an expired session, and tells listener how it
		/// went.
		/// </summary>
		void reLogin(ILoginListener listener);

		bool isWiFiConnected();

		bool isUsingWiFi();

		void startUsingWiFi();

		void stopUsingWiFi();

		/// <summary>
		/// Opens a connection to url.
		/// </summary>
		IHttpConnection getHttpConnection(string url, int mode, bool timeouts);

		/// <summary>
		/// The current cell and Wi-Fi data, or null.
		/// </summary>
		CellData getCellData();

		/// <summary>
		/// The last GPS fix, or null.
		/// </summary>
		GPSPacket getGPSPacket();
	}
}
