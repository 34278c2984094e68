using System.Data;
using System.Data.SqlClient;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Microsoft.Practices.EnterpriseLibrary.Data;
using TALNENOR.DOT.Common;

namespace TALNENOR.DOT.Model
{
    /// <summary>
    /// An interface where to handle the Application object depending on workflows.
    /// </summary>
    public interface IApplication
    {
        /// <summary>
        /// Gets all applications.
        /// </summary>
		DataSet GetAllApplications();
        /// <summary>
        /// Gets all applications by type.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="filter">The filter.</param>
        /// <param name="showAll">if set to <c>true</c> [show all].</param>
        DataSet GetAllApplications(string type, string filter, bool showAll);
		/// <summary>
		/// Gets the application by ID.
		/// </summary>
        /// <param name="applicationID">The application ID.</param>
        ApplicationData GetApplicationByID(int applicationID);
		/// <summary>
		/// Adds the new Application.
		/// </summary>
		/// <param name="pApplicationData">The application data.</param>
		void AddNewApplication(ApplicationData pApplicationData);
		/// <summary>
		/// Updates the Application.
		/// </summary>
		/// <param name="pApplicationData">The application data.</param>
		void UpdateApplication(ApplicationData pApplicationData);
		/// <summary>
		/// Deletes the Application.
		/// </summary>
		/// <param name="applicationID">The application ID.</param>
        void DeleteApplication(int applicationID);
        /// <summary>
        /// UnDeletes the Application.
        /// </summary>
        /// <param name="applicationID">The Application ID.</param>
        void UnDeleteApplication(int applicationID);
        /// <summary>
        /// Gets the user presence.
        /// </summary>
        /// <param name="applicationID">The application ID.</param>
        DataSet GetUserPresence(int applicationID);
        /// <summary>
        /// Gets the user presence count.
        /// </summary>
        /// <param name="applicationID">The application ID.</param>
        int GetUserPresenceCount(int applicationID);
        /// <summary>
        /// Updates the user presence.
        /// </summary>
        /// <param name="userLogin">The user login.</param>
        /// <param name="applicationID">The application ID.</param>
        void UpdateUserPresence(string userLogin, int applicationID);
        /// <summary>
        /// Logouts the user.
        /// </summary>
        /// <param name="userLogin">The user login.</param>
        /// <param name="applicationID">The application ID.</param>
        void LogoutUser(string userLogin, int applicationID);
    }
}
