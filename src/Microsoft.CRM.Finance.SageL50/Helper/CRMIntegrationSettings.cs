/*
 * Loads the executable's config file into static fields read by the logging and CRM code, so it
 * must run before either.
 */
using System;
using System.Configuration;

namespace Microsoft.CRM.Finance.Helper
{
	public class CRMIntegrationSettings
	{
		public static string SageConnectionString;
		public static string CrmUrl;
		public static int Interval;
		public static string LogFile;

		// re-reads the service's config file on every call, so that a changed Interval takes effect
		public static void GetSettings()
		{
			ExeConfigurationFileMap map = new ExeConfigurationFileMap();
			map.ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
			KeyValueConfigurationCollection settings = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None).AppSettings.Settings;

			SageConnectionString = settings["SageConnectionString"].Value;
			CrmUrl = settings["CrmUrl"].Value;
			// A missing key gives a null entry and throws, and Interval must parse as an integer.
			Interval = int.Parse(settings["Interval"].Value);
			LogFile = settings["LogFile"].Value;
		}
	} // class
}
