/*
 * Contract with the same shape as IReport, applied to ReportParameterData records keyed by a
 * parameter ID. Its write members keep IReport's method names but take ReportParameterData and
 * parameter IDs.
 */
namespace TALNENOR.DOT.WRS.Model
{
  using System;
  using System.Data;

  public interface IReportParameter {
		DataSet GetAllReportParameters(string ByWhom);
		DataSet GetAllReportParameters(string pView, string ByWhom);
		DataSet GetAllReportParameters(string pView, string SearchFor, string ByWhom);
		DataSet GetAllReportParameters(string pView, string SearchFor, Boolean pShowAll, string ByWhom);
		ReportParameterData GetReportParameter(int pReportParamID, string ByWhom);
		void AddReport(ReportParameterData pReportData, string ByWhom);
		void UpdateReport(ReportParameterData pReportData, string ByWhom);
		/// <summary>
		/// Delete takes the whole data object, while UnDeleteReport, HideReport and ShowReport take
		/// only the parameter ID.
		/// </summary>
		void DeleteReport(ReportParameterData pReportData, string ByWhom);
    void UnDeleteReport(int pReportParamID, string ByWhom);
    int DuplicateReport(ReportParameterData pReportData, string ByWhom);
      void PurgeReports(string ByWhom);
    void HideReport(int pReportParamID, string ByWhom);
    void ShowReport(int pReportParamID, string ByWhom);
    void HideShowReport(int pReportParamID, bool pShow, string ByWhom);
  }
}
