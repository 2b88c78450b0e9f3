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
		static string NewFolder()
		{
			var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(path);
			return path;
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
			Directory.CreateDirectory(Path.Combine(folder, AppConfig.FileName));
			Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + logFolder);

			AppConfig.LoadFromFile(folder);

			Assert.Equal("1.0.15.0", AppConfig.Instance.Version);
			var entries = Directory.GetFiles(logFolder, "*.log", SearchOption.AllDirectories).Select(File.ReadAllText);
			Assert.Contains(entries, entry => entry.Contains("LoadFromFile(" + folder + ") saving to file...error: System.UnauthorizedAccessException"));
		}
	}
}
