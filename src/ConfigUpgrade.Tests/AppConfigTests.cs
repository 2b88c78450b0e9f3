using System;
using System.IO;
using System.Linq;

using Gradient.TEO.Offline.TestPlayer.ConfigUpgrade;
using Gradient.TEO.Utilities;
using Xunit;

namespace ConfigUpgrade.Tests
{
	public class AppConfigTests
	{
		/// <summary>
		/// A GUID in "N" format gives a new folder name on each call, so tests never share a config
		/// file; the folder is not removed afterwards.
		/// </summary>
		static string NewFolder()
		{
			var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(path);
			return path;
		}

		/// <summary>
		/// Expected file contents are built with indentation on, so comparing them with the file
		/// text also checks the layout the file was written in.
		/// </summary>
		static string Serialize(AppConfig config)
		{
			return XmlSerialization.SerializeObjectToXml(config, true);
		}

		[Fact]
		public void LoadFromFile_WritesDefaultConfigIntoEmptyFolder()
		{
			var folder = NewFolder();

			AppConfig.LoadFromFile(folder);

			var saved = XmlSerialization.DeserializeObject<AppConfig>(File.ReadAllText(Path.Combine(folder, AppConfig.FileName)));
			Assert.Equal("1.0.15.0", saved.Version);
			Assert.Equal("1.0.15.0", AppConfig.Instance.Version);
		}

		[Fact]
		public void LoadFromFile_LogsSaveErrorWhenFileCannotBeWritten()
		{
			var folder = NewFolder();
			var logFolder = NewFolder();
			// A directory sitting at the config file's path makes the save fail, which the test
			// expects to surface as UnauthorizedAccessException.
			Directory.CreateDirectory(Path.Combine(folder, AppConfig.FileName));
			// On Mono, a "local:" event log type writes entries as files under the given folder;
			// the variable is process-wide and stays set after the test.
			Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + logFolder);

			AppConfig.LoadFromFile(folder);

			Assert.Equal("1.0.15.0", AppConfig.Instance.Version);
			var entries = Directory.GetFiles(logFolder, "*.log", SearchOption.AllDirectories).Select(File.ReadAllText);
			Assert.Contains(entries, entry => entry.Contains("LoadFromFile(" + folder + ") saving to file...error: System.UnauthorizedAccessException"));
		}

		[Fact]
		public void LoadFromFile_WritesCurrentDefaultsForMissingEmptyOrBrokenFile()
		{
			var expected = Serialize(AppConfig.LoadDefaultAppConfig(new Version(1, 0, 15, 0)));
			// A null content means no file is written, covering the missing-file case.
			foreach (var content in new[] { null, "", "not xml" })
			{
				var folder = NewFolder();
				var filePath = Path.Combine(folder, AppConfig.FileName);
				if (content != null)
					File.WriteAllText(filePath, content);

				AppConfig.LoadFromFile(folder);

				Assert.Equal(expected, File.ReadAllText(filePath));
			}
		}

		[Fact]
		public void LoadFromFile_LogsReadErrorOfBrokenFile()
		{
			var folder = NewFolder();
			var logFolder = NewFolder();
			File.WriteAllText(Path.Combine(folder, AppConfig.FileName), "not xml");
			Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + logFolder);

			AppConfig.LoadFromFile(folder);

			var entries = Directory.GetFiles(logFolder, "*.log", SearchOption.AllDirectories).Select(File.ReadAllText);
			Assert.Contains(entries, entry => entry.Contains("LoadFromFile(" + folder + ") loading from file...error: System.InvalidOperationException"));
		}

		[Fact]
		public void LoadFromFile_UpgradesOldDefaultsAndKeepsSettingsChangedByHand()
		{
			var folder = NewFolder();
			var filePath = Path.Combine(folder, AppConfig.FileName);
			var old = AppConfig.LoadDefaultAppConfig(new Version(1, 0, 13, 0));
			old.SmallPackageLocation = @"D:\Small";
			old.LockDownBrowserExitPin = "9999";
			File.WriteAllText(filePath, Serialize(old));

			AppConfig.LoadFromFile(folder);

			var expected = AppConfig.LoadDefaultAppConfig(new Version(1, 0, 15, 0));
			expected.SmallPackageLocation = @"D:\Small";
			expected.LockDownBrowserExitPin = "9999";
			Assert.Equal(Serialize(expected), File.ReadAllText(filePath));
		}

		[Theory]
		[InlineData("1.0.15.0")]
		[InlineData("no version")]
		public void LoadFromFile_LeavesFileOfCurrentOrUnknownVersion(string version)
		{
			var folder = NewFolder();
			var filePath = Path.Combine(folder, AppConfig.FileName);
			var content = "<Config version=\"" + version + "\"><LockDownBrowserUrl>http://localhost/mine</LockDownBrowserUrl><LockDownBrowserExitPin>1111</LockDownBrowserExitPin></Config>";
			File.WriteAllText(filePath, content);

			AppConfig.LoadFromFile(folder);

			Assert.Equal(content, File.ReadAllText(filePath));
			Assert.Equal("http://localhost/mine", AppConfig.Instance.LockDownBrowserUrl);
		}

		[Fact]
		public void LoadDefaultAppConfig_TakesNewestDefaultVersionNotAboveAskedOne()
		{
			Assert.Equal("1.0.0.0", AppConfig.LoadDefaultAppConfig(new Version(1, 0, 5, 0)).Version);
			Assert.Equal("1.0.14.0", AppConfig.LoadDefaultAppConfig(new Version(1, 0, 14, 2)).Version);
		}
	}
}
