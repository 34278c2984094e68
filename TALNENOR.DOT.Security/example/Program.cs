// Stands in for the ASP.NET site that hosts the membership and role providers (Debian's xsp4 does
// not start under this Mono): System.Web's Membership and Roles load the providers from this
// program's App.config, as a site loads them from its web.config.
using System;
using System.Web.Security;

namespace TALNENOR.DOT.Security.Example
{
	public static class Program
	{
		/// <summary>
		/// Validates the user given on the command line and prints the user and their roles.
		/// </summary>
		public static int Main(string[] args)
		{
			if (args.Length != 2)
			{
				Console.Error.WriteLine("Usage: mono TALNENOR.DOT.Security.Example.exe <user> <password>");
				return 2;
			}
			if (!Membership.ValidateUser(args[0], args[1]))
			{
				Console.WriteLine("{0} is not valid for {1}", args[0], Membership.Provider.Name);
				return 1;
			}
			MembershipUser user = Membership.GetUser(args[0], true);
			Console.WriteLine("{0} <{1}> (id {2}), created {3}, last login {4}",
				user.UserName, user.Email, user.ProviderUserKey, user.CreationDate, user.LastLoginDate);
			Console.WriteLine("Roles ({0}): {1}", Roles.Provider.Name, string.Join(", ", Roles.GetRolesForUser(args[0])));
			return 0;
		}
	}
}
