/*
 * Routes role lookups to one of two other registered role providers, chosen by whether the user
 * name parses as an integer. Initialize must run first: it checks that the named connection string
 * exists, sets the application name and builds the one-entry role list. GetRolesForUser and
 * IsUserInRole pass their calls to the chosen provider and return its answer unchanged. Every
 * enumeration and write operation throws NotSupportedException. The trace lines go through
 * Debug.WriteLineIf, so they appear only in DEBUG builds and only when the switch is at Verbose.
 */
#region usings
using System;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Configuration.Provider;
using System.Web;
using System.Web.Hosting;
using System.Web.Security;
using System.Web.Caching;
using System.DirectoryServices;
using System.Data.SqlClient;
using System.Security.Principal;
#endregion


namespace TALNENOR.DOT.Security
{
    public sealed class ADAndWISEMemberRoleProvider : RoleProvider
    {
        /// <summary>
        /// Configured by the switch name in the application config; every trace call below is gated
        /// on its TraceVerbose level.
        /// </summary>
        private System.Diagnostics.TraceSwitch TheSwitch = new TraceSwitch("TALNENOR.DOT.Security.Switch", "");
        private string _SingleRoleName;
        private string _ApplicationName;
        private string _ConnectionStringName;
        private string _DomainDN;
        private bool _IsAdditiveGroupMode;
        private bool _EnableCache;
        private int _CacheTimeoutInMinutes;
        private System.Collections.ArrayList _UsersToIgnore = new System.Collections.ArrayList();
        private string[] _DefaultGroupsToIgnore = { "NA" };
        /// <summary>
        /// Filled in Initialize as a one-element array holding _SingleRoleName.
        /// </summary>
        private string[] _AllRoles;

        public override string ApplicationName
        {
            get { return _ApplicationName; }
            set { _ApplicationName = value; }
        }

        public override void Initialize(string name, NameValueCollection config)
        {
            System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", "ADAndWISEMemberRoleProvider:Initialize()");
            ConnectionStringSettings cs;

            //Check to see that the variable passed is not null.
            if (config == null) throw new ArgumentNullException("config");

            //Check to see that the name of the provider is not null or empty.
            if (string.IsNullOrEmpty(name)) name = "RoleProvider";

            //Check to see that the description of the provider exists.  If not, add it.
            if (string.IsNullOrEmpty(config["description"]))
            {
                // Remove comes before Add because NameValueCollection.Add appends a second value
                // to an existing key instead of replacing it, and an empty description entry may
                // be present.
                config.Remove("description");
                config.Add("description", "TALNENOR WISE Role Provider");
            }

            // Called after the description is fixed so the base class records it; name was already
            // defaulted because the base rejects a null or empty name.
            base.Initialize(name, config);

            //Get the connection string name from the configuration.
            _ConnectionStringName = config["connectionStringName"];

            //Check to see that the connectionStringName is there, if not throw an exception
            if (String.IsNullOrEmpty(_ConnectionStringName))
            {
                throw new ProviderException("The attribute 'connectionStringName' is missing or empty.");
            }

            // The lookup result is only checked further down, after the role name is set, so a
            // missing connection string still throws before Initialize returns.
            cs = ConfigurationManager.ConnectionStrings[_ConnectionStringName];

            _SingleRoleName = config["SingleRoleName"];
            // An absent or empty SingleRoleName attribute gives the role name "Member".
            if (String.IsNullOrEmpty(_SingleRoleName)) _SingleRoleName = "Member";
            _AllRoles = new String[] { _SingleRoleName };

            //Check to see that our connection string is there, and if not, then throw an exception.
            if (cs == null || String.IsNullOrEmpty(cs.ConnectionString))
            {
                throw new ProviderException(String.Format("The connection name '{0}' was not found in the applications configuration or the connection string is empty.", _ConnectionStringName));
            }
            // Outside ASP.NET hosting ApplicationVirtualPath can be null, so the application name
            // may stay null when the attribute is not given.
            _ApplicationName = GetConfigValue(config["applicationName"], System.Web.Hosting.HostingEnvironment.ApplicationVirtualPath);

            System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "RoleManager: OK... here we go!");

            System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", "ADAndWISEMemberRoleProvider:Initialize()");
        }

        /// <summary>
        /// Returns defaultValue for both null and "", so an attribute written as applicationName=""
        /// behaves as if it were missing.
        /// </summary>
        private string GetConfigValue(string configValue, string defaultValue)
        {
            if (String.IsNullOrEmpty(configValue))
            {
                return defaultValue;
            }

            return configValue;
        }

        /// <summary>
        /// int.Parse only chooses the provider; its parsed value is discarded. "12345" and " -7"
        /// parse (sign and surrounding whitespace are allowed), so they go to the WISE provider.
        /// "jdoe", null and "99999999999" (beyond Int32) throw, and the catch sends them to
        /// AuthorizationStoreRoleProvider.
        /// </summary>
        public override string[] GetRolesForUser(string username)
        {
            System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", "ADAndWISEMemberRoleProvider:GetRolesForUser()");

            RoleProvider rp;
            try
            {
                // This will throw an exception if it's TIES
                // And that's the point of this block...
                // DO NOT CHANGE!!!!
                int.Parse(username);
                // Both provider names must be registered under roleManager; Roles.Providers yields
                // null for an unknown name, and the delegated call below would then fail.
                rp = Roles.Providers["TALNENOR.DOT.WiseRoleProvider"];
            }
            catch
            {
                rp = Roles.Providers["AuthorizationStoreRoleProvider"];
            }

            System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", "ADAndWISEMemberRoleProvider:GetRolesForUser()");
            // The exit trace is written before delegating, so an exception from the chosen
            // provider comes after the "<--" line.
            return rp.GetRolesForUser(username);
        }


