/*
 * Test credential and session handling against the in-memory server: a 401 leads to a credentials
 * request and a resend with a Basic Authorization header, and an expired session holds login-bound
 * requests until reLogin answers.
 */
using System;
using System.Text;
using bambino.network;
using Xunit;

namespace BackEnd.Tests
{
	public class AuthTests : NetTest
	{
		private static string basic(string userAndPassword)
		{
			return "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(userAndPassword));
		}

		[Fact]
		public void aRequestTheServerRefusesIsSentAgainWithTheCredentialsGiven()
		{
			Connection refused = m_services.reply(401, new byte[0]);
			Connection accepted = m_services.reply(200, new Reply().packet(2, "in").end().bytes());

			send("hello");

			// The first refusal asks for credentials with no user and retry false.
			Assert.Equal("auth null False", m_services.call());
			m_services.m_authListener.onAuthData("user", "secret");
			Assert.Equal("packet 2 in", m_listener.next());
			Assert.Equal("end", m_listener.next());
			// Only the resend carries the header.
			Assert.Null(refused.getRequestProperty("Authorization"));
			Assert.Equal(basic("user:secret"), accepted.getRequestProperty("Authorization"));

			// Credentials refused again are asked for again; a cancel lets the queue go on.
			m_services.reply(401, new byte[0]);
			m_services.reply(200, new Reply().end().bytes());
			send("hello");
			// This time the refused user is named and retry is true.
			Assert.Equal("auth user True", m_services.call());
			m_services.m_authListener.onCancel();
			Assert.Equal("end", m_listener.next());
		}

		/// <summary>
		/// Pairs of 4, 5 and 6 bytes leave 1, 2 and 0 bytes past a multiple of three, so their
		/// Base64 ends in ==, = and nothing.
		/// </summary>
		[Theory]
		[InlineData("ab:c")]
		[InlineData("ab:cd")]
		[InlineData("ab:cde")]
		public void theAuthorizationHeaderIsPaddedBase64(string userAndPassword)
		{
			// With the static credentials set, the first attempt already carries the header;
			// NetTest's constructor clears them for the next test.
			NetworkManager.s_sendAuthHeader = NetworkManager.s_isAuthNeeded = true;
			NetworkManager.s_authUser = userAndPassword.Split(':')[0];
			NetworkManager.s_authPass = userAndPassword.Split(':')[1];
			Connection connection = m_services.reply(200, new Reply().end().bytes());

			send("hello");

			Assert.Equal("end", m_listener.next());
			Assert.Equal(basic(userAndPassword), connection.getRequestProperty("Authorization"));
		}

		[Fact]
		public void anExpiredSessionHoldsLoginRequestsUntilTheLoginEnds()
		{
			Req request = new Req("hello") { m_isLoginRequired = true };
			m_services.reply(200, new Reply().error(Protocol.ERR_GENERAL_SESSION_EXPIRED, "expired").bytes());

			m_manager.sendRequest(request, m_listener, NetworkManager.PR_USER_BLOCKING);

			// The expired session cancels the request with resend true and asks for one reLogin.
			Assert.Equal("cancelled True", m_listener.next());
			Assert.Equal("reLogin", m_services.call());
			// Once the worker is idle, the held request is the queue's only entry.
			idle();
			Assert.Single(m_manager.m_queue);
			// The reply is queued before loginOK, since the held request goes out again on it and
			// a connection with no reply queued throws.
			m_services.reply(200, new Reply().packet(2, "again").end().bytes());
			m_services.m_loginListener.loginOK();
			Assert.Equal("packet 2 again", m_listener.next());
			Assert.Equal("end", m_listener.next());
			// No further service call came.
			Assert.Empty(m_services.m_calls);

			// A failed login is reported on the request.
			m_services.reply(200, new Reply().error(Protocol.ERR_GENERAL_SESSION_EXPIRED, "expired").bytes());
			m_manager.sendRequest(request, m_listener, NetworkManager.PR_USER_BLOCKING);
			Assert.Equal("cancelled True", m_listener.next());
			Assert.Equal("reLogin", m_services.call());
			idle();
			m_services.m_loginListener.loginFaild(request, Protocol.ERR_LOGIN_GENERAL, "no login");
			Assert.Equal("error -40 no login", m_listener.next());

			// The failed login lets the cancelled request go, as cancelled, and the next expired
			// session starts a new login.
			Assert.Equal("cancelled False", m_listener.next());
			m_services.reply(200, new Reply().error(Protocol.ERR_GENERAL_SESSION_EXPIRED, "expired").bytes());
			m_manager.sendRequest(request, m_listener, NetworkManager.PR_USER_BLOCKING);
			Assert.Equal("cancelled True", m_listener.next());
			Assert.Equal("reLogin", m_services.call());
			m_services.reply(200, new Reply().end().bytes());
			m_services.m_loginListener.loginOK();
			Assert.Equal("end", m_listener.next());
		}
	}
}
