/*
 * Holds one configuration entry whose only attribute, the required "name", also serves as its key
 * in MembershipConfigurationUserCollection.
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
    public class MembershipConfigurationUser : ConfigurationElement
    {
        [ConfigurationProperty("name", IsRequired = true)]
        public string Name
        {
            // The "as" cast gives null instead of throwing if the stored value is not a string.
            get { return this["name"] as string; }
        }
    }
}
