namespace bambino.common.app
{
	/// <summary>
	/// Gets the server's answer to a request, on a network thread or, when callbacks are
	/// serialized, on the Display's thread.
	/// </summary>
	public interface IResponseListener
	{
		/// <summary>
		/// One response packet. For the generic listener, true means the packet was handled and
		/// the request's own listener does not get it.
		/// </summary>
		bool responseReceived(Request request, sbyte type, sbyte[] data);

		void errorReceived(Request request, sbyte code, string message);

		/// <summary>
		/// resend is true when the request is sent again by itself.
		/// </summary>
		void requestCancelled(Request request, bool resend);

		void endOfResponse(Request request);
	}
}
