/*
 * Holds one application record with its environment paths, URLs, versions, release dates and
 * maintenance details, marked for DataContractSerializer so every field, the readonly audit fields
 * included, is part of the serialized contract. Editable details are plain public fields, while
 * the add, modify and delete stamps, the deletable flag and ModToken can only be given through the
 * full constructor. The parameterless constructor stamps the current Windows user instead.
 */
using System.Runtime.Serialization;

namespace TALNENOR.DOT.Model {

  [DataContract]
  public class ApplicationData
  {
    [DataMember] 
    public int ID;
    [DataMember] 
    public int ParentApplicationID;
      [DataMember]
      public string Name;
      [DataMember] 
    public string Description;
      [DataMember]
      public string Type;
      [DataMember]
      public string URL;
      
      [DataMember]
      public string ADServiceAccount;

      [DataMember]
      public string BuildPath;
      [DataMember]
      public string BuildVersion;
      [DataMember]
      public string BuildReleaseDate;

      [DataMember]
      public string DevPath;
      [DataMember]
      public string DevUrl;
      [DataMember]
      public string DevVersion;
      [DataMember]
      public string DevReleaseDate;

      [DataMember]
      public string TestPath;
      [DataMember]
      public string TestUrl;
      [DataMember]
      public string TestVersion;
      [DataMember]
      public string TestReleaseDate;

      [DataMember]
      public string ProductionPath;
      [DataMember]
      public string ProductionUrl;
      [DataMember]
      public string ProdVersion;
      [DataMember]
      public string ProdReleaseDate;

      [DataMember]
      public bool IsLocked;
      [DataMember]
      public int RcdState;
      [DataMember]
      public string MaintMsg;
      [DataMember]
      public string MaintDate;

      [DataMember]
      public readonly System.DateTime AddDt;
      [DataMember]
      public readonly string AddByWhom;      
      [DataMember]
    public readonly System.DateTime ModDt;
      [DataMember]
      public readonly string ModByWhom;
      [DataMember]
      public readonly System.DateTime DelDt;
      [DataMember]
      public readonly string DelByWhom;      
      [DataMember]
      public readonly bool IsDeletable;      
      /// <summary>
      /// Starts at 0 unless the full constructor supplies a value.
      /// </summary>
      [DataMember]
      public readonly int ModToken = 0;      

    /// <summary>
    /// Used to rebuild a record whose identity, audit values, token and deletable flag already
    /// exist; the editable fields are left at their defaults and must be assigned afterward.
    /// </summary>
    public ApplicationData(int ApplicationID, string AddUID, System.DateTime AddDate, 
      string ModUID, System.DateTime ModDate, string DelUID, System.DateTime DelDate, int Token, bool IsDeletable)
    {
      ID = ApplicationID;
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
    /// AddByWhom and ModByWhom become the current Windows user's name; ID, ModToken and the dates
    /// keep their defaults (0, 0 and DateTime.MinValue), and the Del fields stay null.
    /// </summary>
    public ApplicationData()
    {
      AddByWhom = System.Security.Principal.WindowsIdentity.GetCurrent().Name;
      ModByWhom = System.Security.Principal.WindowsIdentity.GetCurrent().Name;
    }

  }
}
