using System.IO;

namespace bambino.common.app
{
	/// <summary>
	/// An HTTP connection handed out by IAppServices.getHttpConnection. The request headers and
	/// body are set first; getResponseCode sends the request.
	/// close() must end a read that is blocked on the input stream: cancelling a request and its
	/// timeout rely on it.
	/// </summary>
	public interface IHttpConnection
	{
		void setRequestMethod(string method);

		void setRequestHeader(string key, string value);

		/// <summary>
		/// The value set with setRequestHeader for key, else null.
		/// </summary>
		string getRequestProperty(string key);

		Stream openOutputStream();

		int getResponseCode();

		Stream openInputStream();

		void close();
	}
}
