/*
 * Implements an ASP.NET role provider in which any user, named or not, holds exactly one role.
 * Initialize must run first. It reads the role name, defaulting to "Member", requires the named
 * connection string to exist and be non-empty, and sets the application name. The query methods
 * then answer from that single role name alone and never look at the user name. The four methods
 * that would change roles all throw NotSupportedException. Method entry, and most exits, are
 * traced through a TraceSwitch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration.Provider;
using System.Configuration;
using System.Web.Security;
using System.DirectoryServices;
using System.Diagnostics;
using System.Web.Hosting;
using System.Web.Configuration;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace TALNENOR.DOT.Security
{
    public sealed class WISEMemberRoleProvider : RoleProvider
    {
        /// <summary>
        /// Trace output appears only when this switch is set to Verbose in the application's
        /// system.diagnostics switches. Debug.WriteLineIf calls are compiled in only for builds
        /// that define DEBUG.
        /// </summary>
        private TraceSwitch TheSwitch = new TraceSwitch("TALNENOR.DOT.Security.Switch", "");
        private ArrayList _UsersToIgnore = new ArrayList();
        private string[] _DefaultGroupsToIgnore = new string[] { "NA" };
        /// <summary>
        /// The one role every user holds, set by Initialize from the "SingleRoleName" setting.
        /// </summary>
        private string _SingleRoleName;
        private string _ApplicationName;
        private string _ConnectionStringName;
        private string _DomainDN;
        private bool _IsAdditiveGroupMode;
        private bool _EnableCache;
        private int _CacheTimeoutInMinutes;
        /// <summary>
        /// A one-element array holding _SingleRoleName, built once in Initialize and handed out as
        /// is by GetAllRoles.
        /// </summary>
        private string[] _AllRoles;

        public override string ApplicationName { 
            get { 
                return _ApplicationName; 
            }
            set { 
                _ApplicationName = value; 
            }
        }

        // **************************************
        // Initialize
        // **************************************
        public override void Initialize(string name, NameValueCollection config)
        {
            // This overload takes the message first and the category second, so "-->" is written
            // under the method name as its category, and "<--" marks the exit.
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", "WiseRoleProvider:Initialize()");
            // Sanity check
            if (config == null)
            {
                throw new ArgumentNullException("config");
            }

            // Initialize the abstract base class.
            if (String.IsNullOrEmpty(name))
            {
                // A provider registered without a name is given one here, because base.Initialize
                // rejects a null or empty name.
                name = "RoleProvider";
            }

            if (String.IsNullOrEmpty(config["description"]))
            {
                // NameValueCollection.Add appends to an existing key rather than replacing it, so
                // the empty entry is removed first. Otherwise reading "description" would return
                // the empty value joined by a comma to the default text.
                config.Remove("description");
                config.Add("description", "TALNENOR WISE Role Provider");
            }

            // Call the base class's Initialize method
            base.Initialize(name, config);

            // Get the name of the connection string for the database that
            // contains the users and roles.
            _ConnectionStringName = config["connectionStringName"];

            // Test to see whether the _ConnectionStringName attribute is missing
            // or the value is empty. If this is the case, throw an exception.
            if (String.IsNullOrEmpty(_ConnectionStringName))
            {
                throw new ProviderException("The attribute 'connectionStringName' is missing or empty.");
            }

            // Create a connection string.
            ConnectionStringSettings ConnectionStringSettings = ConfigurationManager.ConnectionStrings[_ConnectionStringName];

            // With no SingleRoleName attribute, the role is "Member" and _AllRoles becomes
            // {"Member"}. Both are assigned before the connection-string check below, so they are
            // set even when that check throws.
            _SingleRoleName = config["SingleRoleName"];
            if (String.IsNullOrEmpty(_SingleRoleName)) _SingleRoleName = "Member";
            _AllRoles = new string[] { _SingleRoleName };

            // Make sure the connection name exists in the application configuration, 
            // that it contains a value, and kick out, if not...
            if (ConnectionStringSettings == null || String.IsNullOrEmpty(ConnectionStringSettings.ConnectionString))
            {
                // Initialize stops here if the name is absent from the connectionStrings section
                // or maps to an empty string.
                throw new ProviderException(String.Format("The connection name '{0}' was not found in the applications configuration or the connection string is empty.", _ConnectionStringName));
            }

            #region .NET 2 way using HostingEnvironment Class
            // An empty or missing applicationName falls back to the site's virtual path, such as
            // "/Portal". Outside ASP.NET hosting that path is null, so ApplicationName ends up
            // null.
            _ApplicationName = GetConfigValue(config["applicationName"], System.Web.Hosting.HostingEnvironment.ApplicationVirtualPath);
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "RoleManager: OK... here we go!");
            #endregion
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", "WiseRoleProvider:Initialize()");
        }

        // **************************************
        // GetConfigValue
        // **************************************
        private string GetConfigValue(string configValue, string defaultValue)
        {
            // Treats null and empty alike: GetConfigValue("", "/app") gives "/app", while
            // GetConfigValue("x", "/app") gives "x".
            if (String.IsNullOrEmpty(configValue))
            {
                return defaultValue;
            }
            return configValue;
        }

        // **************************************
        // GetRolesForUser
        // This returns a list of roles, for a single user - the key role method
        // **************************************
        public override string[] GetRolesForUser(string username)
        {
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", "WiseRoleProvider:GetRolesForUser()");

            List<string> result = new List<string>();

            // The user name is never consulted, so any name, even null or unknown, gets a new
            // one-element array holding the single role. Callers may change that array without
            // affecting the provider.
            result.Add(_SingleRoleName);

            Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", "WiseRoleProvider:GetRolesForUser()");
            return result.ToArray();
        }

        // **************************************
        // GetUsersInRole
        // **************************************
        public override string[] GetUsersInRole(string rolename)
        {
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", "WiseRoleProvider:GetUsersInRole()");

            ArrayList result = new ArrayList();

            // The role name is not checked either, so every role, existing or not, reports the
            // single entry "Everyone".
            result.Add("Everyone");

            Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", "WiseRoleProvider:GetUsersInRole()");
            // ToArray(typeof(string)) builds a string[], so the as cast succeeds and never yields
            // null here.
            return result.ToArray(typeof(string)) as string[];
        }

        // **************************************
        // IsUserInRole
        // **************************************
        public override bool IsUserInRole(string username, string rolename)
        {
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", "WiseRoleProvider:IsUserInRole()");

            Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", "WiseRoleProvider:IsUserInRole()");
            // The static String.Equals accepts null, so a null rolename yields false instead of
            // throwing. A request for "member" matches a role configured as "Member", whatever the
            // username.
            return String.Equals(rolename, _SingleRoleName, StringComparison.OrdinalIgnoreCase); //EVERYONE IS AN USER!
        }

        // **************************************
        // GetAllRoles
        // **************************************
        public override string[] GetAllRoles()
        {
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", "WiseRoleProvider:GetAllRoles()");

            Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", "WiseRoleProvider:GetAllRoles()");
            // Returns the stored array rather than a copy, so a caller writing into it changes
            // what later calls return.
            return _AllRoles;
        }

        // **************************************
        // RoleExists
        // **************************************
        public override bool RoleExists(string rolename)
        {
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", "WiseRoleProvider:RoleExists()");

            // Compared ignoring case, as IsUserInRole does. A null rolename throws NullReferenceException.
            if (rolename.Equals(_SingleRoleName, StringComparison.OrdinalIgnoreCase)) return true;
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", "WiseRoleProvider:RoleExists()");
            return false;
        }

        // **************************************
        // FindUsersInRole
        // **************************************
        public override string[] FindUsersInRole(string rolename, string usernameToMatch)
        {
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", "WiseRoleProvider:FindUsersInRole()");

            //Sanity check
            if (!RoleExists(rolename))
            {
                throw new ProviderException(String.Format("The role '{0}' was not found.", rolename));
            }

            ArrayList result = new ArrayList();

            Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", "WiseRoleProvider:FindUsersInRole()");
            return result.ToArray(typeof(string)) as string[];
        }

        // **************************************
        // AddUsersToRoles
        // **************************************
        public override void AddUsersToRoles(string[] usernames, string[] rolenames)
        {
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", "WiseRoleProvider:AddUsersToRoles()");

            // All four write methods trace their entry and then throw, so membership can be shaped
            // only through the SingleRoleName setting in Initialize.
            throw new NotSupportedException("Unable to add users to roles.  For security and management purposes, RoleProvider only supports read operations against WISE.");
        }

        // **************************************
        // CreateRole
        // **************************************
        public override void CreateRole(string rolename)
        {
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", "WiseRoleProvider:CreateRole()");

            throw new NotSupportedException("Unable to create new role.  For security and management purposes, RoleProvider only supports read operations against WISE.");
        }

        // **************************************
        // DeleteRole
        // **************************************
        public override bool DeleteRole(string rolename, bool throwOnPopulatedRole)
        {
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", "WiseRoleProvider:DeleteRole()");

            throw new NotSupportedException("Unable to delete role.  For security and management purposes, RoleProvider only supports read operations against WISE.");
        }

        // **************************************
        // RemoveUsersFromRoles
        // **************************************
        public override void RemoveUsersFromRoles(string[] usernames, string[] rolenames)
        {
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", "WiseRoleProvider:RemoveUsersFromRoles()");

            throw new NotSupportedException("Unable to remove users from roles.  For security and management purposes, RoleProvider only supports read operations against WISE.");
        }

        #region Helper Methods

        private void SetCacheItem(string ItemKey, object ItemValue)
        {
            SetCacheItem(ItemKey, ItemValue, 0);
        }

        private void SetCacheItem(string ItemKey, object ItemValue, double ExpiresInMinutes)
        {
        }

        private object GetCacheItem(string ItemKey)
        {
            return null;
        }

        // **************************************
        // ArrayListToCSString
        // **************************************
        private string ArrayListToCSString(ArrayList inArray)
        {
            string results = "";
            foreach (string item in inArray)
            {
                results += item + ",";
            }
            if (!String.IsNullOrEmpty(results))
            {
                results = results.Substring(0, results.Length - 1);
            }
            return results;
        }

        private static String GetDefaultAppName()
        {
            try
            {
                string defaultAppName = HostingEnvironment.ApplicationVirtualPath;
                if (String.IsNullOrEmpty(defaultAppName))
                {
                    defaultAppName = Process.GetCurrentProcess().MainModule.ModuleName;
                    int indexOfDot = defaultAppName.IndexOf('.');
                    if (indexOfDot != -1)
                    {
                        defaultAppName = defaultAppName.Remove(indexOfDot);
                    }
                }
                if (String.IsNullOrEmpty(defaultAppName))
                {
                    return "/";
                }
                else
                {
                    return defaultAppName;
                }
            }
            catch
            {
                return "/";
            }
        }

        #endregion Helper Methods

        private RoleConfigurationRoleUpRole GetRoleUp(string name)
        {
            // GetConfig returns null when the "TALNENOR/RoleProvider" section is absent, which
            // makes this loop throw NullReferenceException.
            foreach (RoleConfigurationRoleUpRole item in RoleConfiguration.GetConfig().RolesToRoleUp)
            {
                if (item.Name.Equals(name)) return item;
            }
            return null;
        }

    }
}
