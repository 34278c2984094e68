/*
 * Declares the internal contract for user records and sign-in: listing, adding, updating, deleting
 * and looking up users, checking credentials through several sources, reading roles and logging
 * out. Lookups and listings take the caller's identity, and validation, role and logout calls
 * carry vendor and application codes alongside the login.
 */
using System.Web.Security;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data;
using System.Web.Configuration;
using System.Web;
using System.Security.Principal;

namespace TALNENOR.Model
{
    interface IUser
    {
        DataSet GetAllUsers(string pByWhom);
        /// <summary>
        /// Overload of GetAllUsers that narrows the list by name, employee ID, login, email and phone
        /// as well as pByWhom.
        /// </summary>
        DataSet GetAllUsers(string pFirstName, string pLastName, string pEmployeeID, string pLoginName, string pEmailAddress, string pPhone, string pByWhom);
        void AddNewUser(UserData pUserData);
        void UpdateUser(UserData pUserData);
        void DeleteUser(int Userid);
        /// <summary>
        /// Looks a user up by login string; the overload below does it by numeric employee ID, with
        /// the same caller and role arguments.
        /// </summary>
        UserData GetUserInfo(string pUserLogin, string pByWhom, string pAppRole);
        UserData GetUserInfo(int pUserEmpId, string pByWhom, string pAppRole);
        /// <summary>
        /// These three validators take identical arguments and each returns a string.
        /// </summary>
        string ValidateUserViaAD(string pVendorCode, string pAppCode, string pUserLogin, string pUserPassword);
        string ValidateUserViaWise(string pVendorCode, string pAppCode, string pUserLogin, string pUserPassword);
        string ValidateUserViaSql(string pVendorCode, string pAppCode, string pUserLogin, string pUserPassword);
        /// <summary>
        /// Unlike the single-source validators, this one also takes membership and role provider
        /// names.
        /// </summary>
        string ValidateUser(string pMembershipProvider, string pRoleProvider, string pVendorCode, string pAppCode,
                                string pUserLogin,
                                string pUserPassword);
        /// <summary>
        /// Roles come back as one string, not a collection.
        /// </summary>
        string GetUserRoles(string pRoleProvider, string pVendorCode, string pAppCode, string pUserLogin);
        void LogoutUser(string pVendorCode, string pAppCode, string pUserLogin);
    }
}
