using bambino.network;
using Xunit;

namespace BackEnd.Tests
{
	[Collection("net")]
	public class SendTests
	{
		private Services m_services = NetFixture.s_services;
		private NetworkManager m_manager = NetFixture.s_manager;

		[Fact]
		public void aSentRequestGetsItsPacketsThenItsEnd()
		{
			Connection connection = m_services.reply(200, new Reply().packet(2, "first").packet(3, "second").end().bytes());
			Listener listener = new Listener();

			m_manager.sendRequest(new Req("hello"), listener, NetworkManager.PR_USER_BLOCKING);

			Assert.Equal("packet 2 first", listener.next());
			Assert.Equal("packet 3 second", listener.next());
			Assert.Equal("end", listener.next());
			Assert.Equal("hello", connection.sent().m_text);
		}
	}
}
