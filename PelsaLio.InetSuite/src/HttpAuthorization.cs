using System;
using System.Collections;
using System.Globalization;

namespace PelsaLio.InetSuite
{
	#region HttpAuthorization

	/// <summary>
	/// Provides an abstract class for HTTP authorization mechanism.
	/// </summary>
	public abstract class HttpAuthorization
	{
		static ArrayList list;

		private static void RegisterAuthorizations()
		{
			// Registration order sets priority, and the last one added is tried first.
			RegisterAuthorization(new HttpBasicAuthorization());
			RegisterAuthorization(new HttpDigestAuthorization());
			RegisterAuthorization(new HttpNtlmAuthorization());
		}

		static HttpAuthorization()
		{
			lock (typeof(HttpAuthorization))
			{
				list = new ArrayList();
				// The list must exist before this call, because each registration adds to it.
				RegisterAuthorizations();
			}
		}

		/// <summary>
		/// Returns the supported authorization mechanism.
		/// </summary>
		/// <param name="authChallenge">the authorization challenge to process.</param>
		/// <param name="method">the authorization method (like Negotiate or NTLM)</param>
		/// <returns>supported authorization challenge if exists; otherwise returns an empty string.</returns>
		protected string GetSupportedAuthMethod(ICollection authChallenge, string method)
		{
			string value = method.ToLower(CultureInfo.InvariantCulture);

			foreach (string s in authChallenge)
			{
				// This is a case-insensitive substring match. The whole challenge string is
				// returned, taken from the first match in collection order.
				if (s.ToLower(CultureInfo.InvariantCulture).IndexOf(value) > - 1)
				{
					return s;
				}
			}
			// An empty string means the server offered no challenge for this scheme.
			return string.Empty;
		}

		/// <summary>
		/// Returns the indication whether the client should start a new connection.
		/// </summary>
		public bool StartNewConnection { get; private set; }

		/// <summary>
		/// Sets the indication whether the client should start a new connection.
		/// </summary>
		/// <param name="value"></param>
		protected void SetStartNewConnection(bool value)
		{
			StartNewConnection = value;
		}

		/// <summary>
		/// Returns the authorization value.
		/// </summary>
		public string AuthValue { get; private set; }

		/// <summary>
		/// Sets the authorization value.
		/// </summary>
		/// <param name="value">the authorization value to set.</param>
		protected void SetAuthValue(string value)
		{
			AuthValue = value;
		}

		/// <summary>
		/// Does the actual authorization. This method must be overridden to support a particular authorization scheme.
		/// </summary>
		/// <param name="uri">An <see cref="Uri" /> object to which the client is trying to connect</param>
		/// <param name="method">A string, containing HTTP method being used.</param>
		/// <param name="userName">A string, containing HTTP user name.</param>
		/// <param name="password">A string, containing HTTP password.</param>
		/// <param name="authChallenge">Contains supported authorization challenges.</param>
		/// <param name="context">the object which represents the context for which to authorize a request.</param>
		protected abstract void DoAuthorize(Uri uri, string method, string userName, string password, ICollection authChallenge, object context);

		/// <summary>
		/// Tries to authorize a request.
		/// </summary>
		/// <param name="uri">An <see cref="Uri" /> object to which the client is trying to connect</param>
		/// <param name="method">A string, containing HTTP method being used.</param>
		/// <param name="userName">A string, containing HTTP user name.</param>
		/// <param name="password">A string, containing HTTP password.</param>
		/// <param name="authChallenge">Contains supported authorization challenges.</param>
		/// <param name="context">the object which represents the context for which to authorize a request.</param>
		/// <param name="startNewConnection">This value is returned as the startNewConnection parameter.</param>
		/// <param name="authValue">This value is returned as the authValue parameter.</param>
		/// <returns>True if the request is authorized; otherwise returns false.</returns>
		public static bool Authorize(Uri uri, string method, string userName, string password,
			ICollection authChallenge, object context, out bool startNewConnection, out string authValue)
		{
			lock (typeof(HttpAuthorization))
			{
				// Walks from the last registered scheme to the first, so later registrations win.
				// With the built-in order this tries NTLM, then digest, then basic, and the first
				// one that yields a value is used.
				for (int i = RegisteredAuthorizations.Count - 1; i >= 0; i--)
				{
					HttpAuthorization auth = (HttpAuthorization)RegisteredAuthorizations[i];
					// The result is stored on the shared instance, and the lock keeps another
					// caller from overwriting it before it is read. An override should set
					// AuthValue on every call, because an old value stays on the instance
					// otherwise.
					auth.DoAuthorize(uri, method, userName, password, authChallenge, context);

					if (!StringUtils.IsEmpty(auth.AuthValue))
					{
						startNewConnection = auth.StartNewConnection;
						authValue = auth.AuthValue;
						return true;
					}
				}

				// When no scheme produced a value, the out parameters still get defined defaults.
				startNewConnection = false;
				authValue = string.Empty;
				return false;
			}
		}

		/// <summary>
		/// Registers an authorization mechanism.
		/// </summary>
		/// <param name="authorization">the authorization to register.</param>
		public static void RegisterAuthorization(HttpAuthorization authorization)
		{
			lock (typeof(HttpAuthorization))
			{
				RegisteredAuthorizations.Add(authorization);
			}
		}

		/// <summary>
		/// Returns list of registered authorizations.
		/// </summary>
		public static ArrayList RegisteredAuthorizations
		{
			get
			{
				lock (typeof(HttpAuthorization))
				{
					return list;
				}
			}
		}
	}

	#endregion
}
