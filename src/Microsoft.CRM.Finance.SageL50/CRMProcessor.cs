/*
 * Copies the SALES_LEDGER rows of a Sage data set into CRM accounts through the CRM web API.
 * UpdateCRM loads every CRM account that has a number into a lookup, then patches each matching
 * account or posts a new one, taking matches out of the lookup. Accounts still left are
 * deactivated, and Send carries each request.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Net;
using Microsoft.CRM.Finance.Helper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.CRM.Finance.SageL50
{
	public class CRMProcessor
	{
		// Sage SALES_LEDGER column -> CRM account field
		private static readonly string[,] FieldMap = {
			{ "ACCOUNT_REF", "accountnumber" }, { "NAME", "name" },
			{ "ADDRESS_1", "address1_line1" }, { "ADDRESS_2", "address1_line2" }, { "ADDRESS_3", "address1_city" },
			{ "ADDRESS_4", "address1_county" }, { "ADDRESS_5", "address1_postalcode" },
			{ "TELEPHONE", "telephone1" }, { "E_MAIL", "emailaddress1" }
		};

		public static void UpdateCRM(DataSet ds)
		{
			CrmUtility.WriteToLog("Updating CRM.");
			string url = CRMIntegrationSettings.CrmUrl;

			Dictionary<string, JToken> crmAccounts = new Dictionary<string, JToken>();
			// CrmUrl is joined directly to the entity path, so it must end with a slash; if two
			// accounts share a number, the later one wins.
			foreach (JToken account in JObject.Parse(Send("GET", url + "accounts?$select=accountid,accountnumber,statecode&$filter=accountnumber ne null", null))["value"])
			{
				crmAccounts[(string)account["accountnumber"]] = account;
			}

			int added = 0, updated = 0, cancelled = 0;
			foreach (DataRow row in ds.Tables["SALES_LEDGER"].Rows)
			{
				JObject fields = new JObject();
				for (int i = 0; i < FieldMap.GetLength(0); i++)
				{
					// A null column becomes JSON null, which clears that field on a patched
					// account.
					fields[FieldMap[i, 1]] = row.IsNull(FieldMap[i, 0]) ? null : row[FieldMap[i, 0]].ToString();
				}

				JToken account;
				if (crmAccounts.TryGetValue((string)fields["accountnumber"], out account))
				{
					// A second row with the same reference therefore posts a new account.
					crmAccounts.Remove((string)fields["accountnumber"]);
					Send("PATCH", url + "accounts(" + account["accountid"] + ")", fields);
					updated++;
				}
				else
				{
					Send("POST", url + "accounts", fields);
					added++;
				}
			}

			// what is left is no longer an active Sage customer
			foreach (JToken account in crmAccounts.Values)
			{
				// Only accounts with statecode 0 are patched and counted.
				if ((int)account["statecode"] == 0)
				{
					Send("PATCH", url + "accounts(" + account["accountid"] + ")", new JObject { { "statecode", 1 }, { "statuscode", 2 } });
					cancelled++;
				}
			}
			CrmUtility.WriteToLog(string.Format("CRM accounts added: {0}, updated: {1}, cancelled: {2}", added, updated, cancelled));
		}

		private static string Send(string method, string url, JObject body)
		{
			using (WebClient client = new WebClient())
			{
				client.UseDefaultCredentials = true;
				// A null body always means a GET, whatever method is passed.
				if (body == null)
				{
					return client.DownloadString(url);
				}
				client.Headers[HttpRequestHeader.ContentType] = "application/json";
				return client.UploadString(url, method, body.ToString(Formatting.None));
			}
		}
	} // class
}
