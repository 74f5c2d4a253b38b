using java.io;

namespace bambino.common.app
{
	/// <summary>
	/// A request to the server. The caller subclasses it and hands it to
	/// NetworkManager.sendRequest.
	/// </summary>
	public abstract class Request
	{
		/// <summary>
		/// Such a request is held back while the session is renewed.
		/// </summary>
		public bool m_isLoginRequired;
		/// <summary>
		/// The server URL for this request; null sends it to the manager's URL.
		/// </summary>
		public string m_URL;
		/// <summary>
		/// A fake request is answered by writeFakeResponse and never sent.
		/// </summary>
		public bool m_fake;
		/// <summary>
		/// With serialized callbacks, this request's listener is called on the Display's thread.
		/// </summary>
		public bool m_runNetworkRequestFromEDT;

		public abstract sbyte getType();

		public abstract sbyte getVersion();

		/// <summary>
		/// Writes the request body. False when its data is gone and the request is not sent.
		/// </summary>
		public abstract bool writeBytes(DataOutputStream dos);

		/// <summary>
		/// Writes one fake response packet: its type byte, then its data. True while more follow.
		/// </summary>
		public abstract bool writeFakeResponse(DataOutputStream dos);
	}
}
