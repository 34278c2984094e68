/*
 * Carries one web service record between WebService and its callers; editable details are plain
 * public fields, while the audit values, the deletable flag and ModToken are readonly and fixed at
 * construction. GetWebServiceByID fills it through the full constructor, and a caller building a
 * new record uses the parameterless one.
 */
using System;
using System.Security.Principal;

namespace TALNENOR.DOT.Model
{
  public class WebServiceData
  {
    public int ID;
    public string Name;
    public string Description;
    public string Type;
    public string URL;
    public string ProductionUrl;

    public string DevVersion;
    public string DevReleaseDate;
    public string TestVersion;
    public string TestReleaseDate;
    public string ProdVersion;
    public string ProdReleaseDate;

    public int RcdState;

    public string MaintMsg;
    public string MaintDate;
    
    public readonly DateTime AddDt;
    public readonly string AddByWhom;      
    public readonly DateTime ModDt;
    public readonly string ModByWhom;      
    public readonly DateTime DelDt;
    public readonly string DelByWhom;      
    public readonly bool IsDeletable;      
    public readonly int ModToken = 0;      

    public WebServiceData(int WebServiceID, string AddUID, DateTime AddDate, 
      string ModUID, DateTime ModDate, string DelUID, DateTime DelDate, int Token, bool IsDeletable)
    {
      ID = WebServiceID;
      AddByWhom = AddUID;
      AddDt = AddDate;
      ModByWhom = ModUID;
      ModDt = ModDate;
      DelByWhom = DelUID;
      DelDt = DelDate;
      ModToken = Token;
      this.IsDeletable = IsDeletable;
    }

    /// <summary>
    /// Stamps the current Windows user as adder and modifier; ID and ModToken stay 0, the dates
    /// stay DateTime.MinValue and the Del fields stay null.
    /// </summary>
    public WebServiceData()
    {
      AddByWhom = WindowsIdentity.GetCurrent().Name;
      ModByWhom = WindowsIdentity.GetCurrent().Name;
    }

  }
}
