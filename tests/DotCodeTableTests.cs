/*
 * Exercises DataView and the code tables of DomCode (domain codes, cities, states, countries)
 * against the database, using the helpers imported from DotModelTests. Each test adds rows whose
 * title or value carries a Unique mark and then searches by that mark, so Single sees only its own
 * rows. CodeTableJobs runs the shared lifecycle through one set of delegates per table: read,
 * optimistic update, hide, delete, undelete and purge. The shared "DOT model" collection keeps
 * these tests from running alongside DotModelTests.
 */
using System;
using System.Data;
using System.Resources;
using TALNENOR.DOT.Model;
using DataView = TALNENOR.DOT.Model.DataView;
using Xunit;
using static TALNENOR.Tests.DotModelTests;

namespace TALNENOR.Tests
{
	/// <summary>
	/// TALNENOR.DOT.Model's data views and code tables (DomCode, City, State, Country).
	/// </summary>
	[Collection("DOT model")]
	public class DotCodeTableTests
	{
		/// <summary>
		/// Reads the model assembly's own resource strings, so the validation asserts compare
		/// against whatever text the model reports rather than against a copy.
		/// </summary>
		private static readonly ResourceManager Texts = new ResourceManager("TALNENOR.DOT.Model.Properties.Resources", typeof(DomCode).Assembly);

		private static object Field(object data, string name)
		{
			// Reads a public field by name. GetField does not find properties, so every member
			// read this way must be declared as a field.
			return data.GetType().GetField(name).GetValue(data);
		}

		[Fact]
		public void DataViews_ListReadUpsertHideShowDeleteUndeletePurge()
		{
			string title = Unique("View");
			DataView views = new DataView();
			views.AddDataView(new DataViewData { Type = "RPT", Title = title, ProcName = "p_Report", Description = "Monthly" });
			// The list takes a type and a search string. Only the RPT row carries this title, so
			// the GRID search must come back empty.
			int id = Convert.ToInt32(Single(views.GetAllDataViews("RPT", title))["DataView_ID"]);
			Assert.Null(Single(views.GetAllDataViews("GRID", title)));

			DataViewData read = views.GetDataView(id);
			Assert.Equal("p_Report", read.ProcName);
			Assert.Equal(Me, read.AddByWhom);
			read.Description = "Weekly";
			views.UpdateDataView(read);
			DataViewData again = views.GetDataView(id);
			Assert.Equal("Weekly", again.Description);
			// Each accepted update raises ModToken by one and leaves the row in RcdState 1.
			Assert.Equal(read.ModToken + 1, again.ModToken);
			Assert.Equal(1, again.RcdState);
			DataView other = new DataView();
			// read still holds the token from before the first update, so a fresh DataView refuses
			// it and records the reason under the Token key.
			other.UpdateDataView(read);
			Assert.Equal("DataView has been Modified", other.FieldErrors["Token"]);
			other.UpdateDataView(views.GetDataView(id));
			Assert.Empty(other.FieldErrors);
			Assert.Equal(again.ModToken + 1, views.GetDataView(id).ModToken);

			views.HideDataView(id);
			// Hidden rows drop out of the plain list and come back only when the third argument
			// asks for all rows.
			Assert.Null(Single(views.GetAllDataViews("", title)));
			Assert.NotNull(Single(views.GetAllDataViews("", title, true)));
			views.ShowDataView(id);
			Assert.NotNull(Single(views.GetAllDataViews("", title)));

			views.DeleteDataView(id);
			// A deleted row is missing even from the show-all list, yet GetDataView still returns
			// it by ID with the deleter recorded.
			Assert.Null(Single(views.GetAllDataViews("", title, true)));
			Assert.Equal(Me, views.GetDataView(id).DelByWhom);
			views.UnDeleteDataView(id);
			Assert.NotNull(Single(views.GetAllDataViews("", title)));

			// Purge removes the rows the caller deleted, not those another user deleted.
			Sql("INSERT INTO DataView (DataType, Title, DelByWhom, DelDt) VALUES ('RPT', @p0, 'someone.else', NOW())", title);
			views.DeleteDataView(id);
			// After the purge this caller's row is gone for good, while the other user's row with
			// the same title remains, hence a count of 1.
			views.PurgeDataViews();
			Assert.Null(views.GetDataView(id));
			Assert.Equal(1, Convert.ToInt32(Sql("SELECT COUNT(*) FROM DataView WHERE Title = @p0", title)));
			Assert.Null(views.GetDataView(-1));
		}

