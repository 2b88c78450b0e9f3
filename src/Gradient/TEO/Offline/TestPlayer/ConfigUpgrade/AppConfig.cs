/*
 * Holds application settings that are stored as an XML file, and brings that file up to the
 * running assembly's version. LoadFromFile reads the file under a shared lock. If nothing could be
 * read it falls back to an embedded default resource; otherwise it calls UpgradeIfRequired. It
 * then writes the result back when needed and publishes it through Instance, which stays null
 * until then. Defaults are embedded resources keyed by version. During an upgrade a setting takes
 * the new default only where it still equals the old default, so edited values survive.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;

using Gradient.TEO.Offline.TestPlayer.Core;
using Gradient.TEO.Utilities;
using Gradient.TEO.Utilities.Common;

namespace Gradient.TEO.Offline.TestPlayer.ConfigUpgrade
{
	/// <summary>
	/// root class for XML configuration file
	/// </summary>
	[XmlType("Config")]
	public sealed class AppConfig
	{
		/// <summary>
		/// The {0} placeholder receives a default version with dots turned into underscores, e.g.
		/// 1_0_14_0.
		/// </summary>
		private const string DefaultAppConfigResourceName = "Gradient.TEO.Offline.TestPlayer.ConfigUpgrade.DefaultAppConfigs.DefaulAppConfig{0}.xml";
		
		/// <summary>
		/// configuration file name
		/// </summary>
		public const string FileName = "OfflineTestovanie-nastavenia.config";
		/// <summary>
		/// Set only by LoadFromFile, under padlock; null until that has run.
		/// </summary>
		private static AppConfig instance;

		/// <summary>
		/// Singleton access to instance
		/// </summary>
		public static AppConfig Instance {
			get {
				lock (padlock) {
					return instance;
				}
			}
		}
		
		/// <summary>
		/// Kept as text; GetVersion turns it into a Version and handles values that don't parse.
		/// </summary>
		[XmlAttribute("version")]
		public string Version { get; set; }

		public string LockDownBrowserUrl { get; set; }

		public string BigPackageLocation { get; set; }

		public string SmallPackageLocation { get; set; }

		public string StorageLocation { get; set; }

		public string LockDownBrowserExitPin { get; set; }


		public AppConfig() {}

		public static Version GetAppCurrentVersion()
		{
			return thisType.Assembly.GetName().Version;
		}

		public Version GetVersion()
		{
			Version configVersion;
			// TryParse fails on null, empty or malformed text, e.g. a file with no version
			// attribute.
			if (System.Version.TryParse(this.Version, out configVersion))
				return configVersion;
			
			//we couldn't parse loaded version, so just return current app version
			return GetAppCurrentVersion();
		}

		public static AppConfig LoadDefaultAppConfig(Version version)
		{
			AppConfig result = null;
			try
			{
				// A missing resource or unreadable XML throws inside this try and is caught,
				// leaving result null.
				using (var stream = thisType.Assembly.GetManifestResourceStream(GetDefaulAppConfigNameForVersion(version)))
				using (var sr = new StreamReader(stream))
				{
					string configXml = sr.ReadToEnd();
					if (!configXml.IsNullOrEmpty())
					{
						result = XmlSerialization.DeserializeObject<AppConfig>(configXml);
					}
				}
			}
			catch (Exception)
			{

			}
			// Whatever failed, callers get a non-null config, though its string settings are then
			// null.
			if (result == null)
				result = new AppConfig();
			return result;
		}

		string Serialize() {
			return XmlSerialization.SerializeObjectToXml<AppConfig>(this, true);
		}

		/// <summary>
		/// Loads the configuration from file. If the file doesn't exist, updates it to default values.
		/// </summary>
		/// <param name="path">Path to directory where the configuration file is stored</param>
		public static void LoadFromFile(string path) {
			
			AppConfig LoadedConfig = null;

			QuizOfflinePackageManager.WriteToEventLog(EventLogEntryType.Information, "AppConfig .. LoadFromFile({0}) started".FormatWith(path));

			// The whole read, upgrade and write happens under padlock, so concurrent calls don't
			// interleave writes to the file.
			lock (padlock) {
				var filePath = Path.Combine(path, FileName);


				//load the config from file...
				if (File.Exists(filePath)) {
					try {
						string configXml = File.ReadAllText(filePath);
						if (!configXml.IsNullOrEmpty()) {
							LoadedConfig = XmlSerialization.DeserializeObject<AppConfig>(configXml);
						}
					}
					catch (Exception ex) {
						// Unreadable or invalid XML leaves LoadedConfig null, so the defaults path
						// below runs and the file is overwritten with defaults.
						QuizOfflinePackageManager.WriteToEventLog(EventLogEntryType.Information, "AppConfig .. LoadFromFile({0}) loading from file...error: {1}".FormatWith(path, Utility.GetFullExceptionDetails(ex, true)));
					}
				}


				bool requireSave;

				if (LoadedConfig == null) { // Load default
					LoadedConfig = LoadDefaultAppConfig(GetAppCurrentVersion());
					LoadedConfig.Version = GetAppCurrentVersion().ToString();
					requireSave = true;
					QuizOfflinePackageManager.WriteToEventLog(EventLogEntryType.Information, "AppConfig .. LoadFromFile({0}) created default app config for app version: {1}".FormatWith(path, LoadedConfig.Version));

				} else {		// Upgrade if required
					requireSave = UpgradeIfRequired(LoadedConfig);
				}
				
				if (requireSave) {

					// A failed write is only logged; the in-memory config is still published
					// below.
					try {
						QuizOfflinePackageManager.WriteToEventLog(EventLogEntryType.Information, "AppConfig .. LoadFromFile({0}) saving to file...".FormatWith(path));
						string serializedValue = LoadedConfig.Serialize();
						File.WriteAllText(filePath, serializedValue);
						QuizOfflinePackageManager.WriteToEventLog(EventLogEntryType.Information, "AppConfig .. LoadFromFile({0}) saved.".FormatWith(path));
					}
					catch (Exception ex) {
						QuizOfflinePackageManager.WriteToEventLog(EventLogEntryType.Information, "AppConfig .. LoadFromFile({0}) saving to file...error: {1}".FormatWith(path, Utility.GetFullExceptionDetails(ex, true)));
					}
				}

				instance = LoadedConfig;
			}

			QuizOfflinePackageManager.WriteToEventLog(EventLogEntryType.Information, "AppConfig .. LoadFromFile({0}) ended.".FormatWith(path));
		}

		private static bool UpgradeIfRequired(AppConfig loadedConfig)
		{
			bool requireSave = false;
			QuizOfflinePackageManager.WriteToEventLog(EventLogEntryType.Information, "AppConfig .. UpgradeIfRequired started");

			// An unparseable stored version comes back as the app version, so the comparison below
			// is equal and nothing is upgraded or saved.
			Version loadedConfigVersion = loadedConfig.GetVersion();
			Version appCurrentVersion = AppConfig.GetAppCurrentVersion();
			QuizOfflinePackageManager.WriteToEventLog(EventLogEntryType.Information, "AppConfig .. comparing if appCurrentVersion({0}) > loadedConfigVersion({1})".FormatWith(appCurrentVersion, loadedConfigVersion));
			
			if (appCurrentVersion.CompareTo(loadedConfigVersion) > 0) {
				QuizOfflinePackageManager.WriteToEventLog(EventLogEntryType.Information, "AppConfig .. appCurrentVersion({0}) > loadedConfigVersion({1})".FormatWith(appCurrentVersion, loadedConfigVersion));
				requireSave = true;

				// The version is bumped and saved even when both versions share one default
				// resource below.
				loadedConfig.Version = appCurrentVersion.ToString();

				if (!EqualsDefaultAppConfig(loadedConfigVersion, appCurrentVersion))
				{
					var loadedDefaultConfig = LoadDefaultAppConfig(loadedConfigVersion);
					var currentDefaultConfig = LoadDefaultAppConfig(appCurrentVersion);

					// A field is replaced only if it still holds the old version's default. If
					// that default failed to load, its fields are null, so only null settings
					// match.
					if (loadedConfig.LockDownBrowserUrl == loadedDefaultConfig.LockDownBrowserUrl)
					{
						loadedConfig.LockDownBrowserUrl = currentDefaultConfig.LockDownBrowserUrl;
						QuizOfflinePackageManager.WriteToEventLog(EventLogEntryType.Information, "AppConfig .. rewritten LockDownBrowserUrl to: {0}".FormatWith(currentDefaultConfig.LockDownBrowserUrl));
					}
					if (loadedConfig.BigPackageLocation == loadedDefaultConfig.BigPackageLocation)
					{
						loadedConfig.BigPackageLocation = currentDefaultConfig.BigPackageLocation;
						QuizOfflinePackageManager.WriteToEventLog(EventLogEntryType.Information, "AppConfig .. rewritten BigPackageLocation to: {0}".FormatWith(currentDefaultConfig.BigPackageLocation));
					}
					if (loadedConfig.SmallPackageLocation == loadedDefaultConfig.SmallPackageLocation)
					{
						loadedConfig.SmallPackageLocation = currentDefaultConfig.SmallPackageLocation;
						QuizOfflinePackageManager.WriteToEventLog(EventLogEntryType.Information, "AppConfig .. rewritten SmallPackageLocation to: {0}".FormatWith(currentDefaultConfig.SmallPackageLocation));
					}
					if (loadedConfig.StorageLocation == loadedDefaultConfig.StorageLocation)
					{
						loadedConfig.StorageLocation = currentDefaultConfig.StorageLocation;
						QuizOfflinePackageManager.WriteToEventLog(EventLogEntryType.Information, "AppConfig .. rewritten StorageLocation to: {0}".FormatWith(currentDefaultConfig.StorageLocation));
					}
					if (loadedConfig.LockDownBrowserExitPin == loadedDefaultConfig.LockDownBrowserExitPin)
					{
						loadedConfig.LockDownBrowserExitPin = currentDefaultConfig.LockDownBrowserExitPin;
						QuizOfflinePackageManager.WriteToEventLog(EventLogEntryType.Information, "AppConfig .. rewritten LockDownBrowserExitPin to: {0}".FormatWith(currentDefaultConfig.LockDownBrowserExitPin));
					}					
				}

			}

			QuizOfflinePackageManager.WriteToEventLog(EventLogEntryType.Information, "AppConfig .. UpgradeIfRequired ended, requireSave: " + requireSave);
			return requireSave;
		}

		private static string GetDefaulAppConfigNameForVersion(Version version)
		{
			Version defaultVersion = new Version(1, 0, 0, 0);

			foreach(var defaultConfigVersion in defaultConfigVersions)
			{
				if (defaultConfigVersion > version)
					break;

				defaultVersion = defaultConfigVersion;
			}

			return string.Format(DefaultAppConfigResourceName, defaultVersion.ToString().Replace(".", "_"));
		}

		private static bool EqualsDefaultAppConfig(Version version1, Version version2)
		{
			// Compares resolved resource names rather than versions, so any two versions in the
			// same range count as equal.
			return GetDefaulAppConfigNameForVersion(version1) == GetDefaulAppConfigNameForVersion(version2);
		}

		private static readonly Type thisType = typeof(AppConfig);
		private static readonly object padlock = new object();

		//define default config versions that are not the same as current version
		//versions MUST be added ONLY in ASCENDING order
		private static List<Version> defaultConfigVersions = InitializeDefaultConfigVersions();


		/// <summary>
		/// Each entry names an embedded resource; an entry without a matching resource yields an
		/// empty config from LoadDefaultAppConfig.
		/// </summary>
		private static List<Version> InitializeDefaultConfigVersions()
		{
			var result = new List<Version>();

			result.Add(new Version(1, 0, 13, 0));
			result.Add(new Version(1, 0, 14, 0));
			result.Add(new Version(1, 0, 15, 0));

			return result;
		}
	}
}
