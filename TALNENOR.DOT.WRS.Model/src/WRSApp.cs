/*
 * Application-level data access: two list queries each run a stored procedure that takes one
 * ShowAll flag and return the whole DataSet, and a helper reduces an in-memory table to the
 * distinct combinations of chosen columns. Both queries get their database through the base class,
 * whose constructor receives a switch name and a connection key. They trace on TheSwitch and pass
 * failures to the exception policy, returning null when the policy swallows an execution error.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using TALNENOR.DOT.Model;
using TALNENOR.DOT.Util.Database;
using TALNENOR.DOT.Validation;

namespace TALNENOR.DOT.WRS.Model
{
    public class WRSApp : ApplicationBase
    {
        public WRSApp()
            : base(11, "WRSApp", "1.0", "TALNENOR.DOT.WRS.App.Switch", "TALNENOR.DOT.WRS.Model.DBConn")
        {
        }

        public DataSet GetAllBidCategories(bool pShowAll)
        {
            string strMethodName = ClassName + ":GetAllBidCategories()";
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", strMethodName);

            DataSet ds = null;
            try
            {
                //Create a Database object.
                Database objDB = GetDatabase();

                //Set the command.
                DbCommand objCommand = objDB.GetStoredProcCommand("p_GetAllBidCategories");
                // ShowAll is sent as a SQL bit; what it changes in the list is decided inside
                // p_GetAllBidCategories.
                objDB.AddInParameter(objCommand, "ShowAll", DbType.Boolean, pShowAll);

                //Execute the DataSet.
                ds = objDB.ExecuteDataSet(objCommand);

                Debug.WriteLineIf(TheSwitch.TraceInfo, "Table Count = " + ds.Tables.Count, strMethodName);
                Debug.WriteLineIf(TheSwitch.TraceInfo, "Table[0] Row Count = " + ds.Tables[0].Rows.Count, strMethodName);
            }
            catch (Exception e)
            {
                Debug.WriteLineIf(TheSwitch.TraceError, e.Message, strMethodName);
                // A true result from HandleException means rethrow; otherwise ds stays null when
                // ExecuteDataSet failed, and that null is returned.
                if (ExceptionPolicy.HandleException(e, DefaultExceptionPolicyName)) throw;
            }

            Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", strMethodName);

            return ds;
        }


        public DataSet GetAllBuyers(bool pShowAll)
        {
            string strMethodName = ClassName + ":GetAllBuyers()";
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", strMethodName);

            DataSet ds = null;
            try
            {
                //Create a Database object.
                Database objDB = GetDatabase();

                //Set the command.
                DbCommand objCommand = objDB.GetStoredProcCommand("p_GetAllBuyers");
                // Same single-flag contract as the bid category query, applied to p_GetAllBuyers.
                objDB.AddInParameter(objCommand, "ShowAll", DbType.Boolean, pShowAll);

                //Execute the DataSet.
                ds = objDB.ExecuteDataSet(objCommand);

                Debug.WriteLineIf(TheSwitch.TraceInfo, "Table Count = " + ds.Tables.Count, strMethodName);
                Debug.WriteLineIf(TheSwitch.TraceInfo, "Table[0] Row Count = " + ds.Tables[0].Rows.Count, strMethodName);
            }
            catch (Exception e)
            {
                Debug.WriteLineIf(TheSwitch.TraceError, e.Message, strMethodName);
                if (ExceptionPolicy.HandleException(e, DefaultExceptionPolicyName)) throw;
            }

            Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", strMethodName);

            return ds;
        }

        /// <summary>
        /// Returns a new table with one row per distinct combination of the listed columns, in the
        /// column order given; pTable itself is left unchanged.
        /// </summary>
        public DataTable GetDistinctValues(DataTable pTable, string[] pColumns)
        {
            string strMethodName = ClassName + ":GetDistinctValues()";
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", strMethodName);

            DataTable dt = null;
            try {
                // A fresh DataView shows the table's current rows, so rows marked Deleted are left
                // out. Worked example: rows (A,1), (A,1), (B,2) with columns {"Code","Id"} give
                // two rows, (A,1) and (B,2).
                System.Data.DataView dv = new System.Data.DataView(pTable);
                //we only need a couple of columns.
                dt = dv.ToTable(true, pColumns);//specify first param as true for distinct
            } catch (Exception e) {
                Debug.WriteLineIf(TheSwitch.TraceError, e.Message, strMethodName);
                // A column name missing from pTable makes ToTable throw; if the policy does not
                // rethrow, null is returned.
                if (ExceptionPolicy.HandleException(e, DefaultExceptionPolicyName))
                    throw;
            }
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", strMethodName);

            return dt;
        }

    }
}