		[Fact]
		public void Validation_MessagesComeFromTheResourcesAndTheSaveIsSkipped()
		{
			string title = Unique("Bad");
			DataView views = new DataView();
			// An empty Type and a 301-character Description fail validation, so the row is never
			// written, not even as a hidden or deleted one.
			views.AddDataView(new DataViewData { Type = "", Title = title, ProcName = "", Description = new string('d', 301) });
			Assert.Equal(Texts.GetString("DataView_TypeValidation"), views.FieldErrors["Type"]);
			Assert.Equal(Texts.GetString("DataView_DescrValidation"), views.FieldErrors["Description"]);
			Assert.Null(Single(views.GetAllDataViews("", title, true)));

			// Unique gives 23 characters, so value is 223 long, too long for a code's Value. Its
			// first 24 characters, the mark plus one 'v', are what the final search uses.
			string value = Unique("Bad") + new string('v', 200);
			// Adds and updates of cities, states and countries go through the same checks as
			// domain codes and report the same four DomCode_ messages.
			Action<DomCode>[] saves =
			{
				c => c.AddDomCode(new DomCodeData { Type = "TYPES", Key = "", Value = value, Description = new string('d', 301) }),
				c => c.AddCity(new CityData { Type = "TYPES", Key = "", Value = value, Description = new string('d', 301) }),
				c => c.UpdateState(new StateData { Type = "TYPES", Key = "", Value = value, Description = new string('d', 301) }),
				c => c.UpdateCountry(new CountryData { Type = "TYPES", Key = "", Value = value, Description = new string('d', 301) }),
			};
			foreach (Action<DomCode> save in saves)
			{
				// A new DomCode for each save keeps one save's FieldErrors from being read as
				// another's.
				DomCode codes = new DomCode();
				save(codes);
				Assert.Equal(Texts.GetString("DomCode_TypeValidation"), codes.FieldErrors["Type"]);
				Assert.Equal(Texts.GetString("DomCode_KeyValidation"), codes.FieldErrors["Key"]);
				Assert.Equal(Texts.GetString("DomCode_ValueValidation"), codes.FieldErrors["Value"]);
				Assert.Equal(Texts.GetString("DomCode_DescrValidation"), codes.FieldErrors["Description"]);
			}
			Assert.Null(Single(new DomCode().GetAllDomCodes("", value.Substring(0, 24), true)));
		}

		/// <summary>
		/// The jobs of one code table on the single row that list(search, showAll) finds for value:
		/// read, update, a stale update, hide and show, delete and undelete, purge.
		/// </summary>
		private static void CodeTableJobs(string entity, string value, Func<DomCode, string, bool, DataSet> list,
			Func<DomCode, int, object> get, Action<DomCode, object> update, Action<DomCode, int, bool> hideShow,
			Action<DomCode, int> delete, Action<DomCode, int> undelete, Action<DomCode> purge)
		{
			DomCode codes = new DomCode();
			// Column 0 of the list row is taken as the ID, because each table names its key column
			// differently.
			int id = Convert.ToInt32(Single(list(codes, value, false))[0]);
			object read = get(codes, id);
			Assert.Equal(value, Field(read, "Value"));
			read.GetType().GetField("Description").SetValue(read, "changed");
			update(codes, read);
			object again = get(codes, id);
			Assert.Equal("changed", Field(again, "Description"));
			Assert.Equal((int)Field(read, "ModToken") + 1, Field(again, "ModToken"));
			Assert.Equal(1, Field(again, "RcdState"));
			Assert.Equal(Me, Field(again, "ModByWhom"));
			DomCode other = new DomCode();
			update(other, read);
			Assert.Equal(entity + " has been Modified", other.FieldErrors["Token"]);
			// The same object saves the row it reads again: the refused save's error is gone.
			update(other, get(other, id));
			Assert.Empty(other.FieldErrors);
			Assert.Equal((int)Field(again, "ModToken") + 1, Field(get(codes, id), "ModToken"));

			hideShow(codes, id, false);
			Assert.Null(Single(list(codes, value, false)));
			Assert.NotNull(Single(list(codes, value, true)));
			hideShow(codes, id, true);
			Assert.NotNull(Single(list(codes, value, false)));

			delete(codes, id);
			Assert.Null(Single(list(codes, value, true)));
			Assert.Equal(Me, Field(get(codes, id), "DelByWhom"));
			undelete(codes, id);
			Assert.NotNull(Single(list(codes, value, false)));
			// Purge only removes deleted rows, so the row is deleted again first. Afterwards get
			// gives null for it, just as it does for the unused ID -1.
			delete(codes, id);
			purge(codes);
			Assert.Null(get(codes, id));
			Assert.Null(get(codes, -1));
		}