        public override string[] GetUsersInRole(string roleName)
        {
            System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", "ADAndWISEMemberRoleProvider:GetUsersInRole()");
            throw new NotSupportedException();
        }

        /// <summary>
        /// Uses the same integer test as GetRolesForUser, so a user is always checked against the
        /// same provider that lists their roles.
        /// </summary>
        public override bool IsUserInRole(string username, string roleName)
        {
            System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", "ADAndWISEMemberRoleProvider:IsUserInRole()");

            RoleProvider rp;
            try
            {
                // This will throw an insignificant exception if it is TIES.
                // And that is the point of this block.. 
                int.Parse(username);
                rp = Roles.Providers["TALNENOR.DOT.WiseRoleProvider"];
            }
            catch
            {
                rp = Roles.Providers["AuthorizationStoreRoleProvider"];
            }
            System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", "ADAndWISEMemberRoleProvider:IsUserInRole()");
            // roleName is passed through unchanged; _SingleRoleName plays no part in the check.
            return rp.IsUserInRole(username, roleName);
        }

        public override string[] GetAllRoles()
        {
            System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", "ADAndWISEMemberRoleProvider:GetAllRoles()");
            throw new NotSupportedException();
        }

        public override bool RoleExists(string roleName)
        {
            System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", "ADAndWISEMemberRoleProvider:RoleExists()");
            throw new NotSupportedException();
        }

        public override string[] FindUsersInRole(string roleName, string usernameToMatch)
        {
            System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", "ADAndWISEMemberRoleProvider:FindUsersInRole()");
            throw new NotSupportedException();
        }

        /// <summary>
        /// This and the three methods below reject every change to roles, so this provider can only
        /// read.
        /// </summary>
        public override void AddUsersToRoles(string[] usernames, string[] roleNames)
        {
            System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", "ADAndWISEMemberRoleProvider:AddUsersToRoles()");
            throw new NotSupportedException("Unable to add users to roles.  For security and management purposes, RoleProvider only supports read operations against WISE.");
        }

        public override void CreateRole(string roleName)
        {
            System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", "ADAndWISEMemberRoleProvider:CreateRole()");
            throw new NotSupportedException("Unable to create new role.  For security and management purposes, RoleProvider only supports read operations against WISE.");
        }

        public override bool DeleteRole(string roleName, bool throwOnPopulatedRole)
        {
            System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", "ADAndWISEMemberRoleProvider:DeleteRole()");
            throw new NotSupportedException("Unable to delete role.  For security and management purposes, RoleProvider only supports read operations against WISE.");
        }

        public override void RemoveUsersFromRoles(string[] usernames, string[] roleNames)
        {
            System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", "ADAndWISEMemberRoleProvider:RemoveUsersFromRoles()");
            throw new NotSupportedException("Unable to remove users from roles.  For security and management purposes, RoleProvider only supports read operations against WISE.");
        }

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

        /// <summary>
        /// Appends each item plus a comma, then cuts the last character: ["a","b"] gives "a,b," and
        /// then "a,b". An empty list gives "", and [""] gives "," and then "". Each item is cast to
        /// String, so a non-string entry throws.
        /// </summary>
        private string ArrayListToCSString(ArrayList inArray)
        {
            String results = "";
            foreach (String item in inArray)
            {
                results += item + ",";
            }

            if (!String.IsNullOrEmpty(results))
            {
                //Remove the final ','
                results = results.Substring(0, results.Length - 1);
            }

            return results;
        }

        /// <summary>
        /// Uses the virtual path when hosted. Otherwise it takes the process module name up to its
        /// first dot, so "Tool.Worker.exe" becomes "Tool". An empty result or any exception gives
        /// "/".
        /// </summary>
        private static string GetDefaultAppName()
        {
            try
            {
                string defaultAppName = HostingEnvironment.ApplicationVirtualPath;

                if (String.IsNullOrEmpty(defaultAppName))
                {
                    defaultAppName = System.Diagnostics.Process.GetCurrentProcess().MainModule.ModuleName;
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

                return defaultAppName;
            }
            catch
            {
                return "/";
            }
        }

        /// <summary>
        /// Linear search over the RolesToRoleUp entries of RoleConfiguration, matched with
        /// case-sensitive Equals on Name; returns the first match or null.
        /// </summary>
        private RoleConfigurationRoleUpRole GetRoleUp(string name)
        {
            foreach (RoleConfigurationRoleUpRole item in RoleConfiguration.GetConfig().RolesToRoleUp)
            {
                if (item.Name.Equals(name)) return item;
            }

            return null;
        }
    }
}
