// Stand-in for System.DirectoryServices.AccountManagement (Mono has no such assembly): only the
// members the project calls. A domain is an LDAP directory whose path the appSettings key
// "LDAP:<domain>" gives, e.g. LDAP://127.0.0.1:3389/ou=people,dc=exampledom,dc=test; users are
// found by uid and read from givenName, sn and mail.
using System.Configuration;

namespace System.DirectoryServices.AccountManagement
{
	public enum ContextType
	{
		Machine = 0,
		Domain = 1,
		ApplicationDirectory = 2
	}

	public enum IdentityType
	{
		SamAccountName = 0
	}

	public class PrincipalContext : IDisposable
	{
		internal readonly DirectoryEntry Root;

		public PrincipalContext(ContextType contextType, string name)
		{
			string path = ConfigurationManager.AppSettings["LDAP:" + name];
			if (string.IsNullOrEmpty(path))
				throw new ArgumentException("No LDAP path is configured for the domain '" + name + "' (appSettings key LDAP:" + name + ")", "name");
			Root = new DirectoryEntry(path, null, null, AuthenticationTypes.None);
		}

		public void Dispose()
		{
			Root.Dispose();
		}
	}

	public class UserPrincipal : IDisposable
	{
		public string GivenName { get; private set; }
		public string Surname { get; private set; }
		public string EmailAddress { get; private set; }

		/// <summary>
		/// The user whose uid is identityValue, or null when the directory has none.
		/// </summary>
		public static UserPrincipal FindByIdentity(PrincipalContext context, IdentityType identityType, string identityValue)
		{
			string filter = "(uid=" + Escape(identityValue) + ")";
			using (DirectorySearcher searcher = new DirectorySearcher(context.Root, filter, new[] { "givenName", "sn", "mail" }))
			{
				SearchResult result = searcher.FindOne();
				if (result == null)
					return null;
				return new UserPrincipal
				{
					GivenName = First(result, "givenName"),
					Surname = First(result, "sn"),
					EmailAddress = First(result, "mail")
				};
			}
		}

		public void Dispose()
		{
		}

		private static string First(SearchResult result, string attribute)
		{
			return result.Properties.Contains(attribute) && result.Properties[attribute].Count > 0
				? result.Properties[attribute][0].ToString() : null;
		}

		private static string Escape(string value)
		{
			return value.Replace("\\", "\\5c").Replace("*", "\\2a").Replace("(", "\\28").Replace(")", "\\29").Replace("\0", "\\00");
		}
	}
}
