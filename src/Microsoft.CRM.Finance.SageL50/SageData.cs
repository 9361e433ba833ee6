/*
 * Loads Sage sales-ledger customers whose STATUS_NUMBER is 0 over ODBC into a DataSet, using the
 * connection string from the integration settings.
 */
using System.Data;
using System.Data.Odbc;
using Microsoft.CRM.Finance.Helper;

namespace Microsoft.CRM.Finance.SageL50
{
	public class SageData
	{
		public static DataSet Retrieve()
		{
			CrmUtility.WriteToLog("Retrieving Sage Data.");
			CRMIntegrationSettings.GetSettings();
			string sageConnectionString = CRMIntegrationSettings.SageConnectionString;

			OdbcConnection conn = new OdbcConnection(sageConnectionString);

			string sql = "SELECT customers.* FROM SALES_LEDGER customers where STATUS_NUMBER=0";

			OdbcDataAdapter da = new OdbcDataAdapter(sql, conn);

			DataSet ds = new DataSet("SageL50");

			// Fill opens the closed connection itself and closes it afterwards, storing rows in a
			// table named SALES_LEDGER.
			da.Fill(ds, "SALES_LEDGER");

			return ds;
		}
	} // class
}
