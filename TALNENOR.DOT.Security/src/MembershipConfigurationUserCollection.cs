/*
 * Holds the collection of MembershipConfigurationUser elements read from the configuration file,
 * building a new element for each entry and keying each one by its Name.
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
    public class MembershipConfigurationUserCollection : ConfigurationElementCollection
    {
        public MembershipConfigurationUser this[int index]
        {
            get
            {
                return BaseGet(index) as MembershipConfigurationUser;
            }

            // Removes any element at the index first, then inserts value there, so setting an
            // occupied index replaces it instead of shifting it.
            set
            {
                if (BaseGet(index) != null)
                {
                    BaseRemoveAt(index);
                }

                BaseAdd(index, value);
            }
        }

        protected override ConfigurationElement CreateNewElement()
        {
            // Used by the configuration system to create an empty element for each child entry it
            // reads.
            return new MembershipConfigurationUser();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            // The name is the element key, so the configuration system treats entries with equal
            // names as the same entry.
            return ((MembershipConfigurationUser)element).Name;
        }
    }
}
