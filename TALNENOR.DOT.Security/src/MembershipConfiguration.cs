/*
 * Holds the "TALNENOR/MembershipProvider" configuration section, whose UsersToBlock collection is
 * parsed into MembershipConfigurationUser elements keyed by name.
 */
#region usings
using System.Configuration;
using System.Configuration.Provider;
using System.Web;
using System.Web.Security;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;

#endregion

namespace TALNENOR.DOT.Security
{
    /// <summary>
    /// Configuration section read from "TALNENOR/MembershipProvider"; it holds the optional list of
    /// accounts to block.
    /// </summary>
    public class MembershipConfiguration : ConfigurationSection
    {
        /// <summary>
        /// The "as" cast returns null when the section is absent or registered with another type,
        /// so callers must check for null.
        /// </summary>
        public static MembershipConfiguration GetConfig()
        {
            return ConfigurationManager.GetSection("TALNENOR/MembershipProvider") as MembershipConfiguration;
        }

        [ConfigurationProperty("UsersToBlock", IsRequired = false)]
        public MembershipConfigurationUserCollection UsersToBlock
        {
            get
            {
                // The "as" cast below likewise yields null if the stored value is not a
                // MembershipConfigurationUserCollection.
                if (this["UsersToBlock"] == null)
                    return null;
                return this["UsersToBlock"] as MembershipConfigurationUserCollection;
            }
        }
    }
}