		[Fact]
		public void DomCodes_ListReadUpsertHideShowDeleteUndeletePurge()
		{
			string value = Unique("Code");
			DomCode codes = new DomCode();
			codes.AddDomCode(new DomCodeData { Type = "SVCT", Key = "WIN", Value = value, Description = "" });
			Assert.Empty(codes.FieldErrors);
			// The first argument filters by code type: the row was added as SVCT, so an OTHR
			// search misses it.
			Assert.NotNull(Single(codes.GetAllDomCodes("SVCT", value)));
			Assert.Null(Single(codes.GetAllDomCodes("OTHR", value)));

			CodeTableJobs("DomCode", value, (c, v, all) => c.GetAllDomCodes("", v, all), (c, id) => c.GetDomCode(id),
				(c, d) => c.UpdateDomCode((DomCodeData)d), (c, id, show) => c.HideShowDomCode(id, show),
				(c, id) => c.DeleteDomCode(id), (c, id) => c.UnDeleteDomCode(id), c => c.PurgeDomCodes());
		}

		[Fact]
		public void CitiesStatesCountries_ListByParentReadUpsertHideShowDeleteUndeletePurge()
		{
			string mark = Unique("Geo");
			// Unique("Geo") is 23 characters long. Three four-character slices of its random part
			// serve as the country key and the two state keys.
			string countryKey = mark.Substring(3, 4), stateKey = mark.Substring(7, 4), otherStateKey = mark.Substring(11, 4);
			DomCode codes = new DomCode();
			codes.AddCountry(new CountryData { Type = "CTRY", Key = countryKey, Value = mark + "Country", Description = "" });
			int countryID = Convert.ToInt32(Single(codes.GetAllCountries(mark))["CountryID"]);
			// A state's Type is its country's Key; a city's Type is its state's Key.
			codes.AddState(new StateData { Type = countryKey, Key = stateKey, Value = mark + "State", Description = "" });
			codes.AddState(new StateData { Type = countryKey, Key = otherStateKey, Value = mark + "Other", Description = "" });
			codes.AddCity(new CityData { Type = stateKey, Key = "C1", Value = mark + "City", Description = "" });
			Assert.Empty(codes.FieldErrors);

			// Both states belong to the new country and no other state matches the mark, so the
			// country's list and the all-states list each hold two rows.
			Assert.Equal(2, codes.GetAllStatesForCountry(countryID, mark).Tables[0].Rows.Count);
			Assert.Equal(2, codes.GetAllStates(mark).Tables[0].Rows.Count);
			int stateID = Convert.ToInt32(Single(codes.GetAllStatesForCountry(countryID, mark + "State"))["StateID"]);
			int otherStateID = Convert.ToInt32(Single(codes.GetAllStates(mark + "Other"))["StateID"]);
			Assert.NotNull(Single(codes.GetAllCitiesForState(stateID, mark)));
			// The city's Type is stateKey, so it is listed under that state and not under the
			// other one.
			Assert.Null(Single(codes.GetAllCitiesForState(otherStateID, mark)));
			Assert.NotNull(Single(codes.GetAllCities(mark)));

			// Cities run first, then states, then countries. The City and State lists select by
			// stateID and countryID, so each parent row is still in place while its children's
			// jobs run.
			CodeTableJobs("City", mark + "City", (c, v, all) => c.GetAllCitiesForState(stateID, v, all), (c, id) => c.GetCity(id),
				(c, d) => c.UpdateCity((CityData)d), (c, id, show) => c.HideShowCity(id, show),
				(c, id) => c.DeleteCity(id), (c, id) => c.UnDeleteCity(id), c => c.PurgeCities());
			CodeTableJobs("State", mark + "State", (c, v, all) => c.GetAllStatesForCountry(countryID, v, all), (c, id) => c.GetState(id),
				(c, d) => c.UpdateState((StateData)d), (c, id, show) => c.HideShowState(id, show),
				(c, id) => c.DeleteState(id), (c, id) => c.UnDeleteState(id), c => c.PurgeStates());
			CodeTableJobs("Country", mark + "Country", (c, v, all) => c.GetAllCountries(v, all), (c, id) => c.GetCountry(id),
				(c, d) => c.UpdateCountry((CountryData)d), (c, id, show) => c.HideShowCountry(id, show),
				(c, id) => c.DeleteCountry(id), (c, id) => c.UnDeleteCountry(id), c => c.PurgeCountries());
		}
	}
}
