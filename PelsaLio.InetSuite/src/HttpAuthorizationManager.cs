using System;
using System.Collections;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Manages the HttpAuthorization objects
	/// </summary>
	public sealed class HttpAuthorizationManager
	{
		static HttpAuthorizationManager()
		{
			lock (typeof(HttpAuthorizationManager))
			{
				// The list must exist before RegisterAuthorizations runs, because
				// RegisterAuthorization adds through the RegisteredAuthorizations property.
				list = new ArrayList();
				RegisterAuthorizations();
			}
		}
		private HttpAuthorizationManager()
		{
		}

		/// <summary>
		/// Order matters: Authenticate scans from last to first, so NTLM is tried before Digest,
		/// and Digest before Basic.
		/// </summary>
		private static void RegisterAuthorizations()
		{
			RegisterAuthorization(new HttpBasicAuthorization());
			RegisterAuthorization(new HttpDigestAuthorization());
			RegisterAuthorization(new HttpNtlmAuthorization());
		}

		private static ArrayList list;

		/// <summary>
		/// Looks for authorization suites from the last registered to the first one.
		/// If no suitable suite has been found returns null.
		/// </summary>
		/// <param name="uri">Uri of a resource that is going to be accessed</param>
		/// <param name="method">Verb of HTTP request</param>
		/// <param name="userName">User name</param>
		/// <param name="password">Password</param>
		/// <param name="authChallenge">Challenge received from an Internet resource</param>
		/// <param name="context">Additional authentication context</param>
		/// <returns>HttpAuthorization object that can compute an authorization header basing on arguments passed</returns>
		public static HttpAuthorization Authenticate(Uri uri, string method, string userName, string password, ICollection authChallenge, object context)
		{
			// Every suite tried has its Authenticate called, even when it yields an empty
			// AuthValue. The returned object is the registered instance itself. With no match, the
			// result is null.
			for (int index = RegisteredAuthorizations.Count - 1; index >= 0; index--)
			{
				HttpAuthorization auth = (HttpAuthorization) RegisteredAuthorizations[index];
				auth.Authenticate(uri, method, userName, password, authChallenge, context);
				if (!StringUtils.IsEmpty(auth.AuthValue))
				{
					return auth;
				}
			}
			return null;
		}

		/// <summary>
		/// Registers an HttpAuthorization object
		/// </summary>
		/// <param name="authorization">Object that will compute authorization header for an HTTP request</param>
		public static void RegisterAuthorization(HttpAuthorization authorization)
		{
			// No duplicate check, so a suite registered twice is tried twice. Later registrations
			// take precedence.
			RegisteredAuthorizations.Add(authorization);
		}

		/// <summary>
		/// Returns list of registered authorization suites
		/// </summary>
		public static ArrayList RegisteredAuthorizations
		{
			// This returns the live list; callers who reorder or remove entries change what
			// Authenticate picks.
			get {return list;}
		}
	}
}
