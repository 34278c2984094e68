using System.Data;
using System.Data.SqlClient;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Microsoft.Practices.EnterpriseLibrary.Data;
using TALNENOR.DOT.Common;

namespace TALNENOR.DOT.Model
{
	/// <summary>
	/// Contract for code tables and the city, state and country lookups. Each list method comes as
	/// an overload ladder that adds, in turn, a type, a search text and a show-all flag. For
	/// cities, states and countries the ladder starts at the search text. C# interfaces give these
	/// overloads no default values, so an implementer has to supply a body for every one. Lists
	/// come back as DataSet, while single lookups return typed objects: DomCodeData, CityData,
	/// StateData and CountryData. Cities narrow by state through pStateID, and states narrow by
	/// country through pCountryID. Only DomCodes have add, update, delete and purge here, so
	/// cities, states and countries are read-only through this contract. PurgeDomCodes takes no ID,
	/// unlike DeleteDomCode.
	/// </summary>
	public interface IDomCode
	{
		/// <summary>
		/// Gets the DomCodes.
		/// </summary>
		DataSet GetAllDomCodes();
		/// <summary>
		/// Gets the DomCodes.
		/// </summary>
		/// <param name="pType">The type.</param>
		DataSet GetAllDomCodes(string pType);
		/// <summary>
		/// Gets the DomCodes.
		/// </summary>
		/// <param name="pType">The type.</param>
		/// <param name="SearchFor">The search for.</param>
		DataSet GetAllDomCodes(string pType, string SearchFor);
		/// <summary>
		/// Gets the DomCodes.
		/// </summary>
		/// <param name="pType">The type.</param>
		/// <param name="SearchFor">The search for.</param>
		/// <param name="pShowAll">if set to <c>true</c> [p show all].</param>
		DataSet GetAllDomCodes(string pType, string SearchFor, bool pShowAll);
		/// <summary>
		/// Gets the DomCode.
		/// </summary>
		/// <param name="pDomCodeID">The p dom code ID.</param>
		DomCodeData GetDomCode(int pDomCodeID);
		/// <summary>
		/// Adds the new DomCode.
		/// </summary>
		/// <param name="pDomCodeData">The p dom code data.</param>
		void AddDomCode(DomCodeData pDomCodeData);
		/// <summary>
		/// Updates the DomCode.
		/// </summary>
		/// <param name="pDomCodeData">The p dom code data.</param>
		void UpdateDomCode(DomCodeData pDomCodeData);
		/// <summary>
		/// Deletes the DomCode.
		/// </summary>
		/// <param name="pDomCodeID">The p dom code ID.</param>
		void DeleteDomCode(int pDomCodeID);
		/// <summary>
		/// Purges the DomCodes.
		/// </summary>
		void PurgeDomCodes();

		#region Cities
		/// <summary>
		/// Gets all Cities.
		/// </summary>
		DataSet GetAllCities();
		/// <summary>
		/// Gets the Cities.
		/// </summary>
		/// <param name="SearchFor">The search for.</param>
		DataSet GetAllCities(string SearchFor);
		/// <summary>
		/// Gets the Cities.
		/// </summary>
		/// <param name="SearchFor">The search for.</param>
		/// <param name="pShowAll">if set to <c>true</c> [p show all].</param>
		DataSet GetAllCities(string SearchFor, bool pShowAll);
		/// <summary>
		/// Gets all Cities for State.
		/// </summary>
		/// <param name="pStateID">The p state ID.</param>
		DataSet GetAllCitiesForState(int pStateID);
		/// <summary>
		/// Gets the Cities for State.
		/// </summary>
		/// <param name="pStateID">The p state ID.</param>
		/// <param name="SearchFor">The search for.</param>
		DataSet GetAllCitiesForState(int pStateID, string SearchFor);
		/// <summary>
		/// Gets the Cities for State.
		/// </summary>
		/// <param name="pStateID">The p state ID.</param>
		/// <param name="SearchFor">The search for.</param>
		/// <param name="pShowAll">if set to <c>true</c> [p show all].</param>
		DataSet GetAllCitiesForState(int pStateID, string SearchFor, bool pShowAll);
		/// <summary>
		/// Gets the City.
		/// </summary>
		/// <param name="pCityID">The p city ID.</param>
		CityData GetCity(int pCityID);

		#endregion
		#region States
		/// <summary>
		/// Gets all States.
		/// </summary>
		DataSet GetAllStates();
		/// <summary>
		/// Gets the States.
		/// </summary>
		/// <param name="SearchFor">The search for.</param>
		DataSet GetAllStates(string SearchFor);
		/// <summary>
		/// Gets the States.
		/// </summary>
		/// <param name="SearchFor">The search for.</param>
		/// <param name="pShowAll">if set to <c>true</c> [p show all].</param>
		DataSet GetAllStates(string SearchFor, bool pShowAll);
		/// <summary>
		/// Gets all States for Country.
		/// </summary>
		/// <param name="pCountryID">The p country ID.</param>
		DataSet GetAllStatesForCountry(int pCountryID);
		/// <summary>
		/// Gets the States for Country.
		/// </summary>
		/// <param name="pCountryID">The p country ID.</param>
		/// <param name="SearchFor">The search for.</param>
		DataSet GetAllStatesForCountry(int pCountryID, string SearchFor);
		/// <summary>
		/// Gets the States for Country.
		/// </summary>
		/// <param name="pCountryID">The p country ID.</param>
		/// <param name="SearchFor">The search for.</param>
		/// <param name="pShowAll">if set to <c>true</c> [p show all].</param>
		DataSet GetAllStatesForCountry(int pCountryID, string SearchFor, bool pShowAll);
		/// <summary>
		/// Gets the State.
		/// </summary>
		/// <param name="pStateID">The p state ID.</param>
		StateData GetState(int pStateID);

		#endregion
		#region Countries
		/// <summary>
		/// Gets all Countries.
		/// </summary>
		DataSet GetAllCountries();
		/// <summary>
		/// Gets the Countries.
		/// </summary>
		/// <param name="SearchFor">The search for.</param>
		DataSet GetAllCountries(string SearchFor);
		/// <summary>
		/// Gets the Countries.
		/// </summary>
		/// <param name="SearchFor">The search for.</param>
		/// <param name="pShowAll">if set to <c>true</c> [p show all].</param>
		DataSet GetAllCountries(string SearchFor, bool pShowAll);
		/// <summary>
		/// Gets the Country.
		/// </summary>
		/// <param name="pCountryID">The p country ID.</param>
		CountryData GetCountry(int pCountryID);

		#endregion
	}
}
