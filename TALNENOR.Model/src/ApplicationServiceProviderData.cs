using System;
using System.Collections.Generic;
using System.Security.Principal;
using TALNENOR.DOT.Common;
using TALNENOR.DOT.Util.Database;

namespace TALNENOR.Model
{
	/// <summary>
	/// Application Service Provider Business Data Class 
	/// </summary>
	/// <MetaDataID>{b6d6e27b-3f64-4ac3-9ec2-7984f0367174}</MetaDataID>
	public class ApplicationServiceProviderData
	{
		public int		ID;
		public string	Code;
		public string	Name;
		public int		RcdState;
		public readonly string AddByWhom;
		/// <summary>
		/// The initializer runs first, but every constructor path in this type sets AddDt; only the
		/// parameterless one leaves it as the construction time.
		/// </summary>
		public readonly DateTime AddDt = DateTime.Now;
		public readonly int ModToken = 0;
		public readonly DateTime ModDt;
		public readonly string ModByWhom;
		public readonly DateTime DelDt;
		public readonly string DelByWhom;
		public readonly bool IsDeletable;
		/// <summary>
		/// Starts empty and is never null, so callers can enumerate it without a null check.
		/// </summary>
		public List<ApplicationServiceData> ApplicationServices = new List<ApplicationServiceData>();
		
		/// <summary>
		/// Constructor.
		/// Initializes a new ApplicationServiceProviderData object
		/// </summary>
		/// <param name="ApplicationServiceProviderID"></param>
		/// <param name="AddUID"></param>
		/// <param name="AddDate"></param>
		/// <param name="EditUID"></param>
		/// <param name="EditDate"></param>
		/// <param name="DelUID"></param>
		/// <param name="DelDate"></param>
		/// <param name="Token"></param>
		/// <param name="IsDeletable"></param>
		public ApplicationServiceProviderData(int ApplicationServiceProviderID, 
			string AddUID, DateTime AddDate, 
			string EditUID, DateTime EditDate, 
			string DelUID, DateTime DelDate, 
			int Token, bool IsDeletable)
		{
			// Readonly audit fields can only be set here or in initializers, so loaded values
			// cannot be changed later.
			ID = ApplicationServiceProviderID;
			AddByWhom = AddUID;
			AddDt     = AddDate;
			ModByWhom = EditUID;
			ModDt     = EditDate;
			DelByWhom = DelUID;
			DelDt     = DelDate;
			// Kept as read from the row; no shown code compares it.
			ModToken  = Token;
			this.IsDeletable = IsDeletable;
		}
		/// <summary>
		/// Constructor.
		/// Initializes a new ApplicationServiceProviderData object
		/// </summary>
		public ApplicationServiceProviderData()
		{
			// Takes the Windows account running the process, which for a service or web app may be
			// the pool identity; the other audit fields stay at their defaults.
			AddByWhom = WindowsIdentity.GetCurrent().Name;
		}
	}
	/// <summary>
	/// Application Service Data class.
	/// </summary>
	public class ApplicationServiceData
	{
		public int ID;
		public int RcdState;
		public readonly string AddByWhom;
		/// <summary>
		/// Stays at the construction time when the parameterless constructor is used.
		/// </summary>
		public readonly DateTime AddDt = DateTime.Now;
		public readonly int ModToken = 0;
		public readonly DateTime ModDt;
		public readonly string ModByWhom;
		public readonly DateTime DelDt;
		public readonly string DelByWhom;
		public readonly bool IsDeletable;
		/// <summary>
		/// Defaults to empty so values left unset by a NULL column read as "" rather than null.
		/// </summary>
		public string Code = string.Empty;
		public string Name = string.Empty;
		public string AuthorizedRoles = string.Empty;
		public string RelatedRoles = string.Empty;

		/// <summary>
		/// Constructor.
		/// Initializes a new ApplicationServiceData object
		/// </summary>
		/// <param name="ApplicationServiceID"></param>
		/// <param name="AddUID"></param>
		/// <param name="AddDate"></param>
		/// <param name="EditUID"></param>
		/// <param name="EditDate"></param>
		/// <param name="DelUID"></param>
		/// <param name="DelDate"></param>
		/// <param name="Token"></param>
		/// <param name="IsDeletable"></param>
		public ApplicationServiceData(int ApplicationServiceID, 
			string AddUID, DateTime AddDate, 
			string EditUID, DateTime EditDate, 
			string DelUID, DateTime DelDate, 
			int Token, bool IsDeletable)
		{
			// Stores the first argument as this service's own ID.
			ID = ApplicationServiceID;
			AddByWhom = AddUID;
			AddDt     = AddDate;
			ModByWhom = EditUID;
			ModDt     = EditDate;
			DelByWhom = DelUID;
			DelDt     = DelDate;
			ModToken  = Token;
			this.IsDeletable = IsDeletable;
		}
		/// <summary>
		/// Constructor.
		/// Initializes a new ApplicationServiceData object
		/// </summary>
		public ApplicationServiceData()
		{
			// Takes the Windows account running the process; the remaining audit fields keep their
			// defaults, with ModDt and DelDt at DateTime.MinValue.
			AddByWhom = WindowsIdentity.GetCurrent().Name;
		}
	}
}
