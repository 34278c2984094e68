using System;
using System.Data;
using System.Data.SqlClient;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Microsoft.Practices.EnterpriseLibrary.Data;
using TALNENOR.DOT.Common;

namespace TALNENOR.DOT.Model
{
	/// <summary>
	/// Contract for maintaining services. GetAllServiceTypes filters by a code type rather than a
	/// service type. Lists come back as DataSet and single lookups as ServiceData. Unlike
	/// IApplication and IWebService, this contract has no undelete.
	/// </summary>
	public interface IService
	{
		/// <summary>
		/// Gets all Services.
		/// </summary>
		DataSet GetAllServices();
		/// <summary>
		/// Gets the Services.
		/// </summary>
		/// <param name="type">The type.</param>
		/// <param name="searchFor">The search for.</param>
		/// <param name="showAll">if set to <c>true</c> [show all].</param>
		DataSet GetAllServices(string type, string searchFor, bool showAll);
		/// <summary>
		/// Gets all service types.
		/// </summary>
		/// <param name="codeType">Type of the code.</param>
		/// <param name="searchFor">The search for.</param>
		/// <param name="showAll">if set to <c>true</c> [show all].</param>
		DataSet GetAllServiceTypes(string codeType, string searchFor, bool showAll);
		/// <summary>
		/// Gets the service.
		/// </summary>
		/// <param name="Serviceid">The Serviceid.</param>
		ServiceData GetService(int Serviceid);
		/// <summary>
		/// Adds a New Service.
		/// </summary>
		/// <param name="pServiceData">The service.</param>
		void AddNewService(ServiceData pServiceData);
		/// <summary>
		/// Updates the Service.
		/// </summary>
		/// <param name="pServiceData">The service.</param>
		void UpdateService(ServiceData pServiceData);
		/// <summary>
		/// Deletes the Service.
		/// </summary>
		/// <param name="Serviceid">The Serviceid.</param>
		void DeleteService(int Serviceid);
	}
}
