namespace bambino.common.app
{
	/// <summary>
	/// Takes the answer to IAppServices.getNetworkAuthData.
	/// </summary>
	public interface IAuthDataListener
	{
		void onAuthData(string user, string password);

		void onCancel();
	}
}
