using System;
using System.Security.Principal;
using TALNENOR.DOT.Model;


namespace TALNENOR.DOT.Model
{
	/// <summary>
	/// City reference record. Type, Key, Value, Description and RcdState are set by the caller. The
	/// audit fields are readonly, so only a constructor can set them.
	/// </summary>
	public class CityData
	{
	
		public int ID;
		public string Type;
		public string Key;
		public string Value;
		public string Description;
		public int RcdState;
		public readonly bool IsDeletable;
		public readonly string AddByWhom;
		public readonly DateTime ModDt;
		public readonly string ModByWhom;
		public readonly DateTime DelDt;
		public readonly string DelByWhom;
		public readonly int ModToken=0;
		public readonly DateTime AddDt=DateTime.Now;

		/// <summary>
		/// Rebuilds a stored city record. It sets the ID, the add, modify and
		/// delete values and ModToken from the given values.
		/// </summary>
		public CityData( int pCityID, DateTime pAddDt, string pAddByWhom,
			DateTime pModDt, string pModByWhom, DateTime pDelDt, string pDelByWhom, int pModToken )
		{
			ID = pCityID;
			AddDt = pAddDt;
			AddByWhom = pAddByWhom;
			ModDt = pModDt;
			ModByWhom = pModByWhom;
			DelDt = pDelDt;
			DelByWhom = pDelByWhom;
			ModToken = pModToken;
		}
		
		/// <summary>
		/// A new city record takes the current Windows account as both adder and modifier.
		/// </summary>
		public CityData()
		{
			AddByWhom = WindowsIdentity.GetCurrent().Name;
			ModByWhom = WindowsIdentity.GetCurrent().Name;
		}
	}
}
