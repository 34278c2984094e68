/*
 * Contract for a store of reports. Lists come back as a DataSet and single records as ReportData,
 * and every member takes a ByWhom string last, so each caller must say who is acting.
 */
namespace TALNENOR.DOT.WRS.Model
{
  using System;
  using System.Data;

  public interface IReport {
		DataSet GetAllReports(string ByWhom);
		DataSet GetAllReports(string pView, string ByWhom);
	  DataSet GetAllReports(string pView, string SearchFor, string ByWhom);
	  /// <summary>
	  /// The overloads add arguments in a fixed order: view, then search text, then the show-all
	  /// flag.
	  /// </summary>
	  DataSet GetAllReports(string pView, string SearchFor, Boolean pShowAll, string ByWhom);
		ReportData GetReport(int pReportID, string ByWhom);
	  void AddReport(ReportData pReportData, string ByWhom);
		void UpdateReport(ReportData pReportData, string ByWhom);
		void DeleteReport(ReportData pReportData, string ByWhom);
    void UnDeleteReport(int pReportID, string ByWhom);
    int DuplicateReport(ReportData pReportData, string ByWhom);
      void PurgeReports(string ByWhom);
    void HideReport(int pReportID, string ByWhom);
    void ShowReport(int pReportID, string ByWhom);
    void HideShowReport(int pReportID, bool pShow, string ByWhom);
  }
}
