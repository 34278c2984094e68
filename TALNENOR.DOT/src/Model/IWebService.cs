using System.Data;
using System.Data.SqlClient;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Microsoft.Practices.EnterpriseLibrary.Data;
using TALNENOR.DOT.Common;

namespace TALNENOR.DOT.Model
{
    /// <summary>
    /// An interface where to handle the Web Services depending on workflows.
    /// </summary>
	public interface IWebService
	{
		/// <summary>
		/// Gets all WebServices.
		/// </summary>
		DataSet GetAllWebServices();
        /// <summary>
        /// Gets all WebServices by type.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="filter">The filter.</param>
        /// <param name="showAll">if set to <c>true</c> [show all].</param>
        DataSet GetAllWebServices(string type, string filter, bool showAll);
		/// <summary>
		/// Gets the Web Service by ID.
		/// </summary>
        /// <param name="WebServiceID">The WebServiceID.</param>
        WebServiceData GetWebServiceByID(int WebServiceID);
		/// <summary>
		/// Adds the new Web Service.
		/// </summary>
		/// <param name="pWebServiceData">The web service data.</param>
        void AddNewWebService(WebServiceData pWebServiceData);
		/// <summary>
		/// Updates the Web Service.
		/// </summary>
		/// <param name="pWebServiceData">The web service data.</param>
        void UpdateWebService(WebServiceData pWebServiceData);
		/// <summary>
		/// Deletes the Web Service.
		/// </summary>
		/// <param name="WebServiceID">The WebService ID.</param>
		void DeleteWebService(int WebServiceID);
        /// <summary>
        /// UnDeletes the WebService.
        /// </summary>
        /// <param name="WebServiceID">The WebService ID.</param>
        void UnDeleteWebService(int WebServiceID);
	}
}
