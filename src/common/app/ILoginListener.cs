namespace bambino.common.app
{
	/// <summary>
	/// Takes the outcome of IAppServices.reLogin.
	/// </summary>
	public interface ILoginListener
	{
		void loginOK();

		void loginFaild(Request request, sbyte code, string message);
	}
}
