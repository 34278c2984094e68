using System.Data;
using System.Data.SqlClient;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Microsoft.Practices.EnterpriseLibrary.Data;
using TALNENOR.DOT.Common;

namespace TALNENOR.DOT.Model
{
	/// <summary>
	/// Contract for reading and maintaining data views. The GetAllDataViews overloads add, in turn,
	/// a type, a search text and a show-all flag, so each implementer needs a body for all four.
	/// HideShowDataView covers both ShowDataView and HideDataView through its pShow flag.
	/// PurgeDataViews takes no ID, unlike DeleteDataView.
	/// </summary>
	public interface IDataView
	{
		/// <summary>
		/// Gets the DataViews.
		/// </summary>
		DataSet GetAllDataViews();
		/// <summary>
		/// Gets the DataViews.
		/// </summary>
		/// <param name="pType">The type.</param>
		DataSet GetAllDataViews(string pType);
		/// <summary>
		/// Gets the DataViews.
		/// </summary>
		/// <param name="pType">The type.</param>
		/// <param name="SearchFor">The search for.</param>
		DataSet GetAllDataViews(string pType, string SearchFor);
		/// <summary>
		/// Gets the DataViews.
		/// </summary>
		/// <param name="pType">The type.</param>
		/// <param name="SearchFor">The search for.</param>
		/// <param name="pShowAll">if set to <c>true</c> [p show all].</param>
		DataSet GetAllDataViews(string pType, string SearchFor, bool pShowAll);
		/// <summary>
		/// Gets the DataView.
		/// </summary>
		/// <param name="pDataViewID">The p data view ID.</param>
		DataViewData GetDataView(int pDataViewID);
		/// <summary>
		/// Adds the new DataView.
		/// </summary>
		/// <param name="pDataViewData">The p data view data.</param>
		void AddDataView(DataViewData pDataViewData);
		/// <summary>
		/// Updates the DataView.
		/// </summary>
		/// <param name="pDataViewData">The p data view data.</param>
		void UpdateDataView(DataViewData pDataViewData);
		/// <summary>
		/// Deletes the DataView.
		/// </summary>
		/// <param name="pDataViewID">The p data view ID.</param>
		void DeleteDataView(int pDataViewID);
		/// <summary>
		/// Purges the DataViews.
		/// </summary>
		void PurgeDataViews();
		/// <summary>
		/// Shows the DataView.
		/// </summary>
		/// <param name="pDataViewID">The p data view ID.</param>
		void ShowDataView(int pDataViewID);
		/// <summary>
		/// Hides the DataView.
		/// </summary>
		/// <param name="pDataViewID">The p data view ID.</param>
		void HideDataView(int pDataViewID);
		/// <summary>
		/// Hides or shows the DataView.
		/// </summary>
		/// <param name="pDataViewID">The p data view ID.</param>
		/// <param name="pShow">if set to <c>true</c> [p show].</param>
		void HideShowDataView(int pDataViewID, bool pShow);
	}
}
