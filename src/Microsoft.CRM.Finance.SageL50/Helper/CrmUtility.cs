/*
 * Appends local-time-stamped lines to the configured log file, and writes error entries to the
 * Windows event log.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Microsoft.CRM.Finance.Helper
{
	public class CrmUtility
	{
		public static void WriteToLog(string message)
		{
			File.AppendAllText(CRMIntegrationSettings.LogFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine);
		}

		public static void WriteToEventLog(string message)
		{
			EventLog.WriteEntry("Microsoft CRM Sage L50 Adapter", message, EventLogEntryType.Error);
		}
	} // class
}
